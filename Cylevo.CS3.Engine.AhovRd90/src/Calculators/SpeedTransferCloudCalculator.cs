/*
 * Maps a wind speed to a cloud transfer speed by interpolating over a fixed table chosen by
 * atmosphere type. The static constructor builds one interpolation per atmosphere type before
 * first use, and SpeedTransferCloud only looks up that table and evaluates it. The low cellular
 * and high caustatus tables cover arguments 1 to 4, while the typical table covers 1 to 15.
 */
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common.MyMath;
using Cylevo.CS3.Model.AhovRd90;

namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    public static class SpeedTransferCloudCalculator
    {
        /// <summary>
        /// Holds one table per AtmosphereType; it is filled once in the static constructor and only
        /// read afterwards.
        /// </summary>
        private static readonly Dictionary<AtmosphereType, LinearInterpolation> _interpolations;


        static SpeedTransferCloudCalculator()
        {
            _interpolations = new Dictionary<AtmosphereType, LinearInterpolation>();
            _interpolations.Add(AtmosphereType.LowCellularAtmosphere, new LinearInterpolation(new List<PointFunction>(new [] { new PointFunction(1,5), new PointFunction(2,10), new PointFunction(3,16),new PointFunction(4, 21) })));
            _interpolations.Add(AtmosphereType.TypicalAtmosphere, new LinearInterpolation(new List<PointFunction>(new[] { new PointFunction(1, 6), new PointFunction(2, 12), new PointFunction(3, 18), new PointFunction(4, 24),  
			new PointFunction(5, 29), new PointFunction(6, 35), new PointFunction(7, 41), new PointFunction(8, 47), new PointFunction(9, 53), new PointFunction(10, 59), new PointFunction(11, 65), new PointFunction(12, 71), new PointFunction(13, 76), new PointFunction(14,82), new PointFunction(15, 88)})));
            _interpolations.Add(AtmosphereType.HighCaustatusAtmosphere, new LinearInterpolation(new List<PointFunction>(new[] { new PointFunction(1, 7), new PointFunction(2, 14), new PointFunction(3, 21), new PointFunction(4, 28) })));
        }

        public static double SpeedTransferCloud(double windSpeed, AtmosphereType atmosphereType)
        {
            // An atmosphereType that is not one of the three added keys makes the dictionary
            // indexer throw KeyNotFoundException.
            return _interpolations[atmosphereType].F(windSpeed);
        }
    }
}
