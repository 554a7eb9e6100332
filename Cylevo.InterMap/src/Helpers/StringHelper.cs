/*
 * Formats values as display text in the current culture. ToString(object) matches the runtime type
 * and hands the value to a typed overload, so numbers, money and dates each get their own format.
 */
using System;
using System.Globalization;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Вспомогательные функции для строк.
    /// </summary>
    public static class StringHelper
    {
        public static string ToString(object value)
        {
            // Boxed values match only their exact type, so a boxed short or byte falls through to
            // its own ToString. A null value reaches value.ToString() and throws there.
            if (value is double)
                return ToString((double)value);
            else if (value is float)
                return ToString((float)value);
            else if (value is int)
                return ToString((int)value);
            else if (value is long)
                return ToString((long)value);
            else if (value is string)
                return (string)value;
            else if (value is decimal)
                return ToString((decimal)value);
            else if (value is DateTime)
                return ToString((DateTime)value);
            else
                return value.ToString();
        }

        public static string ToString(string value)
        {
            return value;
        }

        public static string ToString(double value)
        {
            // The N format adds group separators and the culture's default number of decimals;
            // under the invariant culture 1234.5 becomes 1,234.50.
            return value.ToString("N", NumberFormatInfo.CurrentInfo);
        }

        public static string ToString(float value)
        {
            return value.ToString("N", NumberFormatInfo.CurrentInfo);
        }

        public static string ToString(int value)
        {
            // The culture's format info is cloned so the copy can be changed; with zero decimals,
            // 1234 becomes 1,234 rather than 1,234.00.
            NumberFormatInfo info = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            info.NumberDecimalDigits = 0;
            return value.ToString("N", info);
        }

        public static string ToString(long value)
        {
            NumberFormatInfo info = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            info.NumberDecimalDigits = 0;
            return value.ToString("N", info);
        }

        public static string ToString(decimal value)
        {
            // Decimals are shown as money: the C format adds the culture's currency symbol.
            return value.ToString("C", NumberFormatInfo.CurrentInfo);
        }

        public static string ToString(DateTime value)
        {
            // Uses the culture's short date pattern and leaves out the time of day.
            return value.ToShortDateString();
        }

    }
}
