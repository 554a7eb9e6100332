namespace Cylevo.InterMap.GeoTiff
{
    /// <summary>
    /// Точка привязки GeoTIFF (ModelTiepointTag): точка растра (I, J, K) и соответствующая ей точка модели (X, Y, Z)
    /// </summary>
    internal struct GeoTiffTiePoint
    {
        /// <summary>
        /// Столбец растра
        /// </summary>
        public double I { get; set; }

        /// <summary>
        /// Строка растра
        /// </summary>
        public double J { get; set; }

        /// <summary>
        /// Третья координата растра
        /// </summary>
        public double K { get; set; }

        /// <summary>
        /// Координата X модели
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Координата Y модели
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Координата Z модели
        /// </summary>
        public double Z { get; set; }
    }
}
