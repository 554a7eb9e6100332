/*
 * Computes the coefficient K4 by interpolating over a fixed eleven-point table. The static
 * constructor builds the table once, and K4 only evaluates it.
 */
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common.MyMath;

namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    /// <summary>
    /// Вычисление зависимости коэффициена от скорости ветра
    /// </summary>
    public static class WindSpeedCalculator
    {
        private static readonly LinearInterpolation _interpolation; 

        static WindSpeedCalculator()
        {
            // Arguments run 1 to 10 in unit steps, then jump to 15, so the span from 10 to 15 has
            // no intermediate points; values rise by about a third per unit step up to 4 at
            // argument 10.
            _interpolation = new LinearInterpolation(new List<PointFunction>()
            {
                new PointFunction() {Argument = 1, Value = 1},
                new PointFunction() {Argument = 2, Value = 1.33},
                new PointFunction() {Argument = 3, Value = 1.67},
                new PointFunction() {Argument = 4, Value = 2},
                new PointFunction() {Argument = 5, Value = 2.34},
                new PointFunction() {Argument = 6, Value = 2.67},
                new PointFunction() {Argument = 7, Value = 3},
                new PointFunction() {Argument = 8, Value = 3.34},
                new PointFunction() {Argument = 9, Value = 3.67},
                new PointFunction() {Argument = 10, Value = 4},
                new PointFunction() {Argument = 15, Value = 5.68}
            });
        }

        /// <summary>
        /// Коэффициент K4
        /// </summary>
        public static double K4(double temperature)
        {
            // The temperature parameter goes straight in as the table argument, so it is read on
            // the same 1 to 15 argument scale as the points above.
            return _interpolation.F(temperature);
        }
    }
}
