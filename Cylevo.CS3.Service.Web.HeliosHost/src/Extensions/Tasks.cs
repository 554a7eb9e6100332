/*
 * Converts external emergency-forecast requests (water level rise, RD-90 chemical release, forest
 * fire, oil spill, explosion, BLEVE, pool fire, dam break, water pollution) into internal
 * calculation tasks, and copies internal results back into the external tasks. Each ToInternalTask
 * overload builds the internal input data from one external task type. The matching UpdateResult
 * overload fills the external result with zones, area, perimeter, population and optional forces.
 * UpdateForcesAndEquipment writes into an existing Result, so it must run after UpdateResult.
 * Coordinates arrive in WGS 84 (code 4326), but area and perimeter are measured after transforming
 * geometry into CommonSettings.Instance.DefaultCS.
 */
using Cylevo.CS3.Configurations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Cylevo.CS3.Service.Web.HeliosHost.Extensions
{
    using Service = Cylevo.CS3.Service;

    /// <summary>
    /// Внутренние задачи
    /// </summary>
    public static class Tasks
    {
        #region Константы

        /// <summary>
        /// Шаг радиуса расчета
        /// </summary>
        const Double CALCULATION_RADIUS_STEP = 0.01;

        /// <summary>
        /// Максимальный радиус расчета
        /// </summary>
        const Double MAX_CALCULATION_RADIUS = 5000.0;

        /// <summary>
        /// Соотношение для перевода давления из мм. рт. ст. в Па
        /// </summary>
        const Double MMHG_TO_PA = 133.322;

        /// <summary>
        /// Кол-во точек скругления
        /// </summary>
        const Int32 ROUND_POINTS_COUNT = 36;

        /// <summary>
        /// Код системы координат WGS 84
        /// </summary>
        const Int32 WGS_84 = 4326;

        #endregion

        #region Методы

        /// <summary>
        /// Создает объект класса <see cref="Results"/>, в который заполняет все данные, которые не привязаны к задаче
        /// </summary>
        /// <param name="zoneWKT">WKT-строка с WGS-84 координатами полигона</param>
        public static T CreateResult <T>(String zoneWKT) where T :
            Service.Wcf.Jallavel.Model.Tasks.Results.Results, new()
        {
            // The incoming polygon is in WGS 84 degrees, where area and perimeter have no useful
            // meaning. It is therefore transformed into the configured default coordinate system
            // before measuring, so the returned values are in that system's units. The transform
            // is rebuilt on every call from the two codes.
            GeoTransform wGSToDefaultTransform = GeoTransform.FromCodes(WGS_84,
                CommonSettings.Instance.DefaultCS);
            // A new Primitive is returned by Transform and reassigned to zone. Only the
            // transformed geometry is measured; the WKT string itself is not stored in the result.
            Primitive zone = Primitive.FromWkt(zoneWKT);
            zone = zone.Transform(wGSToDefaultTransform);

            // The new() constraint lets one method build any Results subtype, such as
            // AhovRdResults or OilSpillageResults. Only the two damage-zone values are filled
            // here. Zones, forces and task-specific fields keep their defaults until the caller
            // sets them.
            T result = new T();
            result.DamageZoneArea = zone.GetArea();
            result.DamageZonePerimeter = zone.GetPerimeter();

            return result;
        }

        /// <summary>
        /// Корректировка свойств справочника если из Хелиос пришла газообразная химическая обстановка
        /// </summary>
        /// <param name="chemicalAgentName">Название химического объекта</param>
        /// <param name="task">внутренная задача</param>
        static void CorrectIsGaz(String chemicalAgentName, Model.AhovRd90.AhovRd90Task task)
        {
            // The name is trimmed and checked case-insensitively for the gas marker at its end.
            // For example, "Хлор (газ) " trims to "Хлор (газ)", which ends with the marker, so the
            // gas branch runs. A null name fails at Trim, so the caller must pass a real string.
            if (chemicalAgentName.Trim().EndsWith("(газ)", StringComparison.InvariantCultureIgnoreCase))
            {
                // The cut position is the index of the marker. For "Хлор (газ)" the index is 5:
                // Remove(5) leaves "Хлор " and TrimEnd gives "Хлор". This overwrites the name that
                // the ToInternalTask initializer copied into Storage, which is why this method
                // must run after InputData and Storage exist.
                Int32 dotIndex = chemicalAgentName.IndexOf("(газ)", StringComparison.InvariantCultureIgnoreCase);
                task.InputData.Storage.ChemicalAgentName = chemicalAgentName.Remove(dotIndex).TrimEnd();
                task.InputData.StorageFormGas = true;
            }
            else
            {
                // Without the marker, the name is stored unchanged and the gas flag is cleared.
                // This means every call sets StorageFormGas explicitly, whatever value it held
                // before.
                task.InputData.Storage.ChemicalAgentName = chemicalAgentName;
                task.InputData.StorageFormGas = false;
            }
        }

        #endregion

        #region Преобразования входных данных

        #region Паводки

        /// <summary>
        /// Преобразует задачу "Прогноз подъемов уровня воды"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Flood.Freshet.FreshetZoneTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.FreshetTask heliosTask)
        {
            // Unlike the other converters, this one relies on the FreshetZoneTask constructor to
            // provide InputData and an empty MeasuringPoints collection. Both are used below
            // without being created here.
            Model.Flood.Freshet.FreshetZoneTask internalTask = new Model.Flood.Freshet.FreshetZoneTask();
            internalTask.InputData.CoordSystemCode = WGS_84;
            internalTask.InputData.AccidentDateTime = heliosTask.DateTime;

            // The sum counts measurements over all stations and treats a null list as zero. If
            // every station has a null or empty list, the total is 0 and the whole conversion
            // aborts. This check also guarantees that the loop below adds at least one measuring
            // point unless it throws.
            if (heliosTask.GaugingStationCollection.Sum(station => station.Measurements == null ? 0 : station.Measurements.Count) == 0)
                throw new Exception("Ни у одного гидропоста нет измерений. Расчет прерван.");

            System.Diagnostics.Trace.TraceInformation("Запрашиваем прогнозируемые измерения, используя сервис предсказания временных рядов.");

            // The same prediction moment is used for every station, so all measuring points
            // describe one instant.
            DateTime predictionDateTime = heliosTask.PredictionDateTime;

            foreach (var station in heliosTask.GaugingStationCollection)
            {
                // A station with a null list is skipped with a warning and contributes no
                // measuring point. The loop then continues with the remaining stations.
                if (station.Measurements == null)
                {
                    System.Diagnostics.Trace.TraceWarning("У гидропоста '{0}' ({1},{2}) измерения равны NULL", station.Name, station.Longitude, station.Latitude);
                    continue;
                }

                // The value starts at 0.0 and is chosen by measurement count. With two or more
                // points, Common.Predict receives the series mapped to TimeSeriesPoint(DateTime,
                // Value) and extrapolates it to predictionDateTime. With exactly one point, that
                // value is used as is. With zero points, the station is skipped.
                Double wlLastValue = 0.0;
                if (station.Measurements.Count > 1)
                {
                    wlLastValue = Common.Predict(station.Measurements, level => new Model.TimeSeries.TimeSeriesPoint(level.DateTime, level.Value), predictionDateTime);
                    System.Diagnostics.Trace.WriteLine(String.Format("Для гидропоста '{0}' ({1},{2}) на прогнозное время {3} установлено значение {4} м.", station.Name, station.Longitude, station.Latitude, predictionDateTime, wlLastValue));
                }
                else if (station.Measurements.Count == 1)
                {
                    // Here Count is exactly 1, so FirstOrDefault returns the single measurement
                    // and never the default.
                    wlLastValue = station.Measurements.FirstOrDefault().Value;
                    System.Diagnostics.Trace.WriteLine(String.Format("Для гидропоста '{0}' ({1},{2}) в истории только одно значение - {3} м. Оно взято за прогнозное на время {4}.", station.Name, station.Longitude, station.Latitude, wlLastValue, predictionDateTime));
                }
                else if (station.Measurements.Count == 0)
                {
                    // An empty list is skipped just like a null one. It does not count toward the
                    // overall check above, which already passed because some other station had
                    // data.
                    System.Diagnostics.Trace.TraceWarning("У гидропоста '{0}' ({1},{2}) в истории нет ни одного измерения.", station.Name, station.Longitude, station.Latitude);
                    continue;
                }

                // A value above the configured maximum aborts the whole task, even if other
                // stations are fine. A negative prediction is clamped to zero instead. For
                // example, a forecast of -0.3 m becomes 0 m and is logged as a warning.
                if (wlLastValue > CommonSettings.Instance.TaskSettings.FreshetTask.MaxFloodLevel)
                {
                    throw new ArgumentOutOfRangeException("WaterLevel", String.Format("Прогнозируемый уровень воды на гидропосту '{0}' на время {1} превышает допустимый предел для региона ({2} м.). При необходимости можно изменить параметр maxFloodLevel у элемента freshetTask!", station.Name, predictionDateTime, CommonSettings.Instance.TaskSettings.FreshetTask.MaxFloodLevel));
                }
                else if (wlLastValue < 0)
                {
                    wlLastValue = 0;
                    System.Diagnostics.Trace.TraceWarning(String.Format("Прогнозируемый уровень воды на гидропосту '{0}' на время {1} отрицательный. Принимаем значение 0 м.", station.Name, predictionDateTime));
                }

                // One measuring point is added per station that survives the checks, in the same
                // order as the input collection. Coordinates stay in WGS 84, matching the task's
                // CoordSystemCode.
                internalTask.InputData.MeasuringPoints.Add(new Model.Flood.Freshet.FreshetMeasuringPoint()
                {
                    CoordSystemCode = WGS_84,
                    Latitude = station.Latitude,
                    Longitude = station.Longitude,
                    Name = station.Name,
                    WaterLevel = wlLastValue
                });
            }

            // UpdateResult for FreshetTask later takes the maximum WaterLevel of these points as
            // the reported depth.
            return internalTask;
        }

        #endregion

        #region АХОВ

        /// <summary>
        /// Преобразует задачу "АХОВ по методике РД-90"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.AhovRd90.AhovRd90Task ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.AhovRdTask heliosTask)
        {
            #region Локальные функции

            // This maps the external bund to the internal model. A null bund means no bund and
            // gives NotBund. SeparateBund copies Height, and GroupBund copies Area into Square.
            // Any other subtype throws, which stops the conversion before the task is built.
            Func<Service.Wcf.Jallavel.Model.PalletBunds, Model.AhovRd90.PalletBunds> fromWSBund = bund =>
            {
                if (bund == null)
                    return new Model.AhovRd90.NotBund();

                if (bund is Service.Wcf.Jallavel.Model.SeparateBund)
                {
                    return new Model.AhovRd90.SeparateBund
                    {
                        Height = (bund as Service.Wcf.Jallavel.Model.SeparateBund).Height
                    };
                }
                if (bund is Service.Wcf.Jallavel.Model.GroupBund)
                {
                    return new Model.AhovRd90.GroupBund
                    {
                        Square = (bund as Service.Wcf.Jallavel.Model.GroupBund).Area
                    };
                }

                throw new ArgumentOutOfRangeException("Bund", "Неизвестный тип поддона.");
            };

            // This maps the atmosphere state with Summer as the fallback. Null gives Summer,
            // Winter and Spring map directly, and every other value, including Summer itself,
            // falls through to Summer.
            Func<Model.Common.AtmosphereState?, Model.AhovRd90.AtmosphereType> fromWSAtmosphereState = state =>
            {
                if (state == null)
                    return Model.AhovRd90.AtmosphereType.Summer;

                switch (state.Value)
                {
                    case Model.Common.AtmosphereState.Winter: return Model.AhovRd90.AtmosphereType.Winter;
                    case Model.Common.AtmosphereState.Spring: return Model.AhovRd90.AtmosphereType.Spring;
                }

                return Model.AhovRd90.AtmosphereType.Summer;
            };

            #endregion

            // When no atmosphere state is given but cloudiness is, Common.CalculateAtmosphereState
            // receives the weather object, the storage coordinates and the accident time. Its
            // return value is not kept. This block must stay before the initializer, which reads
            // heliosTask.Weather.AtmosphereState. If both fields are null, the mapping above
            // yields Summer.
            if (heliosTask.Weather.AtmosphereState == null)
            {
                if (heliosTask.Weather.Cloudiness != null)
                {
                    Common.CalculateAtmosphereState(heliosTask.Weather,
                        heliosTask.ChemicalStorage.Latitude,
                        heliosTask.ChemicalStorage.Longitude,
                        heliosTask.DateTime);
                }
            }

            // The storage coordinates are read as WGS 84 and results are requested in the default
            // system. TimeAfterAccident is the prediction offset in hours; for example, a
            // prediction 3 h 30 min after the accident gives 3.5. Mass and its unit come from the
            // storage quantity.
            Model.AhovRd90.AhovRd90Task internalTask = new Model.AhovRd90.AhovRd90Task
            {
                InputData = new Model.AhovRd90.AhovRd90InputData
                {
                    Longitude = heliosTask.ChemicalStorage.Longitude,
                    Latitude = heliosTask.ChemicalStorage.Latitude,
                    InputCoordSystemCode = WGS_84,
                    OutputCoordSystemCode = CommonSettings.Instance.DefaultCS,

                    Storage = new Model.AhovRd90.Storage
                    {
                        StorageUnit = heliosTask.ChemicalStorage.QuantityUnit,
                        ChemicalAgentName = heliosTask.ChemicalStorage.ChemicalAgentName,
                        Mass = heliosTask.ChemicalStorage.Quantity,
                        Bund = fromWSBund(heliosTask.ChemicalStorage.Bund)
                    },
                    AccidentDateTime = heliosTask.DateTime,
                    AtmosphereType = fromWSAtmosphereState(heliosTask.Weather.AtmosphereState),
                    Temperature = heliosTask.Weather.AirTemperature,
                    TimeAfterAccident = (heliosTask.PredictionDateTime - heliosTask.DateTime).TotalHours,
                    WindDirection = heliosTask.Weather.WindDirection,
                    WindSpeed = heliosTask.Weather.WindSpeed
                }
            };

            // This runs after the object initializer because it overwrites the agent name set
            // above, stripping any gas marker, and sets StorageFormGas.
            CorrectIsGaz(heliosTask.ChemicalStorage.ChemicalAgentName, internalTask);

            return internalTask;
        }

        #endregion

        #region Лесные пожары

        /// <summary>
        /// Преобразует задачу "Лесной пожар"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.ForestFire.ForestFireTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.ForestFireTask heliosTask)
        {
            #region Локальные функции

            // Only ground and aerial fires are supported. Any other enum value throws, which
            // aborts the conversion.
            Func<Service.Wcf.Jallavel.Model.ForestFireType, Model.ForestFire.ForestFireType> fromHeliosFireType = (heliosFireType) =>
            {
                switch (heliosFireType)
                {
                    case Service.Wcf.Jallavel.Model.ForestFireType.Ground: return Model.ForestFire.ForestFireType.Ground;
                    case Service.Wcf.Jallavel.Model.ForestFireType.Aerial: return Model.ForestFire.ForestFireType.Aerial;
                    default: throw new ArgumentOutOfRangeException("FireType", "Неизвестный тип лесного пожара.");
                }
            };

            // Only coniferous and deciduous forest types are mapped. Any other value throws.
            Func<Service.Wcf.Jallavel.Model.ForestType, Model.ForestFire.ForestType> fromHeliosForestType = (heliosForestType) =>
            {
                switch (heliosForestType)
                {
                    case Service.Wcf.Jallavel.Model.ForestType.Coniferous: return Model.ForestFire.ForestType.Coniferous;
                    case Service.Wcf.Jallavel.Model.ForestType.Deciduous: return Model.ForestFire.ForestType.Deciduous;
                    default: throw new ArgumentOutOfRangeException("ForestType", "Неизвестный тип леса.");
                }
            };

            Func<Service.Wcf.Jallavel.Model.WeatherFireHazardClass, Model.Common.Weather.FireHazardClass?> fromHeliosWeatherFireHazardClass = (heliosWeatherFireHazardClass) =>
            {
                switch (heliosWeatherFireHazardClass)
                {
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.Automatic:
                    {
                        // The WKT is parsed only to get its bounding extent. The lookup point is
                        // the center of that box, not the polygon's centroid.
                        PointF fireCenter = Primitive.FromWkt(heliosTask.FireGeometryWKT).Extent.Center;
                        Model.Common.Weather weather = Common.LoadWeather(fireCenter.Y, fireCenter.X, heliosTask.DateTime);
                        if (weather != null && weather.FireHazard.HasValue) return weather.FireHazard;

                        System.Diagnostics.Trace.TraceWarning("Не удалось автоматически определить класс пожарной опасности.");
                        // A null here is stored in the weather entry below. UpdateResult for
                        // ForestFireTask later throws when it finds no hazard class.
                        return null;
                    }
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_I: return Model.Common.Weather.FireHazardClass.FireHazardClass_I;
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_II: return Model.Common.Weather.FireHazardClass.FireHazardClass_II;
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_III: return Model.Common.Weather.FireHazardClass.FireHazardClass_III;
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_IV: return Model.Common.Weather.FireHazardClass.FireHazardClass_IV;
                    case Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_V: return Model.Common.Weather.FireHazardClass.FireHazardClass_V;
                    default: throw new ArgumentOutOfRangeException("WeatherFireHazardClass", "Неизвестный тип пожарной опасности");
                }
            };

            #endregion

            // Input and output are both WGS 84. Time is the exact prediction offset, while
            // StepTime rounds the hours up. For example, an offset of 2 h 10 min gives 2.17 h,
            // which Math.Ceiling turns into 3. IsCalculateByStepTime is set to false here.
            Model.ForestFire.ForestFireTask internalTask = new Model.ForestFire.ForestFireTask
            {
                InputData = new Model.ForestFire.ForestFireInputData
                {
                    DetectionDateTime = heliosTask.DateTime,
                    FirePlaceWkt = heliosTask.FireGeometryWKT,
                    FireType = fromHeliosFireType(heliosTask.FireType),
                    ForestType = fromHeliosForestType(heliosTask.ForestType),
                    InputCoordSystemCode = WGS_84,
                    IsCalculateByStepTime = false,
                    OutputCoordSystemCode = WGS_84,
                    StepTime = (Int32)Math.Ceiling((heliosTask.PredictionDateTime - heliosTask.DateTime).TotalHours),
                    Time = heliosTask.PredictionDateTime - heliosTask.DateTime,
                    StepX = 10,
                    StepY = 10
                }
            };
            // Exactly one weather entry is added, built from the request's weather. Precipitation
            // volume is copied, but its type is fixed to NoPrecipitation. The hazard lambda runs
            // here, so the Automatic lookup happens during this call. UpdateResult reads this
            // first entry back.
            internalTask.InputData.Weathers.Add(new Model.Common.Weather
            {
                DateTime = heliosTask.Weather.DateTime,
                AirTemperature = heliosTask.Weather.AirTemperature,
                Wind = new Model.Common.Wind
                {
                    Direction = (Int32)heliosTask.Weather.WindDirection,
                    Speed = heliosTask.Weather.WindSpeed
                },
                Precipitation = new Model.Common.Precipitation
                {
                    Volume = heliosTask.Weather.Precipitation,
                    Type = Model.Common.PrecipitationType.NoPrecipitation
                },
                FireHazard = fromHeliosWeatherFireHazardClass(heliosTask.WeatherFireHazardClass)
            });

            return internalTask;
        }

        #endregion

        #region Разлив нефти

        /// <summary>
        /// Преобразует задачу "Разлив нефти"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Oil.OilSpillage.OilSpillageTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.OilSpillageTask heliosTask)
        {
            // This copies the spill point and volume. Both the input and output coordinate systems
            // are WGS 84, so the result zone comes back in WGS 84 as CreateResult expects.
            Model.Oil.OilSpillage.OilSpillageTask internalTask = new Model.Oil.OilSpillage.OilSpillageTask
            {
                InputData = new Model.Oil.OilSpillage.OilSpillageInputData
                {
                    Longitude = heliosTask.Longitude,
                    Latitude = heliosTask.Latitude,
                    IsVolume = false,
                    Volume = heliosTask.Volume,
                    InputCoordSystemCode = WGS_84,
                    OutputCoordSystemCode = WGS_84
                }
            };

            return internalTask;
        }

        #endregion

        #region Взрыв

        /// <summary>
        /// Преобразует задачу "Взрыв"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Explosion.SolidExplosive.SolidExplosiveTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.BlastTask heliosTask)
        {
            // Radius stepping uses the shared constants, 0.01 per step up to 5000. Epsilon is
            // passed as Double.NaN rather than a value taken from the request. Output stays in WGS
            // 84, which UpdateResult compares against the default system before transforming the
            // zone circles.
            var internalTask = new Model.Explosion.SolidExplosive.SolidExplosiveTask
            {
                InputData = new Model.Explosion.SolidExplosive.SolidExplosiveInputData
                {
                    Longitude = heliosTask.Longitude,
                    Latitude = heliosTask.Latitude,
                    ChemicalAgentName = heliosTask.ExplosiveAgent,
                    Mass = heliosTask.MassOfAgent,
                    Epsilon = Double.NaN,
                    CalculationRadiusStep = CALCULATION_RADIUS_STEP,
                    MaxCalculationRadius = MAX_CALCULATION_RADIUS,
                    ExplosionDateTime = heliosTask.DateTime,
                    InputCoordSystemCode = WGS_84,
                    OutputCoordSystemCode = WGS_84
                }
            };

            return internalTask;
        }

        /// <summary>
        /// Преобразует задачу "Взрыв в следствие разгерметизации резервуаров сжиженных углеводородных газов (BLEVE)"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Explosion.Bleve.BleveTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.BleveTask heliosTask)
        {
            // Air pressure is converted from mmHg to Pa with MMHG_TO_PA. For example, 760 mmHg ×
            // 133.322 = 101324.72 Pa. The safety valve pressure is passed as Double.NaN, and the
            // overheat temperature goes into Temperature.
            var internalTask = new Model.Explosion.Bleve.BleveTask
            {
                InputData = new Model.Explosion.Bleve.BleveInputData
                {
                    Longitude = heliosTask.Longitude,
                    Latitude = heliosTask.Latitude,
                    ChemicalAgentName = heliosTask.ExplosiveAgent,
                    Mass = heliosTask.MassOfAgent,
                    SafetyValvePresure = Double.NaN,
                    Temperature = heliosTask.OverheatTemperature,
                    AtmosphericPressure = (heliosTask.Weather.AirPressure * MMHG_TO_PA),
                    CalculationRadiusStep = CALCULATION_RADIUS_STEP,
                    MaxCalculationRadius = MAX_CALCULATION_RADIUS,
                    ExplosionDateTime = heliosTask.DateTime,
                    InputCoordSystemCode = WGS_84,
                    OutputCoordSystemCode = WGS_84
                }
            };

            return internalTask;
        }

        #endregion

        #region Горение разлитий нефти, нефтепродуктов

        /// <summary>
        /// Преобразует задачу "Пожар проливов СУГ, СУГ, ЛВЖ, ГЖ"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Fire.PoolFire.PoolFireTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.PoolFireTask heliosTask)
        {
            // Only wind speed is filled in the weather object. Air density is passed as NaN and
            // open-space population density as null. Zone geometry is requested in WGS 84, which
            // UpdateResult relies on when it transforms the largest zone into the default system.
            var internalTask = new Model.Fire.PoolFire.PoolFireTask
            {
                InputData = new Model.Fire.PoolFire.PoolFireInputData()
                {
                    Longitude = heliosTask.Longitude,
                    Latitude = heliosTask.Latitude,
                    FuelName = heliosTask.CombustibleSubstanceName,
                    StraitArea = heliosTask.AreaOfFire,
                    InputCoordSystemCode = WGS_84,
                    OutputCoordSystemCode = WGS_84,
                    CalculationRadiusStep = CALCULATION_RADIUS_STEP,
                    MaxCalculationRadius = MAX_CALCULATION_RADIUS,
                    Mass = heliosTask.Value,
                    UnitName = heliosTask.UnitName,
                    Weather = new Model.Common.Weather
                    {
                        Wind = new Model.Common.Wind
                        {
                            Speed = heliosTask.Weather.WindSpeed
                        }
                    },
                    AmbientAirDensity = Double.NaN,
                    OpenSpacePopulationDensity = null,
                    AccidentDateTime = heliosTask.DateTime
                }
            };

            return internalTask;
        }

        #endregion

        #region Прорыв плотины

        /// <summary>
        /// Преобразует задачу "Прорыв плотины"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.Flood.DamBreak.DamBreakTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.DamBreakTask heliosTask)
        {
            // Reservoir and dam geometry come from DamCharacteristics. The gap parameters and the
            // reservoir depth at destruction time come from the task itself. Coordinates are
            // tagged as WGS 84.
            Model.Flood.DamBreak.DamBreakTask internalTask = new Model.Flood.DamBreak.DamBreakTask
            {
                InputData = new Model.Flood.DamBreak.DamBreakInputData
                {
                    AccidentDateTime = heliosTask.DateTime,
                    DamCharacteristics = new Model.Flood.DamBreak.DamCharacteristics
                    {
                        CoordSystemCode = WGS_84,
                        DamHeight = heliosTask.DamCharacteristics.DamHeight,
                        GapFormFactor = heliosTask.GapFormFactor,
                        GapThresholdHeight = heliosTask.GapThresholdHeight,
                        GapThresholdWidth = heliosTask.GapThresholdWidth,
                        Latitude = heliosTask.DamCharacteristics.Latitude,
                        Longitude = heliosTask.DamCharacteristics.Longitude,
                        ReservoirAtDamWidth = heliosTask.DamCharacteristics.ReservoirAtDamWidth,
                        ReservoirDepth = heliosTask.DamCharacteristics.ReservoirDepth,
                        ReservoirDepthInDestructionTime = heliosTask.ReservoirDepthInDestructionTime,
                        ReservoirSurfaceArea = heliosTask.DamCharacteristics.ReservoirSurfaceArea,
                        ReservoirVolume = heliosTask.DamCharacteristics.ReservoirVolume,
                        ReservoirWaterMark = heliosTask.DamCharacteristics.ReservoirWaterMark
                    }
                }
            };

            // Gauges are converted only when the list exists and is non-empty. Otherwise
            // InputData.WaterGauges and FloodLevel keep whatever the constructor set. Each gauge
            // is mapped field by field into a HydrologicalStation, keeping the input order.
            if (heliosTask.WaterGauges != null && heliosTask.WaterGauges.Any())
            {
                Service.Wcf.Jallavel.Model.WaterGauge firstWaterGauge = heliosTask.WaterGauges.FirstOrDefault();
                internalTask.InputData.WaterGauges = new System.Collections.ObjectModel.ObservableCollection<Model.Waterworks.HydrologicalStation>(
                    heliosTask.WaterGauges.Select(wg => new Model.Waterworks.HydrologicalStation
                    {
                        Depth = wg.Depth,
                        Latitude = wg.Latitude,
                        Longitude = wg.Longitude,
                        LeftBankFirstHorisontalAxisRiverDistance = wg.LeftBankFirstHorisontalAxisRiverDistance,
                        LeftBankFirstHorisontalMark = wg.LeftBankFirstHorisontalMark,
                        RightBankFirstHorisontalAxisRiverDistance = wg.RightBankFirstHorisontalAxisRiverDistance,
                        RightBankFirstHorisontalMark = wg.RightBankFirstHorisontalMark,
                        RoughnessFactor = wg.RoughnessFactor,
                        Velocity = wg.Velocity,
                        WaterLevel = wg.WaterLevel,
                        WaterStreamWidth = wg.WaterStreamWidth
                    }));

                // FloodLevel comes from the first gauge only. If that first element is null, the
                // null-conditional operator and ?? 0 give 0 instead of throwing.
                internalTask.InputData.FloodLevel = firstWaterGauge?.FloodLevel ?? 0;
            }

            return internalTask;
        }

        #endregion

        #region Загрязнение водного объекта

        /// <summary>
        /// Преобразует задачу "Прогноз загрязнения водного объекта"
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <returns>Внутренняя задача</returns>
        public static Model.WaterSourcePollution.WaterSourcePollutionTask ToInternalTask(this Service.Wcf.Jallavel.Model.Tasks.WaterPollutionTask heliosTask)
        {
            // This is a direct field copy. The request's water temperature becomes Temperature,
            // and both the accident and prediction times are passed through for the calculation.
            Model.WaterSourcePollution.WaterSourcePollutionTask internalTask = new Model.WaterSourcePollution.WaterSourcePollutionTask
            {
                InputData = new Model.WaterSourcePollution.WaterSourcePollutionInputData
                {
                    AccidentDateTime = heliosTask.DateTime,
                    PredictionDateTime = heliosTask.PredictionDateTime,
                    ChemicalAgentName = heliosTask.ChemicalAgentName,
                    Concentration = heliosTask.Concentration,
                    CoordSystemCode = WGS_84,
                    EmissionsDuration = heliosTask.EmissionsDuration,
                    IsFrost = heliosTask.IsFrost,
                    IsPureSubstance = heliosTask.IsPureSubstance,
                    Latitude = heliosTask.Latitude,
                    Longitude = heliosTask.Longitude,
                    Temperature = heliosTask.WaterTemperature,
                    Volume = heliosTask.Volume
                }
            };

            return internalTask;
        }

        #endregion

        #endregion

        #region Сохранение сил и средств в запрошенную задачу

        /// <summary>
        /// Обновляет список сил и средств для задачи "Взрыв" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="forcesAndEquipment">Силы и средства ликвидации последствий</param>
        public static void UpdateForcesAndEquipment(this Service.Wcf.Jallavel.Model.Tasks.BlastTask heliosTask, Model.Explosion.RequiredForce forcesAndEquipment)
        {
            // Every amount is read by fixed position, so the internal lists must keep this order
            // and size. Deblocking needs 3 items plus a first suboperation with 1 item;
            // extinguishing, clearing and elimination need 2 each; opening needs 1; medical aid
            // needs 4; protection needs 2. If an amount has a fractional part, the Int32 cast
            // drops it, so 2.7 becomes 2.
            Service.Wcf.Jallavel.Model.Tasks.Results.ExplosiveForces forces = new Service.Wcf.Jallavel.Model.Tasks.Results.ExplosiveForces();

            forces.RescuersMechanizedGroup = (Int32)forcesAndEquipment.Deblocking.ForcesAndEquipment[0].Amount;
            forces.ReconnaissanceMemberForDeblock = (Int32)forcesAndEquipment.Deblocking.Suboperations[0].ForcesAndEquipment[0].Amount;
            forces.ManualDeblockingGroups = (Int32)forcesAndEquipment.Deblocking.ForcesAndEquipment[1].Amount;
            forces.RescuersOfManualDeblockingGroup = (Int32)forcesAndEquipment.Deblocking.ForcesAndEquipment[2].Amount;
            forces.FireBrigades = (Int32)forcesAndEquipment.FireExtinguishing.ForcesAndEquipment[0].Amount;
            forces.NumberOfFirefighters = (Int32)forcesAndEquipment.FireExtinguishing.ForcesAndEquipment[1].Amount;
            forces.BrigadesForOpeningProtectiveConstruction = (Int32)forcesAndEquipment.Opening.ForcesAndEquipment[0].Amount;
            forces.BrigadesFirstMedicalAid = (Int32)forcesAndEquipment.MedicalAid.ForcesAndEquipment[0].Amount;
            forces.Doctors = (Int32)forcesAndEquipment.MedicalAid.ForcesAndEquipment[1].Amount;
            forces.ParamedicalPersonnel = (Int32)forcesAndEquipment.MedicalAid.ForcesAndEquipment[2].Amount;
            forces.MemberOfMedicalAidBrigade = (Int32)forcesAndEquipment.MedicalAid.ForcesAndEquipment[3].Amount;
            forces.MembersOfClearingDriveways = (Int32)forcesAndEquipment.ClearingDriveways.ForcesAndEquipment[0].Amount;
            forces.BulldozerQuantity = (Int32)forcesAndEquipment.ClearingDriveways.ForcesAndEquipment[1].Amount;
            forces.MembersOfEmergencyTechnicalTeam = (Int32)forcesAndEquipment.EliminationOfAccidents.ForcesAndEquipment[0].Amount;
            forces.EngineeringEquipments = (Int32)forcesAndEquipment.EliminationOfAccidents.ForcesAndEquipment[1].Amount;
            // Protection.Amount is nullable here, and .Value throws InvalidOperationException when
            // it is null.
            forces.PublicOrderProtection = (Int32)forcesAndEquipment.Protection.Amount.Value;
            forces.LinkOfPublicOrderProtection = (Int32)forcesAndEquipment.Protection.ForcesAndEquipment[0].Amount;
            forces.MemberOfPublicOrderProtection = (Int32)forcesAndEquipment.Protection.ForcesAndEquipment[1].Amount;

            // This assigns into an existing Result. UpdateResult for BlastTask sets Result in both
            // of its branches, so it must be called before this method.
            heliosTask.Result.Forces =forces;
        }

        /// <summary>
        /// Обновляет список сил и средств для задачи "Горение разлитий нефти, нефтепродуктов" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="operations">Операции ликвидации последствий с силами и средствами</param>
        public static void UpdateForcesAndEquipment(this Service.Wcf.Jallavel.Model.Tasks.PoolFireTask heliosTask, IList<Model.Operations.Operation> operations)
        {
            
            // An empty list leaves Result.Forces untouched. A non-empty list must hold at least
            // five operations in this fixed order, with at least 5, 4, 1, 6 and 5 forces
            // respectively, because each amount is read by index. Result must already exist, so
            // UpdateResult for PoolFireTask must run first.
            if (operations.Count > 0)
            {
                heliosTask.Result.Forces =new Service.Wcf.Jallavel.Model.Tasks.Results.PoolFireForces()
                {
                    AmbulanceCarQuantity = (Int32)operations[0].ForcesAndEquipment[0].Amount,
                    MemberOfMedicalAidBrigade = (Int32)operations[0].ForcesAndEquipment[1].Amount,
                    SpecialisedAmbulanceCarQuantity = (Int32)operations[0].ForcesAndEquipment[2].Amount,
                    MemberOfSpecialisedMedicalAidBrigade = (Int32)operations[0].ForcesAndEquipment[3].Amount,
                    Beds = (Int32)operations[0].ForcesAndEquipment[4].Amount,
                    FireTruckQuantity = (Int32)operations[1].ForcesAndEquipment[0].Amount,
                    NumberOfFirefighters = (Int32)operations[1].ForcesAndEquipment[1].Amount,
                    PumpingWaterMeans = (Int32)operations[1].ForcesAndEquipment[2].Amount,
                    PowerStationQuantity = (Int32)operations[1].ForcesAndEquipment[3].Amount,
                    Oopf = (Int32)operations[2].ForcesAndEquipment[0].Amount,
                    MeansOfSalvationPeopleFromUpperFloors = (Int32)operations[3].ForcesAndEquipment[0].Amount,
                    SearchAndRescueFormations = (Int32)operations[3].ForcesAndEquipment[1].Amount,
                    ASM = (Int32)operations[3].ForcesAndEquipment[2].Amount,
                    SNLKFormations = (Int32)operations[3].ForcesAndEquipment[3].Amount,
                    ReconnaissanceFormations = (Int32)operations[3].ForcesAndEquipment[4].Amount,
                    ASLNK = (Int32)operations[3].ForcesAndEquipment[5].Amount,
                    
                    Atke = (Int32)operations[4].ForcesAndEquipment[0].Amount,
                    ATKVK = (Int32)operations[4].ForcesAndEquipment[1].Amount,
                    ATKG = (Int32)operations[4].ForcesAndEquipment[2].Amount,
                    ATKT = (Int32)operations[4].ForcesAndEquipment[3].Amount,
                    SpecialEquipmentQuantity = (Int32)operations[4].ForcesAndEquipment[4].Amount
       
                };
            }
        }

        #endregion

        #region Сохранение результатов в запрошенную задачу

        /// <summary>
        /// Обновляет результат выполнения задачи "АХОВ по методике РД-90" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        /// <param name="operations">Операции ликвидации последствий с силами и средствами (PrepareOperationList)</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.AhovRdTask heliosTask, Model.AhovRd90.AhovRd90Task internalTask, IList<Model.Operations.Operation> operations)
        {
            // The result properties are read from this local. The output coordinate system of the
            // internal task is the default system, so the zones below are converted back to WGS
            // 84.
            Model.AhovRd90.AhovRd90Result result = internalTask.Result;

            // Зоны (первичное облако, вторичное облако, возможное заражение) переводятся из системы
            // координат расчета в WGS 84; незавершенные зоны (пустой WKT) не передаются. Зона
            // возможного заражения - наибольшая, она последняя.
            GeoTransform toWGS = GeoTransform.FromCodes(result.CoordSystemCode, WGS_84);
            // Depths line up by index with the order of GelAllZones: zone 1, zone 2, then the full
            // zone. The depth is paired with its zone before empty zones are filtered out, so
            // dropping a zone never shifts the other depths.
            Double[] depths = { result.DepthContaminationZone1, result.DepthContaminationZone2, result.DepthContaminationZoneAll };
            // ZOrder is each zone's rank by depth. For example, depths 2.0, 0.5 and 3.1 sort to
            // [0.5, 2.0, 3.1], giving ZOrder 1, 0 and 2. Equal depths share the index of the first
            // match.
            List<Double> orderedDepthList = depths.OrderBy(depth => depth).ToList();
            List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone> zones = result.GelAllZones()
                .Select((zone, index) => new { zone, depth = depths[index] })
                .Where(item => !String.IsNullOrEmpty(item.zone.ZoneWkt))
                .Select(item => new Service.Wcf.Jallavel.Model.Tasks.Results.Zone
                {
                    DateTime = heliosTask.PredictionDateTime,
                    Name = item.zone.TitleZone,
                    Wkt = Primitive.FromWkt(item.zone.ZoneWkt).Transform(toWGS).ToWkt(),
                    Value = item.depth,
                    Units = "км",
                    Group = "Химическое заражение",
                    ZOrder = orderedDepthList.IndexOf(item.depth)
                })
                .ToList();

            // Area and perimeter come from the last kept zone, whose WKT is already WGS 84 as
            // CreateResult expects. With no zones left, a bare result is created and its area and
            // perimeter keep their defaults.
            heliosTask.Results = zones.Any()
                ? CreateResult<Service.Wcf.Jallavel.Model.Tasks.Results.AhovRdResults>(zones.Last().Wkt)
                : new Service.Wcf.Jallavel.Model.Tasks.Results.AhovRdResults();
            // The zone list replaces whatever Zones the new result held. After this, the scalar
            // results are copied one to one.
            heliosTask.Results.Zones = zones;
            heliosTask.Results.DepthContaminationZone1 = result.DepthContaminationZone1;
            heliosTask.Results.DepthContaminationZone2 = result.DepthContaminationZone2;
            heliosTask.Results.DepthContaminationZoneAll = result.DepthContaminationZoneAll;
            heliosTask.Results.DurationExposureSource = result.DurationExposureSource;
            heliosTask.Results.Quantity1 = result.Quantity1;
            heliosTask.Results.Quantity2 = result.Quantity2;
            heliosTask.Results.SActual1 = result.SActual1;
            heliosTask.Results.SActual2 = result.SActual2;
            heliosTask.Results.SActualAll = result.SActualAll;
            heliosTask.Results.SPossible1 = result.SPossible1;
            heliosTask.Results.SPossible2 = result.SPossible2;

            // Without operations, Forces is left as the new result object created it. The zones
            // and scalar values above are still returned.
            if (operations == null)
            {
                return;
            }

            var forces = new Service.Wcf.Jallavel.Model.Tasks.Results.AhovRdForces();

            // Обеспечение населения противогазами - последняя операция списка: численность
            // населения в зоне и марка противогаза (если вещество есть в методике).
            Model.Operations.Operation gasMaskOperation = operations.LastOrDefault(op => op.Name == "Обеспечение населения противогазами");
            // LastOrDefault matches the operation name exactly. A null Amount becomes 0, and the
            // mask mark is the first resource's type name, or null when there are no resources.
            if (gasMaskOperation != null)
            {
                forces.GasMaskQuantity = (Int32)gasMaskOperation.Amount.GetValueOrDefault();
                forces.MarkGasMask = gasMaskOperation.Resources.FirstOrDefault()?.Type.Name;
            }

            // Обезвреживание разлива: при нескольких нейтрализаторах операция содержит по
            // подоперации на каждый, берется первый.
            var neutralization = operations.FirstOrDefault(op => op.Name.StartsWith("Операция обезвреживания")) as Model.Operations.CyclicOperation;
            // The as cast turns a non-cyclic match into null. A cyclic match that has
            // suboperations is replaced by its first suboperation, which is cast again.
            if (neutralization != null && neutralization.Suboperations.Any())
            {
                neutralization = neutralization.Suboperations.First() as Model.Operations.CyclicOperation;
            }
            // Neutralization is filled only when resources exist, and the first resource supplies
            // name, volume and unit. The number of cistern trips is cycles times cisterns; for
            // example, 4 cycles and 3 cisterns give 12. A null cycle count counts as 0, and cycle
            // duration is reported in minutes.
            if (neutralization != null && neutralization.Resources.Any())
            {
                Int32 cisternQuantity = (Int32)(neutralization.ForcesAndEquipment.FirstOrDefault()?.Amount ?? 0);
                forces.Neutralization = new Model.AhovRd90.NeutralizationOperation
                {
                    NeutralizerName = neutralization.Resources[0].Type.Name,
                    NeutralizerVolume = neutralization.Resources[0].Amount,
                    NeutralizerUnit = neutralization.Resources[0].Type.Units,
                    CisternQuantity = cisternQuantity,
                    CisternRoutQuantity = neutralization.NumCycles.GetValueOrDefault() * cisternQuantity,
                    TimeOfCisternWorkCycle = neutralization.CycleDuration.GetValueOrDefault().TotalMinutes
                };
            }

            // Постановка водяных завес: самостоятельная операция или подоперация жидкостных завес.
            var waterCurtain = operations.Concat(operations.SelectMany(op => op.Suboperations))
                .FirstOrDefault(op => op.Name == "Постановка водяных завес") as Model.Operations.CyclicOperation;
            // The search covers the top-level operations first and then one level of
            // suboperations, and takes the first name match. A match that is not a CyclicOperation
            // becomes null and is skipped.
            if (waterCurtain != null)
            {
                Model.Operations.ResourceAmount machines = waterCurtain.ForcesAndEquipment.FirstOrDefault();
                Int32 machinesTotalQuantity = (Int32)(machines?.Amount ?? 0);
                // The curtain duration in minutes is truncated to an integer. Machines per shift
                // is the total divided by the cycle count, rounded up; for example, 7 machines
                // over 3 cycles gives ceil(2.33) = 3. With a null or non-positive cycle count, the
                // total is used. Flow rate is productivity times the total machines, or 0 when the
                // type has no productivity.
                forces.WaterCurtain = new Service.Wcf.Jallavel.Model.Tasks.Results.WaterCurtainForces
                {
                    TimeOfCurtain = (Int32)waterCurtain.Duration.GetValueOrDefault().TotalMinutes,
                    MachinesTotalQuantity = machinesTotalQuantity,
                    MachinesQuantityInShift = waterCurtain.NumCycles > 0 ? (Int32)Math.Ceiling((Double)machinesTotalQuantity / waterCurtain.NumCycles.Value) : machinesTotalQuantity,
                    NeutralizerQuantity = waterCurtain.Resources.FirstOrDefault()?.Amount ?? 0,
                    NeutralizerFlowRate = ((machines?.Type as Model.Operations.ProductiveResourceType)?.Productivity ?? 0) * machinesTotalQuantity
                };
            }

            // Forces is assigned even when none of the three searches matched, in which case it is
            // an AhovRdForces object with default values.
            heliosTask.Results.Forces = forces;
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Прогноз подъемов уровня воды" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        /// <param name="forces">Силы и средства ликвидации последствий</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.FreshetTask heliosTask, Model.Flood.Freshet.FreshetZoneTask internalTask, Model.Flood.Freshet.RequiredForce forces = null)
        {
            // The reported maximum depth is the largest level among the measuring points. Max()
            // throws if every station was skipped during conversion.
            Double criticalWaterLayer = internalTask.InputData.MeasuringPoints.Max(point => point.WaterLevel);

            // Area and perimeter come straight from the internal totals, not from CreateResult.
            // Zones is used below without being created here, so it relies on the FreshetResults
            // constructor to provide the list.
            heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.FreshetResults
            {
                DamageZoneArea = internalTask.Result.TotalFloodingArea,
                DamageZonePerimeter = internalTask.Result.TotalFloodingPerimeter,
                MaxDepth = criticalWaterLayer
            };

            // Zones are taken in ascending Value order, while ZOrder counts down from the number
            // of zones. For example, with values 0.5, 1 and 2, the ZOrders are 3, 2 and 1, so the
            // lowest value gets the highest ZOrder.
            Int32 zIndex = internalTask.Result.FloodZones.Count;
            foreach (Model.Common.ProbabilityZone zone in internalTask.Result.FloodZones.OrderBy(zone => zone.Value))
            {
                heliosTask.Result.Zones.Add(new Service.Wcf.Jallavel.Model.Tasks.Results.Zone
                {
                    Wkt = zone.Wkt,
                    DateTime = heliosTask.PredictionDateTime,
                    Name = "Уровень подъема воды",
                    Units = "м",
                    Value = zone.Value,
                    ZOrder = zIndex--
                });
            }

            // Forces are optional. FloodedCityArea is set only together with them, so without
            // forces it keeps its default.
            if (forces != null)
            {
                heliosTask.Result.Forces = new Service.Wcf.Jallavel.Model.Tasks.Results.FreshetForces
                {
                    MedicalAid = forces.MedicalAid,
                    AerialReconnaissanceForces = forces.AerialReconnaissanceForces,
                    NCars = forces.NCars,
                    NFloatingCrafts = forces.NFloatingCrafts,
                    PowerOfSalvation = forces.PowerOfSalvation,
                    PublicOrderForces = forces.PublicOrderForces,
                    ResearchOnWaterForces = forces.ResearchOnWaterForces,
                    ResearchOnWaterForcesForRiver = forces.ResearchOnWaterForcesForRiver
                };

                heliosTask.Result.FloodedCityArea = forces.FloodedCityArea;
            }

            // Population loss is copied whether or not forces were supplied.
            heliosTask.Result.PopulationLoss = internalTask.Result.AccidentZonePopulations;
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Лесной пожар" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        /// <param name="forces">Силы и средства ликвидации последствий</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.ForestFireTask heliosTask, Model.ForestFire.ForestFireTask internalTask, Model.ForestFire.ForestFireRequiredForces forces = null)
        {
            // The last zone is taken as the forecast for the requested time. Its area and
            // perimeter are copied as the internal result gives them. An empty Zones list makes
            // Last throw.
            heliosTask.Results = new Service.Wcf.Jallavel.Model.Tasks.Results.Results
            {
                DamageZoneArea= internalTask.Result.Zones.Last().Area,
                DamageZonePerimeter = internalTask.Result.Zones.Last().Perimeter
            };

            Model.ForestFire.ForestFireZone forestFireZone = internalTask.Result.Zones.Last();
            // Whether to show the fire zone is a configuration flag. The zone is added using the
            // WKT as it stands before the evacuation block below may overwrite it.
            if (CommonSettings.Instance.TaskSettings.ForestFireTask.ShowFireZone)
            {
                heliosTask.Results.Zones.Add(new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
                {
                    Wkt = forestFireZone.Wkt,
                    DateTime = heliosTask.PredictionDateTime,
                    Name = "Зона лесного пожара на указанное время",
                    Units = "ч",
                    Value = forestFireZone.Time
                });
            }

            if (CommonSettings.Instance.TaskSettings.ForestFireTask.ShowEvacuationZone)
            {
                // The evacuation zone starts from FireZoneWkt, not the Wkt shown above. It is
                // moved into the default system so the buffer radius is measured in that system's
                // units.
                Primitive primitive = Primitive.FromWkt(forestFireZone.FireZoneWkt);
                GeoTransform transform = GeoTransform.FromCodes(forestFireZone.CoordSystemCode, CommonSettings.Instance.DefaultCS);

                Primitive defaultPrimitive = primitive.Transform(transform);

                Double evZoneRadius = heliosTask.EvacuationZoneRadius;
                // A missing request radius, either NaN or not positive, falls back to the
                // configuration value. If reading that value throws, the radius becomes 0 and the
                // fallback is logged.
                if (Double.IsNaN(evZoneRadius) || evZoneRadius <= 0)
                {
                    try
                    {
                        evZoneRadius = CommonSettings.Instance.TaskSettings.ForestFireTask.EvacuationZoneRadius;
                    }
                    catch
                    {
                        evZoneRadius = 0;
                        System.Diagnostics.Trace.TraceInformation("Ширина прилегающей полосы выборки объектов в конфигурационном файле не указана.");
                    }
                }
                System.Diagnostics.Trace.TraceInformation(String.Format("Ширина прилегающей полосы выборки объектов: {0}", evZoneRadius));

                // A positive radius buffers the fire zone with 36 rounding points and transforms
                // the result back to WGS 84. With a radius of 0, primitive still holds the
                // FireZoneWkt as parsed, without buffering.
                if (evZoneRadius > 0)
                {
                    Primitive evacuationZone = Cylevo.InterMap.Geometry.PrimitiveOp.Buffer(defaultPrimitive, (Single)evZoneRadius, ROUND_POINTS_COUNT);
                    transform = GeoTransform.FromCodes(CommonSettings.Instance.DefaultCS, WGS_84);
                    primitive = evacuationZone.Transform(transform);
                }

                // This overwrites Wkt on the internal zone object itself. It happens after the
                // fire zone above has already copied the earlier string, so that zone keeps its
                // original geometry.
                forestFireZone.Wkt = primitive.ToWkt();
                heliosTask.Results.Zones.Add(new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
                {
                    Wkt = forestFireZone.Wkt,
                    DateTime = heliosTask.PredictionDateTime,
                    Name = "Зона эвакуации на указанное время",
                    Units = "ч",
                    Value = forestFireZone.Time
                });
            }

            // No zones means both configuration flags are off. This is only logged; area and
            // perimeter are still returned.
            if (!heliosTask.Results.Zones.Any())
            {
                System.Diagnostics.Trace.TraceWarning("В конфигурационном файле Cylevo.Configuration отключен показ зоны лесного пожара и зоны эвакуации.");
            }

            // This is the reverse of the mapping in ToInternalTask: it turns the internal class
            // back into the external enum. Unknown values throw.
            Func<Model.Common.Weather.FireHazardClass, Service.Wcf.Jallavel.Model.WeatherFireHazardClass> fromHeliosWeatherFireHazardClass = (fireHazardClass) =>
            {
                switch (fireHazardClass)
                {
                    case Model.Common.Weather.FireHazardClass.FireHazardClass_I: return Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_I;
                    case Model.Common.Weather.FireHazardClass.FireHazardClass_II: return Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_II;
                    case Model.Common.Weather.FireHazardClass.FireHazardClass_III: return Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_III;
                    case Model.Common.Weather.FireHazardClass.FireHazardClass_IV: return Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_IV;
                    case Model.Common.Weather.FireHazardClass.FireHazardClass_V: return Service.Wcf.Jallavel.Model.WeatherFireHazardClass.FireHazardClass_V;
                    default: throw new ArgumentOutOfRangeException("WeatherFireHazardClass", "Неизвестный тип пожарной опасности");
                }
            };

            // This reads the single weather entry built in ToInternalTask. A null hazard, for
            // example after a failed Automatic lookup, throws here, after zones and area have
            // already been written.
            Model.Common.Weather.FireHazardClass? fireHazard = internalTask.InputData.Weathers.FirstOrDefault().FireHazard;
            if (!fireHazard.HasValue)
                throw new ArgumentOutOfRangeException("WeatherFireHazardClass", "Неизвестный тип пожарной опасности");

            heliosTask.WeatherFireHazardClass = fromHeliosWeatherFireHazardClass(fireHazard.Value);

            if (forces != null)
            {
                Func<Model.Common.Range, Service.Wcf.Jallavel.Model.Range> fromHeliosRange = (range) => new Service.Wcf.Jallavel.Model.Range(range.LowerLimit, range.UpperLimit, true, true);

                // The water amounts are divided by 1000 in place on the caller's forces object, so
                // 25000 becomes 25. Passing the same object twice would divide it twice.
                forces.WaterQuantity.LowerLimit = forces.WaterQuantity.LowerLimit / 1000.0;
                forces.WaterQuantity.UpperLimit = forces.WaterQuantity.UpperLimit / 1000.0;

                // Each internal Range is rebuilt as an external Range with the same limits and
                // both boolean arguments set to true. Machines and people are passed through; only
                // water was rescaled above.
                heliosTask.Results.Forces = new  Service.Wcf.Jallavel.Model.Tasks.Results.ForestFireForces
                {
                    MachinesQuantity = fromHeliosRange(forces.MachinesQuantity),
                    PeopleQuantity = fromHeliosRange(forces.PeopleQuantity),
                    WaterQuantity = fromHeliosRange(forces.WaterQuantity)
                };
            }
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Разлив нефти" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        /// <param name="forces">Силы и средства для ликвидации разлива нефти</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.OilSpillageTask heliosTask, Model.Oil.OilSpillage.OilSpillageTask internalTask, Model.Oil.OilSpillage.RequiredForcesAndEquipment forces = null)
        {
            // CreateResult receives the spill zone WKT in WGS 84, the output system requested in
            // ToInternalTask, and measures it in the default system. The zone list then gets the
            // same WKT, unchanged, with value 0.
            heliosTask.Result = CreateResult <Service.Wcf.Jallavel.Model.Tasks.Results.OilSpillageResults>(internalTask.Result.SpillageZoneWkt);
            heliosTask.Result.Zones.Add(new Service.Wcf.Jallavel.Model.Tasks.Results.Zone
            {
                Wkt = internalTask.Result.SpillageZoneWkt,
                DateTime = heliosTask.DateTime,
                Name = "Зона разлива нефти",
                Units = "м",
                Value = 0
            });
            // Contact points are copied into a new list and must not be null. River pollution
            // points may be null, in which case the result keeps null.
            heliosTask.Result.OilWaterContactPoints = internalTask.Result.OilWaterContactPoints.ToList();
            heliosTask.Result.RiverOilPollutionPoints = internalTask.Result.RiverPollutionPoints?.ToList();

            // Forces are copied field by field only when supplied. Otherwise Result.Forces keeps
            // the default from CreateResult.
            if (forces != null)
            {
                heliosTask.Result.Forces = new Service.Wcf.Jallavel.Model.Tasks.Results.OilSpillageForces()
                {
                    AllForceQuantity = forces.AllForceQuantity,
                    BulldozerQuantity = forces.BulldozerQuantity,
                    ExcavatorQuantity = forces.ExcavatorQuantity,
                    OilBoomLength = forces.OilBoomLength,
                    OperationTime = forces.OperationTime,
                    PerformanceOilSkimmer = forces.PerformanceOilSkimmer,
                    PersonellQuantityForCollectSpilledOil = forces.PersonellQuantityForCollectSpilledOil,
                    PersonellQuantityForDeliveryEquipment = forces.PersonellQuantityForDeliveryEquipment,
                    PersonellQuantityForLocalizationSpill = forces.PersonellQuantityForLocalizationSpill,
                    ShoreProtectionLength = forces.ShoreProtectionLength,
                    TotalOilSkimmerQuantity = forces.TotalOilSkimmerQuantity,
                    TotalPerformanceOilSkimmer = forces.TotalPerformanceOilSkimmer
                };
            }
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Взрыв" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.BlastTask heliosTask, Model.Explosion.ExplosionInputData internalTaskInputData, Model.Explosion.ExplosionResult internalTaskResult)
        {
            // Only non-empty zones are considered, and the largest radius wins. With no zones, or
            // only empty ones, maxZone is null and the else branch returns a bare result.
            Model.Explosion.BuildingDamageZone maxZone = internalTaskResult.BuildingDamageZones.Where(z => !z.IsEmpty).OrderByDescending(z => z.Radius).FirstOrDefault();
            if (maxZone != null)
            {
                // The zone is moved to the default system only when its code differs, so the
                // circle radius below is in that system's units.
                Primitive primitive = Primitive.FromWkt(maxZone.Wkt);
                Int32 defaultCS = CommonSettings.Instance.DefaultCS;
                if (maxZone.CoordSystemCode != defaultCS)
                {
                    GeoTransform gt = GeoTransform.FromCodes(maxZone.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                    primitive = primitive.Transform(gt);
                }

                //Переведем в Primitive окружность и посчитаем площадь и периметр
                Primitive circleZone = PrimitiveFactory.Circle(primitive.GetCenter(), (Single)maxZone.Radius, 0.1f);
                heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.Results
                {
                    DamageZoneArea = circleZone.GetArea(),
                    DamageZonePerimeter = circleZone.GetPerimeter()
                };
                // Radii are ranked across all zones, including empty ones. For example, radii 10
                // (empty), 50 and 120 give ZOrder 1 and 2 to the two kept zones.
                List<Double> orderedRadiusList = internalTaskResult.BuildingDamageZones.Select(z => z.Radius).OrderBy(d1 => d1).ToList();
                // AddRange runs the lambda at once, and the lambda reassigns the outer primitive
                // and circleZone variables. This is harmless only because the damage area was
                // already computed above.
                heliosTask.Result.Zones.AddRange(internalTaskResult.BuildingDamageZones.Where(zone => !zone.IsEmpty).Select(zone =>
                {
                    primitive = Primitive.FromWkt(zone.Wkt);

                    // The transform decision uses maxZone's coordinate system code for every zone,
                    // so all zones are treated as sharing it.
                    if (maxZone.CoordSystemCode != defaultCS)
                    {
                        GeoTransform gt = GeoTransform.FromCodes(maxZone.CoordSystemCode, Configurations.CommonSettings.Instance.DefaultCS);
                        primitive = primitive.Transform(gt);
                    }

                    circleZone = PrimitiveFactory.Circle(primitive.GetCenter(), (Single)zone.Radius, 0.1f);
                    // Each circle is built in the default system and then moved to the requested
                    // output system, WGS 84 from ToInternalTask, when that system differs.
                    if (internalTaskInputData.OutputCoordSystemCode != defaultCS)
                    {
                        GeoTransform to = GeoTransform.FromCodes(defaultCS, internalTaskInputData.OutputCoordSystemCode);
                        circleZone = circleZone.Transform(to);
                    }

                    return new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
                    {
                        DateTime = internalTaskInputData.ExplosionDateTime,
                        Name = zone.Title,
                        Wkt = circleZone.ToWkt(),
                        Value = zone.Radius,
                        Units = "м",
                        Group = "Повреждение зданий",
                        ZOrder = orderedRadiusList.IndexOf(zone.Radius)
                    };
                }));

                // Population loss is set only when some zone exists. The else branch leaves it at
                // its default.
                heliosTask.Result.PopulationLoss = internalTaskResult.AccidentZonePopulations;
            }
            else
            {
                heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.Results();
            }
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Горение разлитий нефти, нефтепродуктов" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.PoolFireTask heliosTask, Model.Fire.PoolFire.PoolFireTask internalTask)
        {
            // Fire-ignition zones and human-damage zones are collected into one list. Each group
            // is ranked separately, so ZOrder restarts at 0 in each group.
            List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone> tempZones = new List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone>();

            var orderedFireRadiusList = internalTask.Result.FireZones.Select(z => z.Radius).OrderBy(d1 => d1).ToList();
            tempZones.AddRange(internalTask.Result.FireZones.Select(zone => new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
            {
                DateTime = heliosTask.DateTime,
                Name = zone.Title,
                Wkt = zone.Wkt ?? "POLYGON EMPTY",
                Value = zone.Radius,
                Units = "м",
                Group = "Воспламенение материалов",
                ZOrder = orderedFireRadiusList.IndexOf(zone.Radius)
            }));

            List<Double> orderedRadiusList = internalTask.Result.PeopleZones.Select(z => z.Radius).OrderBy(d2 => d2).ToList();
            tempZones.AddRange(internalTask.Result.PeopleZones.Select(zone => new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
            {
                DateTime = heliosTask.DateTime,
                Name = zone.Title,
                Wkt = zone.Wkt ?? "POLYGON EMPTY",
                Value = zone.Radius,
                Units = "м",
                Group = "Поражение человека",
                ZOrder = orderedRadiusList.IndexOf(zone.Radius)
            }));

            // The zone with the largest radius across both groups supplies the damage area. Its
            // WKT is read as WGS 84 and transformed into the default system before measuring.
            var topZone = tempZones.OrderByDescending(zone=>zone.Value).FirstOrDefault();
            Int32 defaultCS = CommonSettings.Instance.DefaultCS;
            Primitive primitive = Primitive.FromWkt(topZone.Wkt);

            GeoTransform gt = GeoTransform.FromCodes(WGS_84, defaultCS);
            primitive = primitive.Transform(gt);

            heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.PoolFireResults
            {
                DamageZoneArea = primitive.GetArea(),
                DamageZonePerimeter = primitive.GetPerimeter()
            };
            heliosTask.Result.FlameLength = internalTask.Result.FlameLength;
            // This replaces the Zones list of the new result with the combined list built above.
            heliosTask.Result.Zones = tempZones;
            heliosTask.Result.PopulationLoss = internalTask.Result.AccidentZonePopulations;
            heliosTask.Result.AngleOfFlame = internalTask.Result.AngleOfFlame;
            heliosTask.Result.FlameLength = internalTask.Result.FlameLength;
            heliosTask.Result.TimeBurnout = internalTask.Result.TimeBurnout;
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Прорыв плотины" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        /// <param name="forces">Силы и средства ликвидации последствий</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.DamBreakTask heliosTask, Model.Flood.DamBreak.DamBreakTask internalTask, Model.Flood.Freshet.RequiredForce forces = null)
        {
            // Only one zone is reported, built from the whole flood zone. Its name and value both
            // come from the configured critical water layer.
            List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone> zones = new List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone>();

            //Добавим в список фиктивную зону с критическим уровнем воды
            zones.Add(new Service.Wcf.Jallavel.Model.Tasks.Results.Zone()
            {
                Wkt = internalTask.Result.FloodZoneWkt,
                DateTime = heliosTask.DateTime,
                Name = String.Format("Зона с глубиной затопления {0} м", CommonSettings.Instance.TaskSettings.FreshetTask.CriticalWaterLayer),
                Value = CommonSettings.Instance.TaskSettings.FreshetTask.CriticalWaterLayer,
                Units = "м",
                ZOrder = 0
            });

            Int32 defaultCS = CommonSettings.Instance.DefaultCS;
            // The flood WKT is read as WGS 84 and measured in the default system, as in
            // CreateResult.
            Primitive primitive = Primitive.FromWkt(internalTask.Result.FloodZoneWkt);

            GeoTransform gt = GeoTransform.FromCodes(WGS_84, defaultCS);
            primitive = primitive.Transform(gt);

            heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.DamBreakResult
            {
                DamageZoneArea = primitive.GetArea(),
                DamageZonePerimeter = primitive.GetPerimeter(),
                Zones = zones
            };

            // A new list is created before AddRange, so the result's default value is never relied
            // on. Each gauge result is copied field by field in the same order.
            heliosTask.Result.WaterGaugeResults = new List<Service.Wcf.Jallavel.Model.WaterGaugeResultItem>();
            heliosTask.Result.WaterGaugeResults.AddRange(internalTask.Result.WaterGaugeResults.Select(wgr => new Service.Wcf.Jallavel.Model.WaterGaugeResultItem()
            {
                Bi = wgr.Bi,
                Cfi = wgr.Cfi,
                Cri = wgr.Cri,
                Distance = wgr.Distance,
                Hi = wgr.Hi,
                Hri = wgr.Hri,
                Qri = wgr.Qri,
                Tfi = wgr.Tfi,
                Tgi = wgr.Tgi,
                Ti = wgr.Ti,
                Txi = wgr.Txi,
                Vi = wgr.Vi,
                Vri = wgr.Vri,
                Zri = wgr.Zri
            }));

            // Forces use the same FreshetForces shape as the water-level-rise task.
            // FloodedCityArea is not copied here.
            if (forces != null)
            {
                heliosTask.Result.Forces = new Service.Wcf.Jallavel.Model.Tasks.Results.FreshetForces
                {
                    MedicalAid = forces.MedicalAid,
                    AerialReconnaissanceForces = forces.AerialReconnaissanceForces,
                    NCars = forces.NCars,
                    NFloatingCrafts = forces.NFloatingCrafts,
                    PowerOfSalvation = forces.PowerOfSalvation,
                    PublicOrderForces = forces.PublicOrderForces,
                    ResearchOnWaterForces = forces.ResearchOnWaterForces,
                    ResearchOnWaterForcesForRiver = forces.ResearchOnWaterForcesForRiver
                };
            }

            // The raw affected objects are passed through as they are. Population loss is derived
            // from the address objects only.
            heliosTask.Result.AffectedObjects = internalTask.Result.AffectedObjects;
            // Where plus Cast keeps only AffectedAddressObject entries. Each kept object
            // contributes itself and its direct address children; children of children are not
            // copied, because ChildObjects is not set on them.
            heliosTask.Result.PopulationLoss = internalTask.Result.AffectedObjects
                .Where(o => o is Model.Common.AffectedAddressObject)
                .Cast<Model.Common.AffectedAddressObject>()
                .Select(o => new Model.Common.AccidentZonePopulation
                {
                    AffectedArea = o.AffectedArea,
                    Name = o.Name,
                    AffectedPeopleInfo = o.AffectedPeopleInfo,
                    ChildObjects = o.ChildObjects
                            .Where(co => co is Model.Common.AffectedAddressObject)
                            .Cast<Model.Common.AffectedAddressObject>()
                            .Select(co => new Model.Common.AccidentZonePopulation
                            {
                                AffectedArea = co.AffectedArea,
                                Name = co.Name,
                                AffectedPeopleInfo = co.AffectedPeopleInfo,
                                PopulationInAccidentZone = co.PopulationInAccidentZone
                            })
                            .ToList(),
                    PopulationInAccidentZone = o.PopulationInAccidentZone
                })
                .ToArray();
        }

        /// <summary>
        /// Обновляет результат выполнения задачи "Прогноз загрязнения водного объекта" в соответствии со входными данными
        /// </summary>
        /// <param name="heliosTask">Внешняя задача</param>
        /// <param name="internalTask">Внутренняя задача</param>
        public static void UpdateResult(this Service.Wcf.Jallavel.Model.Tasks.WaterPollutionTask heliosTask, Model.WaterSourcePollution.WaterSourcePollutionTask internalTask)
        {
            // Gauge results are mapped field by field into a new list, keeping the input order.
            // The traversal path WKT is copied unchanged.
            heliosTask.Result = new Service.Wcf.Jallavel.Model.Tasks.Results.WaterPollutionResult
            {
                WaterGauges = new List<Service.Wcf.Jallavel.Model.Tasks.Results.WaterGaugeResult>(internalTask.Result.WaterGauges.Select(wg => new Service.Wcf.Jallavel.Model.Tasks.Results.WaterGaugeResult()
                {
                    Longitude = wg.Longitude,
                    Latitude = wg.Latitude,
                    Distance = wg.Distance,
                    ExtremelyHighConcentrationPassingDuration = wg.ExtremelyHighConcentrationPassingDuration,
                    HighConcentrationPassingDuration = wg.HighConcentrationPassingDuration,
                    MaximumConcentration = wg.MaximumConcentration,
                    PollutionReachTime = wg.PollutionReachTime
                })),
                TraversingPathWkt = internalTask.Result.TraversingPathWkt
            };
            
            heliosTask.Result.Zones = new List<Service.Wcf.Jallavel.Model.Tasks.Results.Zone>
            {
                new Service.Wcf.Jallavel.Model.Tasks.Results.Zone
                {
                    // One pollution zone is reported, with value 0 and empty units. Its WKT is
                    // copied without coordinate transformation or area calculation, so
                    // DamageZoneArea and DamageZonePerimeter keep their defaults.
                    Wkt = internalTask.Result.EmergencyZoneWkt,
                    DateTime = heliosTask.DateTime,
                    Name = "Зона загрязнения",
                    Value = 0,
                    Units = "",
                    ZOrder = 0
                }
            };

            // This uses the same two-level projection as the dam-break result: only address
            // objects and their direct address children are copied.
            heliosTask.Result.PopulationLoss = internalTask.Result.AffectedObjects
                .Where(o => o is Model.Common.AffectedAddressObject)
                .Cast<Model.Common.AffectedAddressObject>()
                .Select(o => new Model.Common.AccidentZonePopulation
                {
                    AffectedArea = o.AffectedArea,
                    Name = o.Name,
                    AffectedPeopleInfo = o.AffectedPeopleInfo,
                    ChildObjects = o.ChildObjects
                            .Where(co => co is Model.Common.AffectedAddressObject)
                            .Cast<Model.Common.AffectedAddressObject>()
                            .Select(co => new Model.Common.AccidentZonePopulation
                            {
                                AffectedArea = co.AffectedArea,
                                Name = co.Name,
                                AffectedPeopleInfo = co.AffectedPeopleInfo,
                                PopulationInAccidentZone = co.PopulationInAccidentZone
                            })
                            .ToList(),
                    PopulationInAccidentZone = o.PopulationInAccidentZone
                })
                .ToArray();
        }

        #endregion
    }
}
