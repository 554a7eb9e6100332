/*
 * Looks up how fast a fire spreads at its front, flanks and rear, using fixed tables keyed by fire
 * hazard class and forest type, with one column for each wind speed grid point. The static
 * constructor fills three shared dictionaries once, before first use. Each public method returns 0
 * for NoFire, rounds the wind speed to the nearest grid index through indexOf, and reads the
 * matching table entry. Classes above Low all read the High tables, and the front calculation
 * returns fixed values for ground fires.
 */
using System;
using System.Collections.Generic;
using static Cylevo.CS3.Model.Common.Weather;
using Cylevo.CS3.Model.ForestFire;

namespace Cylevo.CS3.Source.ForestFire
{
    public static class ForestFireSpeedCalculator
    {
        private static readonly Dictionary<FireHazardClass, Dictionary<ForestType, double[]>> _frontSpeeds;
        private static readonly Dictionary<FireHazardClass, Dictionary<ForestType, double[]>> _flankSpeeds;
        private static readonly Dictionary<FireHazardClass, Dictionary<ForestType, double[]>> _rearSpeeds;

        /// <summary>
        /// This is the wind speed grid, with 18 points. Every speed array must hold exactly 18
        /// entries so that an index from indexOf addresses the same wind speed in each table. The
        /// step is 0.5, apart from the extra 0.2 point next to calm.
        /// </summary>
        private static readonly double[] _windSpeeds =
            {0d, 0.2d, 0.5d, 1d, 1.5d, 2d, 2.5d, 3d, 3.5d, 4d, 4.5d, 5d, 5.5d, 6d, 6.5d, 7d, 7.5d, 8d};

        /// <summary>
        /// Only Low and High are keys, and each has only Script and Meadow entries, so any other
        /// forest type makes the lookups throw KeyNotFoundException. At index 0, the front, flank
        /// and rear values of each class and forest pair are equal (7, 15, 8 and 18), so with no
        /// wind the fire spreads at one speed in all directions.
        /// </summary>
        static ForestFireSpeedCalculator()
        {
            var frontSpeedsValuesFor2LowHazardForestFirType = new[]
                {7d, 8d, 9d, 10d, 12d, 30d, 40d, 60d, 75d, 90d, 105d, 120d, 135d, 142d, 145d, 148d, 150d, 150};
            var frontSpeedsValuesFor3LowHazardForestFirType = new[]
                {15d, 16d, 17d, 18d, 30d, 50d, 70d, 85d, 100d, 120d, 135d, 155d, 175d, 180d, 185d, 190d, 195d, 200d};
            var flankSpeedsValuesFor2LowHazardForestFirType = new[]
                {7d, 8d, 9d, 10d, 11d, 12.5d, 14d, 16d, 18d, 21d, 22d, 23d, 24d, 25d, 25, 25, 25, 25};
            var flankSpeedsValuesFor3LowHazardForestFirType = new[]
                {15d, 16d, 17d, 18d, 19d, 20d, 22d, 23d, 24d, 25d, 26d, 27d, 28d, 29d, 30, 30, 30, 30};
            var rearSpeedsValuesFor2LowHazardForestFirType = new[]
                {7d, 5d, 5d, 5d, 6d, 7d, 8d, 9d, 10d, 11d, 11.5d, 12d, 12.5d, 13d, 13.2, 13.3, 13.4, 13.5};
            var rearSpeedsValuesFor3LowHazardForestFirType = new[]
                {15d, 5d, 5d, 5d, 7d, 8d, 10d, 12d, 15d, 17d, 19d, 21d, 22d, 22.2, 22.3, 22.4, 22.4, 22.5};
            var frontSpeedsValuesFor2HightHazardForestFirType = new[]
                {8d, 12d, 13d, 14d, 15d, 16d, 17d, 18d, 19d, 20d, 21d, 22d, 23d, 24d, 25d, 26d, 27d, 28};
            var frontSpeedsValuesFor3HightHazardForestFirType = new[]
                {18d, 25d, 31d, 37d, 43d, 50d, 56d, 62d, 68d, 75d, 82d, 89d, 95d, 100d, 102d, 103d, 104d, 105};
            var flankSpeedsValuesFor2HightHazardForestFirType = new[]
                {8d, 8d, 10d, 12d, 13.5d, 15d, 15.5d, 16d, 16.5d, 17d, 17.2d, 17.5d, 17.7d, 18d, 18.1, 18.2, 18.3, 18.4};
            var flankSpeedsValuesFor3HightHazardForestFirType = new[]
                {18d, 18d, 22d, 25d, 27d, 28d, 29d, 30d, 31d, 32d, 32.2, 32.4, 32.5, 32.6, 32.7, 32.8, 32.9, 33d};
            var rearSpeedsValuesFor2HightHazardForestFirType = new[]
                {8d, 3.5d, 5d, 6.5d, 8d, 9d, 10d, 11d, 11.5d, 12d, 12.25, 12.5d, 12.75d, 13d, 13.1, 13.2, 13.3, 13.4};
            var rearSpeedsValuesFor3HightHazardForestFirType = new[]
            {18d, 10d, 12d, 14d, 15d, 16d, 16.25, 16.5d, 16.75d, 18d, 18.1, 18.2, 18.3, 18.4, 18.5, 18.5, 18.5d, 18.5};

            #region Инициализируем словари со скоростями

            // In each dictionary, the arrays named with Low go under ForestType.Script and those
            // named with Hight go under ForestType.Meadow. The sets numbered 2 go under the Low
            // class and those numbered 3 under High.
            _frontSpeeds = new Dictionary<FireHazardClass, Dictionary<ForestType, double[]>>();
            _frontSpeeds.Add(FireHazardClass.Low, new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, frontSpeedsValuesFor2LowHazardForestFirType},
                    {ForestType.Meadow, frontSpeedsValuesFor2HightHazardForestFirType},
                });
            _frontSpeeds.Add(FireHazardClass.High, new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, frontSpeedsValuesFor3LowHazardForestFirType},
                    {ForestType.Meadow, frontSpeedsValuesFor3HightHazardForestFirType},
                });

            _flankSpeeds = new Dictionary<FireHazardClass, Dictionary<ForestType, double[]>>();
            _flankSpeeds.Add(FireHazardClass.Low,new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, flankSpeedsValuesFor2LowHazardForestFirType},
                    {ForestType.Meadow, flankSpeedsValuesFor2HightHazardForestFirType},
                });
            _flankSpeeds.Add(FireHazardClass.High,new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, flankSpeedsValuesFor3LowHazardForestFirType},
                    {ForestType.Meadow, flankSpeedsValuesFor3HightHazardForestFirType},
                });

            _rearSpeeds = new Dictionary<FireHazardClass, Dictionary<ForestType, double[]>>();
            _rearSpeeds.Add(FireHazardClass.Low,new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, rearSpeedsValuesFor2LowHazardForestFirType},
                    {ForestType.Meadow, rearSpeedsValuesFor2HightHazardForestFirType},
                });
            _rearSpeeds.Add(FireHazardClass.High,new Dictionary<ForestType, double[]>
                {
                    {ForestType.Script, rearSpeedsValuesFor3LowHazardForestFirType},
                    {ForestType.Meadow, rearSpeedsValuesFor3HightHazardForestFirType},
                });

            #endregion
        }

        /// <summary>
        /// Returns the index of the grid wind speed nearest to speed. Anything at or below 0 gives
        /// index 0, and anything at or above 8 gives the last index. A tie at a midpoint goes to
        /// the lower point: 1.25 lies between 1 and 1.5 with a half-interval of 0.25, so it maps to
        /// index 3 (1.0), while 1.3 maps to index 4 (1.5).
        /// </summary>
        private static int indexOf(double speed)
        {
            if (speed <= _windSpeeds[0]) return 0;
            if (speed >= _windSpeeds[_windSpeeds.Length - 1]) return _windSpeeds.Length - 1;

            for (int i = 1; i < _windSpeeds.Length; i++)
            {
                double speedBefore = _windSpeeds[i - 1];
                double speedAfter = _windSpeeds[i];
                double allowedInterval = (speedAfter - speedBefore) / 2;
                // Brackets are scanned in ascending order. A speed exactly on a grid point is
                // caught by the bracket that ends at it and, being above that bracket's midpoint,
                // returns i, its own index: for 1.0, the bracket 0.5–1 returns 3.
                if (speed >= speedBefore && speed <= speedAfter)
                {
                    if (speed <= speedBefore + allowedInterval) return i - 1;
                    else return i;
                }
            }

            // After the clamps above, this is reached only for NaN, because every comparison with
            // NaN is false.
            throw new Exception();
        }

        public static double CalcFrontSpeed(FireHazardClass weatherFireHazardClass,
                                            ForestFireType fireType,
                                            ForestType forestType,
                                            double windSpeed)
        {
            if (weatherFireHazardClass == FireHazardClass.NoFire) return 0d;
            // Ground fires get a fixed front speed that ignores hazard class (other than NoFire)
            // and forest type: 120 for wind up to and including 5, and 450 above it.
            if (fireType == ForestFireType.Ground) return windSpeed <= 5 ? 120 : 450;

            if (weatherFireHazardClass == FireHazardClass.Low)
            {
                int speedIndex1 = indexOf(windSpeed);
                return _frontSpeeds[FireHazardClass.Low][forestType][speedIndex1];
            }
            // Any class above Low (the third and higher) reuses the High tables (class 3), so
            // this relies on the enum's numeric order.
            if (weatherFireHazardClass > FireHazardClass.Low)
            {
                int speedIndex2 = indexOf(windSpeed);
                return _frontSpeeds[FireHazardClass.High][forestType][speedIndex2];
            }
            // Reached only for a class that is neither NoFire nor Low and is not ordered above Low
            // in the enum.
            throw new ArgumentException("weatherFireHazardClass");
        }

        public static double CalcFlankSpeed(FireHazardClass weatherFireHazardClass,
                                            ForestFireType fireType,
                                            ForestType forestType,
                                            double windSpeed)
        {
            // Follows CalcFrontSpeed's class handling but has no ground-fire branch, so every fire
            // type reads the flank tables.
            if (weatherFireHazardClass == FireHazardClass.NoFire) return 0d;
            if (weatherFireHazardClass == FireHazardClass.Low)
            {
                int speedIndex1 = indexOf(windSpeed);
                // For Low, the flank values flatten at high wind: Script stays at 25 from wind 6.5
                // upward.
                return _flankSpeeds[FireHazardClass.Low][forestType][speedIndex1];
            }
            if (weatherFireHazardClass > FireHazardClass.Low)
            {
                int speedIndex2 = indexOf(windSpeed);
                return _flankSpeeds[FireHazardClass.High][forestType][speedIndex2];
            }
            throw new ArgumentException("weatherFireHazardClass");
        }

        public static double СalcRearSpeed(FireHazardClass weatherFireHazardClass,
                                           ForestFireType fireType,
                                           ForestType forestType,
                                           double windSpeed)
        {
            // Rear tables drop after the calm column: Low Script goes from 7 at wind 0 to 5 at
            // wind 0.2. Rear speed therefore does not rise steadily with wind speed near calm.
            if (weatherFireHazardClass == FireHazardClass.NoFire) return 0d;
            if (weatherFireHazardClass == FireHazardClass.Low)
            {
                int speedIndex1 = indexOf(windSpeed);
                return _rearSpeeds[FireHazardClass.Low][forestType][speedIndex1];
            }
            if (weatherFireHazardClass > FireHazardClass.Low)
            {
                int speedIndex2 = indexOf(windSpeed);
                // For High and any class above it, wind of 8 or more reads the last column: 22.5
                // for Script and 18.5 for Meadow.
                return _rearSpeeds[FireHazardClass.High][forestType][speedIndex2];
            }
            throw new ArgumentException("weatherFireHazardClass");
        }
    }
}
