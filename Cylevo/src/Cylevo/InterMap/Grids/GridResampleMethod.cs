namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// NearestNeighbour is 0 and is the default value.
    /// </summary>
    public enum GridResampleMethod
    {
        /// <summary>
        /// Ближайший сосед
        /// </summary>
        NearestNeighbour,

        /// <summary>
        /// Билинейная интерполяция
        /// </summary>
        Bilinear,

        /// <summary>
        /// Бикубическая интерполяция
        /// </summary>
        Bicubic,
    }
}
