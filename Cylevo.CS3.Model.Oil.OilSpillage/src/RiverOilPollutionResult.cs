/*
 * Output of a river pollution run: slick and pollution zones per moment.
 */
namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    public class RiverOilPollutionResult
    {
        public MomentZone[] OilSlickZones { get; set; }
        public MomentZone[] PollutionZones { get; set; }
    }
}
