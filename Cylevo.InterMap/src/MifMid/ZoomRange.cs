/*
 * Zoom range limits, minimum and maximum in a distance unit, with an on flag.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct ZoomRange
    {
        public double MinZoom;
        public double MaxZoom;
        public DistanceUnit Unit;
        public bool IsOn;
    }
}
