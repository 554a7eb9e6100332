/*
 * Plain settable data for one accident zone: a zone string, title, coordinate system code, radius
 * and point flag, with IsHumanTollZone starting as false.
 */
namespace Cylevo.CS3.Model.Common
{
    public class AccidentZoneExtended
    {
        public AccidentZoneExtended ()
        {
            IsHumanTollZone = false;
        }
        public string ZoneWkt { get; set; }

        public string TitleZone { get; set; }

        public int CoordSystemCode { get; set; }

        public double Radius { get; set; }

        public bool isPoint { get; set; }

        public bool IsHumanTollZone { get; set; }
    }
}
