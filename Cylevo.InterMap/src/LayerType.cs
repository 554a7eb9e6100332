namespace Cylevo.InterMap
{
    /// <summary>
    /// Тип слоя.
    /// </summary>
    public enum LayerType
    {
        /// <summary>
        /// Слой с данными таблицы источника.
        /// </summary>
        Standart,
        /// <summary>
        /// Слой без таблицы: объекты добавляются в его коллекцию программно.
        /// </summary>
        Virtual
    }
}
