/*
 * Names five ice states, numbered 0 to 4.
 */
namespace Cylevo.CS3.Model.Waterworks
{
    public enum IceConditions
    {
        IceFree = 0,
        IceCover = 1,
        IceCoverWithOpeningsInIce = 2,
        ShoreIce = 3,
        FlangeIce = 4
    }
}
