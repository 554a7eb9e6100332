/*
 * String helpers. TryParceDouble parses numbers whose decimal separator may be a comma or a point,
 * and an overload logs a trace warning on failure. ReplaceReservedSymbols swaps a fixed set of
 * characters for a given replacement.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Cylevo.CS3.Model.Common.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Метод преобразует строку в double учитывая разделители "." и ","
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double? TryParceDouble(this string data)
        {
            // The comma is tried first, then the point, on a fresh invariant NumberFormatInfo. For
            // "3.25", the comma pass rejects '.', and the point pass returns 3.25. Input that is
            // null or fails both passes gives null.
            var separator = new[] { ",", "." };
            var info = new NumberFormatInfo();
            foreach (var sep in separator)
            {
                info.NumberDecimalSeparator = sep;
                double d;
                if (Double.TryParse(data, NumberStyles.Number, info, out d))
                    return d;
            }
            return null;
        }
        public static string ReplaceReservedSymbols(this string data, char newChar)
        {
            // Each of these nine characters is replaced everywhere in the string; a null string
            // throws on the first Replace.
            var forbiddenChars = new[] {'\\','/',':','*','?','\"','<','>','|'};
            foreach (var c in forbiddenChars)
            {
                data = data.Replace(c, newChar);
            }

            return data;
        }
        /// <summary>
        /// Метод преобразует строку в double учитывая разделители "." и ","
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static double? TryParceDouble(this string data, string parameterName)
        {
            var separator = new[] { ",", "." };
            var info = new NumberFormatInfo();
            foreach (var sep in separator)
            {
                info.NumberDecimalSeparator = sep;
                double d;
                if (Double.TryParse(data, NumberStyles.Number, info, out d))
                    return d;
            }

            // The warning is written only when a parameter name is given, and null is returned
            // either way.
            if (!string.IsNullOrEmpty(parameterName))
                Trace.TraceWarning("Проверьте правильность параметра " + parameterName + ". Переданное значение: " + data);
            return null;
        }
    }
}
