/*
 * Runs an oil spill task and fills in its result. It checks the licence and input, and moves the
 * input point into the relief coordinate system. The volume is taken as given, or computed from
 * pipeline or tank parameters, and then passed to OilPollutionZoneCalculator. The ground zone,
 * water contact points and, when a river chain is found, river pollution points are converted to
 * the output coordinate system and stored in task.Result before IsResult is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public static class OilSpillageModule
    {
        /// <summary>
        /// Used when settings give no grid step.
        /// </summary>
        const double DEFAULT_GRID_STEP = 15;

        public static async Task CalculateAsync(this OilSpillageTask task, IGeoService geoProvider, IReliefService reliefService)
        {
            // The licence check runs before any argument check, so it fails even for a null task.
            License.ValidateComponent("ШСКД.00013.02-01");

            if (task == null)
                throw new ArgumentNullException(nameof(task));

            if (task.InputData == null)
                throw new ArgumentNullException(nameof(task));

            var coordSys = reliefService.CoordSystemCode;
            // Longitude becomes X and latitude Y of the transformed point.
            var inputPoint = geoProvider.Transform(new PointD(task.InputData.Longitude, task.InputData.Latitude), task.InputData.InputCoordSystemCode, coordSys);
            // Only Instance and OilSpillageTask are null-checked in this chain; TaskSettings is
            // not.
            var calulator = new OilPollutionZoneCalculator
            {
                GridStep = CommonSettings.Instance?.TaskSettings.OilSpillageTask?.GridStep ?? DEFAULT_GRID_STEP
            };

            double volume;
            // IsVolume means the volume is derived from pipeline or tank parameters rather than
            // taken from Volume.
            if (task.InputData.IsVolume)
            {
                if (task.InputData.IsPipeline)
                    volume = calcPipelineVolume(task);
                else
                    volume = calcCapacityVolume(task);
            }
            else
                volume = task.InputData.Volume;

            // The calculator throws for volumes below 1.
            var result = calulator.CalculateOilPollutionZone(reliefService, geoProvider, inputPoint, volume);

            task.Result = new OilSpillageResult
            {
                CoordSystemCode = task.InputData.OutputCoordSystemCode,
                Volume = volume
            };

            var pollutionZone = result.GroundPollutionZone;

            if (pollutionZone == null || pollutionZone.IsEmpty)
            {
                // An empty zone becomes an empty polygon when the oil went into water, or when the
                // spilled volume is zero. Otherwise the zone falls back to a circle of
                // equivalent area.
                if (result.WaterPollutionPoints.Length > 0 || volume == 0)
                {
                    pollutionZone = PrimitiveFactory.EmptyPolygon(coordSys);
                }
                else
                {
                    // Uses the empirical unbounded area of the same volume.
                    pollutionZone = calulator.CalculateOilPollutionCircle(inputPoint, task.Result.Volume);
                }
            }

            pollutionZone = geoProvider.Transform(pollutionZone, coordSys, task.InputData.OutputCoordSystemCode);
            task.Result.SpillageZoneWkt = pollutionZone.ToWkt();
            // The emergency zone is the same WKT as the spillage zone.
            task.Result.EmergencyZoneWkt = task.Result.SpillageZoneWkt;

            if (result.WaterPollutionPoints.Length > 0)
            {
                foreach (var wtPoint in result.WaterPollutionPoints)
                {
                    var point = geoProvider.Transform(wtPoint.Point, coordSys, task.InputData.OutputCoordSystemCode);
                    task.Result.OilWaterContactPoints.Add(
                        new OilWaterContactPoint
                        {
                            Longitude = point.X,
                            Latitude = point.Y,
                            CoordSystemCode = task.InputData.OutputCoordSystemCode,
                            Volume = wtPoint.OilVolume
                        }
                    );
                }

                // Single throws unless there is exactly one water point; the calculator produces
                // one in both of its water cases.
                var single = result.WaterPollutionPoints.Single();
                var transform = InterMap.GeoTransform.FromCodes(coordSys, task.InputData.OutputCoordSystemCode);
                // The river search starts at the contact point in relief coordinates; these
                // settings are read without null checks.
                var riverSegments = new RiverChainCalculator
                {
                    CoordinateSystemCode = coordSys,
                    RiverSearchTolerance = CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverSeachTolerance
                }.ConnectRivers(single.Point, geoProvider);

                if (riverSegments.Length == 0)
                {
                    Trace.TraceWarning(string.Format(
                        "Не найдено сегментов реки при расчете загрязнения водотоков. Проверьте наличие слоя '{0}'",
                        CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverLayer));
                }
                else
                { 
                    var riverCalculator = new RiverOilPollutionCalculator();
                    var riverPollutionPoints = riverCalculator.Calculate(single.OilVolume, riverSegments);

                    // Segments are collected with Distinct before their LineWKT is rewritten in
                    // place, so a segment shared by several points is not transformed twice.
                    foreach (var segment in riverPollutionPoints
                        .Select(point => point.Segment)
                        .Distinct())
                    {
                        segment.LineWKT = Primitive.FromWkt(segment.LineWKT).Transform(transform).ToWkt();
                    }

                    // Only points at position 0 in their segment are kept in the result.
                    var onlyBegin = riverPollutionPoints.Where(point => point.PosInSegment == 0);
                    task.Result.RiverPollutionPoints = new ObservableCollection<RiverOilPollutionPoint>(onlyBegin);
                }
            }

            task.IsResult = true;
        }

        /// <summary>
        /// The volume is outflow through the hole over the spill time (speed × hole area × seconds,
        /// times 0.62 when the pipe is wider than the hole), capped at the full pipe volume. Speed
        /// 1, hole 0.1 and 600 s give about 4.71 × 0.62 ≈ 2.92.
        /// </summary>
        static double calcPipelineVolume(OilSpillageTask task)
        {
            // Объем трубопровода
            var fullPipelineVolume = task.InputData.PipelineLength * Math.PI * Math.Pow(task.InputData.PipelineDiameter / 2, 2);

            // Расчетный объем выливаемой нефти
            var volume = task.InputData.PipelineOilSpeed * Math.PI * Math.Pow(task.InputData.HoleDiameter / 2, 2) *
                         task.InputData.SpillageTime.TotalSeconds;

            if (task.InputData.PipelineDiameter > task.InputData.HoleDiameter)
                volume *= 0.62;

            if (volume > fullPipelineVolume)
                volume = fullPipelineVolume;

            // The negated comparison also turns NaN into 0.
            if (!(volume > 0))
                return 0;

            return volume;
        }

        /// <summary>
        /// The oil above the hole reduces to capacity × (filling − hole level), and the head above
        /// the hole to height × (filling − hole level). Outflow is sqrt(2gh) × hole area × flowing
        /// factor × seconds, capped at that oil volume. Height 10, filling 0.8 and hole level 0.2
        /// give h = 6, about 10.85 m/s.
        /// </summary>
        static double calcCapacityVolume(OilSpillageTask task)
        {
            // Объем выливаемой нефти 
            var oilVolume = task.InputData.CapacityVolume -
                            (task.InputData.CapacityVolume - task.InputData.CapacityVolume * task.InputData.CapacityFillingLevel) -
                            task.InputData.CapacityVolume * task.InputData.CapacityHoleLevel;

            var relativeHeight = task.InputData.CapacityHeight -
                                 task.InputData.CapacityHeight * (1 - task.InputData.CapacityFillingLevel) -
                                 task.InputData.CapacityHeight * task.InputData.CapacityHoleLevel;

            // Расчет расхода нефти через отверстие в емкости
            var waterFlow = Math.Sqrt(2 * 9.81 * relativeHeight) * Math.PI *
                            Math.Pow(task.InputData.HoleDiameter / 2, 2) * task.InputData.FlowingFactor * task.InputData.SpillageTime.TotalSeconds;

            if (waterFlow > oilVolume)
                waterFlow = oilVolume;

            // A hole above the filling level gives a negative head, Sqrt returns NaN, and the
            // result is 0.
            if (!(waterFlow > 0))
                return 0;

            return waterFlow;
        }
    }
}
