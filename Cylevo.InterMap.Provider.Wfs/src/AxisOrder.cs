namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Порядок осей системы координат в запросах WFS 1.1.0 и 2.0.0 (по определению EPSG).
    /// </summary>
    internal static class AxisOrder
    {
        /// <summary>
        /// Возвращает true, если первой идёт ось X (восток), второй - Y (север);
        /// false - для географических систем координат, у которых первой идёт широта.
        /// </summary>
        public static bool IsNormalOrder(int epsg)
        {
            return !CoordinateSystem.IsGeodetic(epsg);
        }
    }
}
