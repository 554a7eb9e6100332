/*
 * Selects a source's objects without clipping. It picks a bounding box in the source's coordinate
 * system, lets the provider read the objects in that box, keeps only true intersections when a
 * geometry filter exists, and returns new objects reprojected into the query's system with mapped
 * semantics and calculated fields.
 */
using Cylevo.Diagnostics;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Provider.Geo.InterMap
{
    /// <summary>
    /// Выборка объектов источника без обрезки: объекты, пересекающиеся с геометрией-фильтром,
    /// либо (без геометрии-фильтра) попадающие в экстент.
    /// </summary>
    class ObjectsSpatialQuery : SpatialQuery
    {
        /// <summary>
        /// Экстент выборки в системе координат запроса, когда геометрия-фильтр не задана;
        /// пустой экстент - все объекты источника
        /// </summary>
        public ExtentF Extent { get; set; }

        public IEnumerable<MapObject> ProcessQuery()
        {
            Primitive transformedFilter = null;
            ExtentF box;
            // Box choice: the reprojected filter's extent; else the whole source extent when
            // Extent is empty; else Extent, reprojected only when the systems differ.
            if (GeometryFilter != null)
            {
                transformedFilter = Transform(GeometryFilter, CoordinateSystemCode, this.Source.CoordSystem.Code);
                box = transformedFilter.Extent;
            }
            else if (Extent.IsEmpty)
            {
                box = DataProvider.GetExtent(this.Source);
            }
            else if (this.Source.CoordSystem.Code != CoordinateSystemCode)
            {
                box = GeoTransform.FromCodes(CoordinateSystemCode, this.Source.CoordSystem.Code).Transform(Extent);
            }
            else
            {
                box = Extent;
            }

            ICacheInfo cacheInfo = null;
            GeometryCollection features = new GeometryCollection();
            DataProvider.GetObjects(features, this.Source, box, ref cacheInfo, this.SemanticFilter);

            var result = new List<MapObject>();
            foreach (MapObject mapObject in features.Cast<MapObject>())
            {
                // Поставщик отбирает объекты по экстенту, пересечение с геометрией проверяем сами
                if (transformedFilter != null && !PrimitiveOp.CheckForOverlay(transformedFilter, mapObject.Geometry, OverlayType.Intersects))
                    continue;

                // Each result is a new object whose geometry is moved back into the query's system
                // and whose id is taken from the source object.
                var item = new MapObject(Transform(mapObject.Geometry, this.Source.CoordSystem.Code, CoordinateSystemCode)) { Id = GetMapObjectId(mapObject) };
                CopyAndMapSemantics(mapObject, item);
                // The delegate itself is stored under its field name, not a computed value, and it
                // replaces any mapped value with the same key.
                foreach (KeyValuePair<string, System.Delegate> calculatedFieldMapping in CalculatedFieldMappingTable)
                    item.Semantics[calculatedFieldMapping.Key] = calculatedFieldMapping.Value;
                result.Add(item);
            }

            // Logs how many objects survived the intersection check out of those the provider
            // returned for the box.
            Log.Debug($"Из источника {this.Source.TableName} выбрано объектов {result.Count} из {features.Count}.");
            return result;
        }
    }
}
