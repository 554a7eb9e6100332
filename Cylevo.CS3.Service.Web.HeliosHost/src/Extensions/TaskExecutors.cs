/*
 * Runs hazard simulation tasks received by the host, with one ExecuteTask extension per task type.
 * Each executor checks the license component and, for most types, checks that the event point lies
 * inside the licensed area. Some types also get weather. The task is then converted to the
 * internal model, run through a service built by Common.CreateService, and the results are copied
 * back. Afterwards derived data is added: a warning zone from a zone WKT, population loss,
 * required forces and equipment, or an emergency flag. Results must be written back with
 * UpdateResult before the zone-based helpers run, because those helpers read zones from the task
 * result.
 */
namespace Cylevo.CS3.Service.Web.HeliosHost.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel.Channels;
    using Cylevo.CS3.Configurations;
    using Cylevo.CS3.Engine.Common.Services;
    using Cylevo.CS3.Engine.WarningSystem;
    using Cylevo.CS3.Model.AhovRd90;
    using Cylevo.CS3.Model.Common;
    using Cylevo.CS3.Model.Explosion;
    using Cylevo.CS3.Model.Fire;
    using Cylevo.CS3.Model.Flood.DamBreak;
    using Cylevo.CS3.Model.Flood.Freshet;
    using Cylevo.CS3.Model.Operations;
    using Cylevo.CS3.Model.Oil.OilSpillage;
    using Cylevo.CS3.Model.TimeSeries;
    using Cylevo.CS3.Model.WaterSourcePollution;
    using Cylevo.CS3.Provider.Geo.InterMap;
    using Cylevo.CS3.Service.Wcf.AhovRd90;
    using Cylevo.CS3.Service.Wcf.Explosion.Bleve;
    using Cylevo.CS3.Service.Wcf.Explosion.SolidExplosive;
    using Cylevo.CS3.Service.Wcf.Fire.PoolFire;
    using Cylevo.CS3.Service.Wcf.Flood.DamBreak;
    using Cylevo.CS3.Service.Wcf.ForestFire;
    using Cylevo.CS3.Service.Wcf.Oil.OilSpillage;
    using Cylevo.CS3.Service.Wcf.TimeSeries;
    using Cylevo.CS3.Service.Wcf.WaterSourcePollution;
    using Cylevo.InterMap;
    using Cylevo.InterMap.Geometry;
    using Service = Cylevo.CS3.Service;
    using Task = Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Task;
    using Weather = Cylevo.CS3.Service.Wcf.Jallavel.Model.Weather;

    public static class TaskExecutors
    {
        /// <summary>
        /// Fallback air pressure when loaded weather has none. It is also used in the built-in
        /// default weather and in the default weather passed by the BleveTask executor.
        /// </summary>
        private const double STANDARD_ATMOSPHERIC_PRESSURE = 760; // ммРтСт
        private static MapObject[] _regions;

        /// <summary>
        /// Only the oil spillage executor uses this; the other executors get population loss from
        /// their service or from UpdateResult.
        /// </summary>
        private static AccidentZonePopulation[] CalculatePopulationLoss(IGeoService geoService, string zoneWKT)
        {
            // Null or empty WKT gives an empty array rather than null, so the caller can assign
            // the result directly.
            if (string.IsNullOrEmpty(zoneWKT))
            {
                return new AccidentZonePopulation[0];
            }

            System.Diagnostics.Trace.TraceInformation("Подсчет пострадавших.");
            // Counts affected population inside the zone from fixed settlement and building
            // layers, using their population and name fields. The zone WKT is parsed with a 0
            // argument, while 4326 is passed as the coordinate system code.
            return Common.PopulationLoss(geoService, "Населенные пункты (полигон)", "Дома (OSM)", "Population", "Name", Primitive.FromWkt(zoneWKT, 0), 4326).ToArray();
        }

        /// <summary>
        /// Returns null when there is no WKT, for example when the result has no zones and
        /// LastOrDefault yields null.
        /// </summary>
        private static WarningZone CalculateWarningZone(IGeoService geoService, string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }

            var result = new WarningZone { CoordSystemCode = 4326 };
            // WarningZoneModule.Calculate fills the object in place, so the coordinate code must
            // already be set on it.
            WarningZoneModule.Calculate(result, geoService, wkt, 4326);
            return result;
        }

        /// <summary>
        /// Reads the monthly average temperature from the explosion task settings as a
        /// comma-separated list of 12 values, indexed by calendar month.
        /// </summary>
        private static double GetDefaultTemperature(int month)
        {
            double temperature = 0;
            try
            {
                var monthAverageTemperature = CommonSettings.Instance.TaskSettings.ExplosionTask.MonthAverageTemperature;
                var monthsTemperature = monthAverageTemperature.Split(',');
                // Any count other than 12 falls back to 10 °C instead of failing.
                if (monthsTemperature.Length != 12)
                {
                    Trace.TraceWarning("В настройке для модуля Взрывы параметр MonthAverageTemperature не содержит 12 значений температур через запятую! Будет использована температура 10°C");
                    temperature = 10;
                }
                else
                {
                    // Month 1..12 maps to index 0..11, so for March (3) the third value is taken.
                    // Values are parsed with the invariant culture, so "-7.5" reads as -7.5; a
                    // malformed value throws a FormatException to the caller.
                    temperature = Convert.ToDouble(monthsTemperature[month - 1], CultureInfo.InvariantCulture);
                }
            }
            catch (ArgumentNullException)
            {
                // Only an ArgumentNullException is converted here, into a NullReferenceException
                // with a missing-settings message; other exceptions pass through.
                throw new NullReferenceException("Отсутствует одна или несколько настроек для модуля текущей задачи.");
            }

            return temperature;
        }

        /// <summary>
        /// Returns true when the point intersects the licensed area. Callers throw when this
        /// returns false.
        /// </summary>
        public static bool CheckOverlay(IGeoService geoService, Primitive p)
        {
            Trace.WriteLine($"Проверка на попадание в лицензируемый регион (область) '{License.Instance.AreaName}'");

            // The license area WKT is parsed outside the try block, so a parse failure reaches the
            // caller instead of returning false.
            var areaPrimitive = Primitive.FromWkt(License.Instance.AreaWKT, 4326);
            try
            {
                return PrimitiveOp.CheckForOverlay(areaPrimitive, p, OverlayType.Intersect);
            }
            catch (Exception exc)
            {
                // Any error during the overlay test is logged and treated as "outside the region".
                Trace.TraceError($"{exc.Message}: {exc.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Выполнение задачи типа 'Разлив АХОВ'.
        /// </summary>
        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.AhovRdTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета разлива АХОВ -----------------.");
            License.ValidateComponent("ШСКД.00011.02-01");
            // PrimitiveFactory.Point takes longitude first, then latitude, both narrowed to float.
            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.ChemicalStorage.Longitude, (float)heliosTask.ChemicalStorage.Latitude)))
            {
                throw new Exception($"Хранилище АХОВ '{heliosTask.ChemicalStorage.Longitude}°, {heliosTask.ChemicalStorage.Latitude}°' находится за пределами региона расчета! Проверьте координаты.");
            }

            // No default weather is passed, so the built-in default in UpdateWeather applies if
            // loading fails. This runs before ToInternalTask, so the weather is already on the
            // task when it is converted.
            UpdateWeather(heliosTask, heliosTask.ChemicalStorage.Latitude, heliosTask.ChemicalStorage.Longitude, heliosTask.DateTime);
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IAhovRd90Service>(typeof(AhovRd90Service));
            // The service returns the computed internal task, which replaces the local one.
            // Everything below reads the returned object.
            internalTask = service.ExecuteTask(internalTask);

            Trace.TraceInformation("Расчет СИС, необходимых для ликвидации последствий аварии на ХОО.");
            // Operation planning uses the computed internal task together with the neutralization
            // start, duration and vehicle data from the incoming task.
            var operations = service.PrepareOperationList(internalTask, heliosTask.StartNeutralizationTime, heliosTask.TimeToNeutralization, heliosTask.VehicleCharacteristics);

            Trace.TraceInformation("Расчет разлива АХОВ завершен.");
            // Must run before the warning zone is calculated, because that reads the zones it
            // writes into Results.
            heliosTask.UpdateResult(internalTask, operations);
            // The warning zone is built from the last zone in the list. With no zones it is null.
            heliosTask.Results.WarningZone = CalculateWarningZone(geoService, heliosTask.Results.Zones.LastOrDefault()?.Wkt);
            // Population loss here comes from the AHOV service, not from CalculatePopulationLoss.
            // The third argument is passed as null.
            heliosTask.Results.PopulationLoss = service.EstimateAccidentZonePopulation(
                internalTask,
                heliosTask.IsPopulationInformed,
                null);
            Trace.WriteLine("-------------- Окончание расчета разлива АХОВ -----------------.");
        }

        /// <summary>
        /// Выполнение задачи типа 'Аварийный разлив нефти'.
        /// </summary>
        /// <param name="heliosTask"></param>
        /// <param name="geoService"></param>
        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.OilSpillageTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета разлива нефти -----------------.");
            License.ValidateComponent("ШСКД.00013.02-01");

            // Oil spillage uses the task's own coordinates and does not update weather before
            // conversion.
            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.Longitude, (float)heliosTask.Latitude)))
            {
                throw new Exception($"Точка разлива нефти '{heliosTask.Longitude}°, {heliosTask.Latitude}°' находится за пределами региона расчета! Проверьте координаты.");
            }

            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IOilSpillageService>(typeof(OilSpillageService));
            internalTask = service.ExecuteTask(internalTask);

            Trace.TraceInformation("Расчет СИС для ликвидации разлива нефти.");
            // The forces calculation takes input data built from the already executed internal
            // task.
            var requiredForcesAndEquipment = service.CalculateRequiredForcesAndEquipment(new RequiredForcesAndEquipmentTaskInputData(internalTask));

            Trace.TraceInformation("Расчет аварийного разлива нефти завершен.");
            heliosTask.UpdateResult(internalTask, requiredForcesAndEquipment);
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);
            // Both the warning zone and population loss use the last zone's WKT. Empty results
            // give a null warning zone and an empty loss array.
            heliosTask.Result.PopulationLoss = CalculatePopulationLoss(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);
            Trace.WriteLine("-------------- Окончание расчета аварийного разлива нефти -----------------.");
        }

        /// <summary>
        /// Выполнение задачи типа "Взрыв ТВВ".
        /// </summary>
        /// <param name="heliosTask"></param>
        /// <param name="geoService"></param>
        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.BlastTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета задачи взрыв ТВВ -----------------.");
            License.ValidateComponent("ШСКД.00008.02-01");
            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.Longitude, (float)heliosTask.Latitude)))
            {
                throw new Exception($"Эпицентр взрыва '{heliosTask.Longitude}°, {heliosTask.Latitude}°' находится за пределами региона расчета! Проверьте координаты.");
            }

            // Получение погоды
            double temperature = GetDefaultTemperature(heliosTask.DateTime.Month);
            // The monthly default temperature is computed on every run, but it is used only when
            // no weather can be loaded. The default Weather carries only the air temperature; its
            // other fields keep their type defaults.
            UpdateWeather(
                heliosTask,
                heliosTask.Latitude,
                heliosTask.Longitude,
                heliosTask.DateTime,
                new Weather
                {
                    AirTemperature = temperature
                });

            // Conversion happens after UpdateWeather, so the internal task sees the weather set on
            // the task.
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<ISolidExplosiveService>(typeof(SolidExplosiveService));
            internalTask = service.ExecuteTask(internalTask);

            var message = $"Расчет последствий взрыва ТВВ завершен. Общий объём завалов {internalTask.Result.RubblesData.TotalRubbleVolume}";
            Trace.TraceInformation(message);

            // Results are copied from the internal input and result before the warning zone is
            // read from Result.Zones.
            heliosTask.UpdateResult(internalTask.InputData, internalTask.Result);

            // Расчитываем зону предупреждения для карты
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);

            // Расчет СИС для ликвидации последствий
            Trace.TraceInformation("Расчет СИС для ликвидации последствий");

            // injuredPopulation is null only when PopulationLoss is null. Sum over nullable values
            // skips nulls and gives 0 for an empty sequence. Example: entries with Injured 3, null
            // and 5 sum to 8.
            var injuredPopulation = heliosTask.Result.PopulationLoss == null ? null : heliosTask.Result.PopulationLoss
                .Where(val => val.AffectedPeopleInfo != null && val.AffectedPeopleInfo.Casualties.Injured.HasValue)
                .Sum(val => val.AffectedPeopleInfo.Casualties.Injured);

            // A null total is logged as 0.
            Trace.WriteLine($"Санитарные потери: {(injuredPopulation.HasValue ? injuredPopulation.Value : 0)} чел.");

            // When BeginningRescueOperation has no value, the rescue start falls back to the
            // task's DateTime. AirTemperature comes from the task weather, which UpdateWeather has
            // made non-null when it was missing.
            var inputData = new ForcesAndEquipmentInputData
            {
                ExplosionTaskInputData = internalTask.InputData,
                RubblesData = internalTask.Result.RubblesData,
                InjuredPopulation = injuredPopulation.HasValue ? injuredPopulation.Value : 0,
                Duration = heliosTask.DurationRescueOperation,
                Beginning = heliosTask.BeginningRescueOperation.HasValue ? heliosTask.BeginningRescueOperation : heliosTask.DateTime,
                AirTemperature = heliosTask.Weather.AirTemperature
            };

            // The forces result is written to the task through a separate update, after
            // UpdateResult.
            var requiredForces = service.GetRequiredForces(inputData);
            heliosTask.UpdateForcesAndEquipment(requiredForces);

            Trace.WriteLine("-------------- Окончание расчета последствий взрыва ТВВ -----------------.");
        }

        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.BleveTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета задачи взрыв емкостей с перегретой жидкостью -----------------.");
            License.ValidateComponent("ШСКД.00005.02-01");

            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.Longitude, (float)heliosTask.Latitude)))
            {
                throw new Exception($"Эпицентр взрыва '{heliosTask.Longitude}°, {heliosTask.Latitude}°' находится за пределами региона расчета! Проверьте координаты.");
            }

            // The Bleve executor fails early when the configuration section it looks up is absent.
            if (EngineTaskElement.FromConfiguration("Взрыв") == null)
            {
                throw new NullReferenceException("Отсутствуют настройки для модуля текущей задачи.");
            }

            // Получение погоды
            double temperature = GetDefaultTemperature(heliosTask.DateTime.Month);
            // The default weather here also sets air pressure to the standard value. This applies
            // only when loading weather fails.
            UpdateWeather(
                heliosTask,
                heliosTask.Latitude,
                heliosTask.Longitude,
                heliosTask.DateTime,
                new Weather
                {
                    AirTemperature = temperature,
                    AirPressure = STANDARD_ATMOSPHERIC_PRESSURE
                });

            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IBleveService>(typeof(BleveService));
            internalTask = service.ExecuteTask(internalTask);

            Trace.TraceInformation("Расчет последствий взрыва емкостей с перегретой жидкостью завершен.");

            // Results are written before the warning zone and injured totals are read from Result.
            heliosTask.UpdateResult(internalTask.InputData, internalTask.Result);

            // Расчитываем зону предупреждения для карты
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);
            
            // Расчет СИС для ликвидации последствий
            var injuredPopulation = heliosTask.Result.PopulationLoss == null ? null : heliosTask.Result.PopulationLoss
                .Where(val => val.AffectedPeopleInfo != null && val.AffectedPeopleInfo.Casualties.Injured.HasValue)
                .Sum(val => val.AffectedPeopleInfo.Casualties.Injured);

            // BeginningRescueOperation is passed as given, without the fallback to DateTime used
            // in the BlastTask executor.
            var inputData = new ForcesAndEquipmentInputData
            {
                ExplosionTaskInputData = internalTask.InputData,
                RubblesData = internalTask.Result.RubblesData,
                InjuredPopulation = injuredPopulation.HasValue ? injuredPopulation.Value : 0,
                Duration = heliosTask.DurationRescueOperation,
                Beginning = heliosTask.BeginningRescueOperation,
                AirTemperature = heliosTask.Weather.AirTemperature
            };

            // The same service instance that ran the calculation also computes the required
            // forces.
            var requiredForces = service.GetRequiredForces(inputData);
            heliosTask.UpdateForcesAndEquipment(requiredForces);
            Trace.WriteLine("-------------- Окончание расчета последствий взрыва емкостей с перегретой жидкостью -----------------.");
        }

        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.PoolFireTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета задачи моделирования возможной обстановки при пожаре пролива ЛВЖ и ГЖ -----------------.");
            License.ValidateComponent("ШСКД.00014.02-01");

            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.Longitude, (float)heliosTask.Latitude)))
            {
                throw new Exception($"Эпицентр '{heliosTask.Longitude}°, {heliosTask.Latitude}°' находится за пределами региона расчета! Проверьте координаты.");
            }

            // Pool fire uses the built-in default weather when none is found.
            UpdateWeather(heliosTask, heliosTask.Latitude, heliosTask.Longitude, heliosTask.DateTime);
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IPoolFireService>(typeof(PoolFireService));
            internalTask = service.ExecuteTask(internalTask);
            Trace.TraceInformation("Расчет задачи моделирования возможной обстановки при пожаре пролива ЛВЖ и ГЖ завершен.");
            // UpdateResult takes the whole internal task and must run before Result.Zones and
            // Result.PopulationLoss are read.
            heliosTask.UpdateResult(internalTask);

            // Расчитываем зону предупреждения для карты
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);

            // Each injured value is cast to int before summing. Entries without people info or
            // without an injured value are skipped, and an empty list gives 0.
            int injuredPopulation = heliosTask.Result.PopulationLoss
                .Where(loss => loss.AffectedPeopleInfo != null && loss.AffectedPeopleInfo.Casualties.Injured.HasValue)
                .Sum(loss => (int)loss.AffectedPeopleInfo.Casualties.Injured);

            // Picks the zone with the largest Value. For zone values 5, 12 and 8, the zone with 12
            // is chosen.
            var maxSizeZone = heliosTask.Result.Zones.OrderByDescending(z => z.Value).FirstOrDefault();
            if (maxSizeZone != null)
            {
                // With no zones, forces are neither calculated nor updated on the task.
                var requiredForces = service.GetRequiredForces(injuredPopulation, heliosTask.AreaOfFire, (double)maxSizeZone.Value);
                heliosTask.UpdateForcesAndEquipment(requiredForces);
            }

            Trace.WriteLine("-------------- Окончание расчета задачи моделирования возможной обстановки при пожаре пролива ЛВЖ и ГЖ -----------------.");
        }

        /// <summary>
        /// Выполнение задачи типа "Прорыв плотины".
        /// </summary>
        /// <param name="heliosTask">Инстанс задачи</param>
        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.DamBreakTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета задачи моделирования возможной обстановки при прорыве плотины -----------------.");
            License.ValidateComponent("ШСКД.00015.02-01");

            // Dam characteristics are loaded from the geo service only when the task's own
            // characteristics fail their check; a missing DamId then throws.
            if (!heliosTask.CheckDamСharacteristics())
            {
                if (!string.IsNullOrEmpty(heliosTask.DamId))
                {
                    heliosTask.DamCharacteristics = Common.DamСharacteristics(geoService, heliosTask.DamId);
                }
                else
                {
                    throw new ArgumentNullException("ID", "Не задан идентификатор ГТС");
                }
            }

            // The region check must follow the loading step, because the coordinates come from
            // DamCharacteristics, which may have just been filled in.
            if (!CheckOverlay(geoService, PrimitiveFactory.Point((float)heliosTask.DamCharacteristics.Longitude, (float)heliosTask.DamCharacteristics.Latitude)))
            {
                throw new Exception($"Эпицентр '{heliosTask.DamCharacteristics.Longitude}°, {heliosTask.DamCharacteristics.Latitude}°'" + " находится за пределами региона расчета! Проверьте координаты.");
            }

            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IDamBreakService>(typeof(DamBreakService));
            internalTask = service.ExecuteTask(internalTask);
            Trace.TraceInformation("Расчет задачи моделирования возможной обстановки при пропыве плотины завершен.");

            Trace.TraceInformation("Расчет СИС для эвакуации населения из зоны затопления.");
            // Evacuation forces are calculated from the flood zone WKT with code 4326, two empty
            // transport arrays and four zero values.
            var required = service.GetRequiredForces(
                internalTask.Result.FloodZoneWkt,
                4326,
                new TransportType[] { },
                new TransportType[] { },
                0, 0, 0, 0);

            // UpdateResult receives both the computed task and the forces result, before any
            // zone-based step.
            heliosTask.UpdateResult(internalTask, required);

            // Расчитываем зону предупреждения для карты
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, heliosTask.Result.Zones.LastOrDefault()?.Wkt);

            // Проверка является ли ситуация ЧС
            var isEmergencySituation = true;
            // The situation counts as an emergency by default. Only when zones exist and the layer
            // setting is non-empty is the first zone tested against those layers. The setting is
            // read from the FreshetTask section.
            if (heliosTask.Result.Zones.Any() && !string.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.FreshetTask.LayersDeterminingEmergency))
            {
                var zonesLayerNames = CommonSettings.Instance.TaskSettings.FreshetTask.LayersDeterminingEmergency;
                isEmergencySituation = Common.CheckEmergencySituation(heliosTask.Result.Zones[0], zonesLayerNames, geoService);
            }

            // Both flags must be true. A failed internal result (IsResult false) marks the
            // situation as not an emergency whatever the layer check returned.
            heliosTask.Result.IsEmergencySituation = internalTask.IsResult & isEmergencySituation;
            System.Diagnostics.Trace.WriteLine("Ситуация признана: " + (heliosTask.Result.IsEmergencySituation ? "ЧС" : "не ЧС"));
            // Logs the first zone's WKT, or a warning when no zones were calculated.
            if (heliosTask.Result != null && heliosTask.Result.Zones.Count > 0)
            {
                System.Diagnostics.Trace.WriteLine($"{heliosTask.Result.Zones[0].Name} (WKT): {heliosTask.Result.Zones[0].Wkt}");
            }
            else
            {
                Trace.TraceWarning("Зоны не рассчитались!");
            }

            Trace.WriteLine("-------------- Окончание расчета задачи моделирования возможной обстановки при прорыве плотины -----------------.");
        }

        /// <summary>
        /// Выполнение задачи типа "Загрязнение водоисточников".
        /// </summary>
        /// <param name="heliosTask"></param>
        /// <param name="geoService"></param>
        public static void ExecuteTask(this Service.Wcf.Jallavel.Model.Tasks.WaterPollutionTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета задачи моделирования возможной обстановки при загрязнении водоисточников -----------------.");
            License.ValidateComponent("ШСКД.00017.02-01");
            // Water pollution has no region overlay check and no weather update before conversion.
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IWaterSourcePollutionService>(typeof(WaterSourcePollutionService));
            internalTask = service.ExecuteTask(internalTask);
            Trace.TraceInformation("Расчет задачи моделирования возможной обстановки при загрязнении водоисточников.");
            heliosTask.UpdateResult(internalTask);

            // Расчитываем зону предупреждения для карты
            heliosTask.Result.WarningZone = CalculateWarningZone(geoService, internalTask.Result.EmergencyZoneWkt);

            // Проверка является ли ситуация ЧС
            var isEmergencySituation = true;
            // The emergency check uses the WaterPollutionTask layer setting. It defaults to true
            // when there are no zones or the setting is empty.
            if (heliosTask.Result.Zones.Any() && !string.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.WaterPollutionTask.LayersDeterminingEmergency))
            {
                isEmergencySituation = Common.CheckEmergencySituation(heliosTask.Result.Zones[0], CommonSettings.Instance.TaskSettings.WaterPollutionTask.LayersDeterminingEmergency, geoService);
            }

            // Non-short-circuit AND of two computed booleans: an unsuccessful calculation is never
            // reported as an emergency.
            heliosTask.Result.IsEmergencySituation = internalTask.IsResult & isEmergencySituation;
            System.Diagnostics.Trace.WriteLine("Ситуация признана: " + (heliosTask.Result.IsEmergencySituation ? "ЧС" : "не ЧС"));
            if (heliosTask.Result != null && heliosTask.Result.Zones.Count > 0)
            {
                Trace.WriteLine($"{heliosTask.Result.Zones[0].Name} (WKT): {heliosTask.Result.Zones[0].Wkt}");
            }
            else
            {
                Trace.TraceWarning("Зоны не рассчитались!");
            }

            Trace.WriteLine("-------------- Окончание расчета задачи моделирования возможной обстановки при загрязнении водоисточников -----------------.");
        }

        /// <summary>
        /// Обновление погоды задачи
        /// </summary>
        public static void UpdateWeather(Task task, double latitude, double longitude, DateTime datetime, Weather defaultWeather = null)
        {
            // Weather is replaced only when it is missing or fails the task's own check. Valid
            // weather supplied with the task is kept as is.
            if (task.Weather == null || !task.CheckWeather())
            {
                // Loads weather for the given point and time. Latitude comes before longitude
                // here, unlike the point construction in the executors.
                var runWeather = Common.LoadWeather(latitude, longitude, datetime);
                if (runWeather == null)
                {
                    Trace.TraceWarning($"Погода для координат ({latitude}; {longitude}) на время {datetime} не найдена. Используется погода по-умолчанию!!!");
                    // A caller-supplied default is used as is, so its date, coordinates and unset
                    // fields are not filled in. The built-in default uses 20 °C, wind direction
                    // 30, wind speed 1, no precipitation or snow, and the standard pressure.
                    task.Weather = defaultWeather ?? new Weather
                    {
                        DateTime = datetime,
                        AirTemperature = 20,
                        WindDirection = 30,
                        WindSpeed = 1,
                        Precipitation = 0,
                        SnowCover = false,
                        Longitude = longitude,
                        Latitude = latitude,
                        AirPressure = STANDARD_ATMOSPHERIC_PRESSURE
                    };
                    // Returns early so the mapping below runs only for loaded weather.
                    return;
                }

                Trace.WriteLine($"Получена актуальная погода: Температура={runWeather.AirTemperature}°C, Ветер={runWeather.Wind?.Side}, {runWeather.Wind?.Speed} м/с, Класс ПО={runWeather.FireHazardName}");

                // Each missing value in the loaded weather falls back: temperature, wind
                // direction, wind speed and precipitation to 0, snow cover to false, pressure to
                // the standard value. Coordinates are taken from the arguments, not from the
                // loaded data.
                task.Weather = new Weather
                {
                    DateTime = runWeather.DateTime.DateTime,
                    AirTemperature = runWeather.AirTemperature.HasValue ? runWeather.AirTemperature.GetValueOrDefault() : 0,
                    WindDirection = runWeather.Wind?.Direction ?? 0,
                    WindSpeed = runWeather.Wind?.Speed ?? 0,
                    Precipitation = runWeather.Precipitation != null ? runWeather.Precipitation.Volume : 0,
                    SnowCover = runWeather.IsSnowCoverPresent.HasValue ? runWeather.IsSnowCoverPresent.GetValueOrDefault() : false,
                    Longitude = longitude,
                    Latitude = latitude,
                    AirPressure = runWeather.AirPressure.HasValue ? runWeather.AirPressure.GetValueOrDefault() : STANDARD_ATMOSPHERIC_PRESSURE,
                    AtmosphereState = runWeather.AtmosphereState
                };

                // Cloudiness is copied only when present, converted with an int cast; otherwise
                // the new Weather keeps its default value.
                if (runWeather.Cloudiness.HasValue)
                {
                    task.Weather.Cloudiness = (int)runWeather.Cloudiness.Value;
                }
            }
        }
    }
}
