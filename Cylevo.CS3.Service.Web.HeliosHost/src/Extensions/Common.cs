namespace Cylevo.CS3.Service.Web.HeliosHost.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using Cylevo.CS3.Configurations;
    using Cylevo.CS3.Engine.Common.Calculators;
    using Cylevo.CS3.Engine.Common.Services;
    using Cylevo.CS3.Model.Common;
    using Cylevo.CS3.Model.TimeSeries;
    using Cylevo.CS3.Service.Wcf.TimeSeries;
    using Cylevo.CS3.Service.Wcf.Weather;
    using Cylevo.InterMap;
    using Cylevo.InterMap.Geometry;
    using Service = Cylevo.CS3.Service;
    using DamCharacteristics = Cylevo.CS3.Service.Wcf.Jallavel.Model.DamCharacteristics;
    using Zone = Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results.Zone;

    /// <summary>
    /// Общие операции выполнения задач: создание расчётных служб, прогноз временных рядов, погода,
    /// потери населения, характеристики ГТС и признак ЧС.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Код системы координат WGS 84
        /// </summary>
        const int WGS_84 = 4326;

        /// <summary>
        /// Создать расчётную службу.
        /// </summary>
        /// <typeparam name="I">Контракт службы</typeparam>
        /// <param name="serviceType">Тип, реализующий контракт</param>
        public static I CreateService<I>(Type serviceType)
        {
            try
            {
                return (I)Activator.CreateInstance(serviceType);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                // Службы читают настройки в конструкторе, поэтому наружу отдаётся их собственная ошибка.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Прогноз значения ряда на заданное время (служба предсказания временных рядов).
        /// </summary>
        /// <param name="series">Измерения</param>
        /// <param name="toPoint">Преобразование измерения в точку ряда</param>
        /// <param name="time">Время прогноза</param>
        public static double Predict<T>(IEnumerable<T> series, Func<T, TimeSeriesPoint> toPoint, DateTime time)
        {
            var service = CreateService<ITimeSeriesService>(typeof(TimeSeriesService));
            var result = service.Predict(new TimeSeriesPredictionInputData
            {
                Series = series.Select(toPoint).ToArray(),
                TimeToPredict = new[] { time }
            });
            return result.Prediction.First().Value;
        }

        /// <summary>
        /// Получить погоду в точке на заданное время (служба погоды).
        /// </summary>
        /// <returns>Погода или null, если её получить не удалось</returns>
        public static Model.Common.Weather LoadWeather(double latitude, double longitude, DateTime dateTime)
        {
            try
            {
                var service = CreateService<IWeatherService>(typeof(WeatherService));
                return service.GetWeather(latitude, longitude, dateTime);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Ошибка получения погоды: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Определить состояние атмосферы (степень вертикальной устойчивости) по облачности, ветру и
        /// снежному покрову (служба погоды).
        /// </summary>
        public static void CalculateAtmosphereState(Service.Wcf.Jallavel.Model.Weather weather, double latitude, double longitude, DateTime dateTime)
        {
            var service = CreateService<IWeatherService>(typeof(WeatherService));
            weather.AtmosphereState = service.GetAtmosphereState(latitude, longitude, dateTime, weather.WindSpeed,
                (Cloudiness)weather.Cloudiness.GetValueOrDefault(), weather.SnowCover.GetValueOrDefault());
        }

        /// <summary>
        /// Население в зоне ЧС по населённым пунктам и домам.
        /// </summary>
        /// <param name="geoService">Поставщик геоданных</param>
        /// <param name="settlementLayerName">Слой населённых пунктов</param>
        /// <param name="buildingsLayerName">Слой домов</param>
        /// <param name="populationField">Поле численности населения (расчет читает поле Population)</param>
        /// <param name="nameField">Поле названия (расчет читает поле Name)</param>
        /// <param name="zone">Зона ЧС</param>
        /// <param name="coordSystemCode">Система координат зоны</param>
        public static IEnumerable<AccidentZonePopulation> PopulationLoss(IGeoService geoService, string settlementLayerName, string buildingsLayerName,
            string populationField, string nameField, Primitive zone, int coordSystemCode)
        {
            return AccidentZonePopulationCalculator.Calculate(geoService, settlementLayerName, buildingsLayerName, zone.ToWkt(), coordSystemCode, DateTime.Now);
        }

        /// <summary>
        /// Характеристики ГТС из слоя ГТС (настройка damLayerName задачи freshetTask).
        /// </summary>
        /// <param name="geoService">Поставщик геоданных</param>
        /// <param name="damId">Идентификатор ГТС</param>
        public static DamCharacteristics DamСharacteristics(IGeoService geoService, string damId)
        {
            var damLayerName = CommonSettings.Instance.TaskSettings.FreshetTask.DamLayerName;
            var dam = geoService.GetObjects(damLayerName, ExtentF.Empty, WGS_84).FirstOrDefault(mapObject => mapObject.Id == damId);
            if (dam == null)
            {
                throw new ArgumentException($"ГТС с идентификатором '{damId}' не найдено в слое '{damLayerName}'.", nameof(damId));
            }

            return new DamCharacteristics
            {
                DamHeight = dam.Semantics.TryGetValue<double>("DamHeight"),
                Latitude = dam.Semantics.TryGetValue<double>("Latitude"),
                Longitude = dam.Semantics.TryGetValue<double>("Longitude"),
                ReservoirAtDamWidth = dam.Semantics.TryGetValue<double>("ReservoirAtDamWidth"),
                ReservoirDepth = dam.Semantics.TryGetValue<double>("ReservoirDepth"),
                ReservoirSurfaceArea = dam.Semantics.TryGetValue<double>("ReservoirSurfaceArea"),
                ReservoirVolume = dam.Semantics.TryGetValue<double>("ReservoirVolume"),
                ReservoirWaterMark = dam.Semantics.TryGetValue<double>("ReservoirWaterMark")
            };
        }

        /// <summary>
        /// Является ли ситуация ЧС: зона задевает объекты хотя бы одного из слоёв.
        /// </summary>
        /// <param name="zone">Зона (WKT в WGS 84)</param>
        /// <param name="layerNames">Имена слоёв через ';' или ','</param>
        /// <param name="geoService">Поставщик геоданных</param>
        public static bool CheckEmergencySituation(Zone zone, string layerNames, IGeoService geoService)
        {
            var primitive = Primitive.FromWkt(zone.Wkt, WGS_84);
            foreach (var layerName in layerNames.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()))
            {
                if (geoService.GetObjects(layerName, primitive, WGS_84).Any())
                {
                    Trace.WriteLine($"Зона '{zone.Name}' задевает объекты слоя '{layerName}'.");
                    return true;
                }
            }
            return false;
        }
    }
}
