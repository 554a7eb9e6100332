using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Explosion.Bleve
{
    /// <summary>
    /// Химическое вещество. 
    /// </summary>
    public class ChemicalAgent : NamedElement
    {
        /// <summary>
        /// Температура кипения (C).
        /// </summary>
        private double _boilingTemperature;

        /// <summary>
        /// Теплоемкость (Дж/кг*С).
        /// </summary>
        private double _heatCapacity;

        /// <summary>
        /// Теплота испарения (Дж/кг).
        /// </summary>
        private double _evaporationHeat;

        /// <summary>
        /// Коэффициент Антуана A.
        /// </summary>
        private double _antoineFactorA;

        /// <summary>
        /// Коэффициент Антуана B.
        /// </summary>
        private double _antoineFactorB;
        
        /// <summary>
        /// Коэффициент Антуана Сa.
        /// </summary>
        private double _antoineFactorCa;

        #region Свойства

        /// <summary>
        /// Температура кипения (C).
        /// </summary>
        public double BoilingTemperature
        {
            // Celsius; for the ammonia preset, -33.4 C is 239.75 K against the Kelvin input
            // temperature.
            get { return _boilingTemperature; }
            set
            {
                // Every setter notifies even when the value is unchanged, so bound views refresh
                // on each assignment.
                _boilingTemperature = value;
                OnPropertyChanged("BoilingTemperature");
            }
        }

        /// <summary>
        /// Теплоемкость (Дж/кг*С).
        /// </summary>
        public double HeatCapacity
        {
            get { return _heatCapacity; }
            set
            {
                // Per degree Celsius, which equals per kelvin, so a temperature difference needs
                // no unit conversion.
                _heatCapacity = value;
                OnPropertyChanged("HeatCapacity");
            }
        }

        /// <summary>
        /// Теплота испарения (Дж/кг).
        /// </summary>
        public double EvaporationHeat
        {
            get { return _evaporationHeat; }
            set
            {
                // Joules per kilogram, the same mass basis as the heat capacity, so the two can be
                // combined directly.
                _evaporationHeat = value;
                OnPropertyChanged("EvaporationHeat");
            }
        }

        /// <summary>
        /// Коэффициент Антуана A.
        /// </summary>
        public double AntoineFactorA
        {
            get { return _antoineFactorA; }
            set
            {
                // The ammonia preset leaves all three Antoine coefficients at zero, so callers
                // must set them before computing vapour pressure.
                _antoineFactorA = value;
                OnPropertyChanged("AntoineFactorA");
            }
        }

        /// <summary>
        /// Коэффициент Антуана B.
        /// </summary>
        public double AntoineFactorB
        {
            get { return _antoineFactorB; }
            set
            {
                _antoineFactorB = value;
                OnPropertyChanged("AntoineFactorB");
            }
        }

        /// <summary>
        /// Коэффициент Антуана Сa.
        /// </summary>
        public double AntoineFactorCa
        {
            // Returned as stored; no check ties it to A or B.
            get { return _antoineFactorCa; }
            set
            {
                // Zero is the default and is kept unless a value is assigned.
                _antoineFactorCa = value;
                // The name passed must equal the property name for the change to reach bound
                // views.
                OnPropertyChanged("AntoineFactorCa");
            }
        }
        #endregion

        /// <summary>
        /// Аммиак.
        /// </summary>
        public static readonly ChemicalAgent Ammonia = new ChemicalAgent {
            Name = "Аммиак",
            BoilingTemperature = -33.4,
            EvaporationHeat = 1360000.0,
            HeatCapacity = 4600
        };
    }
}
