/*
 * Distance calculation kind, and a scale pairing a screen distance with a map distance, each with
 * its own unit.
 */
namespace Cylevo.InterMap.MifMid
{
    internal enum DistanceType
    {
        Spherical,
        Cartesian
    }

    internal struct MIScale
    {
        public double ScreenDistance;
        public DistanceUnit ScreenUnit;
        public double MapDistance;
        public DistanceUnit MapUnit;
    }

}
