namespace Cylevo.InterMap
{
    /// <summary>
    /// Направление оси системы координат
    /// </summary>
    public enum GeoAxis
    {
        /// <summary>
        /// Направление не определено
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Север
        /// </summary>
        North,

        /// <summary>
        /// Восток
        /// </summary>
        East,

        /// <summary>
        /// Юг
        /// </summary>
        South
    }
}
