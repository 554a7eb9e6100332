/*
 * Eleven dose bands in ascending order, numbered from zero by position, so Below5 is 0 and
 * Over3000 is 10.
 */
namespace Cylevo.CS3.Model.ReactorDestruction
{
    public enum GammaDoseRanges
    {
        Below5,
        From5To10,
        From10To50,
        From50To100,
        From100To250,
        From250To500,
        From500To750,
        From750To1000,
        From1000To2000,
        From2000To3000,
        Over3000
    }
}
