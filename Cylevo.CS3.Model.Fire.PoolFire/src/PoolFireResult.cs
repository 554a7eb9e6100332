/*
 * Builds a pool-fire result from a general fire result by copying its coordinate system, zone and
 * population members, then adds flame length, burnout time and flame angle, all starting at 0.
 */
using System;

namespace Cylevo.CS3.Model.Fire.PoolFire
{
    [Serializable]
    public class PoolFireResult : FireResult
    {
        /// <summary>
        /// A null result throws NullReferenceException on the first read.
        /// </summary>
        public PoolFireResult(FireResult result)
        {
            CoordSystemCode = result.CoordSystemCode;
            EmergencyZoneWkt = result.EmergencyZoneWkt;
            FireZones = result.FireZones;
            PeopleProbabilityZones = result.PeopleProbabilityZones;
            PeopleZones = result.PeopleZones;
            AccidentZonePopulations = result.AccidentZonePopulations;

            FlameLength = 0;
        }

        public double FlameLength { get; set; }

        public double TimeBurnout { get; set; }

        public double AngleOfFlame { get; set; }
    }
}
