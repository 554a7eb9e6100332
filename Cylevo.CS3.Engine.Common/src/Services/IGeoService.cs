/*
 * Declares two contracts for geographic data. IGeoService, a named IService, converts points and
 * primitives between coordinate systems identified by integer codes. It also builds grids from
 * SpatialMatrixProperties, including asynchronous covering and density grids for a GeoLayerType.
 * It queries map objects by layer name, with a geometry or extent filter and an optional filter
 * string. IPopulationProvider returns total population, per-object populations and average density
 * for a source or layer limited by a WKT geometry in a given coordinate system.
 */
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;


namespace Cylevo.CS3.Engine.Common.Services
{
    public interface IGeoService : IService
    {
        PointF Transform(PointF point, int sourceCoordSystemCode, int toCoordSystemCode);
        PointD Transform(PointD point, int sourceCoordSystemCode, int toCoordSystemCode);
        Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int toCoordSystemCode);

        Task<Grid> Covering(GeoLayerType layerType, SpatialMatrixProperties properties);

        Task<Grid> Density(GeoLayerType layerType, SpatialMatrixProperties properties);

        Primitive UnionLines(PointF location, float tolerance, params string[] layerNames);

        Grid CreateGrid(SpatialMatrixProperties gridProperties);

        string[] GetLayerNames();

        MapObject[] GetObjects(string layerName, Primitive geometryFilter, int? coordSystemCode = null, string filter = null);

        MapObject[] GetObjects(string layerName, ExtentF extent, int? coordSystemCode = null, string filter = null);

        IEnumerable<MapObject> GetIntersection(string layerName, Primitive geometryFilter, int? coordSystemCode = null,
            string filter = null, string originalGeometryFieldName = null);
    }


    public interface IPopulationProvider
    {
        int GetPopulationBySpatialFilter(string sourceName, string wkt, int coordSystemCode, string filter = null);
        KeyValuePair<string, int>[] GetPopulationForObjectsBySpatialFilter(string sourceName, string wkt, int coordSystemCode, string filter = null);
        double GetAverageDensityBySpatialFilter(string layerName, string wkt, int coordSystemCode, string filter = null);
    }
}
