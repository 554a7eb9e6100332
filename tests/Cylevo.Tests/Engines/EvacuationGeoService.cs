using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Картографический сервис только для тестов (аварии на АЭС, эвакуация, остывание зданий):
    /// слои из объектов в памяти. Слои общие для всех экземпляров, потому что расчёт пострадавших
    /// создаёт свой экземпляр по типу из настроек (geoProvider).
    /// </summary>
    public class EvacuationGeoService : IGeoService
    {
        public static readonly Dictionary<string, List<MapObject>> Layers = new Dictionary<string, List<MapObject>>();

        public string Name => "Test";

        public string Description => "Test";

        public static void Add(string layerName, Primitive geometry, params object[] fieldsAndValues)
        {
            var mapObject = new MapObject(geometry, new MapObjectSemantics());
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                mapObject.Semantics[(string)fieldsAndValues[i]] = fieldsAndValues[i + 1];
            if (!Layers.ContainsKey(layerName))
                Layers.Add(layerName, new List<MapObject>());
            Layers[layerName].Add(mapObject);
        }

        private static IEnumerable<MapObject> Layer(string layerName) =>
            layerName != null && Layers.ContainsKey(layerName) ? Layers[layerName] : Enumerable.Empty<MapObject>();

        public MapObject[] GetObjects(string layerName, Primitive geometryFilter, int? coordSystemCode = null, string filter = null) =>
            Layer(layerName).Where(o => PrimitiveOp.CheckForOverlay(o.Geometry, geometryFilter, OverlayType.Intersect)).ToArray();

        // Пустой экстент - все объекты слоя (фильтры не нужны тестам).
        public MapObject[] GetObjects(string layerName, ExtentF extent, int? coordSystemCode = null, string filter = null) =>
            Layer(layerName).ToArray();

        public IEnumerable<MapObject> GetIntersection(string layerName, Primitive geometryFilter, int? coordSystemCode = null, string filter = null, string originalGeometryFieldName = null) =>
            Layer(layerName)
                .Where(o => PrimitiveOp.CheckForOverlay(o.Geometry, geometryFilter, OverlayType.Intersect))
                .Select(o =>
                {
                    var clipped = new MapObject(PrimitiveOp.Intersection(o.Geometry, geometryFilter), o.Semantics.Clone());
                    clipped.Semantics[originalGeometryFieldName ?? "OriginalGeometry"] = o.Geometry;
                    return clipped;
                })
                .ToArray();

        public PointF Transform(PointF point, int sourceCoordSystemCode, int toCoordSystemCode) =>
            Transform(new PointD(point.X, point.Y), sourceCoordSystemCode, toCoordSystemCode).ToPointF();

        public PointD Transform(PointD point, int sourceCoordSystemCode, int toCoordSystemCode) =>
            sourceCoordSystemCode == toCoordSystemCode ? point : GeoTransform.FromCodes(sourceCoordSystemCode, toCoordSystemCode).Transform(point);

        public Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int toCoordSystemCode) =>
            sourceCoordSystemCode == toCoordSystemCode ? primitive : primitive.Transform(GeoTransform.FromCodes(sourceCoordSystemCode, toCoordSystemCode));

        public Task<Grid> Covering(GeoLayerType layerType, SpatialMatrixProperties properties) => throw new NotSupportedException();

        public Task<Grid> Density(GeoLayerType layerType, SpatialMatrixProperties properties) => throw new NotSupportedException();

        public Primitive UnionLines(PointF location, float tolerance, params string[] layerNames) => throw new NotSupportedException();

        public Grid CreateGrid(SpatialMatrixProperties gridProperties) => throw new NotSupportedException();

        public string[] GetLayerNames() => Layers.Keys.ToArray();
    }
}
