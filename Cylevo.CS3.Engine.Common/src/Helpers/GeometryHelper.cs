using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Класс помошник для работы с геометрическими объетками
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Привести точку из GEOPoint -> PointD из Geometry
        /// </summary>
        /// <param name="geoPoint">Точка расположенная на геоиде</param>
        /// <returns>Точка расположенная на плоскости</returns>
        public static PointD ToPointD(this Model.Common.GeoPoint geoPoint)
        {
            // Longitude becomes X and latitude becomes Y; no projection is applied.
            return new PointD(geoPoint.Longitude, geoPoint.Latitude);
        }
    }
}
