namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Less is 0 and is the default value.
    /// </summary>
    public enum LevelLineMode
    {
        /// <summary>
        /// Include cells less than the specified level to result polyline
        /// </summary>
        Less,
        /// <summary>
        /// Include cells greater than the specified level to result polylines
        /// </summary>
        Greater,
        /// <summary>
        /// Include cells whose values are equal to specified level to result polylines
        /// </summary>
        Equal,
        /// <summary>
        /// То же, что <see cref="Greater"/>: область ячеек со значениями больше уровня
        /// </summary>
        STANDART = Greater,
        /// <summary>
        /// То же, что <see cref="Greater"/>: область ячеек со значениями больше уровня
        /// </summary>
        Maximum = Greater,
        /// <summary>
        /// То же, что <see cref="Greater"/>: область ячеек со значениями больше уровня
        /// </summary>
        Polygon = Greater,
    }
}
