/*
 * Maps a relief angle to a multiplier by step thresholds, from 1 below 5 up to 4.1 at 25 or more,
 * with each bound inclusive.
 */
namespace Cylevo.CS3.Source.ForestFire
{
    public static class ForestFireReliefFactorCalculator
    {
        public static double GetReliefFactor(double reliefAngle)
        {
            if (reliefAngle >= 25) return 4.1;
            if (reliefAngle >= 20) return 2.9;
            if (reliefAngle >= 15) return 2.1;
            if (reliefAngle >= 10) return 1.6;
            if (reliefAngle >= 5) return 1.2;
            return 1;
        }
    }
}
