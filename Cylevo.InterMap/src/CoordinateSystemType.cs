namespace Cylevo.InterMap
{
    /// <summary>
    /// Тип системы координат
    /// </summary>
    public enum CoordinateSystemType
    {
        /// <summary>
        /// Тип не определён
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Геодезическая (географическая) система координат: долгота, широта
        /// </summary>
        Geodetic = 1,

        /// <summary>
        /// Проекционная система координат
        /// </summary>
        Projected = 2,

        /// <summary>
        /// Географическая система координат (то же, что <see cref="Geodetic"/>)
        /// </summary>
        Geographical = Geodetic
    }
}
