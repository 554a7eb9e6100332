/*
 * Gives the length of one LinearUnit in meters, so multiplying a length by it converts to meters.
 * For example, Foot gives 0.3048, so 10 ft becomes 3.048 m.
 */
using System;

namespace Cylevo.InterMap.GeoTiff
{
    public static class LinearUnitsExtensions
    {
        public static double UnitsPerMeter(this LinearUnit linearUnit)
        {
            switch (linearUnit)
            {
                case LinearUnit.Centimeter:
                    return 0.01;

                case LinearUnit.Decimeter:
                    return 0.10;

                case LinearUnit.Foot:
                    return 0.3048;

                case LinearUnit.Inch:
                    return 0.0254;

                // The US survey inch is 1/39.37 m, slightly longer than the international 0.0254
                // m.
                case LinearUnit.Inch_US:
                    return 0.0254000508001016;

                case LinearUnit.Kilometer:
                    return 1000;

                case LinearUnit.Meter:
                    return 1;

                case LinearUnit.Yard:
                    return 0.9144;

                // Any unit not listed, including integers cast to the enum, throws with the
                // offending value attached.
                default:
                    throw new ArgumentOutOfRangeException(nameof(linearUnit), linearUnit, null);
            }
        }
    }
}
