using System;

namespace Cylevo.CS3.Model.Explosion.Bleve
{
    /// <summary>
    /// Входные данные для BLEVE.
    /// </summary>
    [Serializable]
    public class BleveInputData : ExplosionInputData
    {
        /// <summary>
        /// Химическое вещество.
        /// </summary>
        private string _chemicalAgentName;

        /// <summary>
        /// Масса вещества (кг).
        /// </summary>
        private double _mass;

        /// <summary>
        /// Температура вещества (K).
        /// </summary>
        private double _temperature;

        /// <summary>
        /// Предохранительный клапун.
        /// </summary>
        private bool _isSafetyValve;

        /// <summary>
        /// Предохранительное давление (МПа).
        /// </summary>
        private double _safetyValvePresure;

        /// <summary>
        /// Атмосферное давление (Па).
        /// </summary>
        private double _atmosphericPressure;

        #region Свойства

        /// <summary>
        /// Химическое вещество.
        /// </summary>
        public string ChemicalAgentName
        {
            // The value is stored as given, so null, empty or unknown names are accepted without
            // checks.
            get { return _chemicalAgentName; }
            set
            {
                _chemicalAgentName = value;
                // The string must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("ChemicalAgentName");
            }
        }

        /// <summary>
        /// Масса вещества (кг).
        /// </summary>
        public double Mass
        {
            get { return _mass; }
            set
            {
                // No range check is made; zero or negative masses pass through unchanged.
                _mass = value;
                OnPropertyChanged("Mass");
            }
        }

        /// <summary>
        /// Температура вещества (K).
        /// </summary>
        public double Temperature
        {
            get { return _temperature; }
            set
            {
                // Kelvin here, unlike the Celsius boiling temperature in ChemicalAgent, so compare
                // only after converting one of them.
                _temperature = value;
                OnPropertyChanged("Temperature");
            }
        }

        /// <summary>
        /// Предохранительный клапун.
        /// </summary>
        public bool IsSafetyValve
        {
            get { return _isSafetyValve; }
            set
            {
                // Setting this to false leaves the stored set pressure in place.
                _isSafetyValve = value;
                OnPropertyChanged("IsSafetyValve");
            }
        }

        /// <summary>
        /// Предохранительное давление (МПа).
        /// </summary>
        public double SafetyValvePresure
        {
            get { return _safetyValvePresure; }
            set
            {
                // Megapascals, while atmospheric pressure is in pascals; 1 MPa is 1,000,000 Pa.
                _safetyValvePresure = value;
                // The notified name keeps the property's spelling, so renaming one without the
                // other breaks binding.
                OnPropertyChanged("SafetyValvePresure");
            }
        }

        /// <summary>
        /// Атмосферное давление (Па).
        /// </summary>
        public double AtmosphericPressure
        {
            get { return _atmosphericPressure; }
            set
            {
                // Pascals, so a standard atmosphere is about 101325, not 0.101325.
                _atmosphericPressure = value;
                OnPropertyChanged("AtmosphericPressure");
            }
        }        

        #endregion
    }
}
