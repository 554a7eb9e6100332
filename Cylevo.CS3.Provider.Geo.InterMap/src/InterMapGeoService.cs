/*
 * Answers map queries by reading logical layers whose data provider, sources and field mappings
 * come from the common settings taken when the service is built. Each query method first resolves
 * an output coordinate system: the explicit code, else the filter's own code, else the default
 * calculation system when that code is 0. It then brings the filter into that system, builds one
 * spatial query per configured source and concatenates their results. Covering and Density fetch a
 * layer's objects inside a grid's extent on a worker task and burn each geometry into a zeroed
 * grid. Coordinate transforms return the input object itself when source and target codes match.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Configurations.ValueConverters;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Logger = Cylevo.Diagnostics.Logger;

namespace Cylevo.CS3.Provider.Geo.InterMap
{
    /// <summary>
    /// Сервис картографических данных на поставщиках данных InterMap. Логические слои задаются в
    /// настройках (CommonSettings.Providers.GeoProvider.Layers): поставщик данных (тип и строка
    /// инициализации) и его источники с сопоставлением полей.
    /// </summary>
    public class InterMapGeoService : IGeoService
    {
        /// <summary>
        /// Static logger shared by all instances, named after the type's full name.
        /// </summary>
        public static Logger Log = Cylevo.Diagnostics.Log.GetLogger(typeof(InterMapGeoService).FullName);

        /// <summary>
        /// Настройки, действующие при создании сервиса
        /// </summary>
        protected readonly CommonSettings _settings;

        public InterMapGeoService()
        {
            // Keeps the settings object current at construction; if CommonSettings.Instance is
            // later replaced by another object, this service still uses the one taken here.
            _settings = CommonSettings.Instance;
        }

        #region IService

        public string Name
        {
            get { return "InterMap"; }
        }

        public string Description
        {
            get { return "Картографические данные поставщиков данных InterMap"; }
        }

        #endregion

        #region IGeoService

        public PointF Transform(PointF point, int sourceCoordSystemCode, int toCoordSystemCode)
        {
            // The point is widened to double, transformed and narrowed back to float, so large
            // projected coordinates can lose precision on return.
            return Transform(new PointD(point.X, point.Y), sourceCoordSystemCode, toCoordSystemCode).ToPointF();
        }

        public PointD Transform(PointD point, int sourceCoordSystemCode, int toCoordSystemCode)
        {
            // Equal codes skip building a transform and return the same point.
            if (sourceCoordSystemCode == toCoordSystemCode)
                return point;
            // A new transform is built from the two codes on every call; nothing here caches it.
            return GeoTransform.FromCodes(sourceCoordSystemCode, toCoordSystemCode).Transform(point);
        }

        public Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int toCoordSystemCode)
        {
            // Equal codes return the same primitive instance, not a copy, so a caller that changes
            // the result also changes its input.
            if (sourceCoordSystemCode == toCoordSystemCode)
                return primitive;
            return primitive.Transform(GeoTransform.FromCodes(sourceCoordSystemCode, toCoordSystemCode));
        }

        /// <summary>
        /// Доля площади ячеек, покрытая объектами слоя (слой настроек с именем типа слоя)
        /// </summary>
        public Task<Grid> Covering(GeoLayerType layerType, SpatialMatrixProperties properties)
        {
            // Runs on a thread-pool task; Covering and Density share RasterizeLayer and differ
            // only in the builder call, which here sets the value 1 for each object.
            return Task.Run(() => RasterizeLayer(layerType, properties, (builder, geometry) => builder.SetValueInPrimitive(geometry, 1)));
        }

        /// <summary>
        /// Число объектов слоя (слой настроек с именем типа слоя), покрывающих ячейки
        /// </summary>
        public Task<Grid> Density(GeoLayerType layerType, SpatialMatrixProperties properties)
        {
            // Same pipeline as Covering, but each object adds 1, so per the summary a cell under
            // three objects counts 3.
            return Task.Run(() => RasterizeLayer(layerType, properties, (builder, geometry) => builder.AddValueInPrimitive(geometry, 1)));
        }

        /// <summary>
        /// Объединение линий слоев, проходящих не дальше tolerance от точки (в системе координат
        /// расчетов); пустая линия, если таких нет
        /// </summary>
        public Primitive UnionLines(PointF location, float tolerance, params string[] layerNames)
        {
            // The search circle is tagged with the default calculation system, so GetObjects
            // treats both input and output in that system; location and tolerance must already be
            // expressed in it.
            var searchZone = PrimitiveFactory.Circle(location, tolerance, GeometryType.Polygon);
            searchZone.CoordinateSystemCode = _settings.DefaultCS;
            // Objects from all named layers are merged and only polylines are kept, so points and
            // polygons inside the circle are dropped; an unknown layer name throws from
            // _CreateQueries.
            var lines = layerNames
                .SelectMany(layerName => GetObjects(layerName, searchZone, _settings.DefaultCS))
                .Select(mapObject => mapObject.Geometry)
                .Where(geometry => geometry.GeometryType == GeometryType.Polyline)
                .ToArray();
            // When no lines are found the union yields null, which becomes an empty polyline in
            // the default system, so this method never returns null.
            return PrimitiveOp.Union(lines) ?? new Primitive(GeometryType.Polyline, _settings.DefaultCS);
        }

        public Grid CreateGrid(SpatialMatrixProperties gridProperties)
        {
            // Dimensions are [rows = SizeY, columns = SizeX]: a grid 200 cells wide and 100 high
            // becomes double[100, 200], all zeros at first.
            return new Grid(new double[gridProperties.SizeY, gridProperties.SizeX], gridProperties.Extent, gridProperties.CoordSystemCode);
        }

        public string[] GetLayerNames()
        {
            // Names are returned in configuration order; duplicates are not removed.
            return _settings.Providers.GeoProvider.Layers.Select(layer => layer.LayerName).ToArray();
        }

        /// <summary>
        /// Объекты слоя, пересекающиеся с геометрией. Геометрия задана в своей системе координат
        /// (если она указана), объекты возвращаются в системе coordSystemCode (по умолчанию - в
        /// системе геометрии, иначе в системе координат расчетов).
        /// </summary>
        public MapObject[] GetObjects(string layerName, Primitive geometryFilter, int? coordSystemCode = null, string filter = null)
        {
            // With no explicit code and a filter code of 0, output falls back to DefaultCS; a
            // filter tagged with a nonzero code keeps that code for output.
            int outputCoordSystemCode = coordSystemCode ?? _GetCoordSystemCode(geometryFilter.CoordinateSystemCode);
            // The filter is brought into the output system here; each query later reprojects it
            // into its own source's system.
            geometryFilter = _ToCoordSystem(geometryFilter, outputCoordSystemCode);
            // ToArray reads every source before returning, so the result is not lazy.
            return _CreateQueries<ObjectsSpatialQuery>(layerName, geometryFilter, outputCoordSystemCode, filter)
                .SelectMany(query => query.ProcessQuery())
                .ToArray();
        }

        /// <summary>
        /// Объекты слоя в экстенте; пустой экстент - все объекты слоя.
        /// </summary>
        public MapObject[] GetObjects(string layerName, ExtentF extent, int? coordSystemCode = null, string filter = null)
        {
            int outputCoordSystemCode = coordSystemCode ?? _GetCoordSystemCode(extent.CoordinateSystemCode);
            // An empty extent, or one with code 0, is passed on as is; otherwise it is reprojected
            // into the output system, which every query treats as its own.
            if (!extent.IsEmpty && extent.CoordinateSystemCode != 0 && extent.CoordinateSystemCode != outputCoordSystemCode)
                extent = GeoTransform.FromCodes(extent.CoordinateSystemCode, outputCoordSystemCode).Transform(extent);
            // No geometry filter is passed, so each ObjectsSpatialQuery takes its extent branch
            // instead.
            return _CreateQueries<ObjectsSpatialQuery>(layerName, null, outputCoordSystemCode, filter)
                .SelectMany(query =>
                {
                    // The same extent is set on every source query before it runs.
                    query.Extent = extent;
                    return query.ProcessQuery();
                })
                .ToArray();
        }

        /// <summary>
        /// Объекты слоя, обрезанные по геометрии; исходная геометрия объекта сохраняется в поле
        /// originalGeometryFieldName (если оно задано).
        /// </summary>
        public IEnumerable<MapObject> GetIntersection(string layerName, Primitive geometryFilter, int? coordSystemCode = null,
            string filter = null, string originalGeometryFieldName = null)
        {
            int outputCoordSystemCode = coordSystemCode ?? _GetCoordSystemCode(geometryFilter.CoordinateSystemCode);
            geometryFilter = _ToCoordSystem(geometryFilter, outputCoordSystemCode);
            return _CreateQueries<IntersectionSpatialQuery>(layerName, geometryFilter, outputCoordSystemCode, filter)
                .SelectMany(query =>
                {
                    query.OriginalFieldName = originalGeometryFieldName;
                    // The inner ToList runs each query at once and the outer ToList runs all
                    // sources, so the returned sequence is already fully evaluated.
                    return query.ProcessQuery().ToList();
                })
                .ToList();
        }

        #endregion

        protected void WriteExceptionInTrace(Exception ex)
        {
            // ToString includes the exception type, message and stack trace.
            Trace.TraceError(ex.ToString());
        }

        private int _GetCoordSystemCode(int coordSystemCode)
        {
            // Code 0 means no system was given and maps to the default calculation system.
            return coordSystemCode != 0 ? coordSystemCode : _settings.DefaultCS;
        }

        /// <summary>
        /// Геометрия в системе координат coordSystemCode (геометрия без системы координат считается
        /// заданной в ней)
        /// </summary>
        private Primitive _ToCoordSystem(Primitive primitive, int coordSystemCode)
        {
            // A primitive with code 0 is taken as already being in the target system and is
            // returned unchanged.
            if (primitive.CoordinateSystemCode == 0)
                return primitive;
            return Transform(primitive, primitive.CoordinateSystemCode, coordSystemCode);
        }

        private Grid RasterizeLayer(GeoLayerType layerType, SpatialMatrixProperties properties, Action<GridMaskBuilder, Primitive> rasterize)
        {
            var grid = CreateGrid(properties);
            // A grid code of 0 falls back to the default system; the extent and the object fetch
            // both use the resolved code.
            int coordSystemCode = _GetCoordSystemCode(properties.CoordSystemCode);
            // The double extent of the grid is narrowed to float because ExtentF stores floats.
            var extent = new ExtentF((float)properties.Extent.XMin, (float)properties.Extent.YMin,
                (float)properties.Extent.XMax, (float)properties.Extent.YMax, coordSystemCode);
            // The layer is looked up by the enum member's name, so settings must hold a layer with
            // exactly that name or _CreateQueries throws ArgumentException.
            var mapObjects = GetObjects(layerType.ToString(), extent, coordSystemCode);

            var builder = new GridMaskBuilder();
            builder.Begin(grid);
            try
            {
                foreach (var mapObject in mapObjects)
                    rasterize(builder, mapObject.Geometry);
            }
            finally
            {
                // End runs in finally, so the builder is closed even if rasterizing a geometry
                // throws.
                builder.End();
            }
            // The grid was filled in place by the builder; cells no object touched stay 0.
            return grid;
        }

        /// <summary>
        /// Запросы к источникам логического слоя
        /// </summary>
        private IEnumerable<T> _CreateQueries<T>(string layerName, Primitive geometryFilter, int coordSystemCode, string filter)
            where T : SpatialQuery, new()
        {
            // Names are compared ordinally and case-sensitively, and the first matching layer wins
            // if the configuration repeats a name.
            var layer = _settings.Providers.GeoProvider.Layers.FirstOrDefault(l => l.LayerName == layerName);
            if (layer == null)
                throw new ArgumentException(string.Format("Слой '{0}' не описан в настройках картографического поставщика.", layerName), "layerName");
            if (layer.Type == null)
                throw new TypeLoadException(string.Format("Тип поставщика данных слоя '{0}' не распознан или не определен!", layerName));

            // The provider comes from the shared DataProviderPool rather than being constructed
            // here.
            var dataProvider = DataProviderPool.Instance.GetOrCreate(layer.Type, layer.InitString);
            var sources = dataProvider.GetSources();
            var queries = new List<T>();
            // One query per configured source, in configuration order; a source missing at the
            // provider aborts the whole call and returns no partial list.
            foreach (SourceElement sourceElement in layer.Sources)
            {
                var source = sources.FirstOrDefault(s => s.TableName == sourceElement.Name);
                if (source == null)
                    throw new ArgumentException(string.Format("Источник '{0}' слоя '{1}' не найден у поставщика данных.", sourceElement.Name, layerName), "layerName");

                // All queries share the provider, geometry filter, semantic filter and output
                // code; only the source and its mappings differ.
                var query = new T
                {
                    DataProvider = dataProvider,
                    Source = source,
                    GeometryFilter = geometryFilter,
                    SemanticFilter = filter,
                    CoordinateSystemCode = coordSystemCode
                };
                // A converter type, when set, is instantiated per query through its parameterless
                // constructor; the cast throws if the type is not a ValueConverter.
                foreach (MappingElement mapping in sourceElement.Mappings)
                    query.AddMapping(mapping.Source, mapping.Key,
                        mapping.Converter != null ? (ValueConverter)Activator.CreateInstance(mapping.Converter) : null,
                        mapping.ResultType, mapping.StringFormat);
                foreach (CalculatedFieldElement field in sourceElement.CalculatedFields)
                    query.AddCalculatedFieldMapping(field.Name, field.DelegateType, field.Type, field.Method);
                queries.Add(query);
            }
            return queries;
        }
    }
}
