/*
 * Zoom request: its type, a distance with its unit, and a layer id.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct MIZoom
    {
        public ZoomType ZoomType;
        public double Distance;
        public DistanceUnit Unit;
        public string LayerId;
    }
}
