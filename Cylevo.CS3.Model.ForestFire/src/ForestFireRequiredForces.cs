/*
 * Groups three Range values for machines, people and water. The constructor creates each Range, so
 * a new instance starts with no null ranges.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ForestFire
{
    public class ForestFireRequiredForces
    {
        public ForestFireRequiredForces()
        {
            WaterQuantity = new Range();
            MachinesQuantity = new Range();
            PeopleQuantity = new Range();
        }

        public Range MachinesQuantity { get; set; }

        public Range PeopleQuantity { get; set; }

        public Range WaterQuantity { get; set; }
    }
}
