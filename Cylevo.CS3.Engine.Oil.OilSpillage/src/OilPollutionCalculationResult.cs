using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    /// <summary>
    /// Описывает результат расчета границ зоны загрязнения
    /// </summary>
    class OilPollutionCalculationResult
    {
        /// <summary>
        /// Описание зоны загрязнения
        /// </summary>
        public Primitive GroundPollutionZone { get; set; }

        /// <summary>
        /// Площадь зоны загрязнения на поверхности
        /// </summary>
        public double GroundPollutionZoneArea { get; set; }

        /// <summary>
        /// Объем нефти, вылившийся на поверхность земли
        /// </summary>
        public double OilOnGroundVolume { get; set; }

        /// <summary>
        /// Объем нефти, попавший в водные объекты
        /// </summary>
        public WaterPollutionPoint[] WaterPollutionPoints { get; set; }
    }
}
