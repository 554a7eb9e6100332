using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Силы и средства для спасения и эвакуации населения из зоны затопления
    /// </summary>
    public class RequiredForce
    {
        /// <summary>
        /// Площадь затопленной части городов, км2
        /// </summary>
        public double? FloodedCityArea { get; set; }

        /// <summary>
        /// Численность спасателей
        /// </summary>
        public int PowerOfSalvation { get; set; }

        public int TownPopulation { get; set; }

        public int RuralPopulation { get; set; }

        public int MedicalAid { get; set; }

        public int PublicOrderForces { get; set; }

        public int AerialReconnaissanceForces { get; set; }

        public int ResearchOnWaterForces { get; set; }

        public int ResearchOnWaterForcesForRiver { get; set; }

        /// <summary>
        /// Время эвакуации, мин
        /// </summary>
        public int EvacuationTime { get; set; }

        public TransportType FloatingCraft { get; set; }

        public TransportType LandTransport { get; set; }

        public int NFloatingCrafts { get; set; }

        public int NCars { get; set; }

        public Operation EvacuationOperation { get; set; }
    }
}
