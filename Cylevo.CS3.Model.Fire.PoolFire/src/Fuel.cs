/*
 * Describes one fuel as a named, serializable record of five values, each a private field behind a
 * plain get/set property with no change notification or validation.
 */
using System;

namespace Cylevo.CS3.Model.Fire.PoolFire
{
    /// <summary>
    /// With [Serializable], binary formatters store the private fields, so renaming a field such as
    /// _fuelDensity breaks reading data stored earlier.
    /// </summary>
    [Serializable]
    public class Fuel : Common.NamedElement
    {
        private bool _isOilProduct;

        public bool IsOilProduct
        {
            get { return _isOilProduct; }
            set { _isOilProduct = value; }
        }
        
        private double _heatOfCombustion;

        public double HeatOfCombustion
        {
            get { return _heatOfCombustion; }
            set { _heatOfCombustion = value; }
        }

        private double _fuelDensity;

        public double Density
        {
            get { return _fuelDensity; }
            set { _fuelDensity = value; }
        }

        private double _fuelBurnMassFlowRate;

        public double FuelBurnMassFlowRate
        {
            get { return _fuelBurnMassFlowRate; }
            set { _fuelBurnMassFlowRate = value; }
        }

        private double _fuelVaporDensity;

        public double FuelVaporDensity
        {
            get { return _fuelVaporDensity; }
            set { _fuelVaporDensity = value; }
        }
    }
}
