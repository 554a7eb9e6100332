/*
 * Enumerates geometry kinds stored in one byte, with a TypeConverter attached for string
 * conversion. Point, Polyline and Polygon take the OGC codes 1, 2 and 3. The alias members share
 * these values, so parsing any alias gives the same value. Enum.ToString on a shared value may
 * return any of its equal names.
 */
using System.ComponentModel;

namespace Cylevo.InterMap.Geometry
{
    [TypeConverter(typeof(GeometryTypeConverter))]
    public enum GeometryType : byte
    {
        None = 0,
        Point = (byte) OgcGeometryType.Point,
        Polyline = (byte) OgcGeometryType.LineString,
        Polygon = (byte) OgcGeometryType.Polygon,
        /// <summary>
        /// Grid is 4 and Raster 5, counted on from Polygon = 3; they reuse the OGC numbers of
        /// MultiPoint and MultiLineString.
        /// </summary>
        Grid,
        Raster,
        Complex = 100,

        // Names the callers use for the same types.
        NullType = None,
        Undefined = None,
        Unknown = None,
        GeometryUnknown = None,
        Invalid = None,
        POINT = Point,
        GeometryPoint = Point,
        Line = Polyline,
        LineString = Polyline,
        /// <summary>
        /// Multi-part names take the single-part value, so this enum cannot tell a MultiLineString
        /// from a LineString.
        /// </summary>
        MultiLine = Polyline,
        MultiLineString = Polyline,
        MultiPolyline = Polyline,
        GeoPath = Polyline,
        GeoMultiLine = Polyline,
        GeometryPolyline = Polyline,
        POLYLINE = Polyline,
        Area = Polygon,
        Region = Polygon,
        GeoRegion = Polygon,
        Surface = Polygon,
        Contour = Polygon,
        MultiPolygon = Polygon,
        Multipolygon = Polygon,
        GeometryPolygon = Polygon,
        POLYGON = Polygon,
        Multi = Complex,
        GeometryGroup = Complex,

        /// <summary>
        /// Рамка карты (не геометрия объекта).
        /// </summary>
        MapFrame = 101,
    }
}
