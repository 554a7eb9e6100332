/*
 * Map centre as a LonLat point plus a smart-redraw flag.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct MICenter
    {
        public MIPointF LonLat;
        public bool IsSmartRedraw;
    }
}
