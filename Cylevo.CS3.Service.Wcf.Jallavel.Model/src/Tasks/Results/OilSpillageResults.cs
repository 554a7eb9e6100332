/*
 * Oil spill result with contact point and river pollution point lists; neither list is created
 * here, so both may be null.
 */
using System.Collections.Generic;
using Cylevo.CS3.Model.Oil.OilSpillage;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    public class OilSpillageResults : Results
    {
        public List<OilWaterContactPoint> OilWaterContactPoints { get; set; }

        public List<RiverOilPollutionPoint> RiverOilPollutionPoints { get; set; }
    }
}
