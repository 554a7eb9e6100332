/*
 * Forecasts the flood zone below a dam breach. The dam point is projected onto the map and the
 * river at that point is found. Gauging stations come from the task, or else from a map layer
 * inside a buffer around that river. Dam and reservoir figures give the breach outflow. Each
 * station, in sorted order, then gets wave front, crest and level values derived from the station
 * before it. The station water marks become flood points, which a relief-based grid turns into the
 * flood zone; address objects and buildings in the zone then get depth, wave speed and a
 * destruction level.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Flood.DamBreak.Calculators;
using Cylevo.CS3.Engine.FloodZone;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Flood.DamBreak;
using Cylevo.CS3.Model.Waterworks;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Rasterization;
using Cylevo.InterMap.Rasterization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using WaterGaugeResult = Cylevo.CS3.Model.Flood.DamBreak.HydrologicalStationResultItem;
using WaterGauges = System.Collections.ObjectModel.ObservableCollection<Cylevo.CS3.Model.Waterworks.HydrologicalStation>;

namespace Cylevo.CS3.Engine.Flood.DamBreak
{

    /// <summary>
    /// Класс расчета прогноза зоны затопления при вероятном прорыве 
    /// высоконапорной преграды гидроузла
    /// </summary>
    public static class DamBreakModule
    {
        #region Constants

        private const string TASK_NAME = "Подтопление";
        /// <summary>
        /// Semantic field names read from a station map object by LoadHydrologicalStation; each one
        /// must be present, or that object yields no station.
        /// </summary>
        private const string WG_DEPTH_FIELD_NAME = "Depth";
        private const string WG_LATITUDE_FIELD_NAME = "Latitude";
        private const string WG_LONGITUDE_FIELD_NAME = "Longitude";
        private const string WG_LEFT_D_FIELD_NAME = "Left_D";
        private const string WG_LEFT_H_FIELD_NAME = "Left_H";
        private const string WG_RIGHT_H_FIELD_NAME = "Right_H";
        private const string WG_RIGHT_D_FIELD_NAME = "Right_D";
        private const string WG_ROUGH_FIELD_NAME = "Rough";
        private const string WG_VELOCITY_FIELD_NAME = "Velocity";
        private const string WG_LEVEL_FIELD_NAME = "W_Level";
        private const string WG_WIDTH_FIELD_NAME = "Width";

        #endregion

        #region Private methods

        /// <summary>
        /// Загрузка створа из объекта карты
        /// </summary>
        /// <param name="wgMapObject">Объект карты</param>
        /// <returns></returns>
        private static HydrologicalStation LoadHydrologicalStation(MapObject wgMapObject)
        {
            // f reads one named numeric semantic. When TryGetValue cannot supply it, f throws
            // ArgumentException with the field name as ParamName, which the catch below writes to
            // the trace.
            Func<string, double> f = (name) =>
            {
                double value;
                if (!wgMapObject.Semantics.TryGetValue(name, out value))
                {
                    throw new ArgumentException("Неверное значение параметра створа", name);
                };

                return value;
            };

            // A single missing field drops the whole station: the catch returns null, and the
            // caller skips null stations. Name and CoordinateSystemId are not filled from the map
            // object here.
            try
            {
                return new HydrologicalStation()
                {
                    Depth = f(WG_DEPTH_FIELD_NAME),
                    Latitude = f(WG_LATITUDE_FIELD_NAME),
                    Longitude = f(WG_LONGITUDE_FIELD_NAME),
                    LeftBankFirstHorisontalAxisRiverDistance = f(WG_LEFT_D_FIELD_NAME),
                    LeftBankFirstHorisontalMark = f(WG_LEFT_H_FIELD_NAME),
                    RightBankFirstHorisontalAxisRiverDistance = f(WG_RIGHT_D_FIELD_NAME),
                    RightBankFirstHorisontalMark = f(WG_RIGHT_H_FIELD_NAME),
                    RoughnessFactor = f(WG_ROUGH_FIELD_NAME),
                    Velocity = f(WG_VELOCITY_FIELD_NAME),
                    WaterLevel = f(WG_LEVEL_FIELD_NAME),
                    WaterStreamWidth = f(WG_WIDTH_FIELD_NAME)
                };
            }
            catch (ArgumentException ex)
            {
                Trace.TraceInformation(
                    string.Format(
                    "Отсутствует значение параметра {0} створа.", ex.ParamName));

                return null;
            }
        }

        /// <summary>
        /// Расчет прогноза зоны затопления при вероятном прорыве 
        /// высоконапорной преграды гидроузла
        /// </summary>
        /// <param name="task">Задача затопления при прорыве плотины</param>
        public static async Task CalculateAsync(this DamBreakTask task, IGeoProvider geoProvider,
            IReliefService reliefService, IBuildingTypeProvider buildingTypeProvider)
        {
            if (task == null)
            {
                // The null check comes before CheckInputData, so a null task gives
                // ArgumentNullException instead of failing inside that call.
                throw new ArgumentNullException("task");
            }

            task.CheckInputData();

            License.ValidateComponent("ШСКД.00015.02-01");

            // The dam longitude and latitude are cast to float and projected. This point is the
            // start of every along-river distance below, for stations and for buildings alike.
            PointF damLocation = geoProvider.ConvertToProjection(new PointF((float)task.InputData.DamCharacteristics.Longitude,
                (float)task.InputData.DamCharacteristics.Latitude),
                task.InputData.DamCharacteristics.CoordSystemCode);

            Primitive river = await geoProvider.SearchRiver(damLocation);

            // An empty river primitive stops the calculation, because every distance is measured
            // along it.
            if (river.IsEmpty)
            {
                throw new Exception("Не выбрано ни одной реки.");
            }

            WaterGauges waterGauges;

            // Stations given in the task are used as they are. The automatic search runs only when
            // the list is null or empty, and both settings it needs must be set, or
            // ArgumentException is thrown.
            if (task.InputData.WaterGauges == null ||
                task.InputData.WaterGauges.Count() == 0)
            {
                waterGauges = new WaterGauges();
                // Если створы не заданы, то обнаружить их автоматически
                if (CommonSettings.Instance.TaskSettings.FreshetTask.SearchWaterGaugesTolerance <= 0)
                {
                    throw new ArgumentException(
                        "В конфигурационном файле не указано расстояние, на котором от оси водотока " +
                        "ищутся водомерные створы.", "searchWaterGaugesTolerance");
                }

                if (String.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.FreshetTask.WaterGaugesLayerName))
                {
                    throw new ArgumentException(
                        "В конфигурационном файле не слой, содержащий водомерные створы.", "waterGaugesLayerName");
                }

                // The river line is buffered by the search tolerance, and every object of the
                // stations layer inside that buffer is read in the default coordinate system.
                Primitive buffer = PrimitiveOp.Buffer(river,
                    (float)CommonSettings.Instance.TaskSettings.FreshetTask.SearchWaterGaugesTolerance, 18);
                MapObject[] wtMapObjects = geoProvider.GetObjects(
                    CommonSettings.Instance.TaskSettings.FreshetTask.WaterGaugesLayerName, buffer,
                    CommonSettings.Instance.DefaultCS);
                foreach (MapObject wgMapObject in wtMapObjects)
                {
                    HydrologicalStation wg = LoadHydrologicalStation(wgMapObject);
                    if (wg != null)
                    {
                        waterGauges.Add(wg);
                    }
                }
            }
            else
            {
                waterGauges = task.InputData.WaterGauges;
            }

            // This also covers an automatic search that found no objects, or found only objects
            // with missing fields.
            if (waterGauges.Count() == 0)
            {
                throw new Exception("Не задано ни одного створа.");
            }

            // A station whose water level is above its right-bank first horizontal mark is only
            // written to the trace. It stays in the list and is still calculated. The query is
            // lazy and runs when Any and Join enumerate it.
            IEnumerable<HydrologicalStation> invalidWGs = waterGauges.Where((wg) =>
            {
                return wg.WaterLevel > wg.RightBankFirstHorisontalMark;
            });

            if (invalidWGs.Any())
            {
                Trace.TraceError("Отметка первой горизонтали должна быть больше отметки уреза воды. " +
                    string.Format("Проверьте значения для следующих створов:{0}. ",
                        string.Join(", ", invalidWGs.Select((wg) => { return wg.Name; })).TrimEnd(',')));
            }

            // A new result object replaces any earlier one before station results are appended to
            // it.
            task.Result = new DamBreakResult();

            //ki, godd, gapThresholdHeight, damHeight, reservoirWaterMark, reservoirDepthInDestructionTime
            double ki = task.InputData.DamCharacteristics.GapFormFactor;
            // The same godd value is passed to H and Cr for every gauge from index 1 on, and to
            // CorrectionCri as Nn.
            double godd = 1.51;
            double gapThresholdHeight = task.InputData.DamCharacteristics.GapThresholdHeight;
            double damHeight = task.InputData.DamCharacteristics.DamHeight;
            double reservoirWaterMark = task.InputData.DamCharacteristics.ReservoirWaterMark;
            double reservoirDepthInDestructionTime = task.InputData.DamCharacteristics.ReservoirDepthInDestructionTime;

            // Breach depth is dam height minus sill height, e.g. 40 - 10 = 30, and it feeds Ap
            // together with the sill width and ki. Nb feeds En, Ne feeds Wbp, and Wbp and Nb are
            // used again for Wb0 and Tc below.
            double hp = damHeight - gapThresholdHeight;
            double Ap = DamBreakCalculator.Ap(task.InputData.DamCharacteristics.GapThresholdWidth, hp, ki);
            double Zd0 = DamBreakCalculator.Zd0(reservoirWaterMark,
                task.InputData.DamCharacteristics.ReservoirDepth);

            double Nb = DamBreakCalculator.Nb(task.InputData.DamCharacteristics.ReservoirDepth, task.InputData.DamCharacteristics.ReservoirSurfaceArea,
                task.InputData.DamCharacteristics.ReservoirVolume);
            double Ne = DamBreakCalculator.En(task.InputData.DamCharacteristics.ReservoirDepthInDestructionTime,
                task.InputData.DamCharacteristics.ReservoirDepth,
                Nb);
            double Wbp = DamBreakCalculator.Wbp(task.InputData.DamCharacteristics.ReservoirVolume, Ne);



            List<WaterGaugeCharacteristics> WaterGaugesCharacteristics = new List<WaterGaugeCharacteristics>();


            // Предварительные расчеты

            foreach (HydrologicalStation waterGauge in waterGauges)
            {
                // Station figures that need no other station are computed first and kept in one
                // characteristics object per station.
                WaterGaugeCharacteristics waterGCharacteristics = new WaterGaugeCharacteristics();
                waterGCharacteristics.WaterGauge = waterGauge;

                //Zdi, Ki, Ai, Li, Hbi, Bbi, Vbi, Qbi
                waterGCharacteristics.ZDi = DamBreakCalculator.Zdi(waterGauge.WaterLevel, waterGauge.Depth);

                // The bank-to-axis distances of both banks are summed and passed with width,
                // left-bank mark, ZDi and depth, so ZDi must be set before Ki.
                waterGCharacteristics.Ki = DamBreakCalculator.Ki(
                    waterGauge.LeftBankFirstHorisontalAxisRiverDistance + waterGauge.RightBankFirstHorisontalAxisRiverDistance,
                    waterGauge.WaterStreamWidth,
                    waterGauge.LeftBankFirstHorisontalMark,
                    waterGCharacteristics.ZDi,
                    waterGauge.Depth);
                waterGCharacteristics.Ai = DamBreakCalculator.Ai(waterGauge.WaterStreamWidth, waterGauge.Depth, waterGCharacteristics.Ki);
                // The station is projected, and the river is cut from the dam point to it. The
                // length of that piece is the station's Distance, which later gives Li and the
                // axis for wave speed interpolation.
                PointF wgProjectionLocation = geoProvider.ConvertToProjection(
                    new PointF((float)waterGauge.Longitude, (float)waterGauge.Latitude), waterGauge.CoordinateSystemId);
                Primitive wgSubline = PrimitiveHelper.Subline(river, damLocation, wgProjectionLocation);
                waterGCharacteristics.Distance = AreaOp.GetLineLength(wgSubline);
                // Hbi comes from station depth and the task FloodLevel. Bbi, Vbi and Qbi are all
                // built on Hbi, and Qbi also needs Bbi and Vbi, so this order is required.
                waterGCharacteristics.Hbi = DamBreakCalculator.Hbi(waterGauge.Depth, task.InputData.FloodLevel);
                waterGCharacteristics.Bbi = DamBreakCalculator.Bbi(waterGauge.WaterStreamWidth, waterGCharacteristics.Hbi, waterGauge.Depth);
                waterGCharacteristics.Vbi = DamBreakCalculator.Vbi(waterGauge.Velocity, waterGCharacteristics.Hbi, waterGauge.Depth);
                waterGCharacteristics.Qbi = DamBreakCalculator.Qbi(waterGCharacteristics.Hbi, waterGCharacteristics.Bbi, waterGCharacteristics.Vbi, waterGCharacteristics.Ki);


                WaterGaugesCharacteristics.Add(waterGCharacteristics);
            }
            // Сортируем
            WaterGaugesCharacteristics.Sort();
            // Объявляем расстояние между створами Li и обновляем объекты
            double li;
            // After Sort, Li at index i is the Distance gap to index i - 1. For example, distances
            // 0, 1200 and 3000 give Li values of 1200 and 1800, and index 0 keeps its default Li.
            for (int i = 1; i < WaterGaugesCharacteristics.Count; i++)
            {
                li = WaterGaugesCharacteristics[i].Distance - WaterGaugesCharacteristics[i - 1].Distance;
                WaterGaugesCharacteristics[i].Li = li;
            }

            // Index 0 after sorting is the first station. Its Hbi, width and depth link the
            // reservoir to the channel in Wb0 and k0, and the empty-list check above guarantees
            // that it exists.
            double Wb0 = DamBreakCalculator.Wc(Wbp, task.InputData.DamCharacteristics.ReservoirDepth, gapThresholdHeight, Nb,
                WaterGaugesCharacteristics[0].Hbi);
            double k0 = DamBreakCalculator.K0(task.InputData.DamCharacteristics.ReservoirAtDamWidth,
                WaterGaugesCharacteristics[0].WaterGauge.WaterStreamWidth, reservoirDepthInDestructionTime,
                WaterGaugesCharacteristics[0].WaterGauge.Depth);

            WaterGaugeCharacteristics wgc0 = WaterGaugesCharacteristics[0];

            // С параметрами плотины
            double Hc = DamCalculator.Hc(reservoirDepthInDestructionTime,
                gapThresholdHeight, ki);
            // Hc feeds Vc, and both feed Qc, the breach outflow. Qc is used in Tc and in the first
            // station level. Tc also takes Kc built from Nb and k0, plus Wb0 and the first
            // station's Hbi.
            double Vc = DamCalculator.Vc(
                DamBreakCalculator.g, Hc, ki);
            double Qc = DamCalculator.Qc(
                Ap, ki, Vc, Hc);
            double Tc = DamCalculator.Tc(
                DamCalculator.Kc(Nb, k0), gapThresholdHeight, Wbp, Nb, Qc, reservoirDepthInDestructionTime, Wb0,
                wgc0.Hbi);


            // The first station result rests directly on the breach: H0 uses Qc, Tx0 uses Tc, and
            // Tf0 and Tg0 take no inputs. Qri and Cri are not set for this result.
            Model.Flood.DamBreak.HydrologicalStationResultItem wgr0 = new Model.Flood.DamBreak.HydrologicalStationResultItem()
            {
                //Hi, Tfi, Tgi, Txi
                Hi = WaterGauge0Calculator.H0(wgc0.Hbi, Qc, wgc0.Qbi, wgc0.Ki),
                Tfi = WaterGauge0Calculator.Tf0(),
                Tgi = WaterGauge0Calculator.Tg0(),
                Txi = WaterGauge0Calculator.Tx0(Tc),
                HydrologicalStation = wgc0.WaterGauge
            };

            wgr0.Hri = WaterGauge0Calculator.Hr0(wgr0.Hi, wgc0.Hbi);
            // Zr0 adds the level to the reservoir-side Zd0, not to the station's own ZDi as the
            // later stations do.
            wgr0.Zri = WaterGauge0Calculator.Zr0(Zd0, wgr0.Hi);
            wgr0.Cfi = WaterGauge0Calculator.Cf0(DamBreakCalculator.g, wgr0.Hi, wgc0.Ki);

            // Results are appended in sorted station order, so result index i matches
            // characteristics index i. The loops below read the previous station's result by that
            // index.
            task.Result.WaterGaugeResults.Add(wgr0);

            // Отдельно для первого створа, так как там нет Ni
            WaterGaugeCharacteristics wgc1 = WaterGaugesCharacteristics.Count > 1 ? WaterGaugesCharacteristics[1] : null;
            if (wgc1 != null)
            {
            // wgr1 is the result at index 0, the previous station. The variable wgr0 is reused for
            // the new result of station 1. Its order of steps is Cf, Tf, Tx, Qr, H, Cr,
            // correction, then Tg, Hr and Zr.
            WaterGaugeResult wgr1 = task.Result.WaterGaugeResults[0];

            // Расчитываем и присваеваем данному объекту значения параметорв
            wgr0 = new HydrologicalStationResultItem();
            //Cf1
            wgr0.Cfi = WaterGauge1Calculator.Cf1(DamBreakCalculator.g, wgc1.Hbi, wgc1.Ki);
            //Tf1
            wgr0.Tfi = WaterGauge1Calculator.Tf1(wgr1.Tfi, wgc1.Li, wgr0.Cfi, wgr1.Cfi);
            //Tx1
            wgr0.Txi = WaterGauge1Calculator.Tx1(wgr1.Txi, wgc1.Li, wgc1.Vbi);
            //WQr1
            wgr0.Qri = WaterGauge1Calculator.Qr1(Wb0, wgr0.Txi, wgr0.Tfi, wgc1.Qbi);
            //H1
            wgr0.Hi = WaterGauge1Calculator.H1(wgc1.Hbi, godd, wgr0.Qri, wgc1.Qbi, wgc1.Ki);
            //Cr1
            wgr0.Cri = WaterGauge1Calculator.Cr1(wgc1.Vbi, godd, wgc1.WaterGauge.RoughnessFactor, wgr0.Hi, wgc1.Hbi);
            //Correction Cr1
            CorrectionCri(wgr0, wgc1, wgr1, Wb0, godd);

            //Tg1
            wgr0.Tgi = WaterGauge1Calculator.Tg1(wgr1.Tgi, wgc1.Li, wgr0.Cri);
            //Hr1
            wgr0.Hri = WaterGauge1Calculator.Hr1(wgr0.Hi, wgc1.Hbi);
            //Zr1
            wgr0.Zri = WaterGauge1Calculator.Zr1(wgc1.ZDi, wgr0.Hi);
            // Tg1 is computed after CorrectionCri, so it uses the final crest speed.
            wgr0.HydrologicalStation = wgc1.WaterGauge;

            task.Result.WaterGaugeResults.Add(wgr0);
            }
            WaterGaugeCharacteristics wgc;

            // Остальные расчеты
            for (int i = 2; i < WaterGaugesCharacteristics.Count; i++)
            {
                //Cfi
                wgc = WaterGaugesCharacteristics[i];
                // wgr is the previous station's result, found at i - 1 because results follow the
                // order of the sorted characteristics.
                WaterGaugeResult wgr = task.Result.WaterGaugeResults[i - 1]; ;
                wgr0 = new HydrologicalStationResultItem();
                // Unlike station 1, Tfi here takes only the previous front time, the reach length
                // Li and this station's front speed.
                wgr0.Cfi = WaterGaugeICalculator.Cfi(DamBreakCalculator.g, wgc.Hbi, wgc.Ki);
                //Tfi
                wgr0.Tfi = WaterGaugeICalculator.Tfi(wgr.Tfi, wgc.Li, wgr0.Cfi);

                //Txi
                wgr0.Txi = WaterGaugeICalculator.Txi(wgr.Txi, wgc.Li, wgc.Vbi);
                //Qri
                wgr0.Qri = WaterGaugeICalculator.Qri(Wb0, wgr0.Txi, wgr0.Tfi, wgc.Qbi);
                //Hi
                wgr0.Hi = WaterGaugeICalculator.Hi(wgc.Hbi, godd, wgr0.Qri, wgc.Qbi, wgc.Ki);
                //Cri
                wgr0.Cri = WaterGaugeICalculator.Cri(wgc.Vbi, godd, wgc.WaterGauge.RoughnessFactor, wgr0.Hi, wgc.Hbi);
                //Tgi
                wgr0.Tgi = WaterGaugeICalculator.Tgi(wgr.Tgi, wgc.Li, wgr0.Cri);

                // Коррекция
                if (wgr0.Tgi < wgr0.Tfi)
                {
                    // When the crest would arrive before the front, the front time is set to the
                    // previous station's crest time. Qri, Hi, Cri and Tgi are then recomputed
                    // once; unlike CorrectionCri, this step does not repeat.
                    Trace.WriteLine("Время добегания гребня волны меньше времени добегания фронта волны. " +
                        String.Format("Производится пересчет параметров волны прорыва в {0}-ом створе.", i));
                    wgr0.Tfi = wgr.Tgi;
                    wgr0.Qri = WaterGaugeICalculator.Qri(Wb0, wgr0.Txi, wgr0.Tfi, wgc.Qbi);
                    wgr0.Hi = WaterGaugeICalculator.Hi(wgc.Hbi, godd, wgr0.Qri, wgc.Qbi, wgc.Ki);
                    wgr0.Cri = WaterGaugeICalculator.Cri(wgc.Vbi, godd, wgc.WaterGauge.RoughnessFactor, wgr0.Hi, wgc.Hbi);
                    wgr0.Tgi = WaterGaugeICalculator.Tgi(wgr.Tgi, wgc.Li, wgr0.Cri);
                }
                //Hri
                wgr0.Hri = WaterGaugeICalculator.Hri(wgr0.Hi, wgc.Hbi);
                //Zri
                wgr0.Zri = WaterGaugeICalculator.Zri(wgc.ZDi, wgr0.Hi);
                // The shared pass below sets HydrologicalStation again for every result, from the
                // station at the same index.
                wgr0.HydrologicalStation = wgc1.WaterGauge;
                task.Result.WaterGaugeResults.Add(wgr0);
            }

            // Расчеты для общих частей
            for (int i = 0; i < task.Result.WaterGaugeResults.Count; i++)
            {
                // The shared pass covers every result, station 0 included, and relies on each
                // result's Hi, Txi and Tfi from the steps above.
                wgc = WaterGaugesCharacteristics[i];
                WaterGaugeResult wgr = task.Result.WaterGaugeResults[i];
                wgr.Bi = WaterGaugeICalculator.Bi(wgc.Ai, wgr.Hi, wgc.Ki);
                wgr.Vri = WaterGaugeICalculator.Vri(wgc.Vbi, wgr.Hi, wgc.Hbi);
                wgr.Vi = WaterGaugeICalculator.Vi(DamBreakCalculator.g, wgr.Hi,
                    wgc.Ki);
                wgr.Ti = WaterGaugeICalculator.Ti(wgr.Txi, wgr.Tfi);
                // Distance is copied onto the result so that calculateWaveVelocity can interpolate
                // over results alone.
                wgr.Distance = wgc.Distance;
                wgr.HydrologicalStation = wgc.WaterGauge;
            }

            FloodGridCalculator calc = new FloodGridCalculator();

            // Each station becomes a flood point at its projected position, with its water mark
            // Zri as the level.
            FloodPoint[] floodPoints = task.Result.WaterGaugeResults.Select((w) =>
            {
                PointD p = new PointD(w.HydrologicalStation.Longitude, w.HydrologicalStation.Latitude);
                p = geoProvider.ConvertToProjection(p, w.HydrologicalStation.CoordinateSystemId);
                return new FloodPoint(p.X, p.Y, w.Zri);
            }).ToArray();

            // When enabled, the station points are replaced by points spread along the river
            // network by interpolateFloodPoints.
            if (CommonSettings.Instance.TaskSettings.FreshetTask.IsInterpolateFloodPoints)
                floodPoints = interpolateFloodPoints(reliefService, geoProvider, floodPoints);

            Grid floodGrid = calc.CalcFloodGrid(reliefService, floodPoints);

            // If no grid is built, this empty line stays the zone geometry, and its WKT is stored
            // as the flood zone.
            Primitive dam = new Primitive(GeometryType.Line, 0);

            if (floodGrid != null)
            {
                double grMax = GridOp.Max(floodGrid);
                double waterLayer = CommonSettings.Instance.TaskSettings.FreshetTask.CriticalWaterLayer;
                // If the deepest grid value is below the critical layer, both zones are stored as
                // empty polygons and the method returns at once. Affected objects and buildings
                // are then not computed, and IsResult is left unchanged.
                if (grMax < waterLayer)
                {
                    // Защита от ситуаций, когда ни в одном вертексе не превышено критическое значение
                    // радиуса затопления
                    task.Result.FloodZoneWkt = "POLYGON EMPTY";
                    task.Result.EmergencyZoneWkt = "POLYGON EMPTY";
                    return;
                }

                // The grid becomes zone geometry, with CriticalWaterLayer passed as the threshold.
                // It is then converted back into the dam's coordinate system, which is also the
                // result's CoordSystemCode.
                dam = GridHelper.ToPrimitive(floodGrid, waterLayer);
                dam = geoProvider.ConvertFromProjection(dam, task.InputData.DamCharacteristics.CoordSystemCode);
                dam.CoordinateSystemCode = task.InputData.DamCharacteristics.CoordSystemCode;
            }

            task.Result.FloodZoneWkt = dam.ToWkt();
            // The emergency zone is given the same WKT as the flood zone.
            task.Result.EmergencyZoneWkt = task.Result.FloodZoneWkt;
            task.Result.CoordSystemCode = task.InputData.DamCharacteristics.CoordSystemCode;

            // Вычислить пострадавшие строения
            FreshetTaskElement ftt = CommonSettings.Instance != null ?
                    CommonSettings.Instance.TaskSettings.FreshetTask : null;

            // Affected objects are computed only when the stations settings are present. The
            // callback replaces each address object with a flooded variant that carries depth.
            if (ftt != null)
            {
                string settlementPolygonLayer = ftt.SettlementPolygonLayerName;
                string buildingsLayer = ftt.BuildingsLayerName;
                task.Result.AffectedObjects = AffectedObjectsCalculator.Calculate(
                    geoProvider, settlementPolygonLayer, buildingsLayer,
                    task.Result.FloodZoneWkt, task.Result.CoordSystemCode, task.InputData.AccidentDateTime,
                    null,
                    null,
                    (mapObject, affectedObject) =>
                    {
                        if (affectedObject is AffectedAddressObject)
                        {
                            AffectedAddressObject aao = affectedObject as AffectedAddressObject;

                            // The object geometry is rasterized onto the flood grid, and the
                            // largest covered cell value is its depth, with values not above zero
                            // taken as 0. Each object begins and ends its own rasterizer.
                            IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(floodGrid, RasterizationFlags.AntialiasingOff);
                            CalcGridMaxProcedure cgmp = new CalcGridMaxProcedure();
                            rasterizer.ProcessPrimitive(mapObject.Geometry, cgmp);
                            double depth = cgmp.Max > 0 ? cgmp.Max : 0;
                            rasterizer.End();

                            if (aao.Type == AddressObjectType.Building)
                            {
                                // A building is placed at the centre of its geometry and measured
                                // along the river from the dam. A building at distance 0 keeps its
                                // plain affected object.
                                PointF buildLocation = PrimitiveOp.GetCenter(mapObject.Geometry);

                                double distance = AreaOp.GetLineLength(PrimitiveHelper.Subline(river, damLocation, buildLocation));
                                if (distance > 0)
                                {
                                    // Wave speed is interpolated between stations by distance. The
                                    // building type description selects the destruction
                                    // thresholds.
                                    double velocity = calculateWaveVelocity(task.Result, distance);
                                    string buildingKind = buildingTypeProvider.GetBuildingType(mapObject)
                                        .GetDescription();

                                    BuildingDestruction bd = calculateBuildingDestruction(new Building()
                                    {
                                        Latitude = buildLocation.Y,
                                        Longitude = buildLocation.X,
                                        BuildingTypeName = buildingKind
                                    }, geoProvider, depth, velocity);

                                    return new FloodingZoneBuilding(aao)
                                    {
                                        Depth = bd.Depth,
                                        DestructionLevel = bd.DestructionLevel
                                    };
                                }
                                else
                                {
                                    return affectedObject;
                                }
                            }
                            else
                            {
                                // Address objects that are not buildings get only the raster
                                // depth.
                                return new FloodingZoneAddressObject(aao) { Depth = depth };
                            }
                        }
                        else
                        {
                            return affectedObject;
                        }
                    }, true).ToArray();
            }

            // Вычислить уставновившуюся скорость на расстоянии от начала потока
            Building[] buildings = await geoProvider.GetBuildings(dam, task.InputData.DamCharacteristics.CoordSystemCode);
            // Buildings are fetched inside the zone geometry in the dam's coordinate system. Each
            // one is projected and measured along the river, and buildings at distance 0 are
            // skipped.
            foreach (Building building in buildings)
            {
                PointF buildingLocation = geoProvider.ConvertToProjection(new PointF((float)building.Longitude, (float)building.Latitude),
                    building.CoordSystemCode);
                double buildingDistance = AreaOp.GetLineLength(PrimitiveHelper.Subline(river, damLocation, buildingLocation));
                if (buildingDistance > 0)
                {
                    // Вычислить наивысшую точку воды в точке расположения здания
                    double waterHeight = GridHelper.GetValue(floodGrid, buildingLocation.X, buildingLocation.Y, 0);
                    // Water height is read from the flood grid at the building, with 0 as the
                    // default, and is paired with the interpolated wave speed.
                    double waveVelocity = calculateWaveVelocity(task.Result, buildingDistance);

                    // A relief matrix around the building is requested, and a destruction record
                    // is added to Buildings only when that matrix is returned.
                    Grid relief = await reliefService.ReliefMatrixAsync(new SpatialMatrixProperties(ExtentHelper.ToExtentD(
                        ExtentHelper.Expand(buildingLocation, 200, 200)), 10, 10));
                    if (relief != null)
                    {
                        double minRelief = GridHelper.GetValue(relief, buildingLocation.X, buildingLocation.Y, 0);
                        BuildingDestruction bd = calculateBuildingDestruction(building, geoProvider, waterHeight, waveVelocity);
                        task.Result.Buildings.Add(bd);
                    }
                }
            }

            // IsResult is set only when every step has finished without the early empty-zone
            // return.
            task.IsResult = true;
        }


        /// <summary>
        /// Корректировка Cri
        /// </summary>
        /// <param name="wgc1"></param>
        /// <param name="wgr0"></param>
        /// <param name="Wc"></param>
        /// <param name="Nn"></param>
        private static void CorrectionCri(this WaterGaugeResult wgr, WaterGaugeCharacteristics wgc1,
            WaterGaugeResult wgr0, double Wc, double Nn)
        {
            // While the crest speed is above the front speed, the front speed is raised to the
            // crest speed. Tf1, Qr1, H1 and Cr1 are then recomputed against the station-0 result,
            // and the check repeats. At the call site, Wc is Wb0 and Nn is godd.
            if (wgr.Cri > wgr.Cfi)
            {
                Trace.TraceInformation("Скорость движения гребня волны больше скорости движения фронта. " +
                    "Производится пересчет параметров волны прорыва в 1-м створе.");
                wgr.Cfi = wgr.Cri;
                wgr.Tfi = WaterGauge1Calculator.Tf1(wgr0.Tfi, wgc1.Li, wgr.Cfi, wgr0.Cfi);
                wgr.Qri = WaterGauge1Calculator.Qr1(Wc, wgr.Txi, wgr.Tfi, wgc1.Qbi);
                wgr.Hi = WaterGauge1Calculator.H1(wgc1.Hbi, Nn, wgr.Qri, wgc1.Qbi, wgc1.Ki);
                wgr.Cri = WaterGauge1Calculator.Cr1(wgc1.Vbi, Nn, wgc1.WaterGauge.RoughnessFactor, wgr.Hi, wgc1.Hbi);
                // Recursion works on the same result object, so each pass starts from the values
                // set by the one before.
                CorrectionCri(wgr, wgc1, wgr0, Wc, Nn);
            }
        }

        /// <summary>
        /// Calculate wave velocity in specified distance from start
        /// </summary>
        /// <param name="result">DamBreak calculation results</param>
        /// <param name="distance">Distance</param>
        /// <returns></returns>
        private static double calculateWaveVelocity(DamBreakResult result, double distance)
        {
            // The first pair of neighbouring results whose distances bracket the point gives a
            // linear interpolation of Vi. For example, stations at 1000 with Vi 4 and at 3000 with
            // Vi 2, queried at 2000, give dx 2000 and dl 1000, so (2 - 4) / 2000 * 1000 + 4 = 3.
            for (int i = 1; i < result.WaterGaugeResults.Count; i++)
            {
                if (result.WaterGaugeResults[i].Distance >= distance &&
                    result.WaterGaugeResults[i - 1].Distance <= distance)
                {
                    double dx = result.WaterGaugeResults[i].Distance - result.WaterGaugeResults[i - 1].Distance;
                    double dl = distance - result.WaterGaugeResults[i - 1].Distance;
                    return (result.WaterGaugeResults[i].Vi - result.WaterGaugeResults[i - 1].Vi) /
                        dx * dl + result.WaterGaugeResults[i - 1].Vi;
                }
            }

            // The result is 0 when no neighbouring pair brackets the distance, including when
            // there are fewer than two results.
            return 0;
        }

        /// <summary>
        /// Calculate destruction for specified building
        /// </summary>
        /// <param name="building">Building</param>
        /// <param name="geoProvider">Geoservice provider</param>
        /// <param name="waterHeight">Water height</param>
        /// <param name="waterVelocity">Water velocity</param>
        /// <returns>Building destruction result</returns>
        private static BuildingDestruction calculateBuildingDestruction(Building building, IGeoProvider geoProvider, double waterHeight, double waterVelocity)
        {
            BuildingDestruction bd = new BuildingDestruction()
            {
                Building = building
            };

            // Levels are checked in the order the provider returns them. The first level whose
            // speed and height thresholds are both reached wins, so that order decides the
            // outcome.
            foreach (DestructionLevelValues item in geoProvider.GetDestructionCharacteristics(building.BuildingTypeName))
            {
                if (waterVelocity >= item.Velocity && waterHeight >= item.WaterHeight)
                {
                    bd.DestructionLevel = item.DestructionLevel;
                    bd.Depth = waterHeight;

                    return bd;
                }
            }

            // With no level matched, any positive water height gives Weak with that depth.
            // Otherwise the building is Safe and its Depth is left unset.
            if (waterHeight > 0)
            {
                bd.DestructionLevel = DestructionLevel.Weak;
                bd.Depth = waterHeight;
            }
            else
            {
                bd.DestructionLevel = DestructionLevel.Safe;
            }

            return bd;
        }

        /// <summary>
        /// The river network near the flood points is built over the relief grid, and the station
        /// points are interpolated along it into a new set of flood points.
        /// </summary>
        private static FloodPoint[] interpolateFloodPoints(IReliefService reliefService, IGeoService geoService, FloodPoint[] floodPoints)
        {
            string riverLayerName = CommonSettings.Instance.TaskSettings.FreshetTask.RiverLayerName;
            double searchRadius = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;
            bool isCorrectRiverLevelByTopology = CommonSettings.Instance.TaskSettings.FreshetTask.IsCorrectRiverLevelByTopology;

            ExtentD extent = ExtentD.Empty;

            foreach (FloodPoint fp in floodPoints)
            {
                // Each point contributes a square of its own MaxRadius, or of CalculationDistance
                // when that is null. For example, a point at (1000, 2000) with radius 500 spans
                // 500 to 1500 by 1500 to 2500, and all squares are united.
                double radius = fp.MaxRadius != null ? (double)fp.MaxRadius : searchRadius;
                ExtentD floodPointExtent = new ExtentD(
                    fp.Point.X - radius, fp.Point.Y - radius,
                    fp.Point.X + radius, fp.Point.Y + radius);

                extent = ExtentD.Union(extent, floodPointExtent);
            }

            // River objects are read in the relief service's coordinate system, so the extent is
            // taken in that system too.
            MapObject[] riverMapObjects = geoService.GetObjects(riverLayerName, extent,
                reliefService.CoordSystemCode);

            RiverNetCalculator riverNetCalc = new RiverNetCalculator();

            // The river net calculator needs Begin with the relief grid, then AddRiver for each
            // river, then End, which returns the network vertices.
            riverNetCalc.Begin(reliefService.GetReliefBlockGrid());
            foreach (MapObject riverMapObject in riverMapObjects)
                riverNetCalc.AddRiver(riverMapObject.Geometry);
            RiverVertex[] riverNet = riverNetCalc.End();

            // When enabled, river levels on the network are corrected by topology before
            // interpolation.
            if (isCorrectRiverLevelByTopology)
            {
                TopologyRiverLevelCorrector corrector = new TopologyRiverLevelCorrector();
                corrector.Correct(riverNet);
            }

            RiverNetFloodInterpolator interpolator = new RiverNetFloodInterpolator()
            {
                Radius = searchRadius
            };

            // The interpolator follows the same Begin, AddFloodPoint, End order, and End returns
            // the point set that replaces the input.
            interpolator.Begin(riverNet);

            foreach (FloodPoint fp in floodPoints)
                interpolator.AddFloodPoint(fp);

            floodPoints = interpolator.End();

            return floodPoints;
        }

        #endregion
    }
}
