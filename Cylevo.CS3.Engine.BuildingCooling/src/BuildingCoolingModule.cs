/*
 * Estimates how long each listed building takes to cool at the given outdoor temperature, then
 * plans evacuation of its residents to reception points and builds the list of affected objects.
 * Calculate first resolves each building against the configured buildings layer, either by nearest
 * object to its coordinates or by identifier. It fills missing characteristics from that layer or
 * from the input defaults and computes CoolingTime. Three shared collections carry the results
 * forward: evacuees tagged with cooling seconds, buildings absent from the layer, and building
 * outlines. The routing stage and then the affected-object stage read these collections, and
 * AddAffectedObject groups the absent buildings under the settlement that contains them.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Evacuation;
using Cylevo.CS3.Model.BuildingCooling;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace Cylevo.CS3.Engine.BuildingCooling
{
  /// <summary>
  /// Keeps no state between calls; every intermediate collection is local to Calculate, and
  /// configuration is read from CommonSettings.Instance on each use.
  /// </summary>
  public class BuildingCoolingModule
  {
    /// <summary>
    /// EPSG code of the WGS 84 geographic system, the system of the input latitude and longitude
    /// and of the output route WKT.
    /// </summary>
    private const int WGS_84 = 4326;
    /// <summary>
    /// Semantic field in which GetIntersection is asked to keep the settlement's untrimmed
    /// geometry, read back in AddAffectedObject to compute the covered share of area.
    /// </summary>
    private const string FULL_GEOMETRY_FIELD_NAME = "OriginalGeometry";
    /// <summary>
    /// Name of the virtual reception point that takes everyone left without a route; such entries
    /// carry Guid.Empty as id, distance 0 and an empty WKT.
    /// </summary>
    private const string VIRTUAL_PVR_NAME = "Население без эвакуации";

    /// <summary>
    /// Mutates the input buildings (Id, coefficients, Population, Material, BuildingType,
    /// CoolingTime) and returns that same list inside the result, together with routes and affected
    /// objects.
    /// </summary>
    public BuildingCoolingResult Calculate(BuildingCoolingInputData inputData, IGeoService geoProvider)
    {
      if (inputData.FreezHouses == null)
        throw new NullReferenceException("Не задан список домов!");

      // The temperature range applies only to the non-HMAO calculator; with the HMAO method any
      // temperature passes through.
      if (CommonSettings.Instance.TaskSettings.BuildingCoolingTask.CalculationMethod != "HMAO")
      {
        // Accepted range is -30 < T <= 0: T = 0 passes, T = -30 or T = 1 throws.
        if (inputData.Temperature > 0 || inputData.Temperature <= -30)
          throw new ArgumentOutOfRangeException("Temperature", "Расчет времени остывания зданий приозводится при температуре окружающего воздуха от 0 до -30 °C");
      }

      List<FreezeHouse> buildings = inputData.FreezHouses;

      // Each item pairs an evacuee with its building's cooling time in seconds, used later to
      // route the fastest-cooling buildings first.
      var evacueeObjects = new BlockingCollection<Tuple<EvacueeObject, double>>();
      // Holds only buildings given by coordinates that matched nothing in the buildings layer,
      // with their point in DefaultCS.
      var affectedObjects = new BlockingCollection<Tuple<AffectedObject, Primitive>>();
      // Polygons whose union becomes the search area for affected objects.
      var buildingGeometry = new BlockingCollection<Primitive>();

      // With a degree of 1 the buildings are handled one after another, although the
      // BlockingCollections would also accept concurrent adds.
      int maxParallelism =  1;
      Parallel.ForEach(buildings, new ParallelOptions { MaxDegreeOfParallelism = maxParallelism }, building =>
      {
        MapObject buildingSource;

        EvacueeObject evacueeObject = null;

        #region Фрагмент кода для коттеджных поседков, в которых дом не будет найден в слое зданий
        // Buildings with both coordinates are matched spatially; all others fall to the identifier
        // lookup below.
        if (building.Longitude != null && building.Latitude != null)
        {
          var worldCoords = PrimitiveFactory.Point((float)(building.Longitude ?? 0),
                                                   (float)(building.Latitude ?? 0));
          // Input coordinates are in WGS 84 and are converted into the working system, since the
          // layer query and distances below use DefaultCS.
          var coords = geoProvider.Transform(worldCoords, WGS_84, CommonSettings.Instance.DefaultCS);

          // Searches a circle of radius SearchBuildingTolerance around the point and keeps the
          // object closest to it; with no candidates FirstOrDefault gives null, so buildingSource
          // is null.
          buildingSource = geoProvider.GetObjects(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName,
                                                  PrimitiveFactory.Circle(coords[0][0],
                                                                          (float)CommonSettings.Instance.TaskSettings.BuildingCoolingTask.SearchBuildingTolerance /*tolerance*/,
                                                                          GeometryType.Polygon),
                                                  CommonSettings.Instance.DefaultCS)
                                      .Select(obj =>
                                      {
                                        var distance = (float)PrimitiveOp.GetDistance(out _, coords[0][0], obj.Geometry);
                                        return new { building = obj, distance };
                                      })
                                      .OrderBy(obj => obj.distance)
                                      .FirstOrDefault()
                                      ?.building;

          // When the nearest-object search found nothing, the id becomes coordinate text; for
          // latitude 61.25 and longitude 73.4 it is "61.25000°;73.40000°".
          if (string.IsNullOrEmpty(building.Id))
            building.Id = buildingSource?.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.IdFieldName, string.Empty) ??
                          $"{building.Latitude:0.00000}°;{building.Longitude:0.00000}°";

          if (buildingSource == null)
          {
            Trace.TraceWarning($"В слое '{CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName}' " +
                               $"объекта с координатами {building.Latitude:0.00000}°;{building.Longitude:0.00000}°  не найдено.");

            // The point itself stands in as the evacuee geometry, so such a building can still be
            // routed and later matched by Name == Id.
            evacueeObject = new EvacueeObject
            {
              Geometry = coords,
              Name = building.Id ?? $"{building.Latitude:0.00000}°;{building.Longitude:0.00000}°",
              NumEvacuees = building.Population ?? 0
            };

            // Area share 1.0 counts the whole object as affected; this record is only used when
            // IncludeBuildingsOutsideBuildingLayer is set.
            var affectedObject = new AffectedAddressObject
            {
              Address = $"{building.Latitude:0.00000}°;{building.Longitude:0.00000}°",
              Name = building.Id ?? $"{building.Latitude:0.00000}°;{building.Longitude:0.00000}°",
              Id = building.Id,
              AffectedArea = 1.0,
              PopulationInAccidentZone = building.Population,
              Type = AddressObjectType.OtherObject,
              ObjectType = string.Empty
            };
            affectedObjects.Add(new Tuple<AffectedObject, Primitive>(affectedObject, coords));
          }
        }
        #endregion
        else
        {
          // Single quotes in the id are doubled for the filter literal, so O'Neil becomes
          // 'O''Neil'.
          string filter = $"{CommonSettings.Instance.TaskSettings.BuildingCoolingTask.IdFieldName}='{building.Id?.Replace("'", "''")}'";
          // SingleOrDefault gives null for no match and throws if the filter matches more than one
          // object.
          buildingSource = geoProvider.GetObjects(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName,
                                                  default(ExtentF),
                                                  CommonSettings.Instance.DefaultCS,
                                                  filter)
                                      .SingleOrDefault();

          // An identifier with no match gets only a warning; such a building produces no evacuee
          // and no geometry, but is still timed and listed.
          if (buildingSource == null)
            Trace.TraceWarning($"В слое '{CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName}' " +
                               $"объекта с идентификатором {building.Id} не найдено.");
        }


        // Without layer data, missing values come from the defaults in the input.
        if (buildingSource == null)
        {
          if (building.AccumulationCoefficient == null)
            building.AccumulationCoefficient = inputData.AccumulationCoefficient;

          if (building.MinTemperature == null)
            building.MinTemperature = inputData.MinCoolingTemperature;
        }
        else
        {
          Trace.WriteLine($"Обновляем характеристики объекта {building.Id} из статических данных.");

          // The HMAO calculator needs a wall material, the other calculator an accumulation
          // coefficient, so only the matching one is filled from the layer.
          if (CommonSettings.Instance.TaskSettings.BuildingCoolingTask.CalculationMethod == "HMAO")
          {
            if (String.IsNullOrEmpty(building.Material))
            {
              // Material is read through the configured field mapping, and GetValue converts the
              // raw value into the material text.
              var value = buildingSource.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.Material.SourceFieldMapping);
              try
              {
                if (value != null)
                {
                  building.Material = (string) CommonSettings.Instance.TaskSettings.BuildingCoolingTask.Material.GetValue(value);
                }
                else
                {
                  // A missing or null source value falls back to OtherNaterial.
                  building.Material = Model.BuildingCooling.Material.OtherNaterial.ToString();
                  Trace.TraceInformation($"Поле с наименованием " +
                                       $"{CommonSettings.Instance.TaskSettings.BuildingCoolingTask.Material.SourceFieldMapping} " +
                                       $"не найдено либо значение не задано. " +
                                       $"Используем значение по умолчанию {Model.BuildingCooling.Material.OtherNaterial}.");
                }
              }
              catch (Exception e)
              {
                // On a conversion error the material stays as it was (empty) and processing
                // continues with the next step.
                Trace.TraceError("Не удалось конвертировать материал стен. Проверьте настройки задачи в конфигурационном файле. " + e.Message);
                // Оставляется поведение по умолчанию
              }
            }
          }
          else
          {
            // Coefficient priority: value already on the building, then the layer field, then the
            // input default.
            if (building.AccumulationCoefficient == null)
              building.AccumulationCoefficient = buildingSource.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.AccumulationCoefficientFieldName) ??
                                                  inputData.AccumulationCoefficient;
          }

          // Same priority for the minimum temperature: the building's value, the layer field, then
          // the input default.
          if (building.MinTemperature == null)
            building.MinTemperature = buildingSource.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.MinTemperatureFieldName) ??
                                      inputData.MinCoolingTemperature;

          // Population may stay null; the evacuee then counts 0 people and is later dropped from
          // routing.
          if (building.Population == null)
            building.Population = buildingSource.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.PopulationFieldName);

          // Building type has no default; if it is missing or fails to convert it stays empty and
          // only a log entry records it.
          if (String.IsNullOrEmpty(building.BuildingType))
          {
            var value = buildingSource.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingType.SourceFieldMapping);
            try
            {
              if (value != null)
              {
                building.BuildingType = (string)CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingType.GetValue(value);
              }
              else
              {
                Trace.TraceWarning("Значение типа здания в статических данных не найдено.");
              }
            }
            catch (Exception e)
            {
              Trace.TraceError("Произошла ошибка про получении типа здания. Проверьте настройки задачи в конфигурационном файле. " + e.Message);
              // Он остается пустым
            }
          }

          geoProvider.Transform(buildingSource.Geometry, CommonSettings.Instance.DefaultCS, WGS_84);

          // Name is the building id because routes are later matched back to buildings by
          // Source.Name == Id.
          evacueeObject = new EvacueeObject
          {
            Geometry = buildingSource.Geometry,
            Name = building.Id,
            NumEvacuees = building.Population ?? 0
          };

          // Polygons go to the union as they are; other geometry types are replaced by a circle of
          // tolerance radius around their centre.
          if (buildingSource.Geometry.GeometryType == GeometryType.Polygon)
          {
            buildingGeometry.Add(buildingSource.Geometry);
          }
          else
          {
            try
            {
              var circle = PrimitiveFactory.Circle(PrimitiveOp.GetCenter(buildingSource.Geometry),
                                                   (float)CommonSettings.Instance.TaskSettings.BuildingCoolingTask.SearchBuildingTolerance,
                                                   GeometryType.Polygon);
              buildingGeometry.Add(circle);
            }
            catch (Exception e)
            {
              // If no circle can be built the building is simply left out of the affected-area
              // union.
              Trace.TraceError($"{e.Message} {e.StackTrace}");
            }
          }
        }

        // Both branches write the result into the building itself, which later orders the
        // buildings and gives the minimum liquidation time.
        if (CommonSettings.Instance.TaskSettings.BuildingCoolingTask.CalculationMethod == "HMAO")
        {
          BuildingCoolingHMAOCalculator calculator = new BuildingCoolingHMAOCalculator();
          building.CoolingTime = calculator.Calculate(building, inputData.Temperature);
        }
        else
        {
          BuildingCoolingCalculator calculator = new BuildingCoolingCalculator();
          building.CoolingTime = calculator.Calculate(building, inputData.Temperature);
        }

        // Buildings matched by identifier with no layer object have no evacuee and are not routed.
        if (evacueeObject != null)
          evacueeObjects.Add(new Tuple<EvacueeObject, double>(evacueeObject, building.CoolingTime.TotalSeconds));

      });

      List<PVRDistribution> pvrDistributions = new();
      using (var logger = new StageLogger("Определение маршрутов до ПВР"))
      {
        // Получим все ПВР
        // и уберем ПВР внутри зданий
        List<EvacuationPoint> evacuationPoints = geoProvider.GetObjects(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.PvrLayerName,
                                                                        default(ExtentF),
                                                                        CommonSettings.Instance.DefaultCS)
                                                            .Select(mo => new
                                                            {
                                                              Center = PrimitiveOp.GetCenter(mo.Geometry),
                                                              MapObject = mo
                                                            })
                                                            .Where(o => !evacueeObjects.Any(evacueeObject =>
                                                                                            {
                                                                                              var bufferEvacueGeometry =
                                                                                                o.MapObject.Geometry
                                                                                                  .GeometryType ==
                                                                                                GeometryType.Point
                                                                                                  ? PrimitiveOp
                                                                                                    .Buffer(
                                                                                                      o.MapObject
                                                                                                        .Geometry,
                                                                                                      (float)CommonSettings
                                                                                                        .Instance
                                                                                                        .TaskSettings
                                                                                                        .BuildingCoolingTask
                                                                                                        .SearchBuildingTolerance,
                                                                                                      18)
                                                                                                  : o.MapObject.Geometry;
                                                                                              return !PrimitiveOp
                                                                                                .Intersection(
                                                                                                  evacueeObject.Item1
                                                                                                    .Geometry,
                                                                                                  bufferEvacueGeometry)
                                                                                                .IsEmpty;
                                                                                            }))
                                                            .Select(o =>
                                                            {
                                                              // Missing semantics fall back to capacity 150 and
                                                              // placeholder name and id texts; Point is the
                                                              // feature centre in DefaultCS.
                                                              var ep = new EvacuationPoint
                                                              {
                                                                Point = new PointD(o.Center.X, o.Center.Y),
                                                                Capacity = o.MapObject.Semantics.TryGetValue(
                                                                  CommonSettings.Instance.TaskSettings
                                                                    .BuildingCoolingTask
                                                                    .CapacityPVRFieldName, 150),
                                                                Name = o.MapObject.Semantics.TryGetValue("NAME",
                                                                  "<наименование не задано>"),
                                                                Id = o.MapObject.Semantics.TryGetValue(
                                                                  CommonSettings.Instance.TaskSettings
                                                                    .BuildingCoolingTask
                                                                    .IdPVRFieldName, "<идентификатор не задан>")
                                                              };

                                                              return ep;
                                                            })
                                                            .ToList();

        Trace.WriteLine(
          $"Количество эвакуируемых объектов:{evacueeObjects.Count(o => o.Item1.NumEvacuees > 0)}.");
        Trace.WriteLine($"Количество ПВР:{evacuationPoints.Count(o => o.Capacity > 0)}.");

        // Routing order is ascending cooling time, then descending population, and zero-population
        // evacuees are removed: with A (3 h, 10), B (3 h, 40) and C (2 h, 5) the order is C, B, A.
        // The flood zone is an empty polygon.
        FreshetEvacuationInputData evacuationInputData = new()
        {
          EvacueeObjects = evacueeObjects.OrderBy(o => o.Item2)
                                         .ThenByDescending(o => o.Item1.NumEvacuees)
                                         .Select(o => o.Item1)
                                         .Where(o => o.NumEvacuees > 0)
                                         .ToList(),
          FloodZone = new Primitive(GeometryType.Polygon, 0),
          EvacuationPoints = evacuationPoints
        };

        // Routing runs only when there is at least one evacuee and at least one reception point;
        // otherwise pvrDistributions stays empty.
        if (!evacuationInputData.EvacueeObjects.Any())
        {
          Trace.TraceWarning("Не найдено ни одного объекта с ненулевой численностью, который необходимо эвакуировать.");
        }
        else if (!evacuationInputData.EvacuationPoints.Any())
        {
          Trace.TraceWarning("Не найдено ни одного ПВР с вместимостью больше 0.");
        }
        else
        {
          FreshetEvacuationResult referenceRoutes;

          // A configured roads layer switches to the road-aware calculator; otherwise the basic
          // calculator is used without road data.
          if (!string.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.RoadsLayerName))
          {
            Trace.WriteLine("Определение маршрутов учитывает сеть дорог.");

            // The roads layer is looked up among the provider's configured layers by exact name to
            // build a cache key.
            var layerElement = CommonSettings.Instance.Providers.GeoProvider.Layers.SingleOrDefault(p =>
                                 string.Equals(p.LayerName, CommonSettings.Instance.TaskSettings.BuildingCoolingTask.RoadsLayerName));
            var roadSources = string.Join(";", layerElement.Sources.Select(s => s.Name));
            // Key is the layer init string, a backslash, then the source names joined by ";", so a
            // change of sources gives a new key.
            string sourceCacheKey = layerElement.InitString + @"\" + roadSources;
            // MemoryCache.Default is shared by the whole process, so road geometries loaded once
            // are reused by later calls.
            ObjectCache memoryCache = MemoryCache.Default;
            List<Primitive> roadGeometries = new List<Primitive>();
            if (memoryCache.Contains(sourceCacheKey))
            {
              roadGeometries = memoryCache[sourceCacheKey] as List<Primitive>;
            }
            else
            {
              roadGeometries = geoProvider.GetObjects(CommonSettings.Instance.TaskSettings.BuildingCoolingTask.RoadsLayerName,
                                                      default(ExtentF),
                                                      CommonSettings.Instance.DefaultCS)
                                           .Select(r => r.Geometry).ToList();
              if (roadGeometries.Any())
              {
                // Only non-empty road lists are cached, so an empty layer is queried again on
                // every call; a default CacheItemPolicy sets no expiry.
                memoryCache.Add(sourceCacheKey, roadGeometries, new CacheItemPolicy());
              }
            }

            // RepeatByRest is the placement strategy handed to the road-aware calculator.
            var fec = new FreshetEvacuationCalculatorEx
            {
              EvacueesPlacementStrategy = EvacueesPlacementStrategy.RepeatByRest
            };
            evacuationInputData.Roads = roadGeometries;
            referenceRoutes = fec.Calculate(evacuationInputData);
          }
          else
          {
            referenceRoutes = new FreshetEvacuationCalculator().Calculate(evacuationInputData);
          }

          Trace.TraceInformation("Маршруты до ПВР построены.");

          Trace.TraceInformation("Формируем список маршрутов до ПВР по зданиям.");
          // Buildings are listed in ascending cooling time, including those never routed.
          foreach (var building in buildings.OrderBy(o => o.CoolingTime))
          {
            // Deferred query, evaluated again by Any, Select and Sum below.
            var referenceRoute = referenceRoutes.Routes.Where(r => r.Source.Name == building.Id);
            PVRDistribution pvrDistribution = new()
            {
              House = building,
              PVRRoutes = new List<PVRRoute>()
            };
            if (referenceRoute.Any())
            {
              pvrDistribution.PVRRoutes.AddRange(referenceRoute.Select(o =>
              {
                Primitive wholeRoute = null;
                // A geometry is built only when both road and off-road parts exist; otherwise
                // RouteWkt stays null.
                if (o.RoadPart != null && o.OffroadPart != null) 
                {
                  var mapRoute = PrimitiveFactory.MultiLineString(new PointD[][] { o.RoadPart });
                  var offRoute = PrimitiveFactory.MultiLineString(new PointD[][] { o.OffroadPart });
                  wholeRoute = PrimitiveOp.Union(mapRoute, offRoute);
                  // The joined route is returned in WGS 84, so the WKT is in geographic
                  // coordinates.
                  wholeRoute = geoProvider.Transform(wholeRoute, CommonSettings.Instance.DefaultCS, WGS_84);
                }
                  
                return new PVRRoute
                {

                  PVRName = o.Target.Name,
                  PVRId = o.Target.Id,
                  Distance = o.OffroadDistance + o.RoadDistance,
                  NumPeople = o.NumPeople,
                  RouteWkt = wholeRoute?.ToWkt()
                };
              }));

              // The remainder goes to the virtual point: with population 120 and 100 people
              // routed, an entry with 20 people is added.
              int referenceValue = referenceRoute.Sum(r => r.NumPeople);
              if (building.Population != null)
              {
                if (building.Population != referenceValue)
                {
                  Trace.TraceInformation($"Население из здания c идентификатором {building.Id} распределено не полностью." +
                                         $"В здании {building.Population} чел," +
                                         $" распределено - {referenceValue} чел");
                  pvrDistribution.PVRRoutes.Add(new PVRRoute
                  {
                    PVRName = VIRTUAL_PVR_NAME,
                    PVRId = Guid.Empty.ToString(),
                    Distance = 0,
                    NumPeople = building.Population.Value - referenceValue,
                    RouteWkt = string.Empty
                  });
                }
              }
            }
            else
            {
              // With no routes the whole known population goes to the virtual point; a building
              // with unknown population is left out of the distribution list.
              if (building.Population != null) {
                Trace.TraceInformation($"Население из здания c идентификатором {building.Id} не распределено в ПВР.");
                pvrDistribution.PVRRoutes.Add(new PVRRoute
                {
                  PVRName = VIRTUAL_PVR_NAME,
                  PVRId = Guid.Empty.ToString(),
                  Distance = 0,
                  NumPeople = building.Population.Value,
                  RouteWkt = string.Empty
                });
              }
              else
              {
                Trace.TraceInformation($"В здании c идентификатором {building.Id} не задано население.");
                continue;
              }                       
            }
            pvrDistributions.Add(pvrDistribution);
          }

          Trace.TraceInformation("Список маршрутов сформирован.");
        }
        
      }

      using (var logger = new StageLogger("Определение пострадавших"))
      {
        // Two passes over the same buildings layer, the first also bound to the settlement layer;
        // both callbacks replace a layer population that differs from the building's input
        // population, matching records to buildings by Id.
        List<AffectedObject> affectedAreas = new AffectedObjectCalculator
        {
          AffectedObjectCalculatorProperties = new List<AffectedObjectCalculatorProperties> 
          {
            new AffectedObjectCalculatorProperties
            {
              SettlementLayerName = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.SettlementLayerName,
              BuildingsLayerName = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName,
              UpdateAffectedObject = (mapObject, affectedObject) =>
              {
                if (affectedObject is AffectedAddressObject affectedAddressObject)
                {
                  var building = buildings.FirstOrDefault(house => house.Id == affectedObject.Id);
                  if (building != null)
                  {
                    // A null population on either side also counts as a mismatch, so the input
                    // value, even null, overwrites the layer value.
                    if (affectedAddressObject.PopulationInAccidentZone != building.Population)
                    {
                      Trace.TraceWarning($"В охлаждаемом здании ID={building.Id} ({affectedAddressObject.Address})" +
                                          $" количество переданных данных " +
                                          $"о численности ({building.Population} чел.) не совпадает" +
                                          $" с данными из слоя ({affectedAddressObject.PopulationInAccidentZone.GetValueOrDefault()} чел.)");
                      affectedAddressObject.PopulationInAccidentZone = building.Population;
                    }
                  }

                }
                return affectedObject;
              }
            },
            new AffectedObjectCalculatorProperties
            {
              BuildingsLayerName = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.BuildingsLayerName,
              UpdateAffectedObject = (mapObject, affectedObject) => 
              {
                if (affectedObject is AffectedAddressObject affectedAddressObject)
                {
                  var building = buildings.FirstOrDefault(house => house.Id == affectedObject.Id);
                  if (building != null)
                  {
                    if (affectedAddressObject.PopulationInAccidentZone != building.Population)
                    {
                      Trace.TraceWarning($"В охлаждаемом здании ID={building.Id} ({affectedAddressObject.Address})" +
                                          $" количество переданных данных " +
                                          $"о численности ({building.Population} чел.) не совпадает с данными из слоя" +
                                          $" ({affectedAddressObject.PopulationInAccidentZone.GetValueOrDefault()} чел.)");
                      affectedAddressObject.PopulationInAccidentZone = building.Population;
                    }
                  }
                }
                return affectedObject;
              }
            }
          }
        }.Calculate(DateTime.Now,
                    PrimitiveOp.Union(buildingGeometry),
                    CommonSettings.Instance.DefaultCS
                   );

        // Buildings absent from the layer are added only on request, each one as a child of the
        // settlement group that contains it.
        if (CommonSettings.Instance.TaskSettings.BuildingCoolingTask.IncludeBuildingsOutsideBuildingLayer) {
          foreach (var tuple in affectedObjects) {
            AddAffectedObject(geoProvider, tuple.Item2, tuple.Item1, affectedAreas);
          }
        }

        return new BuildingCoolingResult
        {
          Buildings = buildings,
          LiquidationTime = buildings.Count > 0 ? buildings.Min(b => b.CoolingTime) : TimeSpan.Zero,
          PVRDistribution = pvrDistributions,

          AffectedObjects = affectedAreas?.ToArray()
        };
      }
    }

    /// <summary>
    /// Attaches childObject to a parent group for the settlement that intersects geometry, creating
    /// the group on first use; the parent is found by the pair of id and name.
    /// </summary>
    private void AddAffectedObject(IGeoService geoProvider, Primitive geometry, AffectedObject childObject, List<AffectedObject> affectedObjects) {
      if (affectedObjects == null)
        affectedObjects = new List<AffectedObject>();
      // Default group name for geometry outside every settlement; together with empty id and zero
      // area, all such objects share one parent.
      string settlementName = "Объекты вне границы населенного пункта";

      // Only the first intersecting settlement is used; its Geometry is the intersected part, and
      // the full outline is kept in FULL_GEOMETRY_FIELD_NAME.
      var settlement = geoProvider.GetIntersection(
                                       CommonSettings.Instance.TaskSettings.BuildingCoolingTask.SettlementLayerName,
                                       geometry, CommonSettings.Instance.DefaultCS,
                                       originalGeometryFieldName: FULL_GEOMETRY_FIELD_NAME)
                                 .FirstOrDefault();

      string id = string.Empty;
      string objectType = string.Empty;
      double area = 0;

      if (settlement != null)
      {
        // Name, id and object type are read with the field names of the accident-zone population
        // task settings.
        settlementName = settlement.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, "не указано");

        // normalize the geometry
        var geom = ((Primitive)settlement.Semantics[FULL_GEOMETRY_FIELD_NAME]);
        if (geom != null)
        {
          geom.FastNormalize();
          double totalArea = PrimitiveOp.GetArea(geom);
          // Area share is intersected area over full area, capped at 1: 2 out of 8 gives 0.25.
          area = PrimitiveOp.GetArea(settlement.Geometry) / totalArea;
          if (area > 1)
            area = 1;
        }

        id = settlement.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IdFieldName, string.Empty);
        objectType = settlement.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectTypeFieldName, string.Empty);

        // An empty object type falls back to the settlement layer name.
        objectType = !string.IsNullOrEmpty(objectType) ? objectType : CommonSettings.Instance.TaskSettings.BuildingCoolingTask.SettlementLayerName;
      }

      // The list is read as address objects, and a group is reused only when both id and name
      // match.
      var parentObject = affectedObjects.Cast<AffectedAddressObject>()
                             .FirstOrDefault(o => o.Id == id && o.Name == settlementName);

      if (parentObject == null)
      {
        // A new group is marked to compute its values from its children and joins the shared
        // result list.
        parentObject = new AffectedAddressObject
        {
          Id = id,
          Name = settlementName,
          AffectedArea =  area,
          Type = AddressObjectType.File,
          ObjectType = objectType,
          IsCalcByChildren = true
        };


        affectedObjects.Add(parentObject);
      }
      // Each call adds one child, so the same building passed twice appears twice.
      parentObject.ChildObjects.Add(childObject);
    }
  }
}
