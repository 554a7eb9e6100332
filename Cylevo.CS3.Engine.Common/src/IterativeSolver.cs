/*
 * A bisection root finder. It notes whether the function rises or falls between the bounds, then
 * halves the interval while it exceeds the precision. It finishes with a chord through the last
 * bracketing values.
 */
using System;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Итеративный поиск нуля функции
    /// </summary>
    public class IterativeSolver
    {
        public static readonly IterativeSolver Instance = new IterativeSolver();

        /// <summary>
        /// Поиска нуля функции
        /// </summary>
        /// <param name="lower">Нижняя граница</param>
        /// <param name="upper">Верхняя граница</param>
        /// <param name="precision">Точность</param>
        /// <param name="function">Функция</param>
        /// <returns>Аргумент, при котором функция обращается в ноль</returns>
        public double FindZeroCross(double lower, double upper, double precision, Func<double, double> function)
        {
            var a = lower;
            var b = upper;

            var valueLower = function(lower);
            var valueUpper = function(upper);
            // With falling ends the sign is -1, so valueInMiddle·sign > 0 means the middle lies on
            // the upper end's side and replaces b.
            var sign = valueLower > valueUpper ? -1 : 1; 
            while (b - a > precision)
            {
                var middle = (a + b) * 0.5;
                var valueInMiddle = function(middle);

                if (valueInMiddle * sign > 0)
                {
                    b = middle;
                    valueUpper = valueInMiddle;
                }
                else
                {
                    a = middle;
                    valueLower = valueInMiddle;
                }
            }

            // valueLower and valueUpper track f(a) and f(b), and the chord gives the zero. For
            // example, f(x)=x-0.3 with a=0.25 and b=0.5 yields 0.25 + 0.05·0.25/0.25 = 0.3.
            return valueUpper == valueLower
                ? (a + b) * 0.5
                : a - valueLower * (b - a) / (valueUpper - valueLower);
        }
    }
}
