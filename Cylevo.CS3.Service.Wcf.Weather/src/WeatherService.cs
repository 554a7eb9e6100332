/*
 * Answers weather and fire-hazard queries for a coordinate and a local time by combining stored
 * meteorological records with calls to a prioritized set of weather providers. The constructor
 * fills three index-aligned arrays with provider names, instances and XML settings. Every query
 * first uses GetProviderPoints to find each provider's nearest stored observation point.
 * GetWeather picks the record closest in time within a confidence window, then calls
 * GetFireHazard. GetFireHazard builds a day-by-day series from forecasts, today's midday reading
 * and a backward walk over stored past days, reduces it with GetComprehensiveIndicator and maps
 * the result to a hazard class. Both entry points convert local time to UTC using an offset from a
 * time zone lookup, falling back to the server's own offset when the lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Cylevo.CS3.Model.Weather;
using Cylevo.CS3.Model.Common;
using System.Configuration;
using Cylevo.CS3.Engine.Common;
using IWeatherProvider = Cylevo.CS3.Model.Weather.IWeatherProvider;

namespace Cylevo.CS3.Service.Wcf.Weather
{
    /// <summary>
    /// Сервис осуществляющий запросы погоды к провайдерам<br/>
    /// Передаёт запросы провайдерам в соответствии с очерёдностью, записанной в БД
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WeatherService : IWeatherService
    {
        /// <summary>
        /// Precipitation volume threshold: a record whose volume exceeds 3 counts as rain. In
        /// GetComprehensiveIndicator this ends the summation in the Nesterov branch and starts or
        /// continues accumulation in the Sverlova branch.
        /// </summary>
        private const byte RAIN = 3;
        private const double DAYS_IN_HOUR = 0.0416666666666667;
        /// <summary>
        /// Имя строки подключения в файле конфигурации
        /// </summary>
        private const string CONNECTION_STRING_NAME = "WeatherDB";

        private IWeatherProvider[] _providers;
        private Settings[] _providerSettings;
        private String[] _priorityList;
        /// <summary>
        /// Created once in the constructor and used by every query. Because the service behavior
        /// makes a single instance serve all calls, every request goes through this same context.
        /// </summary>
        private WeatherContext _context;

        // Определение временной зоны времени года согласно текущему географическому положению и календарной дате
        private GoogleMapsTimeZoneApi _definitionOfTimeZone;

        /// <summary>
        /// Loads providers and their XML settings in the order given by the ProviderPriorityList
        /// setting. _providers, _providerSettings and _priorityList share the same index.
        /// </summary>
        public WeatherService()
        {
            Trace.TraceInformation("Получение информации о провайдерах из БД");

            var cssettings = ConfigurationManager.ConnectionStrings[CONNECTION_STRING_NAME];
            Trace.TraceInformation("Имя строки подключения \"" + CONNECTION_STRING_NAME +
                                   "\"");
            // When the "WeatherDB" entry is missing, the indexer returns null and this line throws
            // before any provider is loaded.
            _context = new WeatherContext(ConfigurationManager.ConnectionStrings[CONNECTION_STRING_NAME].ConnectionString);
            Trace.TraceInformation("Провайдер БД \"" + cssettings.ProviderName +
                                   "\"");

            // Names come from the comma-separated ProviderPriorityList setting, and empty entries
            // are dropped, so "A,,B" yields two names.
            _priorityList = Properties.Settings.Default.ProviderPriorityList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // With no names configured, every provider in the database is used, in the order the
            // query returns them.
            if (_priorityList.Length == 0) _priorityList = _context.Providers.Select(n => n.Name).ToArray();
            _providers = new IWeatherProvider[_priorityList.Length];
            _providerSettings = new Settings[_priorityList.Length];
            var settingsSerializer = new XmlSerializer(typeof(Settings));
            try
            {
                // Each iteration fills slot i of all three arrays for the same name. This keeps
                // them index-aligned for GetProviderPoints, GetFireHazard and GetWeather.
                for (int i = 0; i < _priorityList.Length; i++)
                {
                    // Leading spaces are trimmed and the trimmed name is written back into
                    // _priorityList, because every later query matches Provider.Name against this
                    // array. "A, B" thus becomes "A" and "B"; trailing spaces stay.
                    var providerName = _priorityList[i] = _priorityList[i].TrimStart(' ');
                    Trace.TraceInformation("Инициализация провайдера \"" + providerName + "\"");
                    // Single throws InvalidOperationException when no provider, or more than one,
                    // has this name. XmlSerializer.Deserialize throws the same type on malformed
                    // settings XML. Both end in the same generic error below, which aborts
                    // construction.
                    _providers[i] = _context.Providers.Where(p => p.Name == providerName).Single().GetInstance();
                    var settings = _context.Providers.Where(p => p.Name == providerName).Single().Settings; ;
                    _providerSettings[i] = (Settings)settingsSerializer.Deserialize(new StringReader(settings));
                }
            }
            catch (InvalidOperationException ex)
            {
                var exData = new InvalidOperationException("Неправильные параметры строки соединения, или несоответствующая структура БД.");
                Trace.TraceError(exData.Message);
                throw exData;
            }
            catch (ExternalException ex)
            {
                var exData = new ExternalException("Изменить название БД в СУБД.");
                Trace.TraceError(exData.Message);
                throw exData;
            }

            // Used by GetWeather and GetFireHazard to turn local request times into UTC offsets;
            // the key is read from the GoogleMapsTimeZoneAPIkey app setting.
            _definitionOfTimeZone = new GoogleMapsTimeZoneApi(
                ConfigurationManager.AppSettings["GoogleMapsTimeZoneAPIkey"]
            );
        }


        /// <summary>
        /// Получение ближайшей точки контроля для каждого из провайдеров
        /// </summary>
        /// <param name="dateTimeUtc">
        /// Время в UTC для пересчёта расстояний от пункта наблюдения до точки контроля провайдера. 
        /// Выбрано точки контроля, на которых есть информация о погоде в пределах 24 часов от переданного времени
        /// </param>
        private GeoPoint[] GetProviderPoints(double latitude, double longitude, DateTime dateTimeUtc)
        {
            var geoPoints = new GeoPoint[this._priorityList.Length];
            for (int i = 0; i < this._priorityList.Length; i++)
            {
                var providerName = this._priorityList[i];
                // The look-back window covers AvailabilityForecast + 1 days ending at dateTimeUtc.
                // With AvailabilityForecast = 2 and dateTimeUtc of 10 June 12:00, records from 7
                // June 12:00 to 10 June 12:00 are considered.
                var previousPeriod = dateTimeUtc.AddDays((this._providerSettings[i].AvailabilityForecast + 1) * -1);
                // Only distinct coordinates are fetched, so each stored observation point is
                // compared once, however many records it has.
                var provides = this._context.MeteoDataTable.Where(s => s.Provider.Name == providerName
                    && s.DateTime >= previousPeriod && s.DateTime <= dateTimeUtc)
                    .Select(s => new { s.Longitude, s.Latitude }).Distinct().ToList();
                Trace.TraceInformation("Получение ближайшей точки контроля от провайдера " + providerName);
                // With no stored point in the window, the normalized requested coordinate is used
                // instead. Later exact-match queries on this point then find only records stored
                // at that same coordinate.
                if (provides.Count() == 0)
                    geoPoints[i] = GeoPoint.Normalize(latitude, longitude);
                else
                {
                    var points = provides.Select(p => GeoPoint.Normalize(p.Latitude, p.Longitude));
                    // Points are ranked by GeoUtils.GetDistance from the requested coordinate and
                    // the closest wins. OrderBy is stable, so ties keep the first point in query
                    // order.
                    var nearestPoint = points.OrderBy(point => GeoUtils.GetDistance(latitude, point.Latitude, longitude, point.Longitude)).First();
                    geoPoints[i] = nearestPoint;
                    Trace.TraceInformation("Координаты: " + geoPoints[i].ToWkt());
                }
            }
            return geoPoints;
        }

        /// <summary>
        /// Wind factor for the Sverlova sum. The speed, truncated to a byte by the caller, picks a
        /// multiplier that grows from 1 at speed 0 to 1.47 at 15; every speed of 16 or more gets
        /// 1.48. A speed of 4.7 becomes 4 and yields 1.11.
        /// </summary>
        double Kv(byte V)
        {
            switch (V)
            {
                case 0: return 1;
                case 1: return 1.02;
                case 2: return 1.04;
                case 3: return 1.07;
                case 4: return 1.11;
                case 5: return 1.16;
                case 6: return 1.22;
                case 7: return 1.28;
                case 8: return 1.32;
                case 9: return 1.36;
                case 10: return 1.39;
                case 11: return 1.41;
                case 12: return 1.43;
                case 13: return 1.45;
                case 14: return 1.46;
                case 15: return 1.47;
                default: return 1.48;

            }
        }
        /// <summary>
        /// Decides whether accumulated precipitation q wipes out the indicator ci. Each whole step
        /// of q from 2 to 14 raises a threshold: 300 at q ≥ 2, 1000 at q ≥ 3, then 1000 more per
        /// step up to 12000 at q ≥ 14. The method returns true as soon as ci is at or below a
        /// threshold that q reaches. Below q = 2 it returns false.
        /// </summary>
        bool CIResetCheck(double ci, double q, out ushort subtrahend)
        {
            // On true, subtrahend is the threshold that was hit; on false, it is the highest
            // threshold q reached (0 when q < 2). For q = 4.5, ci = 800 gives true with 1000,
            // while ci = 2500 passes 300, 1000 and 2000 and gives false with 2000.
            subtrahend = 0;
            if (q >= 2.0)
            {
                subtrahend = 300;
                if (ci <= subtrahend) return true;
            }
            if (q >= 3.0)
            {
                subtrahend = 1000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 4.0)
            {
                subtrahend = 2000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 5.0)
            {
                subtrahend = 3000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 6.0)
            {
                subtrahend = 4000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 7.0)
            {
                subtrahend = 5000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 8.0)
            {
                subtrahend = 6000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 9.0)
            {
                subtrahend = 7000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 10.0)
            {
                subtrahend = 8000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 11.0)
            {
                subtrahend = 9000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 12.0)
            {
                subtrahend = 10000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 13.0)
            {
                subtrahend = 11000;
                if (ci <= subtrahend) return true;
            }
            if (q >= 14.0)
            {
                subtrahend = 12000;
                if (ci <= subtrahend) return true;
            }
            // When q ≥ 15, every earlier step has run without returning, so subtrahend is 12000
            // and ci exceeds it. From q = 15 on, this line therefore returns true for any ci.
            if (q >= 15.0 && ci > subtrahend) return true;
            return false;
        }

        /// <summary>
        /// Each day contributes T·(T − dew point). Every item must carry AirTemperature and
        /// DewPoint values, and for Sverlova also Wind.Speed, because .Value and the byte cast read
        /// them without checks.
        /// </summary>
        private double GetComprehensiveIndicator(Model.Common.Weather[] weather_arr, CalcMethod method)
        {
            double comprehensive_indicator = 0;

            if (method == CalcMethod.Nesterov)
            {
                // Newest first, so the sum runs back in time from the latest day.
                weather_arr = weather_arr.OrderByDescending(dt => dt.DateTime).ToArray();

                Trace.TraceInformation("Вычисление КП по методу В. Г. Нестерова");

                foreach (var item in weather_arr)
                {
                    comprehensive_indicator += item.AirTemperature.Value * (item.AirTemperature.Value - item.DewPoint.Value);
                    // The rainy day's own term is added before the break, and all older days are
                    // ignored. Example: today 20 °C with dew point 10, yesterday 18 with dew point
                    // 12 and precipitation 5. This gives 200 + 108 = 308, and nothing from before
                    // yesterday.
                    if (item.Precipitation != null && item.Precipitation.Volume > RAIN) break;
                }
            }
            else
            {
                // Oldest first, so resets and subtractions act on what has built up so far.
                weather_arr = weather_arr.OrderBy(dt => dt.DateTime).ToArray();

                Trace.TraceInformation("Вычисление КП по методу Л. И. Сверловой");

                // q_1 is the running precipitation of the current rain spell. zeroPrecipitations
                // counts days with volume 0 seen while that spell is being accumulated.
                int zeroPrecipitations = 0;
                double q_1 = 0;

                for (int i = 0; i < weather_arr.Length; i++)
                {
                    // The wind speed is truncated for Kv, so 5.9 uses the factor for 5. A day at
                    // 20 °C with dew point 10 and wind 5.9 adds 1.16 · 200 = 232.
                    comprehensive_indicator += Kv((byte)weather_arr[i].Wind.Speed) *
                    (weather_arr[i].AirTemperature.Value * (weather_arr[i].AirTemperature.Value - weather_arr[i].DewPoint.Value));

                    // A carried total of 3 or less does not carry over: it is cleared before this
                    // day's precipitation is considered.
                    if (q_1 <= RAIN) q_1 = 0;

                    // Accumulation goes on while this day or the carried total exceeds RAIN and at
                    // most one dry day has been seen. Otherwise the total restarts from this day's
                    // volume alone. A day with no Precipitation object leaves q_1 as it is.
                    if (weather_arr[i].Precipitation != null &&
                        (weather_arr[i].Precipitation.Volume > RAIN || q_1 > RAIN) &&
                        zeroPrecipitations <= 1)
                    {
                        if (weather_arr[i].Precipitation.Volume == 0) zeroPrecipitations++;
                        q_1 += weather_arr[i].Precipitation.Volume;
                    }
                    else if (weather_arr[i].Precipitation != null)
                        q_1 = weather_arr[i].Precipitation.Volume;

                    ushort subtrahend;
                    // A spell with two dry days, whose rain was not enough to reset the indicator,
                    // subtracts the highest threshold q_1 reached. Example: q_1 = 4.5 with an
                    // indicator above 2000, followed by two days of volume 0. On the second dry
                    // day CIResetCheck is false with 2000, so 2000 is subtracted and the spell
                    // ends.
                    if (!CIResetCheck(comprehensive_indicator, q_1, out subtrahend) && zeroPrecipitations > 1)
                    {
                        q_1 = 0;
                        comprehensive_indicator -= subtrahend;
                        zeroPrecipitations = 0;
                    }
                    // Не сбрасывать КП в том случае, если текущая дата является крайней (последней) в наборе анализируемых
                    // дат погоды, то есть когда i == weather_arr.Length - 1
                    else if (CIResetCheck(comprehensive_indicator, q_1, out subtrahend) && i != weather_arr.Length - 1)
                    {
                        // Enough rain for the current indicator clears the sum entirely.
                        // CIResetCheck runs again here with the same arguments, so it repeats the
                        // answer it gave above.
                        q_1 = 0;
                        comprehensive_indicator = 0;
                        zeroPrecipitations = 0;
                    }
                }
            }
            return comprehensive_indicator;
        }

        /// <summary>
        /// Three stages fill weatherItems in turn, steered by days. Provider forecasts are used
        /// when the date is today or later. Today's stored or live midday reading is used when
        /// forecasts do not start today. Stored midday readings for earlier days are collected
        /// walking backwards. Each stage sets days to choose the next stage.
        /// </summary>
        public Model.Common.Weather.FireHazardClass GetFireHazard(DateTime dateTime, double latitude, double longitude)
        {
            var timeZone = this._definitionOfTimeZone.GetTZCurrentInfo(latitude, longitude, dateTime.ToUniversalTime());    //политика УТС: везде используем время по дате-времени, указанных в UTC (в Киеве 23.06.2012 20.40.50 это GMT+3 с сезоном по времени)
            TimeSpan utcOffset;
            // Any status other than "OK" falls back to the server's own offset for dateTime, which
            // may differ from the zone at the point.
            if (timeZone.Status != "OK")
            {
                Trace.TraceWarning("При определении класса пожарной опасности возникла ошибка: при запросе временной зоны " + timeZone.Status + "\r\n" +
                        "Параметры запроса\r\n" +
                        "Координаты: " + latitude.ToString() + " " + longitude.ToString() + ".\r\n" +
                        "Дата и время: " + dateTime.ToString());
                // прототипно смещение местного времени в нулевую временную зону UTC: 19.11.2014 01:14:01 -> 18.11.2014 23:14:01
                utcOffset = TimeZoneInfo.Local.GetUtcOffset(dateTime);
            }
            else
            {
                // определение временной зоны из координат (вычисление смещения UTC из местного времени и летнего/зимнего сезона по времени)
                utcOffset = TimeSpan.FromSeconds(timeZone.RawOffset + timeZone.DstOffset);
            }

            // Координаты точек контроля выбранных провайдеров в пределах 24 часов еще не наступившего или прошедший период от переданного dateTime.ToUniversalTime()
            var geoPoints = GetProviderPoints(latitude, longitude, dateTime - utcOffset);

            int index = 0;
            var weatherItems = new List<Model.Common.Weather>();

            // date is now at the point's local time. days is the requested date minus that local
            // today in whole days: 0 for today, 2 for the day after tomorrow, −3 for three days
            // ago.
            var date = DateTime.UtcNow + utcOffset;
            var today = date.Date;
            var day = dateTime.Date - date.Date;
            var days = day.Days;
            // 0 - метод В.Г. Нестерова, 1 - метод Л.И. Сверловой
            var method = ConfigurationManager.AppSettings["CalcMethod"] == "Nesterov" ? CalcMethod.Nesterov : CalcMethod.Sverlova;

            Trace.TraceInformation("Сбор метеоданных для вычисления комплексного показателя (КП) пожарной опасности\r\n" + 
                    "Параметры запроса\r\n" +
                    "Координаты: " + latitude.ToString() + " " + longitude.ToString() + ".\r\n" +
                    "Дата и время: " + dateTime.ToString());

            // Only today or a future date asks for forecasts.
            if (days >= 0)
            {
                Model.Common.Weather[] forecasts = null;

                // Получение прогнозов погоды
                do
                {
                    Trace.TraceInformation("Запрос посуточного прогноза от провайдера " + _priorityList[index]);
                    // Providers are tried in priority order until one returns a forecast usable
                    // for the chosen method. index then stands just past that provider, or at the
                    // list length.
                    forecasts = this._providers[index].DailyForecast(geoPoints[index].Latitude, geoPoints[index].Longitude, utcOffset);

                    // A forecast is rejected when its first day lacks a dew point, when Sverlova
                    // finds no wind speed on that first day, or when no day falls on or before the
                    // requested date. Only the first item is checked for these fields.
                    if (forecasts[0].DewPoint == null ||
                        (method == CalcMethod.Sverlova && forecasts[0].Wind.Speed == null) ||
                        forecasts.Where(df => df.DateTime.Date <= dateTime.Date).Count() == 0)
                        forecasts = null;
                }
                while (++index < _priorityList.Length && forecasts == null);

                // With no usable forecast, days keeps its value. A value of 0 falls through to
                // today's reading, while a future date gets no items from any stage, which yields
                // an indicator of 0 and NotApplicable.
                if (forecasts != null) // Проверка полученного отклика
                {
                    weatherItems.AddRange(forecasts.Where(df => df.DateTime.Date <= dateTime.Date));
                    date = forecasts[0].DateTime.DateTime;

                    // If the forecasts begin today, today's observation is skipped and the walk
                    // back starts at yesterday (days = −1). If they begin later, today is filled
                    // from observations next (days = 0).
                    if (date.Date == today) days = -1;
                    else days = 0;
                }
            }

            if (days == 0)
            {
                Model.Common.Weather newWeather = null;
                // Local midnight of today expressed in UTC: with offset +3 h and local today 10
                // June, it is 9 June 21:00 UTC.
                var utcToday = today - utcOffset;
                for (index = 0; index < this._priorityList.Length && newWeather == null; index++)
                {
                    var providerName = this._priorityList[index];
                    var lat = geoPoints[index].Latitude;
                    var lon = geoPoints[index].Longitude;
                    Trace.TraceInformation("Получение погоды на сегодня и добавление в список для вычисления КП от провайдера " + providerName);

                    // The local 12:00–14:00 window in UTC hours. With offset +3 h it runs from UTC
                    // hour 9 to before 11, so hours 9 and 10 match.
                    var utc12 = 12.0 - utcOffset.TotalHours;
                    var utc14 = 14.0 - utcOffset.TotalHours;

                    // Stored records at this provider's point, from local midnight on, within the
                    // midday window and with humidity and temperature, are preferred to a live
                    // request.
                    var localweatherToday = this._context.MeteoDataTable.Where(
                        w => w.Provider.Name == providerName && w.Latitude == lat && w.Longitude == lon
                        && w.DateTime >= utcToday
                        && w.DateTime.Hour >= utc12 && w.DateTime.Hour < utc14
                        && w.AirHumidity.HasValue && w.AirTemperature.HasValue
                    );
                    try
                    {
                        // A live GetWeather call at the provider point is made only when nothing
                        // is stored. Errors are traced and the next provider is tried.
                        if (localweatherToday.Count() != 0) newWeather = localweatherToday.FirstOrDefault() != null ? localweatherToday.First().ToWeather() : null;
                        else newWeather = this._providers[index].GetWeather(geoPoints[index].Latitude, geoPoints[index].Longitude);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Ошибка при запросе текущей погоды: {0}\r\nПараметры запроса\r\nКоординаты: {1} {2}." +
                            "\r\nПровайдер: {3}", ex.Message, geoPoints[index].Latitude, geoPoints[index].Longitude, providerName);
                    }

                    if (newWeather != null)
                    {
                        // The reading is moved to local time, then must lie on local today between
                        // 12:00 and 13:59 and carry a dew point (plus a wind speed for Sverlova).
                        // A passing reading skips the reset below, and the loop condition then
                        // stops the search.
                        newWeather.DateTime += utcOffset;
                        date = newWeather.DateTime.DateTime;
                        if (date.Date == today &&
                            date.Hour >= 12 && date.Hour < 14 &&
                            (method != CalcMethod.Sverlova || newWeather.Wind.Speed != null) &&
                            newWeather.DewPoint != null
                        ) continue;
                    }

                    newWeather = null;
                }
                // The for-increment ran once more after the accepted provider, so this steps back
                // to it for the precipitation query.
                index--;

                if (newWeather != null)
                {
                    Trace.TraceInformation("Вычисление осадков за сегодня");

                    // All of today's stored records for the accepted provider's point that have
                    // both a precipitation period and a volume.
                    var precipations = this._context.MeteoDataTable.Where(w =>
                        w.Provider.Name == _priorityList[index] && w.Latitude == geoPoints[index].Latitude && w.Longitude == geoPoints[index].Longitude
                        && w.DateTime >= utcToday
                        && w.PrecipitationPeriod != null && w.PrecipitationVolume != null
                    ).ToArray();
                    // q holds the largest volume seen since the last local hour divisible by 3. At
                    // such an hour q goes into the day total: in full when the record's period
                    // fits in the hours since midnight, otherwise scaled by hour/period. A 6-hour
                    // record of 2 at 03:00 adds 3/6 · 2 = 1, a 3-hour record of 1.5 at 06:00 adds
                    // 1.5, and a record at 00:00 adds 0.
                    double precipitation = 0, q = 0;
                    foreach (var precipitationsItem in precipations)
                    {
                        if (precipitationsItem.PrecipitationVolume.Value > q) q = precipitationsItem.PrecipitationVolume.Value;
                        var localTime = precipitationsItem.DateTime + utcOffset;
                        if (localTime.Hour % 3 == 0)
                        {
                            if (precipitationsItem.PrecipitationPeriod.Value <= localTime.Hour) precipitation += q;
                            else precipitation += (double)localTime.Hour / precipitationsItem.PrecipitationPeriod.Value * q;
                            q = 0;
                        }
                    }

                    // The day's summed precipitation is added to what the reading already carries,
                    // or becomes its precipitation if it has none.
                    if (newWeather.Precipitation == null)
                    {
                        newWeather.Precipitation = new Model.Common.Precipitation { Volume = precipitation };
                    }
                    else
                    {
                        newWeather.Precipitation.Volume += precipitation;
                    }
                    weatherItems.Add(newWeather);
                }
                else
                {
                    Trace.TraceWarning("При определении класса пожарной опасности возникла ошибка: у всех провайдеров отсутствуют метеоданные на 12:00 текущего дня.");
                }

                // Whatever the outcome for today, the walk back then starts at yesterday.
                days = -1;
            }

            if (days < 0)
            {
                // Holds the midday record of the day being examined; it is reassigned for each
                // provider tried.
                MeteoData utcTodayMeteoData = null;
                // Walks back one day at a time and stops at the first day for which no provider
                // has a usable stored midday reading. The index therefore only ever covers an
                // unbroken run of days. The provider loop leaves index within the list only when
                // it breaks on a usable reading.
                do
                {
                    // Declared per day but outside the provider loop. A 24-hour precipitation
                    // record found for one provider is therefore kept for later providers tried on
                    // the same day.
                    MeteoData utcTomorrowMeteoData = null;
                    index = 0;
                    do
                    {
                        var providerName = this._priorityList[index];
                        var lat = geoPoints[index].Latitude;
                        var lon = geoPoints[index].Longitude;

                        // Loads all of this provider's records at its point in dateTime's calendar
                        // year, untracked. Since only this year is loaded, the walk cannot reach
                        // an earlier year. The query runs again for each day and provider tried.
                        var meteoDataCollection = this._context.MeteoDataTable.AsNoTracking().Where(
                            w => w.Provider.Name == providerName && w.Latitude == lat && w.Longitude == lon
                            && w.DateTime.Year == dateTime.Year
                        ).ToList();

                        var dates = meteoDataCollection.Where(w => w.AirTemperature > 0).OrderBy(d => d.DateTime).Select(dt => dt.DateTime).ToList();
                        // A provider with no positive air temperature this year is skipped;
                        // continue in a do-while jumps to the ++index test.
                        if (dates.Count() == 0)
                        {
                            continue;
                        }

                        // Граничные даты периода наблюдений с положительной температурой воздуха, для выявления ближайшей даты времени
                        var startDate = dates.First();
                        // Records outside the span from the first to the last positive-temperature
                        // record are dropped. Days outside that span find no midday reading, which
                        // ends the walk.
                        var endDate = dates.Last();
                        // Период наблюдений с положительной температурой воздуха
                        meteoDataCollection = meteoDataCollection.Where(d => d.DateTime >= startDate && d.DateTime <= endDate).ToList();

                        // Local midnight that starts the examined day, in UTC. With days = −2,
                        // offset +3 h and local today 10 June, it is 7 June 21:00 UTC, and the
                        // midday window runs from 8 June 09:00 to 11:00 UTC.
                        var localInUTCToday = today.AddDays(days) - utcOffset;
                        var utc12 = localInUTCToday.AddHours(12);
                        var utc14 = localInUTCToday.AddHours(14);

                        utcTodayMeteoData = meteoDataCollection.Where(w => w.DateTime >= utc12 && w.DateTime < utc14).FirstOrDefault();
                        var localInUTCYesterday = localInUTCToday.AddDays(-1);
                        // Looks for a 24-hour precipitation record stamped after the previous
                        // day's local midnight and no later than this day's local midnight.
                        var precipitationData = meteoDataCollection.Where(w => 
                            w.DateTime > localInUTCYesterday && w.DateTime <= localInUTCToday
                            && w.PrecipitationPeriod.HasValue && w.PrecipitationPeriod.Value == 24 && w.PrecipitationVolume.HasValue
                        );
                        utcTomorrowMeteoData = utcTomorrowMeteoData ?? precipitationData.FirstOrDefault();

                        double precipitation = 0;
                        if (utcTomorrowMeteoData == null)
                        {
                            Trace.TraceInformation("В БД не найдено информации об осадках за полные сутки " +
                                today.AddDays(days).ToString("d") + ". Выпоняется суммирование осадков по временным интервалам сведений от " + 
                                _priorityList[index]);

                            // Without a 24-hour record, shorter-period records from the following
                            // day are added up. Only those whose UTC hour falls on a multiple of
                            // their period are counted, so overlapping periods are not counted
                            // twice. Records without a period are counted as they are.
                            var localInUTCTomorrow = localInUTCToday.AddDays(1);
                            foreach (var t in meteoDataCollection.Where(dt => dt.DateTime > localInUTCToday && dt.DateTime <= localInUTCTomorrow && dt.PrecipitationVolume.HasValue &&
                                    (!dt.PrecipitationPeriod.HasValue || dt.PrecipitationPeriod.Value < 24)
                                ).OrderBy(dt => dt.DateTime)
                            ) 
                            {
                                // Hours here are the stored UTC hours. With period 6, records at
                                // UTC 00, 06, 12 and 18 all count; a 12-hour record at 06 is
                                // skipped, while one at 12 counts.
                                if (!t.PrecipitationPeriod.HasValue || t.DateTime.Hour % t.PrecipitationPeriod.Value == 0)
                                    precipitation += t.PrecipitationVolume.Value;
                            }
                        }
                        else precipitation = utcTomorrowMeteoData.PrecipitationVolume.Value;

                        // A day is accepted only from a record with temperature and humidity, plus
                        // wind speed for Sverlova. Otherwise the next provider is tried for the
                        // same day.
                        if (utcTodayMeteoData != null && utcTodayMeteoData.AirTemperature.HasValue && utcTodayMeteoData.AirHumidity.HasValue &&
                            (method == CalcMethod.Nesterov || (method == CalcMethod.Sverlova && utcTodayMeteoData.WindSpeed != null))
                        ) {

                            // The records are read untracked, so this overwrites only this copy's
                            // precipitation and time with the day's total and local time.
                            utcTodayMeteoData.PrecipitationVolume = (float)precipitation;
                            Trace.TraceInformation("Добавление сохранённых метеоданных из БД на " +
                                today.AddDays(days).ToString("d") + " в список для вычисления КП от провайдера " + _priorityList[index]);
                            utcTodayMeteoData.DateTime += utcOffset;

                            weatherItems.Add(utcTodayMeteoData.ToWeather());

                            // Breaking leaves index inside the list, which lets the outer loop go
                            // on to the previous day.
                            break;
                        }
                    }
                    while (++index < _priorityList.Length);

                    // Steps one day back; the outer test ends the walk if no provider supplied the
                    // day just examined.
                    days--;
                }
                while (index < _priorityList.Length);
            }

            // weatherItems holds forecast days, today and past days in the order they were added;
            // GetComprehensiveIndicator sorts them itself.
            var comprehensive_indicator = GetComprehensiveIndicator(weatherItems.ToArray(), method);
            Trace.TraceInformation("Комплексный показатель пожарной опасности по условиям погоды: " + comprehensive_indicator.ToString());

            // Indicator thresholds: up to 300 is NotApplicable, up to 1000 Low, up to 4000 Medium,
            // up to 10000 High. Between 10000 and 12000 the class depends on the method: 11000 is
            // Extreme with Nesterov but High with Sverlova. Above 12000 is Extreme.
            if (comprehensive_indicator <= 300) return Model.Common.Weather.FireHazardClass.NotApplicable;
            if (comprehensive_indicator <= 1000) return Model.Common.Weather.FireHazardClass.Low;
            if (comprehensive_indicator <= 4000) return Model.Common.Weather.FireHazardClass.Medium;
            if (comprehensive_indicator <= 10000) return Model.Common.Weather.FireHazardClass.High;
            if (comprehensive_indicator <= 12000) return method == CalcMethod.Nesterov ? Model.Common.Weather.FireHazardClass.Extreme : Model.Common.Weather.FireHazardClass.High;
            return Model.Common.Weather.FireHazardClass.Extreme;
        }
        /// <summary>
        /// Метод предоставлет доступ к погоде от провайдеров, записанных в БД
        /// </summary>
        public Model.Common.Weather GetWeather(double latitude, double longitude, DateTime dateTime)
        {
            // Candidate readings keyed by provider name, gathered for each provider from stored
            // records or from a live call.
            var intervals = new List<KeyValuePair<string, Model.Common.Weather>>();

            var confidenceTimeslot = Properties.Settings.Default.ConfidenceTimeslot;
            Trace.TraceInformation("Запрос погоды с доверительным временным интервалом " + confidenceTimeslot.TotalHours + " часа.\r\n" +
                    "Параметры запроса\r\n" +
                    "Координаты: " + latitude.ToString() + " " + longitude.ToString() + ".\r\n" +
                    "Дата и время: " + dateTime.ToString());

            Model.Common.Weather weather = null;

            // определение часового пояса пункта наблюдения
            var timeZone = this._definitionOfTimeZone.GetTZCurrentInfo(latitude, longitude, dateTime.ToUniversalTime());    //политика УТС: везде используем время по дате-времени, указанных в UTC (в Киеве 23.06.2012 20.40.50 это GMT+3 с сезоном по времени)
            TimeSpan utcOffset;
            // Same time zone fallback as in GetFireHazard.
            if (timeZone.Status != "OK")
            {
                Trace.TraceWarning("Ошибка при запросе временной зоны: " + timeZone.Status + "\r\n" +
                        "Параметры запроса\r\n" +
                        "Координаты: " + latitude.ToString() + " " + longitude.ToString() + ".\r\n" +
                        "Дата и время: " + dateTime.ToString());
                // прототипно смещение местного времени в нулевую временную зону UTC: 19.11.2014 01:14:01 -> 18.11.2014 23:14:01
                utcOffset = TimeZoneInfo.Local.GetUtcOffset(dateTime);
            }
            else
            {
                // определение временной зоны из координат (вычисление смещения UTC из местного времени и летнего/зимнего сезона по времени)
                utcOffset = TimeSpan.FromSeconds(timeZone.RawOffset + timeZone.DstOffset);
            }

            // Координаты точек контроля выбранных провайдеров в пределах confidenceTimeslot часов еще не наступившего или прошедший период от переданного dateTime.ToUniversalTime()
            var geoPoints = GetProviderPoints( latitude, longitude, dateTime - utcOffset );

            // переменные min и max будут определять временной доверительный интервал: из них минималное значение
            // с уменьшением и из максимального с увеличением временной доверительный интервал корректируются до нужных значений
            var min = dateTime - confidenceTimeslot - utcOffset;
            // min and max bound the UTC window dateTime ± confidenceTimeslot. With a 3-hour slot,
            // local 15:00 and offset +3 h, the window is 09:00–15:00 UTC.
            var max = dateTime + confidenceTimeslot - utcOffset;
            // Loops over _providers but indexes _priorityList, _providerSettings and geoPoints
            // with the same pr, relying on all of them having the same length.
            for (int pr = 0; pr < this._providers.Length; pr++)
            {
                string providerName = this._priorityList[pr];
                var lat = geoPoints[pr].Latitude;
                var lon = geoPoints[pr].Longitude;

                // Запрос всех сохраненных метеоданных в БД
                var weatherFromDB = this._context.MeteoDataTable.Where(w =>
                    w.Provider.Name == providerName && w.DateTime >= min && w.DateTime <= max && w.Latitude == lat && w.Longitude == lon
                ).ToArray();
                // Every stored record for this provider in the window is kept; the one closest in
                // time is chosen afterwards.
                if (weatherFromDB.Length != 0)
                {
                    foreach (var item in weatherFromDB)
                    {
                        intervals.Add(new KeyValuePair<string, Model.Common.Weather>(
                            providerName,
                            item.ToWeather())
                        );
                    }
                }
                else
                {
                    Model.Common.Weather providerWeather = null;
                    string strWithParam = "В БД не найдено нужных метеоданных. Запрос от провайдера " + providerName;
                    Trace.TraceInformation(strWithParam);

                    // Now at the point's local time, for comparison with the requested local
                    // dateTime.
                    var actualDate = DateTime.UtcNow + utcOffset;
                    try
                    {
                        // A current reading is requested only when dateTime lies within
                        // DataUpdatePeriod hours of now, on either side. With a period of 3 and
                        // now 12:00, that is from just after 09:00 to just before 15:00. Both live
                        // calls use the requested coordinates rather than the provider point.
                        if (dateTime > actualDate.AddHours(this._providerSettings[pr].DataUpdatePeriod * -1) &&
                            dateTime < actualDate.AddHours(this._providerSettings[pr].DataUpdatePeriod)
                        ) {
                            providerWeather = this._providers[pr].GetWeather(latitude, longitude);
                        }
                        // A forecast for the UTC time is requested when no current reading was
                        // obtained or it lies on or beyond a window end, and only when the
                        // requested time is not in the past.
                        if ((providerWeather == null || providerWeather.DateTime <= min || providerWeather.DateTime >= max) &&
                                dateTime >= actualDate)
                        {
                            providerWeather = this._providers[pr].GetForecast(latitude, longitude, dateTime - utcOffset);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Ошибка при запросе погоды: " + ex.Message + "\r\n" +
                            "Параметры запроса\r\n" +
                            "Координаты: " + latitude.ToString() + " " + longitude.ToString() + ".\r\n" +
                            "Дата и время: " + dateTime.ToString() + ".\r\n" +
                            "Провайдер: " + providerName);
                    }

                    // добавление провайдера в колекцию значений
                    if (providerWeather != null &&
                        providerWeather.DateTime >= min &&
                        providerWeather.DateTime <= max)
                    {
                        // Unlike stored records, a live reading is kept only when its time falls
                        // inside the window, ends included.
                        intervals.Add(new KeyValuePair<string, Model.Common.Weather>(providerName, providerWeather));
                    }
                }
            }

            if (this._priorityList.Length > 0)
            {
                var utcDateTime = dateTime - utcOffset;
                // Providers are taken in priority order. The first one with any candidate supplies
                // its reading closest in time to the requested UTC moment, even when a
                // lower-priority provider has a closer one.
                foreach (var p in this._priorityList)
                {
                    // Будет взято значение из первой записи, относительно которой делается выборка,
                    // из массива элементов. Так легче, чем брать в запросе, всеравно это набор декартовых значений
                    var t = intervals.Where(w => w.Key == p).OrderBy(
                        w => Math.Abs((w.Value.DateTime - utcDateTime).TotalMinutes)
                    ).FirstOrDefault();
                    // A provider with no entries yields the default pair, whose Value is null.
                    if (t.Value != null)
                    {
                        weather = t.Value;
                        Trace.TraceInformation("Погода от провайдера " + p + " попадает в доверительный временной интервал");
                        break;
                    }
                }
            }

            if (intervals.Count > 0)
            {
                // If the priority pass picked nothing, the candidate nearest in distance to the
                // requested point is used.
                if (weather == null)
                {
                    weather = intervals.OrderBy(settlement => GeoUtils.GetDistance(latitude, settlement.Value.Latitude,
                                                               longitude, settlement.Value.Longitude)).First().Value;
                }
                // Only the returned reading is moved from UTC to local time.
                weather.DateTime += utcOffset;
            }
            else
            {
                // With no candidates, the caller still gets a reading at the requested time and
                // place, holding an empty Wind and no other data.
                weather = new Model.Common.Weather(dateTime, latitude, longitude);
                weather.Wind = new Model.Common.Wind();
            }

            try
            {
                // GetFireHazard makes its own time zone lookup and database queries. Any exception
                // from it leaves FireHazard null instead of failing the weather request.
                weather.FireHazard = this.GetFireHazard(dateTime, latitude, longitude);
            }
            catch (Exception)
            {
                weather.FireHazard = null;
            }

            return weather;
        }

        public Model.Common.AtmosphereState GetAtmosphereState(
            double latitude,
            double longitude,
            DateTime dateTime,
            double windSpeed,
            Model.Common.Cloudiness clouds,
            bool isSnowCover
        ) {
            // Builds a transient Weather from the given wind speed, cloudiness and snow cover and
            // returns the Value of the AtmosphereState the model derives for it. No provider or
            // database is consulted.
            var weather = new Model.Common.Weather(dateTime, latitude, longitude);
            weather.Wind = new Model.Common.Wind { Speed = windSpeed };
            weather.Cloudiness = clouds;
            weather.IsSnowCoverPresent = isSnowCover;
            return weather.AtmosphereState.Value;
        }

        /// <summary>
        /// Chosen from the CalcMethod app setting: exactly "Nesterov" selects Nesterov, and any
        /// other value, or a missing key, selects Sverlova.
        /// </summary>
        private enum CalcMethod
        {
            Nesterov = 0,
            Sverlova = 1,
        }
    }
}
