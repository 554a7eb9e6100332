/*
 * Turns thermal-radiation readings into a derived value stored on each reading. For every reading
 * not marked empty, Calculate passes its exposure time and radiation intensity to
 * DefeatProbability, which evaluates -12.8 + 2.56·ln(t·q^(4/3)). That number goes to the F method
 * of a static LinearInterpolation built once from a fixed table, and F's return value is written
 * into ExtendedValue on the same object. The only state the calculator keeps is that read-only
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common.MyMath;

namespace Cylevo.CS3.Engine.Fire
{
    /// <summary>
    /// Mutable record for one reading. Calculate reads Lifetime, ThermalRadiationIntensity and
    /// IsEmpty, writes only ExtendedValue, and leaves every other property untouched.
    /// </summary>
    public class ThermalRadiationValue
    {
        public double Distance { get; set; }
        /// <summary>
        /// Passed to DefeatProbability as q and raised to the power 4/3 there; a negative value
        /// makes Math.Pow return NaN.
        /// </summary>
        public double ThermalRadiationIntensity { get; set; }
        /// <summary>
        /// Passed to DefeatProbability as t; zero makes the logarithm's argument 0 and the result
        /// negative infinity.
        /// </summary>
        public double Lifetime { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// When true, Calculate skips this entry, and ExtendedValue keeps whatever it held before.
        /// </summary>
        public bool IsEmpty { get; set; }
        /// <summary>
        /// Output slot, overwritten by Calculate for every non-empty entry.
        /// </summary>
        public double ExtendedValue { get; set; }

        /// <summary>
        /// Интенсивность теплового излучения с обратной (наветренной) стороны, кВт/м2
        /// </summary>
        public double ThermalRadiationIntensityBack { get; set; }

        /// <summary>
        /// Время воздействия излучения с обратной (наветренной) стороны, с
        /// </summary>
        public double LifetimeBack { get; set; }
    }

    public static class DefeatPeopleProbabilityCalculator
    {
        /// <summary>
        /// Read-only table shared by all calls. Its first arguments rise from 2.67 to 8.09. Its
        /// second arguments go from 1 to 99 in steps of 1, then from 99.1 to 99.9 in steps of 0.1,
        /// so both columns increase together.
        /// </summary>
        private static readonly LinearInterpolation _f = new LinearInterpolation(new List<PointFunction>
        {
            {new PointFunction(2.67, 1)},
            {new PointFunction(2.95, 2)},
            {new PointFunction(3.12, 3)},
            {new PointFunction(3.25, 4)},
            {new PointFunction(3.38, 5)},
            {new PointFunction(3.45, 6)},
            {new PointFunction(3.52, 7)},
            {new PointFunction(3.59, 8)},
            {new PointFunction(3.66, 9)},
            {new PointFunction(3.72, 10)},
            {new PointFunction(3.77, 11)},
            {new PointFunction(3.82, 12)},
            {new PointFunction(3.86, 13)},
            {new PointFunction(3.92, 14)},
            {new PointFunction(3.96, 15)},
            {new PointFunction(4.01, 16)},
            {new PointFunction(4.05, 17)},
            {new PointFunction(4.08, 18)},
            {new PointFunction(4.12, 19)},
            {new PointFunction(4.16, 20)},
            {new PointFunction(4.19, 21)},
            {new PointFunction(4.23, 22)},
            {new PointFunction(4.26, 23)},
            {new PointFunction(4.29, 24)},
            {new PointFunction(4.33, 25)},
            {new PointFunction(4.36, 26)},
            {new PointFunction(4.39, 27)},
            {new PointFunction(4.42, 28)},
            {new PointFunction(4.45, 29)},
            {new PointFunction(4.48, 30)},
            {new PointFunction(4.5, 31)},
            {new PointFunction(4.53, 32)},
            {new PointFunction(4.56, 33)},
            {new PointFunction(4.59, 34)},
            {new PointFunction(4.61, 35)},
            {new PointFunction(4.64, 36)},
            {new PointFunction(4.67, 37)},
            {new PointFunction(4.69, 38)},
            {new PointFunction(4.72, 39)},
            {new PointFunction(4.75, 40)},
            {new PointFunction(4.77, 41)},
            {new PointFunction(4.8, 42)},
            {new PointFunction(4.82, 43)},
            {new PointFunction(4.85, 44)},
            {new PointFunction(4.87, 45)},
            {new PointFunction(4.9, 46)},
            {new PointFunction(4.92, 47)},
            {new PointFunction(4.95, 48)},
            {new PointFunction(4.97, 49)},
            {new PointFunction(5.00, 50)},
            {new PointFunction(5.03, 51)},
            {new PointFunction(5.05, 52)},
            {new PointFunction(5.08, 53)},
            {new PointFunction(5.1, 54)},
            {new PointFunction(5.13, 55)},
            {new PointFunction(5.15, 56)},
            {new PointFunction(5.18, 57)},
            {new PointFunction(5.2, 58)},
            {new PointFunction(5.23, 59)},
            {new PointFunction(5.25, 60)},
            {new PointFunction(5.28, 61)},
            {new PointFunction(5.31, 62)},
            {new PointFunction(5.33, 63)},
            {new PointFunction(5.36, 64)},
            {new PointFunction(5.39, 65)},
            {new PointFunction(5.41, 66)},
            {new PointFunction(5.44, 67)},
            {new PointFunction(5.47, 68)},
            {new PointFunction(5.50, 69)},
            {new PointFunction(5.52, 70)},
            {new PointFunction(5.55, 71)},
            {new PointFunction(5.58, 72)},
            {new PointFunction(5.61, 73)},
            {new PointFunction(5.64, 74)},
            {new PointFunction(5.67, 75)},
            {new PointFunction(5.71, 76)},
            {new PointFunction(5.74, 77)},
            {new PointFunction(5.77, 78)},
            {new PointFunction(5.81, 79)},
            {new PointFunction(5.84, 80)},
            {new PointFunction(5.88, 81)},
            {new PointFunction(5.92, 82)},
            {new PointFunction(5.95, 83)},
            {new PointFunction(5.99, 84)},
            {new PointFunction(6.04, 85)},
            {new PointFunction(6.08, 86)},
            {new PointFunction(6.13, 87)},
            {new PointFunction(6.18, 88)},
            {new PointFunction(6.23, 89)},
            {new PointFunction(6.28, 90)},
            {new PointFunction(6.34, 91)},
            {new PointFunction(6.41, 92)},
            {new PointFunction(6.48, 93)},
            {new PointFunction(6.55, 94)},
            {new PointFunction(6.64, 95)},
            {new PointFunction(6.75, 96)},
            {new PointFunction(6.88, 97)},
            {new PointFunction(7.05, 98)},
            {new PointFunction(7.33, 99)},
            {new PointFunction(7.37, 99.1)},
            {new PointFunction(7.41, 99.2)},
            {new PointFunction(7.46, 99.3)},
            {new PointFunction(7.51, 99.4)},
            {new PointFunction(7.58, 99.5)},
            {new PointFunction(7.65, 99.6)},
            {new PointFunction(7.75, 99.7)},
            {new PointFunction(7.88, 99.8)},
            {new PointFunction(8.09, 99.9)}
        });
        #region Public Methods and Operators

        /// <summary>
        /// No range check or clamping is done. Example: t = 30 and q = 20 give 20^(4/3) ≈ 54.29 and
        /// a product of ≈ 1628.6, whose ln is ≈ 7.396; 2.56·7.396 − 12.8 ≈ 6.13. With t = 10 and q
        /// = 10 the result is ≈ 0.95, below the table's smallest first argument of 2.67.
        /// </summary>
        public static double DefeatProbability(double t, double q)
        {
            // Because of the 4/3 exponent, doubling q multiplies the log argument by about 2.52,
            // while doubling t multiplies it by 2. A negative t with a positive q gives the log of
            // a negative number, which is NaN.
            return -12.8 + 2.56 * Math.Log(t * Math.Pow(q, 4.0 / 3.0));
        }

        /// <summary>
        /// Mutates the passed objects in place and returns nothing. A null sequence makes Where
        /// throw ArgumentNullException, and an empty one changes nothing.
        /// </summary>
        public static void Calculate(IEnumerable<ThermalRadiationValue> thermalRadiation)
        {
            // Where is lazy, so IsEmpty is tested per element as the loop runs, in a single pass
            // over the source.
            var values = thermalRadiation.Where(value => !value.IsEmpty);

            foreach (var value in values)
            {
                // Lifetime is passed as t and ThermalRadiationIntensity as q, and the result is
                // handed to _f.F over the table above before it is stored.
                value.ExtendedValue = _f.F(DefeatProbability(value.Lifetime, value.ThermalRadiationIntensity));
            }
        }
        #endregion
    }
}
