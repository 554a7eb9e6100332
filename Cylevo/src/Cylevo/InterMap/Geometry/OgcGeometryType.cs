/*
 * Lists the OGC geometry codes 0 to 7 in standard order; GeometryType casts three of them.
 */
namespace Cylevo.InterMap.Geometry
{
    internal enum OgcGeometryType
    {
        None = 0,
        Point,
        LineString,
        Polygon,
        MultiPoint,
        MultiLineString,
        MultiPolygon,
        GeometryCollection,
    }
}
