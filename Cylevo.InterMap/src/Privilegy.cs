namespace Cylevo.InterMap
{
    /// <summary>
    /// Привилегия группы учетных записей проекта.
    /// </summary>
    public enum Privilegy
    {
        /// <summary>
        /// Администрирование: учетные записи, группы, разрешения.
        /// </summary>
        Administrating
    }
}
