namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Порядок осей системы координат в запросах WFS 1.1.0 и 2.0.0 (по определению EPSG).
    /// </summary>
    internal static class AxisOrder
    {
        /// <summary>
        /// Возвращает true, если первой идёт ось X (восток), второй - Y (север);
        /// false - для географических систем (широта, долгота) и систем с первой осью на север или юг.
        /// </summary>
        public static bool IsNormalOrder(int epsg)
        {
            CoordinateSystem cs = CoordinateSystem.FromCode(epsg);
            return cs.Type != CoordinateSystemType.Geodetic && cs.XAxis == GeoAxis.East;
        }
    }
}
