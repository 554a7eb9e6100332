namespace Cylevo.InterMap
{
    /// <summary>
    /// Метод преобразования датумов (в файле DatumTransform.dat хранится одним байтом)
    /// </summary>
    public enum DatumTransformType : byte
    {
        /// <summary>
        /// Смещение центра (3 параметра)
        /// </summary>
        GeocentricTranslation = 0,

        /// <summary>
        /// Преобразование вектора положения (7 параметров)
        /// </summary>
        PositionVector = 1,

        /// <summary>
        /// Преобразование поворота базиса (7 параметров)
        /// </summary>
        CoordinateFrame = 2
    }
}
