/*
 * Runs two flood calculations for freshet tasks and a point lookup on a saved depth grid. The
 * river-gauge calculation places the gauges along a merged river line and orders them by distance
 * from the first listed gauge. It then runs the per-gauge and per-section calculators in that
 * order, logs their steps into one journal, and contours the resulting relief grid into a flood
 * zone. The zone calculation turns measured water levels into a depth grid, slices it into depth
 * bands and counts the affected population. It also writes the grid to a temporary file, which
 * GetDepthOfFlooding later reads by the same key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.FloodZone;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Flood.Freshet
{
    public static class FreshetModule
    {
        private const string TASK_NAME = "Подтопление";

        /// <summary>
        /// Рассчитывает параметры затопления по русловым водомерным постам
        /// </summary>
        /// <param name="task">Задача</param>
        /// <param name="geoService">Сервис с ГИС механизмами</param>
        /// <param name="reliefService">Сервис с рельефом</param>
        /// <param name="roughnessFactorProvider">Получатель шероховатостей</param>
        public static async Task CalculateAsync(this FreshetTask task,
            IRoughnessFactorProvider roughnessFactorProvider, IGeoService geoService, IReliefService reliefService)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            if (task.InputData == null) throw new ArgumentNullException(nameof(task));
            task.Result = new FreshetResult();
            // With no gauges the task is marked done with an empty result, and no roughness, river
            // or relief data is fetched.
            if (task.InputData.WaterGauges.Count == 0)
            {
                task.IsResult = true;
                return;
            }
            var roughnessFactorValue = roughnessFactorProvider.GetRoughnessFactorValue(task.InputData.RoughnessFactorName);
            // The first listed gauge is the origin for the river search and for every distance,
            // whatever order the gauges were supplied in.
            var p = geoService.Transform(new PointF((float)task.InputData.WaterGauges[0].Longitude, (float)task.InputData.WaterGauges[0].Latitude), task.InputData.WaterGauges[0].CoordSystemCode, CommonSettings.Instance.DefaultCS);
            // Merges the river-layer lines found within the configured tolerance of the origin
            // into one primitive, so that distances follow the river and not a straight line.
            var primitive = geoService.UnionLines(p, (float)CommonSettings.Instance.TaskSettings.FreshetTask.SearchTolerance, CommonSettings.Instance.TaskSettings.FreshetTask.RiverLayerName);
            foreach (var waterGauge in task.InputData.WaterGauges)
            {
                var freshetWaterGaugeResult = new WaterGaugeResult();
                freshetWaterGaugeResult.WaterGauge = waterGauge;
                var p2 = geoService.Transform(new PointF((float)waterGauge.Longitude, (float)waterGauge.Latitude), waterGauge.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                // Distance is the length of the river piece between the origin and this gauge,
                // divided by 1000. For example, a 12 500-unit piece gives 12.5.
                freshetWaterGaugeResult.Distance = AreaOp.GetLineLength(PrimitiveHelper.Subline(primitive, p, p2)) / 1000;
                task.Result.WaterGaugesResult.Add(freshetWaterGaugeResult);
            }
            // After sorting, index 0 is the gauge nearest the origin along the river. Only that
            // gauge receives the first-gauge inputs (lag time and flow rates). Each later gauge is
            // calculated from its predecessor, so this order matters.
            var waterGauges = task.Result.WaterGaugesResult.OrderBy(g => g.Distance).ToArray();
            var stringBuilder = new System.Text.StringBuilder();
            FreshetCalculator.CalculateForFirstWaterGauge(waterGauges[0], task.InputData.MaximumDailyPrecipitation, task.InputData.RainwaterIrrigatedFactor,
                task.InputData.FormValleysFactor, roughnessFactorValue, task.InputData.WaveTailLagTimeInFirstWaterGauge,
                task.InputData.FlowRateInFirstWaterGauge, task.InputData.MaximumFlowRateInFirstWaterGauge, stringBuilder);
            for (int i = 1; i < waterGauges.Length; i++)
            {
                FreshetCalculator.CalculateForWaterGauge(waterGauges[i], waterGauges[i - 1], task.InputData.MaximumDailyPrecipitation,
                    task.InputData.RainwaterIrrigatedFactor, task.InputData.FormValleysFactor, roughnessFactorValue, stringBuilder);
            }
            // Sections pair neighbouring gauges in the same distance order as above, whatever
            // order the gauges were supplied in.
            for (int i = 1; i < waterGauges.Length; i++)
            {
                task.Result.RiverSectionsResult.Add(FreshetCalculator.CalculateForRiverSection(waterGauges[i - 1], waterGauges[i],
                    task.InputData.FormValleysFactor, stringBuilder));
            }
            // Total area is the sum of the section areas, so it is 0 when only one gauge exists.
            task.Result.TotalFloodingArea = task.Result.RiverSectionsResult.Aggregate(0.0, (a, s) => a + s.FloodAreas);
            var floodGridCalculator = new FloodGridCalculator();
            // Flood points use each gauge's water level at maximum flooding depth, moved into the
            // default coordinate system.
            FloodPoint[] floodPoints = task.Result.WaterGaugesResult.Select(w =>
            {
                var f = geoService.Transform(new PointF((float) w.WaterGauge.Longitude, (float) w.WaterGauge.Latitude),
                    w.WaterGauge.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                return new FloodPoint(f.X, f.Y, w.WaterLevelAtMaximumFloodingDepth);
            }).ToArray();
            // A threshold of 0.0 outlines every flooded cell of the grid as one zone.
            var floodZone = GridHelper.ToPrimitive(floodGridCalculator.CalcFloodGrid(reliefService, floodPoints), 0.0);
            task.Result.FloodZoneWkt = geoService.Transform(floodZone, CommonSettings.Instance.DefaultCS, task.InputData.CoordSystemCode).ToWkt();
            task.Result.EmergencyZoneWkt = task.Result.FloodZoneWkt;
            task.Result.CoordSystemCode = task.InputData.CoordSystemCode;
            task.Journal = stringBuilder.ToString();
            task.IsResult = true;
        }

        /// <summary>
        /// Строит зону затопления
        /// </summary>
        /// <param name="task">Задача</param>
        /// <param name="geoProvider">Сервис с ГИС механизмами</param>
        /// <param name="reliefService">Сервис с рельефом</param>
        public static void CalculateAsync(this FreshetZoneTask task, IGeoService geoProvider, IReliefService reliefService, string key, bool isBalticSystem = true)
        {
            License.ValidateComponent("ШСКД.00016.02-01");
            if (task == null) throw new ArgumentNullException(nameof(task));
            if (task.InputData == null) throw new ArgumentNullException(nameof(task.InputData));
            task.Result = new FreshetZoneResult
            {
                FloodZones = new List<ProbabilityZone>()
            };
            if (task.InputData.MeasuringPoints.Count == 0)
            {
                task.IsResult = true;
                return;
            }
            var floodGridCalculator = new FloodGridCalculator();
            // The height system tells the grid calculator how to read the measured water levels.
            var heightSystem = isBalticSystem ? HeightSystem.Baltic : HeightSystem.Canonical;
            // The configured calculation distance is passed as the maximum radius of each point.
            var maxRadius = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;
            FloodPoint[] floodPoints = task.InputData.MeasuringPoints.Select(measuringPoint =>
                {
                    PointD z = new PointD(measuringPoint.Longitude, measuringPoint.Latitude);
                    PointD pointD = GeoTransform.FromCodes(measuringPoint.CoordSystemCode, reliefService.CoordSystemCode)
                        .Transform(z);
                    return new FloodPoint(pointD.X, pointD.Y, measuringPoint.WaterLevel, heightSystem, maxRadius);
                }).ToArray();
            // A process-wide switch. When it is set, measured points are first spread along the
            // river network before the grid is built.
            if (IsInterpolateFloodPoints)
            {
                floodPoints = interpolateFloodPoints(reliefService, geoProvider, floodPoints);
            }
            // A null grid leads to the else branch, which reports no result and empty zones.
            Grid grid = floodGridCalculator.CalcFloodGrid(reliefService, floodPoints);
            if (grid != null)
            {
                double maxDepth = GridOp.Max(grid);
                task.Result.MaxDepth = maxDepth;
                IGeoTransform geoTransform = GeoTransform.FromCodes(reliefService.CoordSystemCode, task.InputData.CoordSystemCode);
                double criticalWaterLayer = CommonSettings.Instance.TaskSettings.FreshetTask.CriticalWaterLayer;
                // If even the deepest cell is shallower than the critical layer, empty polygons
                // are returned and no bands, area or grid file are produced.
                if (criticalWaterLayer > maxDepth)
                {
                    task.Result.FloodZoneWkt = "POLYGON EMPTY";
                    task.Result.EmergencyZoneWkt = "POLYGON EMPTY";
                    return;
                }
                // Bands start at the critical layer and step by 0.5 up to maxDepth inclusive. For
                // example, critical 1.0 and maxDepth 2.3 give bands at 1.0, 1.5 and 2.0.
                for (double depth = criticalWaterLayer; depth <= maxDepth; depth += 0.5)
                {
                    // Each band outlines the cells at least this deep, converted to the task's
                    // coordinate system and normalized before it is written as WKT.
                    Primitive primitive = GridHelper.ToPrimitive(grid, depth);
                    primitive = primitive.Transform(geoTransform);
                    PrimitiveOp.FullNormalize(primitive);
                    ProbabilityZone item = new ProbabilityZone
                    {
                        CoordSystemCode = task.InputData.CoordSystemCode,
                        Value = depth,
                        Wkt = primitive.ToWkt(),
                        Title = $"Зона с глубиной затопления {depth} м"
                    };
                    task.Result.FloodZones.Add(item);
                }
                // The grid is saved under the caller's key in the temp folder. GetDepthOfFlooding
                // reads this file, so it works only after this step ran with the same key.
                string path = Path.Combine(Path.GetTempPath(), $"{key}.grd");
                grid.SaveAsGSSurfer(path);
                Primitive floodZone = GridHelper.ToPrimitive(grid, 0.0);
                task.Result.FloodZoneWkt = floodZone.Transform(geoTransform).ToWkt();
                task.Result.EmergencyZoneWkt = task.Result.FloodZoneWkt;
                task.Result.CoordSystemCode = task.InputData.CoordSystemCode;
                // Area and perimeter come from the floodZone variable and are scaled by 10^6 and
                // 0.001, in line with the 1000 divisor used for gauge distances.
                task.Result.TotalFloodingArea = AreaOp.CalcArea(floodZone) / Math.Pow(10.0, 6.0);
                task.Result.TotalFloodingPerimeter = PrimitiveOp.GetPerimeter(floodZone) * 0.001;
                // The null-conditional on Instance lets the population count be skipped when no
                // settings instance exists.
                FreshetTaskElement freshetTask = CommonSettings.Instance?.TaskSettings.FreshetTask;
                if (freshetTask != null)
                {
                    string settlementPolygonLayerName = freshetTask.SettlementPolygonLayerName;
                    string buildingsLayerName = freshetTask.BuildingsLayerName;
                    // Population is counted against the zone WKT in the task's coordinate system,
                    // using the configured settlement and building layers.
                    task.Result.AccidentZonePopulations =
                        AccidentZonePopulationCalculator.Calculate(geoProvider, settlementPolygonLayerName, buildingsLayerName, task.Result.FloodZoneWkt, task.Result.CoordSystemCode, task.InputData.AccidentDateTime).ToArray();
                }
                task.IsResult = true;
            }
            else
            {
                task.IsResult = false;
                task.Result.FloodZoneWkt = "POLYGON EMPTY";
                task.Result.MaxDepth = 0.0;
                task.Result.EmergencyZoneWkt = "POLYGON EMPTY";
            }
        }

        /// <summary>
        /// Returns the grid depth at a WKT point given in coordinate system code, or -1 when
        /// bilinear sampling throws. A failure to open the grid file is not caught and propagates.
        /// </summary>
        public static double GetDepthOfFlooding(string key, string pointInWkt, IGeoService geoService, int code)
        {
            // Only the first vertex of the first part of the parsed WKT is used.
            var pointF = PrimitiveHelper.ToPrimitiveFromWkt(pointInWkt)[0][0];
            var pointD = PointD.FromPointF(pointF);
            pointD = geoService.Transform(pointD, code, CommonSettings.Instance.DefaultCS);
            double result = -1;
            const int maxBlocks = 32;
            const int cacheSize = 1000000;
            string path = Path.Combine(Path.GetTempPath(), $"{key}.grd");
            // Opens the saved grid as a block grid with at most 32 blocks and a cache of 1 000
            // 000, so the whole file is not loaded.
            using (BlockGrid gridClip = BlockGrid.OpenGSSurfer(path, maxBlocks, cacheSize))
            {
                try
                {
                    result = gridClip.GetBilinear(pointD);
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Spreads measured flood points along the river network that surrounds them and returns
        /// the interpolated set.
        /// </summary>
        private static FloodPoint[] interpolateFloodPoints(
            IReliefService reliefService,
            IGeoService geoService,
            FloodPoint[] floodPoints)
        {
            string riverLayerName = CommonSettings.Instance.TaskSettings.FreshetTask.RiverLayerName;
            double radius = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;
            bool isCorrectRiverLevelByTopology = CommonSettings.Instance.TaskSettings.FreshetTask.IsCorrectRiverLevelByTopology;
            ExtentD empty = ExtentD.Empty;
            // Builds one search extent as the union of squares around the points. For example, a
            // point at (1000, 2000) with radius 500 adds the square from (500, 1500) to (1500,
            // 2500).
            foreach (FloodPoint floodPoint in floodPoints)
            {
                double num;
                // Points without their own radius fall back to the configured calculation
                // distance.
                if (!floodPoint.MaxRadius.HasValue)
                {
                    num = radius;
                }
                else
                {
                    double? maxRadius = floodPoint.MaxRadius;
                    num = maxRadius.GetValueOrDefault();
                }
                double radiusPoint = num;
                var extentD = new ExtentD(floodPoint.Point.X - radiusPoint, floodPoint.Point.Y - radiusPoint, floodPoint.Point.X + radiusPoint, floodPoint.Point.Y + radiusPoint, 0);
                empty = ExtentD.Union(empty, extentD);
            }
            // River objects are requested in the relief coordinate system, which is also the
            // system the flood points were transformed into.
            MapObject[] objects = geoService.GetObjects(riverLayerName, empty, reliefService.CoordSystemCode);
            RiverNetCalculator riverNetCalculator = new RiverNetCalculator();
            // Begin, AddRiver and End must run in this order. The river net is built on the relief
            // block grid, and End yields the river vertices.
            riverNetCalculator.Begin(reliefService.GetReliefBlockGrid());
            foreach (MapObject riverObject in objects)
            {
                riverNetCalculator.AddRiver(riverObject.Geometry);
            }
            RiverVertex[] riverVertices = riverNetCalculator.End();
            // Optionally adjusts the vertex levels by river topology before interpolation.
            if (isCorrectRiverLevelByTopology)
            {
                TopologyRiverLevelCorrector topologyRiverLevelCorrector = new TopologyRiverLevelCorrector();
                topologyRiverLevelCorrector.Correct(riverVertices);
            }
            // The interpolator uses the global calculation distance for every point, not each
            // point's own radius.
            RiverNetFloodInterpolator riverNetFloodInterpolator = new RiverNetFloodInterpolator
            {
                Radius = radius
            };
            riverNetFloodInterpolator.Begin(riverVertices);
            foreach (FloodPoint floodPoint in floodPoints)
            {
                riverNetFloodInterpolator.AddFloodPoint(floodPoint);
            }
            return riverNetFloodInterpolator.End();
        }

        /// <summary>
        /// Read once from settings when the class is first used. Setting it later changes the
        /// behaviour of every following zone calculation in the process.
        /// </summary>
        public static bool IsInterpolateFloodPoints { get; set; } =
            CommonSettings.Instance.TaskSettings.FreshetTask.IsInterpolateFloodPoints;
    }
}
