namespace Cylevo.InterMap.Utilities
{
    /// <summary>
    /// Контейнер для математических процедур, которых нет в .NET Framework.
    /// </summary>
    public static class TransformHelper
    {
        /// <summary>
        /// The translation (prependDX, prependDY) is applied before the linear part. It is mapped
        /// through the 2×2 matrix and then added to (dx, dy).
        /// </summary>
        public static void PrependTranslation(double m11, double m12, double m21, double m22, ref double dx, ref double dy,
            double prependDX, double prependDY)
        {
            double x = prependDX*m11 + prependDY*m21;
            double y = prependDX*m12 + prependDY*m22;
            dx += x;
            dy += y;
        }
    }
}
