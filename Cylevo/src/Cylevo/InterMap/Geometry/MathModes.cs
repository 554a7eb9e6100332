namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Режимы координат (коды систем координат вне справочника)
    /// </summary>
    public static class MathModes
    {
        /// <summary>
        /// Условная (местная) система координат
        /// </summary>
        public const int Local = 0;
    }
}
