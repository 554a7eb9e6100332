using System;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Световой день в заданной точке на заданную дату: восход и заход Солнца по местному времени
    /// и части суток.
    /// </summary>
    /// <remarks>
    /// Восход и заход считаются по приближённым формулам NOAA (уравнение времени и склонение
    /// Солнца по дню года), с учётом рефракции (зенитное расстояние 90,833°). Части суток — по
    /// РД 52.04.253-90: утро — 2 ч после восхода, вечер — 2 ч после захода, день — от восхода до
    /// захода без утренних часов, ночь — от захода до восхода без вечерних часов.
    /// </remarks>
    public class Daylight
    {
        private const double ZENITH = 90.833;

        private const double MINUTES_IN_DAY = 1440;

        private const double TRANSITION = 120;

        /// <summary>
        /// Создаёт световой день
        /// </summary>
        /// <param name="date">Местная дата (время суток не учитывается)</param>
        /// <param name="latitude">Широта</param>
        /// <param name="longitude">Долгота</param>
        public Daylight(DateTime date, double latitude, double longitude)
        {
            // Local time is that of the place's zone; outside the known zones the nominal 15° zone.
            TimeSpan offset = GeoTimeZone.TimeZoneLookup.GetTimeZone(latitude, longitude).Offset
                              ?? TimeSpan.FromHours(Math.Round(longitude / 15));

            double gamma = 2 * Math.PI / 365 * (date.DayOfYear - 1);
            double equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
                                              - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
            double declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
                                 - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
                                 - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
            double lat = latitude * Math.PI / 180;
            double cosHourAngle = Math.Cos(ZENITH * Math.PI / 180) / (Math.Cos(lat) * Math.Cos(declination))
                                  - Math.Tan(lat) * Math.Tan(declination);

            Sun = new Sun();
            if (cosHourAngle >= 1)
            {
                // Полярная ночь
                Duration = 0;
                return;
            }
            if (cosHourAngle <= -1)
            {
                // Полярный день
                Duration = MINUTES_IN_DAY;
                return;
            }

            double hourAngle = Math.Acos(cosHourAngle) * 180 / Math.PI;
            double noon = 720 - 4 * longitude - equationOfTime + offset.TotalMinutes;
            Sun.Rise = _ToTimeOfDay(noon - 4 * hourAngle);
            Sun.Set = _ToTimeOfDay(noon + 4 * hourAngle);
            Duration = 8 * hourAngle;
        }

        /// <summary>
        /// Восход и заход Солнца по местному времени (null в полярный день и полярную ночь)
        /// </summary>
        public Sun Sun { get; }

        /// <summary>
        /// Продолжительность светового дня, мин (0...1440)
        /// </summary>
        public double Duration { get; }

        /// <summary>
        /// Определяет часть суток для местного времени
        /// </summary>
        public DayPart GetDayPart(TimeSpan timeOfDay)
        {
            if (Sun.Rise == null || Sun.Set == null)
            {
                return Duration >= MINUTES_IN_DAY ? DayPart.Day : DayPart.Night;
            }

            double rise = Sun.Rise.Value.TotalMinutes;
            double sinceRise = _Normalize(timeOfDay.TotalMinutes - rise);
            double dayLength = _Normalize(Sun.Set.Value.TotalMinutes - rise);

            if (sinceRise < dayLength)
            {
                return sinceRise < TRANSITION ? DayPart.Morning : DayPart.Day;
            }
            return sinceRise < dayLength + TRANSITION ? DayPart.Evening : DayPart.Night;
        }

        private static double _Normalize(double minutes)
        {
            minutes %= MINUTES_IN_DAY;
            return minutes < 0 ? minutes + MINUTES_IN_DAY : minutes;
        }

        private static TimeSpan _ToTimeOfDay(double minutes)
        {
            return TimeSpan.FromMinutes(_Normalize(minutes));
        }
    }
}
