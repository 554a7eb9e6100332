/*
 * Static helpers for report values. They sum nullable counts, tell whether such a sum is complete,
 * and format latitude and longitude as degrees, minutes and seconds with a Russian hemisphere
 * suffix. Angles are first folded into the range -180 to 180; the sign then picks the suffix and
 * the absolute value is formatted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Report.Common
{
    public static class ReportHelper
    {
        /// <summary>
        /// Суммировать кол-во человек по определенному свойству, попавших в зону поражения
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <typeparam name="TSource"></typeparam>
        public static int? CalculateTotal<TSource>(this IEnumerable<TSource> source, Func<TSource, int?> selector)
        {
            // An empty source gives 0, a source where every value is null gives null, and
            // otherwise nulls are skipped; for example 5, null and 3 give 8.
            int total = 0;
            int undefinedCount = 0;
            int count = 0;

            foreach (var item in source)
            {
                var totalPopulationObj = selector(item);
                if (totalPopulationObj.HasValue)
                {
                    total += totalPopulationObj.Value;
                }
                else
                {
                    undefinedCount++;
                }

                count++;
            }

            if (count == 0)
            {
                return 0;
            }

            if (undefinedCount == count)
            {
                return null;
            }

            return total;
        }

        /// <summary>
        /// Указывает, является ли общее значение посчитанным полностью без предположений (не определенных значений)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <typeparam name="TSource"></typeparam>
        /// <returns></returns>
        public static bool IsExactTotal<TSource>(this IEnumerable<TSource> source, Func<TSource, int?> selector)
        {
            // An empty source counts as exact because All returns true for no items.
            return source.All(item => selector(item).HasValue);
        }

        public static string FormatLatitude(double latitude)
        {
            // Normalization only matters for out-of-range input; a latitude inside ±90 is
            // unchanged.
            latitude = _NormalizeAngle(latitude);
            if (latitude < 0)
            {
                return $"{_FormatAngle(-latitude)} ЮШ";
            }

            return $"{_FormatAngle(latitude)} СШ";
        }

        public static string FormatLongitude(double longitude)
        {
            // For example 190 becomes -170 and is shown as 170° with the western suffix.
            longitude = _NormalizeAngle(longitude);
            if (longitude < 0)
            {
                return $"{_FormatAngle(-longitude)} ЗД";
            }
            return $"{_FormatAngle(longitude)} ВД";
        }

        private static double _NormalizeAngle(double angleInDegrees)
        {
            double result = angleInDegrees;
            // Repeated steps of 360 handle any multiple; values of exactly ±180 stay as they are.
            while (result < -180D)
            {
                result += 360D;
            }
            while (result > 180D)
            {
                result -= 360D;
            }
            return result;
        }

        private static string _FormatAngle(double angle)
        {
            // Both callers here pass the absolute value, so a negative angle is rejected with an
            // exception.
            if (angle < 0)
            {
                throw new ArgumentException("angle");
            }
            // The angle is rounded to thousandths of a second, then split into degrees, minutes,
            // seconds and thousandths. For example, 12.5 gives 12°30'00.000".
            long total = (long)Math.Round(angle * 3600000D);
            // Another example: 0.0001 degrees is 360 thousandths of a second, shown as
            // 0°00'00.360".
            int d = (int)(total / 3600000L);
            int m = (int)(total / 60000L % 60L);
            int s = (int)(total / 1000L % 60L);
            int ms = (int)(total % 1000L);
            return $"{d}°{m:00}'{s:00}.{ms:000}\"";
        }
    }
}
