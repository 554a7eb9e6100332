/*
 * Gets K7 for a temperature by linear interpolation between five points at −40, −20, 0, 20 and 40
 * degrees, each taking its value from the matching CoefK7 property.
 */
using Cylevo.CS3.Engine.Common.MyMath;
using Cylevo.CS3.Model.AhovRd90;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    public static class CoefK7Calculator
    {
        public static double CalculateK7(double temperatura, CoefK7 k7)
        {
             // The point list and the interpolator are rebuilt on every call, so any change to the
             // CoefK7 values is used on the next call.
             return new LinearInterpolation(
                new List<PointFunction>{
                        new PointFunction{Argument = -40,   Value = k7.K7TNegative40},
                        new PointFunction{Argument = -20,   Value = k7.K7TNegative20},
                        new PointFunction{Argument = 0,     Value = k7.K7T0},
                        new PointFunction{Argument = 20,    Value = k7.K7T20},
                        new PointFunction{Argument = 40,    Value = k7.K7T40},
                    })
                    .F(temperatura);
        }
    }
}
