using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Common.Calculators;

using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;

using Cylevo.CS3.Source.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;

using Cylevo.InterMap.Geometry;

using System.Collections.ObjectModel;
using System.Diagnostics;
using Cylevo.CS3.Engine.Common.MyMath;

namespace Cylevo.CS3.Engine.ReactorDestruction
{
    public static class ReactorDestructionEngineModule
    {
        /// <summary>
        /// Target levels for the external gamma zones. Calculate builds one ellipse per entry, in
        /// this order, and the deepest of them sets both the trace-axis length and the zone
        /// searched for affected population.
        /// </summary>
        private static readonly List<int> Doses = new List<int>
        {
            5, 10, 50, 100, 250, 500, 750, 1000, 2000, 3000,
        };

        /// <summary>
        /// Thyroid dose levels used when iodine prophylaxis was not carried out. The list serves
        /// both adults and children, so each category gets six zones.
        /// </summary>
        private static readonly List<int> IodineIrradiationIsNotIodineProphylaxisDoneDoses =
            new List<int>
            {
                50,
                200,
                250,
                500,
                2500,
                5000,
            };

        /// <summary>
        /// Thyroid dose levels used when iodine prophylaxis was carried out, giving four zones per
        /// people category.
        /// </summary>
        private static readonly List<int> IodineIrradiationIsIodineProphylaxisDoneDoses = new List<int>
        {
            2,
            5,
            25,
            50,
        };

        /// <summary>
        /// 200 km expressed in metres; the point queries likewise reject distances above 200 km
        /// from the reactor.
        /// </summary>
        private const double RELIABILITY_ZONE_RADIUS = 200000; //метров

        private const string RELIABILITY_ZONE_NAME = "Область достоверности прогноза";

        /// <summary>
        /// 3 km expressed in metres; the point queries reject any distance of 3 km or less, so this
        /// zone is exactly the area they refuse to calculate.
        /// </summary>
        private const double SANITARY_ZONE_RADIUS = 3000; //метров

        private const string SANITARY_ZONE_NAME = "Санитарно-защитная зона АЭС";

        /// <summary>
        /// Fills task.Result from task.InputData in a fixed order. Gamma zones come first because
        /// their maximum depth is needed later for the trace axis; then protective-measure zones,
        /// epicentre and trace axis, the reliability and sanitary zones, the thyroid zones and
        /// finally the affected population. task.Result is replaced at the start, so a failure
        /// part-way leaves a partly filled result on the task when the exception is rethrown. The
        /// wind direction must have a value, since Direction.Value is read in several places.
        /// </summary>
        public static void Calculate(
            this ReactorDestructionTask task,
            IGeoService geoService)
        {
            try
            {
                if (task == null)
                {
                    throw new ArgumentNullException(nameof(task));
                }

                if (geoService == null)
                {
                    throw new ArgumentNullException(nameof(geoService));
                }

                if (task.InputData == null)
                {
                    throw new ArgumentNullException(nameof(task));
                }

                var gammaIrradiationCalculator = new GammaIrradiationCalculator();

                var gammaIrradiationZoneInputData = new GammaIrradiationZoneInputData();

                gammaIrradiationZoneInputData.CopyPropertiesFrom(task.InputData);

                // The input holds EndTime as a number of hours while the zone input expects a
                // TimeSpan, e.g. 12 becomes 12:00:00. Assigning it after the bulk copy makes this
                // the value left in place.
                gammaIrradiationZoneInputData.EndTime = TimeSpan.FromHours(task.InputData.EndTime);

                // Largest depth, in kilometres, among the gamma zones. It stays 0 when every zone
                // is empty, which collapses the trace axis to a zero-length line at the reactor.
                var maxEllipseZoneDepth = 0.0;

                task.Result = new ReactorDestructionResult();

                // The same variable is reassigned later for the adult and child thyroid groups.
                var groupName = "Зоны радиоактивного загрязнения местности";

                // Дозы внешнего облучения
                foreach (var dose in Doses)
                {
                    // One input object is mutated for every dose, so Dose is the only field that
                    // differs between iterations.
                    gammaIrradiationZoneInputData.Dose = dose;

                    var gammaIrradiationZone =
                        gammaIrradiationCalculator.CalculateGammaIrradiationZone(gammaIrradiationZoneInputData).Zone;

                    // No people category is passed here, so gamma zones carry
                    // PeopleCategory.Undefined.
                    var groupEllipseZone = createGroupEllipseZone(gammaIrradiationZone, task.InputData, geoService, groupName);
                    // Empty zones return from createGroupEllipseZone before Depth is assigned, so
                    // they never count toward the maximum.
                    if (groupEllipseZone.Depth != null)
                    {
                        if (groupEllipseZone.Depth > maxEllipseZoneDepth)
                        {
                            maxEllipseZoneDepth = groupEllipseZone.Depth.Value;
                        }
                    }

                    // The dose level is stored as text in Comments, e.g. "250", and is the only
                    // per-zone label of its level.
                    groupEllipseZone.Comments = $"{dose}";
                    // The same zone object goes into three lists, so a later change to one entry
                    // shows in all three. Both thyroid lists therefore start with all ten gamma
                    // zones before their own zones are appended.
                    task.Result.GammaIrradiationZones.Add(groupEllipseZone);

                    task.Result.ZonesIsIodineProphylaxisDone.Add(groupEllipseZone);
                    task.Result.ZonesIsNotIodineProphylaxisDone.Add(groupEllipseZone);
                }

                // Защитные мероприятия
                var protectiveMeasuresCalculator = new ProtectiveMeasuresCalculator();

                // Both protective passes below share this input object and only IrradiationTypes
                // changes between them. The whole-body pass must run first, because the organ pass
                // merges into the entries it creates.
                var protectiveMeasuresZonesInputData = new ProtectiveMeasuresZonesInputData();
                protectiveMeasuresZonesInputData.CopyPropertiesFrom(task.InputData);
                // The phase dose times are assigned after the bulk copy, so these are the values
                // the calculator sees.
                protectiveMeasuresZonesInputData.EarlyPhaseDoseTime = task.InputData.EarlyPhaseDoseTime;
                protectiveMeasuresZonesInputData.MiddlePhaseDoseTime = task.InputData.MiddlePhaseDoseTime;

                // "Зоны оповещения и применения средств индивидуальной защиты, дезактивации и йодной профилактики населения - Все тело"
                protectiveMeasuresZonesInputData.IrradiationTypes = IrradiationTypes.WholeBody;
                foreach (var zone in
                    protectiveMeasuresCalculator.CalculateProtectiveMeasuresZones(protectiveMeasuresZonesInputData).Zones)
                {
                    // In the whole-body pass each new entry gets AWholeBody/BWholeBody as well as
                    // its generic A and B.
                    var protectiveMeasureZone = createProtectiveMeasureZone(zone.Value, task.InputData, geoService, IrradiationTypes.WholeBody);
                    // Entries are sorted into the early or middle phase list; a zone whose phase
                    // is neither is dropped.
                    if (protectiveMeasureZone.Phase == AccidentPhases.EarlyPhase)
                    {
                        task.Result.ProtectiveMeasureZonesEarlyPhase.Add(protectiveMeasureZone);
                    }
                    else if (protectiveMeasureZone.Phase == AccidentPhases.MiddlePhase)
                    {
                        task.Result.ProtectiveMeasureZonesMiddlePhase.Add(protectiveMeasureZone);
                    }
                }

                // Зоны возможного радиоактивного загрязнения кожи населения бета-частицами и отдельных органов - Отдельные органы
                protectiveMeasuresZonesInputData.IrradiationTypes = IrradiationTypes.CertainOrgans;
                foreach (var zone in
                    protectiveMeasuresCalculator.CalculateProtectiveMeasuresZones(protectiveMeasuresZonesInputData).Zones)
                {
                    var protectiveMeasureZone = createProtectiveMeasureZone(zone.Value, task.InputData, geoService, IrradiationTypes.CertainOrgans);
                    if (protectiveMeasureZone.Phase == AccidentPhases.EarlyPhase)
                    {
                        // Entries are matched on the protective measure key. SingleOrDefault
                        // throws if the early list already holds two entries for the same measure.
                        var _view = task.Result.ProtectiveMeasureZonesEarlyPhase.SingleOrDefault(z => z.ProtectiveMeasure == zone.Key);
                        if (_view != null)
                        {
                            // Only the organ ellipses are copied over, so the existing entry keeps
                            // its whole-body ellipses and the generic A and B built in the
                            // whole-body pass.
                            _view.ACertainOrgans = protectiveMeasureZone.ACertainOrgans;
                            _view.BCertainOrgans = protectiveMeasureZone.BCertainOrgans;
                        }
                        else
                        {
                            // A measure with no whole-body counterpart is added as it stands, with
                            // its generic A and B built from the organ data.
                            task.Result.ProtectiveMeasureZonesEarlyPhase.Add(protectiveMeasureZone);
                        }
                    }
                    else if (protectiveMeasureZone.Phase == AccidentPhases.MiddlePhase)
                    {
                        // The same merge as for the early phase, run against the middle-phase
                        // list.
                        var _view = task.Result.ProtectiveMeasureZonesMiddlePhase.SingleOrDefault(z => z.ProtectiveMeasure == zone.Key);
                        if (_view != null)
                        {
                            _view.ACertainOrgans = protectiveMeasureZone.ACertainOrgans;
                            _view.BCertainOrgans = protectiveMeasureZone.BCertainOrgans;
                        }
                        else
                        {
                            task.Result.ProtectiveMeasureZonesMiddlePhase.Add(protectiveMeasureZone);
                        }
                    }
                }

                // Положение эпицентра аварии
                var reactorLocation = geoService.Transform(
                    new PointF(
                        (float)task.InputData.ReactorLongitude,
                        (float)task.InputData.ReactorLatitude),
                    task.InputData.CoordSystemCode,
                    CommonSettings.Instance.DefaultCS);

                //координаты точки реакторной сборки
                var reactorPoint = PrimitiveFactory.Point(new PointF((float)task.InputData.ReactorLongitude, (float)task.InputData.ReactorLatitude));
                //перевод координат точки реакторной сборки в систему задачи
                if (task.InputData.CoordSystemCode != task.InputData.OutputCoordSystemCode)
                {
                    // The epicentre is re-projected only when the input and output systems differ;
                    // otherwise the raw longitude and latitude are written out unchanged.
                    reactorPoint = geoService.Transform(reactorPoint, task.InputData.CoordSystemCode, task.InputData.OutputCoordSystemCode);
                }
                task.Result.EpicenterWkt = reactorPoint.ToWkt();

                // reactorLocation was transformed above into the configured default system. The
                // axis end is computed there by offsetting it along this angle, which is in
                // radians.
                var rotationAngle = _WindDirectionToRotationAngle(task.InputData.Weather.Wind.Direction.Value);

                // The axis runs from the reactor along the wind angle for the deepest gamma depth
                // in metres. For example, depth 40 km at angle 0 ends 40000 units along X, and at
                // angle π/2 it ends 40000 units along Y.
                var primitive = PrimitiveFactory.Polyline(
                    new[]
                    {
                        reactorLocation,
                        new PointF(
                            reactorLocation.X + (float)(maxEllipseZoneDepth * 1000 *
                                Math.Cos(rotationAngle)),
                            reactorLocation.Y + (float)(maxEllipseZoneDepth * 1000 *
                                Math.Sin(rotationAngle))),
                    });

                // Unlike the reliability and sanitary zones below, the axis is transformed only
                // when the output system differs from the default one.
                if (task.InputData.OutputCoordSystemCode != CommonSettings.Instance.DefaultCS)
                {
                    primitive = geoService.Transform(primitive, CommonSettings.Instance.DefaultCS, task.InputData.OutputCoordSystemCode);
                }

                task.Result.TraceAxisWkt = primitive.ToWkt();

                // Область достоверности прогноза
                primitive = PrimitiveFactory.Oval(
                    reactorLocation,
                    (float)Math.PI,
                    (float)RELIABILITY_ZONE_RADIUS,
                    (float)RELIABILITY_ZONE_RADIUS,
                    (float)RELIABILITY_ZONE_RADIUS,
                    (float)RELIABILITY_ZONE_RADIUS,
                    0.001f,
                    GeometryType.Polygon);

                // All four radii of the oval are 200000 m, so its outline is a 200 km circle
                // around the reactor. It is built as a Polygon, whereas the sanitary zone and the
                // ellipse zones are MultiPolygons, and it is projected into the output system
                // unconditionally.
                primitive = geoService.Transform(primitive, CommonSettings.Instance.DefaultCS, task.InputData.OutputCoordSystemCode);

                // The result's coordinate system is set here because the affected-population step
                // at the end reads task.Result.CoordSystemCode.
                task.Result.CoordSystemCode = task.InputData.OutputCoordSystemCode;

                task.Result.ReliabilityZone = createZone(RELIABILITY_ZONE_NAME, primitive.ToWkt(), task.InputData.OutputCoordSystemCode);

                // Санитарно-защитная зона
                primitive = PrimitiveFactory.Circle(
                    reactorLocation,
                    (float)SANITARY_ZONE_RADIUS,
                    GeometryType.MultiPolygon);

                // The 3000 m circle is built around reactorLocation in the default system and
                // projected into the output system just like the reliability zone.
                primitive = geoService.Transform(primitive, CommonSettings.Instance.DefaultCS, task.InputData.OutputCoordSystemCode);

                task.Result.SanitaryZone = createZone(SANITARY_ZONE_NAME, primitive.ToWkt(), task.InputData.OutputCoordSystemCode);

                // Йодная профилактика

                groupName = "Зоны поражения щитовидной железы - взрослые";
                // One calculator and one input object serve four rounds: adults without
                // prophylaxis, adults with, children without, children with. The category and flag
                // set before each loop decide which round it is, so the loops must stay in this
                // order.
                var iodineIrradiationCalculator = new IodineIrradiationCalculator();

                var iodineIrradiationZoneInputData = new IodineIrradiationZoneInputData();
                iodineIrradiationZoneInputData.CopyPropertiesFrom(task.InputData);
                iodineIrradiationZoneInputData.PeopleCategory = PeopleCategory.Adult;
                iodineIrradiationZoneInputData.IsIodineProphylaxisDone = false;

                //IsIodineProphylaxisDone = false
                foreach (var dose in IodineIrradiationIsNotIodineProphylaxisDoneDoses)
                {
                    iodineIrradiationZoneInputData.Dose = dose;

                    // Each ellipse becomes a group zone tagged with the adult category and the
                    // current group name.
                    var iodineIrradiationZoneEllipse =
                        iodineIrradiationCalculator
                            .CalculateIodineIrradiationZone(iodineIrradiationZoneInputData).Zone;

                    // Создание на основе полученных данных объекта эллипса и перевод местоположения и размера в необходимые СК
                    var groupEllipseZone = createGroupEllipseZone(iodineIrradiationZoneEllipse, task.InputData, geoService, groupName, PeopleCategory.Adult);

                    groupEllipseZone.Comments = $"{dose}";
                    // Zones without prophylaxis go only into ZonesIsNotIodineProphylaxisDone,
                    // after the gamma zones already there.
                    task.Result.ZonesIsNotIodineProphylaxisDone.Add(groupEllipseZone);
                }

                // IsIodineProphylaxisDone = true
                iodineIrradiationZoneInputData.IsIodineProphylaxisDone = true;
                foreach (var dose in IodineIrradiationIsIodineProphylaxisDoneDoses)
                {
                    iodineIrradiationZoneInputData.Dose = dose;

                    var iodineIrradiationZoneEllipse =
                        iodineIrradiationCalculator
                            .CalculateIodineIrradiationZone(iodineIrradiationZoneInputData).Zone;

                    // Создание на основе полученных данных объекта эллипса и перевод местоположения и размера в необходимые СК
                    var groupEllipseZone = createGroupEllipseZone(iodineIrradiationZoneEllipse, task.InputData, geoService, groupName, PeopleCategory.Adult);

                    groupEllipseZone.Comments = $"{dose}";
                    // Zones with prophylaxis go only into ZonesIsIodineProphylaxisDone.
                    task.Result.ZonesIsIodineProphylaxisDone.Add(groupEllipseZone);
                }

                // Детское население

                groupName = "Зоны поражения щитовидной железы - дети";

                // IsIodineProphylaxisDone = false
                iodineIrradiationZoneInputData.PeopleCategory = PeopleCategory.Child;
                // The previous loop left the flag at true, so it must be reset here; the line just
                // above switches the category to children.
                iodineIrradiationZoneInputData.IsIodineProphylaxisDone = false;
                foreach (var dose in IodineIrradiationIsNotIodineProphylaxisDoneDoses)
                {
                    iodineIrradiationZoneInputData.Dose = dose;

                    var iodineIrradiationZoneEllipse =
                        iodineIrradiationCalculator
                            .CalculateIodineIrradiationZone(iodineIrradiationZoneInputData).Zone;

                    // Создание на основе полученных данных объекта эллипса и перевод местоположения и размера в необходимые СК
                    var groupEllipseZone = createGroupEllipseZone(iodineIrradiationZoneEllipse, task.InputData, geoService, groupName, PeopleCategory.Child);

                    groupEllipseZone.Comments = $"{dose}";
                    task.Result.ZonesIsNotIodineProphylaxisDone.Add(groupEllipseZone);
                }

                // IsIodineProphylaxisDone = true
                iodineIrradiationZoneInputData.IsIodineProphylaxisDone = true;
                // The same four-dose list as for adults, now for children with prophylaxis.
                foreach (var dose in IodineIrradiationIsIodineProphylaxisDoneDoses)
                {
                    iodineIrradiationZoneInputData.Dose = dose;

                    var iodineIrradiationZoneEllipse =
                        iodineIrradiationCalculator
                            .CalculateIodineIrradiationZone(iodineIrradiationZoneInputData).Zone;

                    // Создание на основе полученных данных объекта эллипса и перевод местоположения и размера в необходимые СК
                    var groupEllipseZone = createGroupEllipseZone(iodineIrradiationZoneEllipse, task.InputData, geoService, groupName, PeopleCategory.Child);

                    groupEllipseZone.Comments = $"{dose}";
                    task.Result.ZonesIsIodineProphylaxisDone.Add(groupEllipseZone);
                }

                // Depth is nullable, and null sorts lowest in LINQ ordering, so empty zones fall
                // to the end under descending order and a zone with a depth is preferred.
                var deepestGammaIrradiationZone = task.Result.GammaIrradiationZones.OrderByDescending(z => z.Depth).FirstOrDefault();

                // FirstOrDefault gives null only when the gamma list is empty.
                if (deepestGammaIrradiationZone != null)
                {
                    // Two layer settings are passed: one pairs the settlement layer with the
                    // buildings layer, the other holds the buildings layer alone. Both names come
                    // from the global task settings.
                    var affectedObjectCalculator =
                        new AffectedObjectCalculator
                        {
                            AffectedObjectCalculatorProperties = new List<AffectedObjectCalculatorProperties>
                            {
                                new AffectedObjectCalculatorProperties
                                {
                                    SettlementLayerName = CommonSettings.Instance.TaskSettings.ReactorDestructionTask.SettelmentLayer,
                                    BuildingsLayerName = CommonSettings.Instance.TaskSettings.ReactorDestructionTask.BuildingsLayerName,
                                },
                                new AffectedObjectCalculatorProperties
                                {
                                    BuildingsLayerName = CommonSettings.Instance.TaskSettings.ReactorDestructionTask.BuildingsLayerName,
                                },
                            },
                        };

                    // The deepest zone's WKT is parsed back in its own coordinate system, and the
                    // population found is reported in the result system set earlier.
                    task.Result.AccidentZonePopulations = affectedObjectCalculator
                        .Calculate(
                            task.InputData.DateTime,
                            Primitive.FromWkt(deepestGammaIrradiationZone.Wkt, deepestGammaIrradiationZone.CoordSystemCode),
                            task.Result.CoordSystemCode)
                        .ToArray();
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; the bare throw keeps the original stack trace for
                // the caller.
                Trace.TraceError(e.Message);

                // Пробрасываем дальше
                throw;
            }
        }

        /// <summary>
        /// Returns the gamma dose rate at one point. The point WKT is read as already being in the
        /// output system (it is not transformed), while the reactor is moved from the input to the
        /// output system. The distance between them must be above 3 km and at most 200 km,
        /// otherwise an exception with the method's message is thrown.
        /// </summary>
        public static double GetGammaIrradiationInPoint(
            this ReactorDestructionTaskInputData inputData,
            string pointWkt,
            IGeoService geoService)
        {
            if (inputData == null)
            {
                throw new ArgumentNullException(nameof(inputData));
            }
            // Only the first point of the first primitive is used. Parsing happens before the try,
            // so an unreadable WKT throws without being logged.
            var primitive = Primitive.FromWkt(pointWkt)[0];
                
            try
            {
                var reactorLocation = geoService.Transform(
                    new PointF(
                        (float)inputData.ReactorLongitude,
                        (float)inputData.ReactorLatitude),
                    inputData.CoordSystemCode,
                    inputData.OutputCoordSystemCode);

                // Plain Euclidean distance in output-system units divided by 1000. A point 150000
                // units away gives 150, so it passes the check.
                var distance = Math.Sqrt(Math.Pow(primitive.Points[0].X - reactorLocation.X, 2) + Math.Pow(primitive.Points[0].Y - reactorLocation.Y, 2)) / 1000;

                // Exactly 3 km is rejected; exactly 200 km is still accepted.
                if (distance <= 3)
                {
                    throw new Exception(
                        "Методика не позволяет произвести расчёт мощности дозы гамма-излучения для расстояний, " +
                        "составляющих менее 3 км от места расположения ректора.");
                }
                else if (distance > 200)
                {
                    throw new Exception(
                        "Методика не позволяет произвести расчёт мощности дозы гамма-излучения для расстояний, " +
                        "превышающих 200 км от места расположения ректора.");
                }

                var gammaIrradiationCalculator = new GammaIrradiationCalculator();

                var gammaIrradiationInPointInputData = new GammaIrradiationInPointInputData();
                gammaIrradiationInPointInputData.CopyPropertiesFrom(inputData);

                gammaIrradiationInPointInputData.EndTime = TimeSpan.FromHours(inputData.EndTime);

                // The inverse of the wind transform maps the point into the reactor-centred frame
                // whose X axis follows the trace. Its coordinates are then scaled to kilometres,
                // so 10000 units along the trace becomes X = 10.
                var point = LinearTransform
                    .FromWindDirection(
                        inputData.Weather.Wind.Direction.Value,
                        reactorLocation)
                    .GetInverseTransform()
                    .Transform(primitive.Points[0]);

                gammaIrradiationInPointInputData.X = point.X / 1000;

                gammaIrradiationInPointInputData.Y = point.Y / 1000;


                // Only DoseRate is taken from the calculator result.
                return gammaIrradiationCalculator
                    .CalculateGammaIrradiationInPoint(gammaIrradiationInPointInputData).DoseRate;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Finds when the radioactive cloud reaches a point and the gamma dose received there. It
        /// returns null when the point is level with or behind the reactor along the trace, or when
        /// the cloud brings no dose. It returns a result with Dose 0 when the exposure window is
        /// empty. Measurements within trustInterval of the point can replace the modelled dose
        /// rate; when a list is passed, trustInterval must have a value.
        /// </summary>
        public static RadioactiveCloudInPointResult GetRadioactiveCloudArrivalTime(
            this ReactorDestructionTaskInputData inputData,
            string wkt,
            IGeoService geoService, 
            MeasurementDataPoint[] radiationMeasurementPointList = null,
            double? trustInterval = null)
        {
            try
            {
                if (geoService == null)
                {
                    throw new ArgumentNullException(nameof(geoService));
                }

                if (inputData == null)
                {
                    throw new ArgumentNullException(nameof(inputData));
                }

                // Unlike GetGammaIrradiationInPoint, this point is moved from the input to the
                // output system, just like the reactor, so both are compared in the same system.
                var primitive = Primitive.FromWkt(wkt)[0];

                var point = geoService
                    .Transform(
                        new PointF(primitive[0].X, primitive[0].Y),
                        inputData.CoordSystemCode,
                        inputData.OutputCoordSystemCode);

                var reactorLocation = geoService.Transform(
                    new PointF(
                        (float)inputData.ReactorLongitude,
                        (float)inputData.ReactorLatitude),
                    inputData.CoordSystemCode,
                    inputData.OutputCoordSystemCode);

                // The same 3 to 200 km gate as the dose-rate query, with the same bounds.
                var distance = Math.Sqrt(Math.Pow(point.X - reactorLocation.X, 2) + Math.Pow(point.Y - reactorLocation.Y, 2)) / 1000;

                if (distance <= 3)
                {
                    throw new Exception(
                        "Методика не позволяет произвести расчёт мощности дозы гамма-излучения для расстояний, " +
                        "составляющих менее 3 км от места расположения ректора.");
                }
                else if (distance > 200)
                {
                    throw new Exception(
                        "Методика не позволяет произвести расчёт мощности дозы гамма-излучения для расстояний, " +
                        "превышающих 200 км от места расположения ректора.");
                }

                var windDirection = inputData.Weather.Wind.Direction.Value;
                var transform = LinearTransform
                    .FromWindDirection(windDirection,
                        reactorLocation)
                    .GetInverseTransform();

                var pointD = transform.Transform(point);

                // An X of zero or less means the point lies on or behind the crosswind line
                // through the reactor. The method returns null rather than a zero-dose result.
                if (pointD.X <= 0)
                {
                    return null;
                }

                var radioactiveCloudInPointInputData = new RadioactiveCloudInPointInputData();
                radioactiveCloudInPointInputData.CopyPropertiesFrom(inputData);
                radioactiveCloudInPointInputData.RadiationShieldType = inputData.RadiationShieldType;

                // The calculator expects coordinates in kilometres.
                radioactiveCloudInPointInputData.X = pointD.X / 1000;
                radioactiveCloudInPointInputData.Y = pointD.Y / 1000;

                var radioactiveCloudInPointResult = new RadioactiveCloudCalculator()
                    .CalculateRadioactiveCloudInPoint(radioactiveCloudInPointInputData);

                // Если в исходной точке нет РОВ, то в данной точке облучения не будет. Переходим сразу к результатам
                if (radioactiveCloudInPointResult.Dose == 0)
                {
                    return null;
                }

                var gammaIrradiationCalculator = new GammaIrradiationCalculator();

                var gammaIrradiationInPointInputData = new GammaIrradiationInPointInputData();
                // Dose accumulation starts at the later of the requested start and the cloud
                // arrival. For example, a start of 2 h with an arrival of 5 h starts at 5 h.
                gammaIrradiationInPointInputData.StartTime = inputData.StartTimeInPoint > radioactiveCloudInPointResult.TimeOfArrival
                    ? inputData.StartTimeInPoint
                    : radioactiveCloudInPointResult.TimeOfArrival;

                gammaIrradiationInPointInputData.CopyPropertiesFrom(inputData);

                gammaIrradiationInPointInputData.EndTime = inputData.EndTimeInPoint;
                gammaIrradiationInPointInputData.RadiationShieldType = inputData.RadiationShieldType;

                // The gamma calculation uses the coordinates returned by the cloud calculator, not
                // pointD directly.
                gammaIrradiationInPointInputData.X = radioactiveCloudInPointResult.X;
                gammaIrradiationInPointInputData.Y = radioactiveCloudInPointResult.Y;

                // Проверить, что не получился некорректный интервал для расчета дозы
                if (gammaIrradiationInPointInputData.StartTime > gammaIrradiationInPointInputData.EndTime)
                {
                    // For example, arrival at 30 h with EndTimeInPoint of 24 h puts the start
                    // after the end. The dose is zeroed but the arrival time is still returned.
                    radioactiveCloudInPointResult.Dose = 0;
                    return radioactiveCloudInPointResult;
                }

                // Stays null unless measurements are supplied and at least one lies within
                // trustInterval of the point.
                MeasurementDataPoint measurementDataPoint = null;

                //определение истоинности показаний радиационной обстановки в точки
                if (radiationMeasurementPointList != null)
                {
                    //перевод координат в МСК
                    foreach (var mdp in radiationMeasurementPointList)
                    {
                        // The transformed coordinates overwrite Longitude and Latitude on the
                        // caller's own measurement objects.
                        var pointF = geoService
                            .Transform(
                                new PointF((float)mdp.Longitude, (float)mdp.Latitude),
                                inputData.CoordSystemCode,
                                inputData.OutputCoordSystemCode);

                        mdp.Latitude = pointF.Y;
                        mdp.Longitude = pointF.X;
                    }

                    // The window runs from DateTime plus StartTimeInPoint to DateTime plus
                    // EndTimeInPoint. For example, DateTime 08:00 with 2 h and 10 h gives 10:00 to
                    // 18:00. trustInterval.Value throws if a list was given without an interval.
                    measurementDataPoint = GetLastMeasurementPoint(radiationMeasurementPointList, trustInterval.Value, point,
                        inputData.DateTime.AddTicks(inputData.StartTimeInPoint.Ticks),
                        inputData.DateTime.AddTicks(inputData.EndTimeInPoint.Ticks));
                }
                
                if (measurementDataPoint != null)
                {
                    // MeasurementTime is the absolute gap between the reading and the task
                    // DateTime, so a reading taken before DateTime still gives a positive offset.
                    gammaIrradiationInPointInputData.MeasurementTime = (measurementDataPoint.DateTime - inputData.DateTime).Duration();

                    //использование измеренных данных по радиоактивности в качестве исходных (вместо теоритических)
                    gammaIrradiationInPointInputData.MeasuredDoseRate = measurementDataPoint.Value;
                }

                var gammaIrradiationInPointResult =
                    gammaIrradiationCalculator.CalculateGammaIrradiationInPoint(gammaIrradiationInPointInputData);

                //радиоактивное облучения в любой точке округления до трех знаков
                radioactiveCloudInPointResult.Dose = Math.Round(gammaIrradiationInPointResult.Dose, 3);
                return radioactiveCloudInPointResult;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw;
            }
        }
    #region private методы получения показаний радиоактмвности в близости точек
        /// <summary>
        /// Получить последнее измерение в указанном радиусе и в указанном диапазоне дат
        /// </summary>
        /// <param name="radiationMeasurementPointList">список точек пользовательских измерений</param>
        /// <param name="trustInterval">радус, в котором используются измерения</param>
        /// <param name="pointF">точка, в близости которой ихзмеряется активность</param>
        /// <param name="beginDateTime">время начала аварии</param>
        /// <param name="endDateTime">время прихода РОВ в точку измерения</param>
        /// <returns></returns>
        private static MeasurementDataPoint GetLastMeasurementPoint(MeasurementDataPoint[] radiationMeasurementPointList,
            double trustInterval, PointF pointF, DateTime beginDateTime, DateTime endDateTime)
        {
            // Distances are Euclidean over the stored Longitude and Latitude, so the point and the
            // measurements must already be in one system, as the caller arranges. trustInterval is
            // expressed in that system's units.
            MeasurementDataPoint result = null;
            
            // The query is deferred, so the distances are recomputed each time it is enumerated by
            // Count, Any and the selections below.
            var selectRadationMeasurementPointLists = radiationMeasurementPointList
                .Select(r =>
                {
                    var distance =
                        Math.Sqrt(Math.Pow(pointF.X - r.Longitude, 2) + Math.Pow(pointF.Y - r.Latitude, 2));

                    return new { measurmentPoint = r, radius = distance };
                })
                .Where(srm => srm.radius <= trustInterval);

            // With no reading inside the radius the result is null, and the caller keeps the
            // modelled dose rate.
            if (selectRadationMeasurementPointLists.Count() == 0)
            {
                return result;
            }

            //выбор показателя с максимальным значением
            if (selectRadationMeasurementPointLists
                .Any(l => l.measurmentPoint.DateTime >= beginDateTime && l.measurmentPoint.DateTime <= endDateTime))
            {
                // Inside the window (both bounds inclusive) the highest reading wins, whatever its
                // time. On equal values, the stable ordering keeps the earliest one in list order.
                result = selectRadationMeasurementPointLists
                    .Where(l => l.measurmentPoint.DateTime >= beginDateTime && l.measurmentPoint.DateTime <= endDateTime)
                    .OrderByDescending(rm => rm.measurmentPoint.Value).First().measurmentPoint;
            }
            //есди "поздние измерения"
            else
            {
                //выбор показателя с минимальным значением разницы между временем замера и временами аварии и прихода РОВ
                result = selectRadationMeasurementPointLists
                    .OrderBy(rm => 
                        (rm.measurmentPoint.DateTime.Subtract(beginDateTime)).Duration().TotalSeconds 
                            + (rm.measurmentPoint.DateTime.Subtract(endDateTime)).Duration().TotalSeconds)
                    .First().measurmentPoint;
            }

            // Outside the window, the score |t−begin| + |t−end| equals the window length plus
            // twice the gap to the nearer edge, so the reading closest to the window wins. For
            // example, with a 10:00–12:00 window, readings at 13:00 and 15:00 score 4 h and 8 h,
            // so 13:00 is chosen.
            return result;
        }
    #endregion
        /// <summary>
        /// Copies the catalogue's entries into a new ObservableCollection. Adding or removing items
        /// there leaves the catalogue itself untouched, though the items are shared.
        /// </summary>
        public static ObservableCollection<RadiationShieldType> GetRadiationShields()
        {
            return new ObservableCollection<RadiationShieldType>(
                RadiationShieldsCatalogue.Instance);
        }

        /// <summary>
        /// The same copy, made from the catalogue's transport entries.
        /// </summary>
        public static ObservableCollection<RadiationShieldType> GetRadiationShieldsTransport()
        {
            return new ObservableCollection<RadiationShieldType>(
                RadiationShieldsCatalogue.Transport);
        }

        /// <summary>
        /// Computes the dose along an evacuation route. Route points are moved to the output
        /// system, then into the reactor-centred trace frame in kilometres. An extra point on the
        /// trace axis is inserted wherever two consecutive points lie on opposite sides of it. The
        /// calculator gets the route, the requested speed and StartTimeInPoint as its start time;
        /// unlike the point queries, no 3–200 km distance check is made.
        /// </summary>
        public static EvacuationRouteResult GetEvacuationIrradiation(
            this ReactorDestructionTaskInputData inputData,
            string wkt,
            double speed,
            IGeoService geoService)
        {
            try
            {
                if (geoService == null)
                {
                    throw new ArgumentNullException(nameof(geoService));
                }

                if (inputData == null)
                {
                    throw new ArgumentNullException(nameof(inputData));
                }

                var primitive = Primitive.FromWkt(wkt);

                var reactorLocation = geoService.Transform(
                    new PointF(
                        (float)inputData.ReactorLongitude,
                        (float)inputData.ReactorLatitude),
                    inputData.CoordSystemCode,
                    inputData.OutputCoordSystemCode);

                // The inverse wind transform is built once from the reactor position and reused
                // for every route point.
                var transform = LinearTransform
                    .FromWindDirection(inputData.Weather.Wind.Direction.Value, reactorLocation)
                    .GetInverseTransform();

                var evacuationRoute = new List<EvacuationRouteInputData.RoutePoint>();

                // Only the first primitive of the WKT is walked, vertex by vertex in order.
                foreach (var point in primitive[0])
                {
                    var routePointLocation = geoService
                        .Transform(new PointF(point.X, point.Y),
                            inputData.CoordSystemCode,
                            inputData.OutputCoordSystemCode);

                    var pointD = transform.Transform(routePointLocation.X, routePointLocation.Y);

                    //смещение, координаты с предыдущей точкой разных знаков
                    pointD.X /= 1000;
                    pointD.Y /= 1000;

                    var routePoint = new EvacuationRouteInputData.RoutePoint(pointD.X, pointD.Y);

                    // A point is appended directly when the route is empty or when the product of
                    // the two Y values is not negative, meaning both lie on the same side of the
                    // axis or one lies on it. For example, a previous Y of 2 and a new Y of −1
                    // give −2, so an axis point is inserted first.
                    if (evacuationRoute.Count == 0 || (evacuationRoute[evacuationRoute.Count - 1].Y * routePoint.Y >= 0))
                    {
                        evacuationRoute.Add(routePoint);

                        continue;
                    }

                    var lastRoutePoint = evacuationRoute[evacuationRoute.Count - 1];
                    // The returned value becomes the X of a point placed on the axis at Y = 0.
                    // When it is null, no axis point is added, but the new route point is still
                    // appended.
                    var xx = GeometricalOperations.LineIntersectionX(lastRoutePoint.X, lastRoutePoint.Y,
                        routePoint.X, routePoint.Y);

                    if (xx != null)
                    {
                        lastRoutePoint.X /= 1000;
                        lastRoutePoint.Y /= 1000;

                        var intersectionPoint = new EvacuationRouteInputData.RoutePoint((double) xx, 0);
                        evacuationRoute.Add(intersectionPoint);
                    }

                    evacuationRoute.Add(routePoint);
                }

                var evacuationIrradiationInputData = new EvacuationRouteInputData();
                evacuationIrradiationInputData.CopyPropertiesFrom(inputData);

                evacuationIrradiationInputData.RadiationShieldType = inputData.RadiationShieldType;
                evacuationIrradiationInputData.EvacuationRoute = evacuationRoute.ToArray();
                evacuationIrradiationInputData.StartTime = inputData.StartTimeInPoint;
                evacuationIrradiationInputData.Speed = speed;

                var evacuationIrradiationCalculator = new EvacuationIrradiationCalculator();

                return evacuationIrradiationCalculator
                    .CalculateEvacuationIrradiation(evacuationIrradiationInputData);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns arrival time, gamma dose and thyroid doses for one point or area. It returns
        /// null when the point is behind the reactor along the trace or when any calculation fails,
        /// so it can be called over many objects without stopping. A null inputData, an unreadable
        /// WKT or a failure while picking the centre still throw, because these steps run before
        /// the try.
        /// </summary>
        public static ReactorDestructionDosesInPoint GetDoseInPoint(
            this ReactorDestructionTaskInputData inputData,
            string pointWkt,
            IGeoService geoService)
        {
            if (inputData == null)
            {
                throw new ArgumentNullException(nameof(inputData));
            }

            var geometry = Primitive.FromWkt(pointWkt);
            var point = PointF.Empty;
            // For a MultiPolygon the centre of the geometry is used; for any other type, the first
            // point of the first primitive.
            if (geometry.GeometryType == GeometryType.MultiPolygon)
            {
                point = PrimitiveOp.GetCenter(geometry);
            }
            else
            {
                point = geometry[0].Points[0];
            }

            try
            {
                // The point is read as being in the input system and moved to the output system,
                // like the reactor.
                point = geoService.Transform(point, inputData.CoordSystemCode, inputData.OutputCoordSystemCode);

                var reactorLocation = geoService.Transform(
                    new PointF((float)inputData.ReactorLongitude, (float)inputData.ReactorLatitude),
                    inputData.CoordSystemCode, inputData.OutputCoordSystemCode);

                var pointD = LinearTransform
                                .FromWindDirection(inputData.Weather.Wind.Direction.Value, reactorLocation).GetInverseTransform()
                                .Transform(point.X, point.Y);
                // Only strictly negative X is rejected here, so a point exactly on the crosswind
                // line through the reactor is still calculated, whereas
                // GetRadioactiveCloudArrivalTime rejects X ≤ 0.
                if (pointD.X < 0)
                {
                    // Точка попала на противоположную сторону от направления и облучения нет
                    return null;
                }

                var radioactiveCloudInPointInputData = new RadioactiveCloudInPointInputData();
                radioactiveCloudInPointInputData.CopyPropertiesFrom(inputData);
                radioactiveCloudInPointInputData.RadiationShieldType = inputData.RadiationShieldType;

                radioactiveCloudInPointInputData.X = pointD.X / 1000;
                radioactiveCloudInPointInputData.Y = pointD.Y / 1000;

                // Here the cloud calculation supplies only TimeOfArrival; its dose is not used.
                var radioactiveCloudInPointResult = new RadioactiveCloudCalculator()
                    .CalculateRadioactiveCloudInPoint(radioactiveCloudInPointInputData);

                var gammaIrradiationCalculator = new GammaIrradiationCalculator();

                var gammaIrradiationInPointInputData = new GammaIrradiationInPointInputData();
                gammaIrradiationInPointInputData.CopyPropertiesFrom(inputData);

                // The dose window ends at the task's EndTime in hours, not at EndTimeInPoint as in
                // the arrival-time query.
                gammaIrradiationInPointInputData.EndTime = TimeSpan.FromHours(inputData.EndTime);

                gammaIrradiationInPointInputData.X = pointD.X / 1000;
                gammaIrradiationInPointInputData.Y = pointD.Y / 1000;

                var gammaIrradiationInPointResult =
                    gammaIrradiationCalculator.CalculateGammaIrradiationInPoint(gammaIrradiationInPointInputData);

                var iodineIrradiationCalculator = new IodineIrradiationCalculator();

                var iodineIrradiationInPointInputData = new IodineIrradiationInPointInputData();
                iodineIrradiationInPointInputData.CopyPropertiesFrom(inputData);

                // Thyroid doses are always computed without prophylaxis, and one call yields both
                // the adult and the child value.
                iodineIrradiationInPointInputData.IsIodineProphylaxisDone = false;

                iodineIrradiationInPointInputData.X = pointD.X / 1000;
                iodineIrradiationInPointInputData.Y = pointD.Y / 1000;

                // Because this fresh result is replaced only on success, AdultDose and
                // ChildrenDose keep their default values when the iodine calculator throws below,
                // and the gamma dose and arrival time are still returned.
                var iodineIrradiationInPointResult = new IodineIrradiationInPointResult();
                
                try
                {
                    iodineIrradiationInPointResult = iodineIrradiationCalculator.CalculateIodineIrradiationInPoint(iodineIrradiationInPointInputData);
                }
                catch
                {
                    // Защитное действие: для облучения людей ниже границы облучения щитовидной железы
                }
                
                return new ReactorDestructionDosesInPoint
                {
                    TimeOfArrival = radioactiveCloudInPointResult.TimeOfArrival,
                    Dose = gammaIrradiationInPointResult.Dose,
                    AdultDose = iodineIrradiationInPointResult.AdultDose,
                    ChildrenDose = iodineIrradiationInPointResult.ChildrenDose,
                };
            }
            catch (Exception)
            {
                // Защитное действие: не выдавать исключения, если не удалось расчитать в пункте
                return null;
            }
        }

        /// <summary>
        /// Aggregates doses over objects, each given as several point or area WKTs under an integer
        /// key. For each key the gamma, adult and child doses are maximised independently, so they
        /// may come from different points, while TimeOfArrival always comes from the point with the
        /// highest gamma dose. A key whose WKTs are all empty or all fail still gets an entry
        /// holding a fresh result that was never filled.
        /// </summary>
        public static Dictionary<int,ReactorDestructionDosesInPoint> GetDosesInPointForGroupObject(
            this ReactorDestructionTaskInputData inputData,
            Dictionary<int, string[]> localities,
            IGeoService geoService)
        {
            var repdips = new Dictionary<int, ReactorDestructionDosesInPoint>();

            foreach (var locallity in localities)
            {
                var repdip = new ReactorDestructionDosesInPoint();

                foreach (var pointWkt in locallity.Value)
                {
                    if (!string.IsNullOrEmpty(pointWkt))
                    {
                        // Points that fail or lie behind the reactor give null and are skipped. A
                        // WKT that cannot be parsed still throws out of the whole call.
                        var reactorDestructionDosesInPoint = GetDoseInPoint(inputData, pointWkt, geoService);
                        if (reactorDestructionDosesInPoint != null)
                        {
                            //определение точки с максимальной дозой у.о. и временем прихода РОВ в неё
                            if (repdip.Dose < reactorDestructionDosesInPoint.Dose)
                            {
                                 // The strict comparison keeps the first point on ties, so its
                                 // arrival time is the one reported.
                                 repdip.Dose = reactorDestructionDosesInPoint.Dose;
                                repdip.TimeOfArrival = reactorDestructionDosesInPoint.TimeOfArrival;
                            }

                            //определение точки с максимальной дозой для взрослых
                            if (repdip.AdultDose < reactorDestructionDosesInPoint.AdultDose)
                            {
                                repdip.AdultDose = reactorDestructionDosesInPoint.AdultDose;
                            }

                            //определение точки с максимальной дозой для детей
                            if (repdip.ChildrenDose < reactorDestructionDosesInPoint.ChildrenDose)
                            {
                                repdip.ChildrenDose = reactorDestructionDosesInPoint.ChildrenDose;
                            }
                        }
                    }
                }

                // Keys come from a dictionary, so Add never meets a duplicate.
                repdips.Add(locallity.Key, repdip);
            }

            return repdips;
        }

        /// <summary>
        /// Converts the wind direction in degrees into the rotation angle in radians used for the
        /// trace axis and the ellipses. 270 gives 0, 180 gives π/2, 90 gives π and 0 gives 3π/2.
        /// Values are not normalised, so 360 gives −π/2, which points the same way as 3π/2.
        /// </summary>
        private static double _WindDirectionToRotationAngle(double windDirection)
        {
            return (-windDirection + 270) * Math.PI / 180;
        }

        /// <summary>
        /// Builds the map shape for one calculator zone: an ellipse in the default system, centred
        /// half its depth from the reactor along the trace, then projected into the output system.
        /// An empty zone comes back with only its group, category, title and empty flag set, and
        /// without Wkt, sizes or coordinate system.
        /// </summary>
        private static GroupEllipseZone createGroupEllipseZone(
            EllipseZoneParameters zone,
            ReactorDestructionTaskInputData inputData,
            IGeoService geoService,
            string groupName = "",
            PeopleCategory category = PeopleCategory.Undefined)
        {
            var result = new GroupEllipseZone();

            result.GroupName = groupName;

            result.Category = category;

            result.Title = zone.Title;
            result.IsEmpty = zone.IsEmpty;

            if (zone.IsEmpty)
            {
                return result;
            }

            result.Width = zone.Width;
            result.Depth = zone.Depth;
            result.Area = zone.Area;
            result.CoordSystemCode = inputData.OutputCoordSystemCode;

            // Depth and width arrive in kilometres and become half-sizes in metres. For example,
            // depth 20 km and width 4 km give a = 10000 and b = 2000, so the centre sits 10000 m
            // from the reactor.
            var a = (float)zone.Depth * 1000 / 2;
            var b = (float)zone.Width * 1000 / 2;

            // Местоположение эпицентра
            var point = geoService.Transform(
                new PointF((float)inputData.ReactorLongitude, (float)inputData.ReactorLatitude),
                inputData.CoordSystemCode, CommonSettings.Instance.DefaultCS);

            // The reactor was placed above in the configured default system, where the ellipse is
            // constructed; the same wind direction drives both the centre shift and the rotation.
            var windDirection = inputData.Weather.Wind.Direction.Value;
            var rotationAngle = _WindDirectionToRotationAngle(windDirection);

            // Смещение центра эллипса на расстояние а от эпицентра
            var center = LinearTransform
                .FromWindDirection(windDirection, point)
                .Transform(a, 0);

            var primitive = PrimitiveFactory.Oval(center.ToPointF(), (float)(rotationAngle + Math.PI), a, a, b, b, 0.001f, GeometryType.MultiPolygon);

            // Only the finished outline is projected into the output system, so a and b are
            // applied in default-system units.
            primitive = geoService.Transform(primitive, CommonSettings.Instance.DefaultCS, inputData.OutputCoordSystemCode);

            result.Wkt = primitive.ToWkt();

            return result;
        }

        /// <summary>
        /// Wraps a calculator protective-measure zone with ellipses for its A and B levels. The
        /// irradiation type decides which type-specific pair is also filled. After the switch, the
        /// generic A and B are always rebuilt from the same data whatever the type. Each label
        /// combines the dose, a unit chosen by phase and the level, e.g. "100 мГр (уровень А)" for
        /// an early-phase DoseA of 100.
        /// </summary>
        private static ProtectiveMeasureZoneWkt createProtectiveMeasureZone(
            ProtectiveMeasureZone _zone,
            ReactorDestructionTaskInputData inputData,
            IGeoService geoService,
            IrradiationTypes irradiationType)
        {
            // A, B

            var zone = new ProtectiveMeasureZoneWkt();

            zone.DoseA = _zone.DoseA;
            zone.DoseB = _zone.DoseB;

            zone.IrradiationTypeA = _zone.IrradiationTypeA;
            zone.IrradiationTypeB = _zone.IrradiationTypeB;

            zone.ProtectiveMeasure = _zone.ProtectiveMeasure;
            zone.Phase = _zone.Phase;

            var period = string.Empty;
            // Early-phase doses are labelled in milligray and middle-phase doses in millisievert;
            // any other phase gets no unit text.
            if (_zone.Phase == AccidentPhases.EarlyPhase)
            {
                period = "мГр";
            }
            else if(_zone.Phase == AccidentPhases.MiddlePhase)
            {
                period = "мЗв";
            }

            switch (irradiationType)
            {
                case IrradiationTypes.WholeBody:
                    // These ellipses get a whole-body suffix on the calculator title, while the
                    // organ ellipses below get an organ suffix.
                    zone.AWholeBody = createGroupEllipseZone(_zone.A, inputData, geoService);
                    zone.AWholeBody.Comments = $"{_zone.DoseA} {period} (уровень А)";
                    zone.AWholeBody.Title = $"{zone.AWholeBody.Title} (все тело)";

                    zone.BWholeBody = createGroupEllipseZone(_zone.B, inputData, geoService);
                    zone.BWholeBody.Comments = $"{_zone.DoseB} {period} (уровень Б)";
                    zone.BWholeBody.Title = $"{zone.BWholeBody.Title} (все тело)";
                    break;

                case IrradiationTypes.CertainOrgans:
                    zone.ACertainOrgans = createGroupEllipseZone(_zone.A, inputData, geoService);
                    zone.ACertainOrgans.Comments = $"{_zone.DoseA} {period} (уровень А)";
                    zone.ACertainOrgans.Title = $"{zone.ACertainOrgans.Title} (отдельные органы)";

                    zone.BCertainOrgans = createGroupEllipseZone(_zone.B, inputData, geoService);
                    zone.BCertainOrgans.Comments = $"{_zone.DoseB} {period} (уровень Б)";
                    zone.BCertainOrgans.Title = $"{zone.BCertainOrgans.Title} (отдельные органы)";
                    break;

                case IrradiationTypes.SkinFromEnvironment:
                    zone.A = createGroupEllipseZone(_zone.A, inputData, geoService);
                    zone.A.Comments = $"{_zone.DoseA} {period} (уровень А)";

                    zone.B = createGroupEllipseZone(_zone.B, inputData, geoService);
                    zone.B.Comments = $"{_zone.DoseB} {period} (уровень Б)";
                    break;
            }

            // This runs for every irradiation type, so for SkinFromEnvironment the A and B built
            // inside the switch are replaced by fresh objects with the same content.
            zone.A = createGroupEllipseZone(_zone.A, inputData, geoService);
            zone.A.Comments = $"{_zone.DoseA} {period} (уровень А)";

            zone.B = createGroupEllipseZone(_zone.B, inputData, geoService);
            zone.B.Comments = $"{_zone.DoseB} {period} (уровень Б)";

            return zone;
        }

        /// <summary>
        /// Wraps a finished WKT with its title and coordinate system; it is used for the
        /// reliability and sanitary zones.
        /// </summary>
        private static Zone createZone(string title, string wkt, int coordSystemCode)
        {
            return new Zone
            {
                Title = title,
                CoordSystemCode = coordSystemCode,
                Wkt = wkt,
            };
        }
    }
}
