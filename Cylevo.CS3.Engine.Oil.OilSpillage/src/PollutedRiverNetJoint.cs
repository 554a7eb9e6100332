/*
 * Extends a river network joint with the oil pollution point that reached it.
 */
using Cylevo.CS3.Model.Hydrology;
using Cylevo.CS3.Model.Oil.OilSpillage;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public class PollutedRiverNetJoint : RiverNetJoint
    {
        public RiverOilPollutionPoint OilPollutionPoint { get; set; }
    }
}
