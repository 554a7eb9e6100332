/*
 * Seven ascending dose bands numbered by position, Below50 = 0 through Over5000 = 6.
 */
namespace Cylevo.CS3.Model.ReactorDestruction
{
    public enum IodineDoseRanges
    {
        Below50,
        From50To200,
        From200To250,
        From250To500,
        From500To2500,
        From2500To5000,
        Over5000
    }
}
