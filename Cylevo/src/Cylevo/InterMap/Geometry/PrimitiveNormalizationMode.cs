namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Full is 0, so default(PrimitiveNormalizationMode) is Full.
    /// </summary>
    public enum PrimitiveNormalizationMode
    {
        Full,

        Fast,

        /// <summary>
        /// Проверка и нормализация геометрии объектов не выполняются
        /// </summary>
        Disabled,

        /// <summary>
        /// Режим чтения SHP.
        /// </summary>
        ExtendLastPoint,

        /// <summary>
        /// Значение нормализации по умолчанию 
        /// </summary>
        Default = Full
    }
}
