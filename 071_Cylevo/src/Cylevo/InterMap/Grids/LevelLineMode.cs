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
    }
}
