using System;

namespace Cylevo.CS3.Model.Fire
{
    /// <summary>
    /// Воздействие пожара на людей: интенсивность теплового излучения, при которой оно наступает.
    /// </summary>
    [Serializable]
    public class PeopleDamage
    {
        /// <summary>
        /// Интенсивность теплового излучения пожара, кВт/м2
        /// </summary>
        public double IntensityThermalRadiationFire { get; set; }
    }
}
