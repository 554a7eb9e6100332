/*
 * Plain holder of gas-mask and shelter figures for town and rural population, with no logic.
 */
namespace Cylevo.CS3.Model.AhovRd90
{
    public class PopulationProtectionInfo
    {
        public double TownPopulationWithGasMask { get; set; }
        public double RuralPopulationWithGasMask { get; set; }
        public double ShelterForTownPopulation { get; set; }
        public double ShelterForRuralPopulation { get; set; }
    }
}
