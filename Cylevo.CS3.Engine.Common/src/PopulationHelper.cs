/*
 * Reads a population count for a MapObject at a given moment from time-keyed semantic fields. When
 * the specific field is absent, it falls back to the general Population field. Three schemes are
 * offered: per hour and day type, day or night, and day of week.
 */
using System;
using Cylevo.InterMap;

namespace Cylevo.CS3.Engine.Common
{
    public static class PopulationHelper
    {
        private const string POPULATION_FIELD_NAME = "Population";

        public static int? GetPopulation(MapObject maoObject, DateTime dateTime)
        {
            int hour;
            string dayType;

            TimeSpan timeSpan = dateTime.TimeOfDay;
            hour = timeSpan.Hours;
            dayType = string.Empty;
            // Sunday uses prefix V, Saturday S and every other day R, followed by the hour 0–23;
            // Saturday 14:30 gives S14.
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    dayType = $"V{hour}";
                    break;
                case DayOfWeek.Saturday:
                    dayType = $"S{hour}";
                    break;
                default:
                    dayType = $"R{hour}";
                    break;
            }

            var result = maoObject.Semantics.TryGetValue(dayType, (double?) null);

            if (result == null)
                return maoObject.Semantics.TryGetValue(POPULATION_FIELD_NAME, (int?) null);

            // The double value is turned into int by an explicit cast, which drops any fraction.
            return (int?) result;
        }
        public static int? GetPopulationDayNight(MapObject maoObject, DateTime dateTime)
        {
            int hour = dateTime.TimeOfDay.Hours;
            string FIELD = string.Empty;
            // Hours 8–19 read PEOPLE_DAY; every other hour (20–23 and 0–7) reads PEOPLE_NIG, so
            // FIELD is always set.
            if ((hour >= 8 & hour < 20))
                FIELD = "PEOPLE_DAY";

            if (((hour >= 20 & hour <= 24) || (hour >= 0 & hour < 8)))
                FIELD = "PEOPLE_NIG";

            var r = maoObject.Semantics.TryGetValue<int?>(FIELD);

            if (r == null)
                return maoObject.Semantics.TryGetValue<int?>(POPULATION_FIELD_NAME);

            return  r.Value;
            
        }

        public static int? GetPopulationDayOfWeek(MapObject maoObject, DateTime dateTime)
        {
            int day = (int)dateTime.DayOfWeek;

            string FIELD = string.Empty;
            // DayOfWeek counts Sunday as 0, so Sunday maps to weekday7 and Monday to weekday1,
            // giving weekday1–weekday7 for Monday through Sunday.
            if (day == 0)
                FIELD = "weekday7";
            else
                FIELD = $"weekday{day}";

            var r = maoObject.Semantics.TryGetValue<int?>(FIELD);

            if (r == null)
                return maoObject.Semantics.TryGetValue<int?>(POPULATION_FIELD_NAME);

            return r;
        }
    }
}
