using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Weather;
using Cylevo.CS3.Service.Wcf.Weather;
using Xunit;
using C = Cylevo.CS3.Model.Common;

namespace Cylevo.Tests.Meteo
{
    public class WeatherServiceTests
    {
        /// <summary>
        /// Конструктор службы открывает базу погоды (SQL Server), которой здесь нет; операции,
        /// которым база не нужна, вызываются у экземпляра без конструктора.
        /// </summary>
        private static WeatherService ServiceWithoutDatabase()
        {
            return (WeatherService)FormatterServices.GetUninitializedObject(typeof(WeatherService));
        }

        // Москва (UTC+3): 21.06.2024 восход 03:44, заход 21:18 (утро до 05:44, вечер до 23:18);
        // 15.01.2024 восход 08:51, заход 16:27 (утро до 10:51, вечер до 18:27).
        // 40° с. ш., 100° з. д. — вне индекса поясов, пояс по долготе UTC-7: полдень 11:42, восход 04:12;
        // при ошибочном поясе UTC+0 13:00 стало бы 06:00 (утро, изотермия).
        [Theory]
        [InlineData(55.756, 37.617, "2024-06-21T13:00", 1, C.Cloudiness.Clear, false, C.AtmosphereState.Convection)]  // день, штиль, без снега
        [InlineData(55.756, 37.617, "2024-06-21T13:00", 3, C.Cloudiness.Clear, false, C.AtmosphereState.Isothermal)]  // день, ветер 2 м/с и больше
        [InlineData(55.756, 37.617, "2024-06-21T13:00", 1, C.Cloudiness.Overcast, false, C.AtmosphereState.Isothermal)] // сплошная облачность
        [InlineData(55.756, 37.617, "2024-06-21T01:00", 5, C.Cloudiness.Clear, false, C.AtmosphereState.Isothermal)]  // ветер больше 4 м/с и ночью
        [InlineData(55.756, 37.617, "2024-06-21T01:00", 3, C.Cloudiness.PartlyCloudy, false, C.AtmosphereState.Inversion)] // ночь
        [InlineData(55.756, 37.617, "2024-06-21T05:00", 1, C.Cloudiness.Clear, false, C.AtmosphereState.Isothermal)]  // утро без снега
        [InlineData(55.756, 37.617, "2024-06-21T22:00", 1, C.Cloudiness.Clear, false, C.AtmosphereState.Inversion)]   // вечер, штиль
        [InlineData(55.756, 37.617, "2024-06-21T22:00", 3, C.Cloudiness.Clear, false, C.AtmosphereState.Isothermal)]  // вечер, ветер, без снега
        [InlineData(55.756, 37.617, "2024-01-15T09:30", 1, C.Cloudiness.Clear, true, C.AtmosphereState.Inversion)]    // утро со снегом
        [InlineData(55.756, 37.617, "2024-01-15T13:00", 1, C.Cloudiness.Clear, true, C.AtmosphereState.Isothermal)]   // день со снегом
        [InlineData(55.756, 37.617, "2024-01-15T17:30", 3, C.Cloudiness.Clear, true, C.AtmosphereState.Inversion)]    // вечер со снегом
        [InlineData(40.0, -100.0, "2024-06-21T13:00", 1, C.Cloudiness.Clear, false, C.AtmosphereState.Convection)]     // день по поясу из долготы
        public void AtmosphereStateFollowsWindCloudsSnowAndLocalDayPart(double latitude, double longitude, string localTime,
            double windSpeed, C.Cloudiness clouds, bool snow, C.AtmosphereState expected)
        {
            var state = ServiceWithoutDatabase().GetAtmosphereState(latitude, longitude, DateTime.Parse(localTime), windSpeed, clouds, snow);

            Assert.Equal(expected, state);
        }

        [Fact]
        public void ComprehensiveFireIndicatorByNesterovAndSverlova()
        {
            // Точка росы по Магнусу: 30 °C/0,2 → 4,572; 25/0,4 → 10,449; 20/0,5 → 9,254; 15/0,9 → 13,372; 22/0,3 → 3,619.
            // Слагаемые T(T - Td): 762,83; 363,772; 214,911; 24,43; 404,373.
            var indicator = typeof(WeatherService).GetMethod("GetComprehensiveIndicator", BindingFlags.Instance | BindingFlags.NonPublic);
            var method = typeof(WeatherService).GetNestedType("CalcMethod", BindingFlags.NonPublic);
            Func<string, C.Weather[], double> calculate = (name, days) =>
                (double)indicator.Invoke(ServiceWithoutDatabase(), new[] { days, Enum.Parse(method, name) });

            // Нестеров: от последнего дня назад до дня с дождём больше 3 мм включительно;
            // 404,373 + 214,911 + 363,772 = 983,055 (класс II), день 12.07 до дождя не входит.
            var nesterov = new[]
            {
                Day(12, 30, 0.2, 2, 0), Day(13, 25, 0.4, 2, 5), Day(14, 20, 0.5, 2, 0), Day(15, 22, 0.3, 2, 0)
            };
            Assert.Equal(983.055, calculate("Nesterov", nesterov), 3);

            // Сверлова: 1,07·214,91 + 24,43 = 254,38 — не больше 300 при дожде 5 мм, показатель сброшен;
            // последний день не сбрасывается: 1,07·404,373 (ветер 3 м/с) = 432,679.
            var sverlova = new[] { Day(13, 20, 0.5, 3, 0), Day(14, 15, 0.9, 0, 5), Day(15, 22, 0.3, 3, 0) };
            Assert.Equal(432.679, calculate("Sverlova", sverlova), 3);
        }

        [Fact]
        public void MeteoDataRowBecomesWeather()
        {
            var row = new MeteoData
            {
                Latitude = 57.63, Longitude = 39.85, DateTime = new DateTime(2024, 5, 1, 9, 0, 0),
                AirTemperature = 12.5f, AirHumidity = 0.6f, WindSpeed = 4, WindDirection = 270,
                Nebulosity = 10, Cloudiness = 0, PrecipitationVolume = 1.5f, PrecipitationPeriod = 3,
                PrecipitationType = C.PrecipitationType.Rain
            };
            var weather = row.ToWeather();

            // Балл «тёмной» части неба важнее облачности: 10 баллов — сплошная облачность.
            Assert.Equal(C.Cloudiness.Overcast, weather.Cloudiness);
            Assert.Equal(4, weather.Wind.Speed);
            Assert.Equal(270, weather.Wind.Direction);
            Assert.Equal(3, weather.Precipitation.Period);
            Assert.Equal(C.PrecipitationType.Rain, weather.Precipitation.Type);
            Assert.True(double.IsNaN(weather.AirPressure.Value));

            // Без балла облачность читается в процентах: 10 — ясно, 50 — переменная, 95 — сплошная.
            row.Nebulosity = null;
            row.Cloudiness = 50;
            Assert.Equal(C.Cloudiness.PartlyCloudy, row.ToWeather().Cloudiness);
        }

        [Fact]
        public void MeteoDataRowWithoutPrecipitationVolumeBecomesWeather()
        {
            // Тип и период осадков есть, количества нет - погода без осадков.
            var row = new MeteoData
            {
                Latitude = 57.63, Longitude = 39.85, DateTime = new DateTime(2024, 5, 1, 9, 0, 0),
                AirTemperature = 12.5f, WindSpeed = 4, PrecipitationPeriod = 3, PrecipitationType = C.PrecipitationType.Rain
            };
            var weather = row.ToWeather();

            Assert.Null(weather.Precipitation);
            Assert.Equal(4, weather.Wind.Speed);
        }

        [Fact]
        public void FireHazardReadsPartialStoredPrecipitation()
        {
            // Ключа Google нет - пояс берётся местный. Вчера по местному времени в базе показание в 13:00
            // (25 °C, 0,3, ветер 3 м/с); Сверлова: 1,07·25·(25 - 6,208) = 502,7 - класс II.
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            var yesterday = (DateTime.UtcNow + offset).Date.AddDays(-1);
            var provider = new Provider { Name = "P" };
            Func<int, float, float?, byte?, MeteoData> row = (hour, temperature, rain, period) => new MeteoData
            {
                Provider = provider, Latitude = 55.5, Longitude = 37.5, DateTime = yesterday.AddHours(hour) - offset,
                AirTemperature = temperature, AirHumidity = 0.3f, WindSpeed = 3, PrecipitationVolume = rain, PrecipitationPeriod = period
            };
            Func<MeteoData, MeteoData, C.Weather.FireHazardClass> hazard = (midday, precipitation) =>
            {
                var context = (WeatherContext)FormatterServices.GetUninitializedObject(typeof(WeatherContext));
                context.MeteoDataTable = new MeteoSet(midday, precipitation);
                var service = ServiceWithoutDatabase();
                Action<string, object> set = (name, value) =>
                    typeof(WeatherService).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, value);
                set("_context", context);
                set("_priorityList", new[] { "P" });
                set("_providerSettings", new[] { new Settings() });
                set("_definitionOfTimeZone", new GoogleMapsTimeZoneApi(null));
                return service.GetFireHazard(yesterday.AddHours(13), 55.5, 37.5);
            };

            // Дождь 5 мм в 18:00 без периода наблюдения, суточной записи нет.
            Assert.Equal(C.Weather.FireHazardClass.Low, hazard(row(13, 25, null, null), row(18, 18, 5, null)));
            // Суточная запись на начало дня без количества осадков.
            Assert.Equal(C.Weather.FireHazardClass.Low, hazard(row(13, 25, null, null), row(0, 18, null, 24)));
            // Вчера в полдень нет влажности: ряд дней прерван, показание позавчера не берётся.
            var withoutHumidity = row(13, 25, null, null);
            withoutHumidity.AirHumidity = null;
            Assert.Equal(C.Weather.FireHazardClass.NotApplicable, hazard(withoutHumidity, row(-11, 25, null, null)));
        }

        /// <summary>
        /// Таблица метеоданных в памяти вместо базы.
        /// </summary>
        private class MeteoSet : DbSet<MeteoData>, IQueryable<MeteoData>
        {
            private readonly IQueryable<MeteoData> _rows;

            public MeteoSet(params MeteoData[] rows)
            {
                _rows = rows.AsQueryable();
            }

            Type IQueryable.ElementType => _rows.ElementType;
            Expression IQueryable.Expression => _rows.Expression;
            IQueryProvider IQueryable.Provider => _rows.Provider;
            IEnumerator<MeteoData> IEnumerable<MeteoData>.GetEnumerator() => _rows.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => _rows.GetEnumerator();
        }

        private static C.Weather Day(int day, double temperature, double humidity, double windSpeed, double rain)
        {
            return new C.Weather(new DateTimeOffset(2024, 7, day, 13, 0, 0, TimeSpan.FromHours(3)), 55.756, 37.617)
            {
                AirTemperature = temperature,
                AirHumidity = humidity,
                Wind = new C.Wind { Speed = windSpeed },
                Precipitation = new C.Precipitation { Volume = rain }
            };
        }
    }
}
