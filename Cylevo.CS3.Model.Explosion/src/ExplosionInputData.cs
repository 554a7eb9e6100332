/*
 * Carries the parameters of an explosion calculation as a serializable, bindable object: a point
 * given by latitude and longitude, integer codes for the input and output coordinate systems, a
 * maximum calculation radius with its step, and the time of the explosion. Every property is a
 * DataMember, so the DataContract serializer writes and reads it. Every setter stores the value as
 * given and then raises PropertyChanged, even when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Cylevo.CS3.Model.Explosion
{
    [DataContract]
    public class ExplosionInputData : INotifyPropertyChanged
    {
        private double _latitude;
        private double _longitude;
        private int _inputCoordSystemCode;
        private int _outputCoordSystemCode;
        private double _maxCalculationRadius;
        private double _calculationRadiusStep;
        private DateTime _explosionDateTime;

        #region Notify property changed event and others methods

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated backing field of the
        /// event, so serializers that honour that attribute do not carry subscribed handlers along.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes the compiler pass the calling property's name, so each setter
        /// calls this with no argument. When no handler is attached, nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        [DataMember]
        public double Latitude
        {
            get => _latitude;
            set
            {
                _latitude = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public double Longitude
        {
            get => _longitude;
            set
            {
                _longitude = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public int InputCoordSystemCode
        {
            get => _inputCoordSystemCode;
            set
            {
                _inputCoordSystemCode = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public int OutputCoordSystemCode
        {
            get => _outputCoordSystemCode;
            set
            {
                _outputCoordSystemCode = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public double MaxCalculationRadius
        {
            get => _maxCalculationRadius;
            set
            {
                _maxCalculationRadius = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public double CalculationRadiusStep
        {
            get => _calculationRadiusStep;
            set
            {
                _calculationRadiusStep = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public DateTime ExplosionDateTime
        {
            get => _explosionDateTime;
            set
            {
                _explosionDateTime = value;
                OnPropertyChanged();
            }
        }
    }
}
