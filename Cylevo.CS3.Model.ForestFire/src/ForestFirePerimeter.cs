/*
 * Holds a fire perimeter as WKT geometry for the zone, front, rear, flanks and barriers, together
 * with a length for each part, the total perimeter, an edge length and a time value; the class has
 * no behaviour of its own.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ForestFire
{
    public class ForestFirePerimeter
    {
        public string ZoneWkt { get; set; }

        public string FrontWkt { get; set; }

        public string RearWkt { get; set; }

        public string FlangsWkt { get; set; }

        public string BarriersWkt { get; set; }

        public double FrontLength { get; set; }

        public double FlangsLength { get; set; }

        public double RearLength { get; set; }

        public double Perimeter { get; set; }

        public double BarrierLength { get; set; }

        public double EdgeLength { get; set; }

        public double Time { get; set; }
    }
}
