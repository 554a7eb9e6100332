/*
 * Pan step as a distance in a unit, with direction and smart-redraw flag.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct MIPan
    {
        public double Pan;
        public DistanceUnit Unit;
        public bool IsSmartRedraw;
        public CardinalPoint PanDirection;
    }
}
