/*
 * Finds the source objects that intersect a query geometry and returns each one with its geometry
 * cut down to that intersection. The filter is first split into smaller parts by the base class's
 * SplitPrimitive. Each part is moved into the source's coordinate system, used to fetch candidate
 * objects by extent, and intersected with those objects in parallel. Results are gathered per
 * object ID in _MapObjectItems under the shared Sync lock, which also counts how many parts each
 * object touched. When the returned sequence is enumerated, objects that touched several parts are
 * intersected again with the whole filter.
 */
using Cylevo.Diagnostics;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Logger = Cylevo.Diagnostics.Logger;

namespace Cylevo.CS3.Provider.Geo.InterMap
{
    class IntersectionSpatialQuery : SpatialQuery
    {
        /// <summary>
        /// When non-empty, the object's full geometry is stored in a semantic field of this name
        /// before the geometry is replaced by the intersection.
        /// </summary>
        public string OriginalFieldName { get; set; }

        public IEnumerable<MapObject> ProcessQuery()
        {
            Log.Debug($"Загрузка из источника {this.Source.TableName}.");
            var coord = CoordinateSystem.FromCode(CoordinateSystemCode);
            bool isGeodeticCoord = coord is GeodeticCoordinateSystem;
            // MinSplitSize is in meters, but a geodetic system has extents in degrees, so it is
            // divided by METERS_PER_DEGREE; the default 1000 becomes about 0.009.
            double minSplitSize = this.MinSplitSize;
            if (isGeodeticCoord)
                minSplitSize /= METERS_PER_DEGREE;

            List<Primitive> parts = new List<Primitive>();
            // Each intersection is then built against a small piece with few vertices; with
            // MaxSplitDepth 6 there can be up to 64 parts.
            SplitPrimitive(GeometryFilter, parts, MinVerticesToSplit, minSplitSize, MaxSplitDepth);

            if (parts.Count > 1)
            {
                Log.Debug($"Зона разбита на {parts.Count} частей.");
            }

            // Очищаем результаты от предыдущего поиска
            _MapObjectItems.Clear();

            // Количество выбранных объектов
            int numMapObjectsRetrieved = 0;

            var stopWatch = Stopwatch.StartNew();
            foreach (Primitive part in parts)
            {
                Primitive transformedPart = part;
                // Parts are in CoordinateSystemCode, but the provider is queried and intersected
                // in the source's system.
                if (this.Source.CoordSystem.Code != CoordinateSystemCode)
                {
                    transformedPart = Transform(part, CoordinateSystemCode, this.Source.CoordSystem.Code);
                }

                ICacheInfo cacheInfo = null;
                GeometryCollection features = new GeometryCollection();
                // Fetches candidates by the part's bounding box, with SemanticFilter passed
                // through, so features may still lie outside the part itself; cacheInfo starts
                // null for every part.
                DataProvider.GetObjects(features, this.Source, transformedPart.Extent, ref cacheInfo, this.SemanticFilter);

                // An object already counted in more than this many parts is skipped, since its
                // intersection is rebuilt from the whole filter at the end anyway; the check runs
                // before the increment, so the count stops at 3.
                int maxIntersectingPartsToCount = 2;
                // Отбираем объекты, пересекающиеся со слоем
                Parallel.ForEach(features.Cast<MapObject>(), mapObject =>
                {
                    // Counts every fetched feature, including skipped ones and objects fetched
                    // again for other parts; it is used only in the log line.
                    Interlocked.Increment(ref numMapObjectsRetrieved);

                    // Исключаем объекты, экстент которых не пересекается с экстентом части зоны
                    ExtentF mapObjectExtent = mapObject.Geometry.Extent;

                    if (!mapObjectExtent.IntersectsWith(transformedPart.Extent))
                        return;

                    // Получаем идентификатор объекта
                    string mapObjectId = GetMapObjectId(mapObject);

                    // Если объект уже добавлен и пересечений с ним больше maxIntersectingPartsToCount,
                    // то не тратим время на построение пересечения
                    bool mapObjectExists;
                    // This lookup only decides whether to skip; the item is added or updated in
                    // the second lock, because the intersection is built outside any lock.
                    lock (Sync)
                    {
                        MapObjectItem mapObjectItem;
                        mapObjectExists = _MapObjectItems.TryGetValue(mapObjectId, out mapObjectItem);
                        if (mapObjectExists && mapObjectItem.IntersectingPartsCount > maxIntersectingPartsToCount)
                        {
                            return;
                        }
                    }

                    // Строим пересечение объекта со входной геометрией
                    Primitive intersection = PrimitiveOp.Intersection(mapObject.Geometry, transformedPart);

                    // Если пересечения нет, выходим
                    if (intersection.IsEmpty)
                        return;

                    // Если объект не был добавлен, преобразуем геометрию
                    Primitive mapObjectGeometry;
                    // Only a first sighting needs its geometry in the query system, because for a
                    // repeat only the count changes and no geometry is stored.
                    if (mapObjectExists == false && this.CoordinateSystemCode != this.Source.CoordSystem.Code)
                    {
                        mapObjectGeometry = Transform(mapObject.Geometry, this.Source.CoordSystem.Code, CoordinateSystemCode);
                        intersection = Transform(intersection, this.Source.CoordSystem.Code, CoordinateSystemCode);
                    }
                    else
                    {
                        mapObjectGeometry = mapObject.Geometry;
                    }

                    lock (Sync)
                    {
                        MapObjectItem mapObjectItem;
                        // Checked again under the lock because another thread may have added the
                        // same ID since the first check.
                        if (_MapObjectItems.TryGetValue(mapObjectId, out mapObjectItem))
                        {
                            // Увеличиваем количество пересечений, для контроля,
                            // если пересечений больше одного, то ищем пересечение не с частью фильтровальной геометрии, а со всей
                            mapObjectItem.IntersectingPartsCount++;
                        }
                        else
                        {
                            mapObjectItem = new MapObjectItem()
                            {
                                MapObject = new MapObject(mapObjectGeometry) { Id = mapObjectId },
                                IntersectingPartsCount = 1,
                                Intersection = intersection
                            };

                            CopyAndMapSemantics(mapObject, mapObjectItem.MapObject);

                            // Each calculated field stores the delegate itself as the field's
                            // value.
                            foreach (KeyValuePair<string, Delegate> calculatedFieldMapping in CalculatedFieldMappingTable)
                                mapObjectItem.MapObject.Semantics[calculatedFieldMapping.Key] = calculatedFieldMapping.Value;
                        }

                        // MapObjectItem - структура, поэтому записываем её обратно в словарь
                        _MapObjectItems[mapObjectId] = mapObjectItem;
                    }
                });
            }

            stopWatch.Stop();

            Log.Debug(string.Format("Выбрано объектов {0} из {1} за {2} сек.",
                _MapObjectItems.Count, numMapObjectsRetrieved, stopWatch.Elapsed.TotalSeconds));

            // Преобразуем в массив MapObject
            return _MapObjectItems.Values.AsParallel().Select(item =>
            {
                // A per-part intersection covers only one part, so an object that spans several
                // parts is intersected with the whole GeometryFilter, which is in the same query
                // system as the stored geometry.
                if (item.IntersectingPartsCount > 1)
                {
                    item.Intersection = PrimitiveOp.Intersection(item.MapObject.Geometry, GeometryFilter);
                }

                if (!string.IsNullOrEmpty(OriginalFieldName))
                {
                    if (this.IsNormalizeOriginalGeometry)
                        Cylevo.InterMap.Geometry.PrimitiveOp.FullNormalize(item.MapObject.Geometry);
                    // Keeps the full geometry before the next step overwrites it; with
                    // IsNormalizeOriginalGeometry it is normalized in place first.
                    item.MapObject[OriginalFieldName] = item.MapObject.Geometry;
                }
                item.MapObject.Geometry = item.Intersection;

                // The projection is deferred and runs only when the returned sequence is
                // enumerated, and the items come back in no fixed order.
                return item.MapObject;
            });
        }


        /// <summary>
        /// Keyed by object ID and shared by the parallel workers, which touch it only under Sync;
        /// values are structs, so a changed item must be written back.
        /// </summary>
        private Dictionary<string, MapObjectItem> _MapObjectItems = new Dictionary<string, MapObjectItem>();
    }
}
