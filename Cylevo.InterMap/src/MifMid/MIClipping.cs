/*
 * Clipping settings: clipper string, on/off switch and clipping type.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct MIClipping
    {
        public string Clipper;
        public bool IsOn;
        public ClippingType ClippingType;
    }
}
