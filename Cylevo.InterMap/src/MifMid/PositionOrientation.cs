/*
 * Placement as a centre flag plus horizontal and vertical orientation.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct PositionOrientation
    {
        public bool IsCenter;
        public HOrientation HOrientation;
        public VOrientation VOrientation;
    }
}
