/*
 * A named element holding a material's fire thermal radiation intensity, raising a change
 * notification when that value is set.
 */
using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Fire
{
    [Serializable]
    public class MaterialCharacteristics : Cylevo.CS3.Model.Common.NamedElement
    {
        double _intensityThermalRadiationFire;

        /// <summary>
        /// Интенсивность теплового излучения пожара, кВт/м2
        /// </summary>
        public double IntensityThermalRadiationFire
        {
            get { return _intensityThermalRadiationFire; }
            // No range check is made: zero or negative intensities are stored as given.
            set
            {
                _intensityThermalRadiationFire = value;
                OnPropertyChanged("IntensityThermalRadiationFire");
            }
        }
    }
}
