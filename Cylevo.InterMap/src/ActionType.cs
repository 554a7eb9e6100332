namespace Cylevo.InterMap
{
    /// <summary>
    /// Тип разрешения на доступ к защищенному объекту. Разрешение на изменение включает чтение.
    /// </summary>
    public enum ActionType
    {
        None = 0,
        Read = 1,
        Edit = 2
    }
}
