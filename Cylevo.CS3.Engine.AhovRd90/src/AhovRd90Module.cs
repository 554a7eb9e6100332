/*
 * Works out the hazard zones of a chemical release, either for one storage or for several storages
 * at once, and stores the figures and zone outlines on the task. The single-storage Calculate
 * checks its input and looks up the agent by name. It then derives the equivalent quantities of
 * the primary and secondary cloud, turns each into a depth with DepthInfectionZoneCalculator,
 * combines the two depths and caps them by the air-mass transfer depth. The multi-storage
 * Calculate merges all storages into one quantity through AhovRd90Calculator.Qe and keeps only the
 * combined depths. Both then call the matching createPrimitive, which reads depths and Hi from
 * task.Result, so the result object must be assigned first; afterwards EmergencyZoneWkt is copied
 * from ZoneAllWkt and IsResult is set.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap.Geometry;
using Cylevo.CS3.Engine.AhovRd90.Calculators;

namespace Cylevo.CS3.Engine.AhovRd90
{
    /// <summary>
    /// Holds the two Calculate extension methods and their private drawing helpers, with no fields,
    /// so every call works only on the task it is given.
    /// </summary>
    public static class AhovRd90Module
    {
        /// <summary>
        /// Fills task.Result for one storage. It throws ArgumentNullException for a null task,
        /// InputData or Storage, and ArgumentOutOfRangeException when the provider returns no agent
        /// for ChemicalAgentName; it also changes Storage.Bund through CalcHeight.
        /// </summary>
        public static void Calculate(this AhovRd90Task task, IGeoService geoService, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            // The licence check comes before every argument check, so an unlicensed call fails
            // even when task is null.
            License.ValidateComponent("ШСКД.00011.02-01");

            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (task.InputData == null)
            {
                throw new ArgumentNullException("InputData");
            }

            if (task.InputData.Storage == null)
            {
                throw new ArgumentNullException("Storage",
                                                "Не заданы параметры хранения вещества.");
            }

            // A null from the provider is treated as an unknown agent name and reported with that
            // name in the message.
            var chemicalAgent = chemicalAgentProvider.GetObject(task.InputData.Storage.ChemicalAgentName);

            if (chemicalAgent == null)
            {
                throw new ArgumentOutOfRangeException("ChemicalAgentName",
                                                      string.Format("Неизвестное вещество '{0}'.", task.InputData.Storage.ChemicalAgentName));
            }

            // Declared up front because the liquid and gas branches below each assign Qe1, and the
            // later branches assign T1Time and Qe2.
            double Qe1, Qe2, DepthContaminationZone2, T1Time, GInfectionFull, STransferCloud, GTransferAir;

            // Liquid storage takes K1 and the primary-cloud K7 from the agent, with K7 adjusted
            // for the input temperature.
            if (!task.InputData.StorageFormGas)
            {
                #region Qe1 {Кол-во АХОВ первичного облака(Жид агрег.),т}

                //Qe1 {Кол-во АХОВ первичного облака(Жид агрег.),т}
                Qe1 = AhovRd90Calculator.Qe1(
                    chemicalAgent.K1,
                    chemicalAgent.K3,
                    AtmosphereCalculator.K5(task.InputData.AtmosphereType),
                    CoefK7Calculator.CalculateK7(task.InputData.Temperature, chemicalAgent.K7PrimaryCloud),
                    task.InputData.Storage.Mass);

                #endregion
            }
            else
            {
                #region Газообразный

                //Qe1 {Кол-во АХОВ первичного облака}
                var K1 = 1.0;
                // For gas storage K1 and K7 are both fixed at 1, so Qe1 depends only on the
                // agent's K3, the atmosphere's K5 and the mass.
                var K7 = 1.0;
                var mass = task.InputData.Storage.Mass;
                // A volume unit, in either spelling, is turned into mass through the gas density:
                // Mass 100 with DensityGas 0.002 gives 0.2. Any other unit string, including null,
                // leaves Mass unchanged, and the comparison is exact and case-sensitive.
                if (task.InputData.Storage.StorageUnit == "куб. м" ||
                    task.InputData.Storage.StorageUnit == "м3")
                {
                    mass = chemicalAgent.DensityGas * task.InputData.Storage.Mass;
                }

                Qe1 = AhovRd90Calculator.Qe1(
                    K1,
                    chemicalAgent.K3,
                    AtmosphereCalculator.K5(task.InputData.AtmosphereType),
                    K7,
                    mass);

                #endregion
            }

            #region DepthInfectionZone1 {Глубина поражения первичного облака,км}

            //DepthInfectionZone1 {Глубина поражения первичного облака,км}
            var DepthInfectionZone1 = DepthInfectionZoneCalculator.DepthContaminationZone(task.InputData.WindSpeed, Qe1);

            #endregion

            #region Qe2 {Кол-во АХОВ вторичного облака, т}

            // Runs for gas and liquid alike and sets Bund.H from mass and liquid density; T and
            // Qe2 below read that height, so this call has to come before them.
            task.InputData.Storage.Bund.CalcHeight(task.InputData.Storage.Mass, chemicalAgent.DensityFluid);
            if (!task.InputData.StorageFormGas)
            {
                // K4 depends only on wind speed and is passed both to the duration T and to Qe2.
                var K4 = WindSpeedCalculator.K4(task.InputData.WindSpeed);

                // A mass of zero or less skips the calculator and gives a duration of 0. The
                // duration then feeds K6 together with TimeAfterAccident and is reported as
                // DurationExposureSource.
                T1Time = task.InputData.Storage.Mass > 0 ? 
                         (AhovRd90Calculator.T(
                             task.InputData.Storage.Bund.H, 
                             chemicalAgent.DensityFluid, 
                             chemicalAgent.K2,
                             K4, 
                             CoefK7Calculator.CalculateK7(task.InputData.Temperature, chemicalAgent.K7SecondaryCloud))):
                         0;
                // The secondary cloud uses the agent's secondary-cloud K7, while Qe1 above used
                // the primary-cloud one. Mass, Bund.H and liquid density all enter here.
                Qe2 = AhovRd90Calculator.Qe2(
                    chemicalAgent.K1,
                    chemicalAgent.K2,
                    chemicalAgent.K3,
                    K4,
                    AtmosphereCalculator.K5(task.InputData.AtmosphereType),
                    AhovRd90Calculator.K6(task.InputData.TimeAfterAccident, T1Time),
                    CoefK7Calculator.CalculateK7(task.InputData.Temperature, chemicalAgent.K7SecondaryCloud),
                    task.InputData.Storage.Mass,
                    task.InputData.Storage.Bund.H,
                    chemicalAgent.DensityFluid);
            }
            else
            {
                //Qe2 {Кол-во АХОВ вторичного облака, т}
                T1Time = 0;
                // Gas storage forms no secondary cloud here, so both its quantity and its duration
                // are zero.
                Qe2 = 0;
            }
            

            #endregion
            #region DepthContaminationZone2 {Глубина поражения вторичного облака,км}

            //DepthContaminationZone2 {Глубина поражения вторичного облака,км}
            DepthContaminationZone2 = 0;
            // For gas the second depth stays 0, so the full depth below combines the primary depth
            // with 0.
            if (!task.InputData.StorageFormGas)
            {
                DepthContaminationZone2 = DepthInfectionZoneCalculator.DepthContaminationZone(task.InputData.WindSpeed, Qe2);
            }

            #endregion

            #region GInfectionFull {Полная глубина зоны заражения первичным и вторичным облаком}

            //GInfectionFull {Полная глубина зоны заражения первичным и вторичным облаком}
            GInfectionFull = AhovRd90Calculator.GInfectionFull(DepthInfectionZone1, DepthContaminationZone2);

            #endregion

            #region GTransferAir {Возможная глубина переноса воздушных масс на время от начала формирования по данным прогноза}

            //STransferCloud {Скорость переноса облака}
            STransferCloud = SpeedTransferCloudCalculator.SpeedTransferCloud(task.InputData.WindSpeed,
                                                                             task.InputData.AtmosphereType);

            //GTransferAir {Возможная глубина переноса воздушных масс на время от начала формирования по данным прогноза}
            GTransferAir = AhovRd90Calculator.GTransferAir(task.InputData.TimeAfterAccident, STransferCloud);

            #endregion

            // The time-limited depth is the smaller of the transfer depth and the full depth: a
            // full depth of 12 km with GTransferAir of 5 km gives 5. SPossible and SActual are
            // computed for each of the four depths with the same wind speed, K8 and elapsed time.
            task.Result = new AhovRd90Result
                              {
                                  Quantity1 = Qe1,
                                  Quantity2 = Qe2,
                                  DepthContaminationZone1 = DepthInfectionZone1,
                                  DepthContaminationZone2 = DepthContaminationZone2,
                                  DepthContaminationZoneAll = GInfectionFull,
                                  MaxPossibleAirMassTransferDepth = GTransferAir,
                                  DurationExposureSource = T1Time,
                                  DepthContaminationZoneAtTime = Math.Min(GTransferAir, GInfectionFull),
                                  SpeedTransferCloud = STransferCloud,

                                  Hi = AhovRd90Calculator.HiCalculate(task.InputData.WindSpeed),

                                  SPossible1 = AhovRd90Calculator.SPossible(DepthInfectionZone1, task.InputData.WindSpeed),
                                  SPossible2 = AhovRd90Calculator.SPossible(DepthContaminationZone2,
                                                                            task.InputData.WindSpeed),
                                  SPossibleAll = AhovRd90Calculator.SPossible(GInfectionFull, task.InputData.WindSpeed),
                                  SPossibleAtTime = AhovRd90Calculator.SPossible(Math.Min(GTransferAir, GInfectionFull),
                                                                           task.InputData.WindSpeed),

                                  SActual1 = AhovRd90Calculator.SActual(AtmosphereCalculator.K8(task.InputData.AtmosphereType),
                                                                  DepthInfectionZone1,
                                                                  task.InputData.TimeAfterAccident),
                                  SActual2 = AhovRd90Calculator.SActual(
                                      AtmosphereCalculator.K8(task.InputData.AtmosphereType), DepthContaminationZone2,
                                      task.InputData.TimeAfterAccident),
                                  SActualAll = AhovRd90Calculator.SActual(
                                      AtmosphereCalculator.K8(task.InputData.AtmosphereType), GInfectionFull,
                                      task.InputData.TimeAfterAccident),
                                  SActualAtTime = AhovRd90Calculator.SActual(
                                      AtmosphereCalculator.K8(task.InputData.AtmosphereType), Math.Min(GTransferAir, GInfectionFull),
                                      task.InputData.TimeAfterAccident)
                              };

            // Has to follow the Result assignment, because the drawing reads the depths and Hi
            // stored there.
            createPrimitive(task, geoService);

            // Copied after drawing. When geoService is null, createPrimitive returns early and
            // EmergencyZoneWkt gets whatever ZoneAllWkt already held.
            task.Result.EmergencyZoneWkt = task.Result.ZoneAllWkt;
            // The output coordinate system code is recorded even when no outlines were drawn.
            task.Result.CoordSystemCode = task.InputData.OutputCoordSystemCode;
            task.IsResult = true;
        }

        /// <summary>
        /// Treats several storages as one combined secondary cloud, giving one quantity and only
        /// the combined depths. Each storage's Bund is changed through CalcHeight.
        /// </summary>
        public static void Calculate(this AhovRd90MultiTask task, IGeoService geoService, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            License.ValidateComponent("ШСКД.00011.02-01");
            if (task == null)
                throw new ArgumentNullException("task");
            if (task.InputData == null)
                throw new ArgumentNullException("task");

            // K4 and K5 depend only on task-wide wind and atmosphere, so they are computed once
            // for all storages.
            var K4 = WindSpeedCalculator.K4(task.InputData.WindSpeed);
            var K5 = AtmosphereCalculator.K5(task.InputData.AtmosphereType);
            // Parallel lists, where index i in each one describes storage i; AhovRd90Calculator.Qe
            // receives them in this order, so they have to stay the same length and aligned.
            var K2 = new List<double>();
            var K3 = new List<double>();
            var K6 = new List<double>();
            var K7 = new List<double>();
            var Mass = new List<double>();
            var Density = new List<double>();
            for (var i = 0; i < task.InputData.Storages.Count; i++)
            {
               var storage = task.InputData.Storages[i];

                // Each storage's agent is looked up by name, as in the single-storage path.
                var chemicalAgent = chemicalAgentProvider.GetObject(storage.ChemicalAgentName);
                // Bund.H is set before T reads it, just as in the single-storage path.
                storage.Bund.CalcHeight(storage.Mass, chemicalAgent.DensityFluid);
                K2.Add(chemicalAgent.K2);
                K3.Add(chemicalAgent.K3);
                // The temperature-adjusted secondary-cloud K7 is used both for this storage's
                // duration T and as its entry in the K7 list.
                var tempK7 = CoefK7Calculator.CalculateK7(task.InputData.Temperature, chemicalAgent.K7SecondaryCloud); 
                // Unlike the single-storage path, T is called here without a mass check.
                var T = AhovRd90Calculator.T(storage.Bund.H, chemicalAgent.DensityFluid, chemicalAgent.K2, K4, tempK7);
                K6.Add(AhovRd90Calculator.K6(task.InputData.TimeAfterAccident, T));
                K7.Add(tempK7);
                Mass.Add(storage.Mass);
                Density.Add(chemicalAgent.DensityFluid);
            }

            // K1 is not passed, so the combined quantity is built from the secondary-cloud
            // coefficients only.
            var Qe = AhovRd90Calculator.Qe(K4, K5, K2, K3, K6, K7, Mass, Density);

            task.Result = new AhovRd90MultiResult();
            // One depth is computed for the combined quantity, with no separate primary or
            // secondary depths.
            task.Result.DepthContaminationZoneAll = DepthInfectionZoneCalculator.DepthContaminationZone(task.InputData.WindSpeed, Qe);

            task.Result.SpeedTransferCloud = SpeedTransferCloudCalculator.SpeedTransferCloud(task.InputData.WindSpeed, task.InputData.AtmosphereType);
            var GTransferAir = AhovRd90Calculator.GTransferAir(task.InputData.TimeAfterAccident, task.Result.SpeedTransferCloud);
            // Capped by the transfer depth the same way as DepthContaminationZoneAtTime in the
            // single-storage result.
            task.Result.DepthContaminationZoneAtTime = Math.Min(task.Result.DepthContaminationZoneAll, GTransferAir);

            task.Result.Hi = AhovRd90Calculator.HiCalculate(task.InputData.WindSpeed);
            // Both area figures here use the time-limited depth, whereas the single-storage
            // SPossibleAll and SActualAll use the full depth.
            task.Result.SPossibleAll = AhovRd90Calculator.SPossible(task.Result.DepthContaminationZoneAtTime, task.InputData.WindSpeed);
            task.Result.SActualAll = AhovRd90Calculator.SActual(AtmosphereCalculator.K8(task.InputData.AtmosphereType), task.Result.DepthContaminationZoneAtTime, task.InputData.TimeAfterAccident);

            // Called after the depths and Hi are set, since the drawing reads them from
            // task.Result.
            createPrimitive(task, geoService);
            task.Result.EmergencyZoneWkt = task.Result.ZoneAllWkt;
            task.Result.CoordSystemCode = task.InputData.OutputCoordSystemCode;
            task.IsResult = true;
        }

        /// <summary>
        /// Draws the four zones of a single-storage result as WKT. A null geoService returns at
        /// once and leaves all four outline strings unset.
        /// </summary>
        private static void createPrimitive(AhovRd90Task task, IGeoService geoService)
        {
            if (geoService == null)
                return;

            // The release point is given as longitude and latitude in the input coordinate system
            // and is moved into the output system before drawing.
            var center = geoService.Transform(new PointD(task.InputData.Longitude, task.InputData.Latitude),
                                           task.InputData.InputCoordSystemCode, task.InputData.OutputCoordSystemCode).ToPointF();

            // An Hi below 360 gives sectors and 360 or more gives full circles. Depths in km are
            // multiplied by 1000 for the radius, so 2.5 km gives 2500. Each sector is turned 180
            // degrees from WindDirection, so 90 becomes 270.
            if (task.Result.Hi < 360)
            {
                // A depth of zero or less gives an empty string instead of a shape; the same rule
                // holds for the other three zones.
                if (task.Result.DepthContaminationZone1 > 0)
                    task.Result.Zone1Wkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZone1 * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();
                else
                    task.Result.Zone1Wkt = string.Empty;

                if (task.Result.DepthContaminationZone2 > 0)
                    task.Result.Zone2Wkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZone2 * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();
                else
                    task.Result.Zone2Wkt = string.Empty;

                if (task.Result.DepthContaminationZoneAll > 0)
                    task.Result.ZoneAllWkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZoneAll * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();
                else
                    task.Result.ZoneAllWkt = string.Empty;

                if (task.Result.DepthContaminationZoneAtTime > 0)
                    task.Result.ZoneAtTimeWkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZoneAtTime * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();
                else
                    task.Result.ZoneAtTimeWkt = string.Empty;
            }
            else
            {
                // Full-circle branch, where each zone becomes a polygon around the release point,
                // using the same radius scaling and empty-string rule.
                if (task.Result.DepthContaminationZone1 > 0)
                    task.Result.Zone1Wkt = PrimitiveFactory.Circle(center,
                                     (float)task.Result.DepthContaminationZone1 * 1000, GeometryType.Polygon).ToWkt();
                else
                    task.Result.Zone1Wkt = string.Empty;


                if (task.Result.DepthContaminationZone2 > 0)
                    task.Result.Zone2Wkt = PrimitiveFactory.Circle(center,
                                     (float)task.Result.DepthContaminationZone2 * 1000, GeometryType.Polygon).ToWkt();
                else
                    task.Result.Zone2Wkt = string.Empty;

                if (task.Result.DepthContaminationZoneAll > 0)
                    task.Result.ZoneAllWkt = PrimitiveFactory.Circle(center,
                                     (float)task.Result.DepthContaminationZoneAll * 1000, GeometryType.Polygon).ToWkt();
                else
                    task.Result.ZoneAllWkt = string.Empty;

                if (task.Result.DepthContaminationZoneAtTime > 0)
                    task.Result.ZoneAtTimeWkt = PrimitiveFactory.Circle(center,
                                     (float)task.Result.DepthContaminationZoneAtTime * 1000, GeometryType.Polygon).ToWkt();
                else
                    task.Result.ZoneAtTimeWkt = string.Empty;
            }
        }


        /// <summary>
        /// Draws only the full zone and the time-limited zone of a multi-storage result. A null
        /// geoService leaves both unset.
        /// </summary>
        private static void createPrimitive(AhovRd90MultiTask task, IGeoService geoService)
        {
            if (geoService == null)
                return;

            // The centre is transformed the same way as in the single-storage helper.
            var center = geoService.Transform(new PointD(task.InputData.Longitude, task.InputData.Latitude),
                                           task.InputData.InputCoordSystemCode, task.InputData.OutputCoordSystemCode).ToPointF();

                // ZoneAllWkt is drawn with the full depth DepthContaminationZoneAll and ZoneAtTimeWkt
                // with the time-limited depth DepthContaminationZoneAtTime. Unlike the single-tank path there is
                // no depth check and no circle branch, so a zero depth or Hi of 360 or more still
                // goes to PrimitiveFactory.Sector.
                task.Result.ZoneAllWkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZoneAll * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();

                // Uses the same centre, direction, Hi and step as the full zone, so the two
                // sectors differ only in radius.
                task.Result.ZoneAtTimeWkt = PrimitiveFactory.Sector(center,
                                 (float)task.Result.DepthContaminationZoneAtTime * 1000, (float)task.InputData.WindDirection + 180,
                                 (float)task.Result.Hi, 0.01f).ToWkt();
        }
    }
}
