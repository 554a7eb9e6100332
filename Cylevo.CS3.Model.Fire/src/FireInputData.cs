/*
 * Holds the values for a fire calculation: the accident point as latitude and longitude, input and
 * output coordinate system codes, a calculation radius limit and step, and the accident time. Most
 * setters store the value and then raise a change notification named after the property.
 */
using Cylevo.CS3.Model.Common;
using System;

namespace Cylevo.CS3.Model.Fire
{
    [Serializable]
    public class FireInputData : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Latitude and longitude start at 0 and are stored as given, with no range check.
        /// </summary>
        private double _latitude;
        private double _longitude;
        /// <summary>
        /// Both coordinate system codes default to 4326 until set.
        /// </summary>
        private int _inputCoordSystemCode = 4326;
        private int _outputCoordSystemCode = 4326;
        private double _maxCalculationRadius = 100.0; // Максимальный радиус расчета
        private double _calculationRadiusStep = 1.0;  // Шаг для радиуса расчета

        public double Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged("Latitude");
            }
        }

        public double Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                OnPropertyChanged("Longitude");
            }
        }

        public int InputCoordSystemCode
        {
            get { return _inputCoordSystemCode; }
            set
            {
                _inputCoordSystemCode = value;
                OnPropertyChanged("InputCoordSystemCode");
            }
        }

        public double MaxCalculationRadius
        {
            get { return _maxCalculationRadius; }
            set
            {
                _maxCalculationRadius = value;
                OnPropertyChanged("MaxCalculationRadius");
            }
        }

        public double CalculationRadiusStep
        {
            get { return _calculationRadiusStep; }
            set
            {
                _calculationRadiusStep = value;
                OnPropertyChanged("CalculationRadiusStep");
            }
        }

        public int OutputCoordSystemCode
        {
            get { return _outputCoordSystemCode; }
            // Stores the value without raising a change notification, so listeners bound to this
            // property are not told of new values.
            set
            {
                _outputCoordSystemCode = value;
            }
        }

        /// <summary>
        /// Auto-property that defaults to DateTime.MinValue and raises no change notification.
        /// </summary>
        public DateTime AccidentDateTime { get; set; }
    }
}
