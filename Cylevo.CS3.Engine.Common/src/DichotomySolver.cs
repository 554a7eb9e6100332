/*
 * Finds the argument at which a function reaches a given value by bisection. The target stays
 * between the function values at the two ends while the interval is halved down to eps. The
 * clarification mode then picks the answer from the final interval. Rising and falling ends use
 * separate loops.
 */
using System;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Класс, реализующий алгоритм поиска нуля функции с помощью метода дихотомии
    /// </summary>
    public static class DichotomySolver
    {
        /// <summary>
        /// Алгоритм поиска нуля функции на отрезке методом итерационного деления отрезка пополам.
        /// </summary>
        /// <param name="from">Начало отрезка</param>
        /// <param name="to">Конец отрезка</param>
        /// <param name="func">Искомая функция</param>
        /// <param name="value">Искомое значение функции</param>
        /// <param name="eps">Минимальный размер отрезка, при котором поиск прекращается</param>
        /// <returns>Аргумент функции при искомом значении</returns>
        public static double Solve(
            double from,
            double to,
            Func<double, double> func,
            double value = 0.0,
            double eps = 1.0e-6,
            DichotomyClarificationMode clarificationMode = DichotomyClarificationMode.LinearInterpolation)
        {
            // The checks ensure a positive starting width and a positive stopping width for the
            // halving loop.
            if (from >= to)
            {
                throw new ArgumentException("Параметр to должен быть больше from");
            }

            if (eps <= 0.0)
            {
                throw new ArgumentException("Параметр eps должен быть положительным");
            }

            var a = from;
            var b = to;
            // Rising case, f(a) ≤ value ≤ f(b): a moves only when f(middle) is below the target,
            // so the bracket holds. For example, with f(x)=x on [0,1] and value 0.3, middle 0.5
            // moves b to 0.5, then middle 0.25 moves a to 0.25.
            if (func(a) <= value && func(b) >= value)
            {
                while (b - a > eps)
                {
                    double middle = (a + b) * 0.5;
                    if (func(middle) < value)
                    {
                        a = middle;
                    }
                    else
                    {
                        b = middle;
                    }
                }
            }
            else if (func(a) >= value && func(b) <= value)
            {
                // The falling case mirrors the rising one: a moves while f(middle) is above the
                // target, so f(a) ≥ value ≥ f(b) throughout.
                while (b - a > eps)
                {
                    double middle = (a + b) * 0.5;
                    if (func(middle) > value)
                    {
                        a = middle;
                    }
                    else
                    {
                        b = middle;
                    }
                }
            }
            else
            {
                // Reached when the target does not lie between the two end values.
                throw new InvalidOperationException("Значение функции на концах должны быть по разные стороны от прямой");
            }

            switch (clarificationMode)
            {
                case DichotomyClarificationMode.Underestimation:
                    return a;
                case DichotomyClarificationMode.Overestimateion:
                    return b;
                case DichotomyClarificationMode.Middle:
                    return (a + b) * 0.5;
                case DichotomyClarificationMode.LinearInterpolation:
                    {
                        // The chord through (a, f(a)) and (b, f(b)) meets the target. For f(x)=x
                        // with a=0.25, b=0.5 and value 0.3, it gives 0.25 + 0.05·0.25/0.25 = 0.3.
                        double values_a = func(a);
                        double values_b = func(b);
                        // Equal end values would make the chord divide by zero.
                        if (values_a == values_b)
                        {
                            return (a + b) * 0.5;
                        }

                        return a + (value - values_a) * (b - a) / (values_b - values_a);
                    }
            }

            // Reached only for a mode outside the four handled cases.
            throw new ArgumentException("Недопустимое значение параметра clarificationMode");
        }
    }
}
