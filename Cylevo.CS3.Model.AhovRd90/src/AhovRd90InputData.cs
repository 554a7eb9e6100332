/*
 * Holds the inputs of one calculation over a single storage: weather, time after the accident, a
 * gas-form flag, and the source point with its coordinate system codes. Every property setter
 * except OutputCoordSystemCode stores the value and then raises PropertyChanged with that
 * property's own name, so bound views follow each edit. Through ITaskInputDataWithEpicenter the
 * source point is exposed as latitude, longitude and the input coordinate system code.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// Runtime serialization does not run the constructor when it restores an object, so the
    /// defaults set there apply only to newly created instances.
    /// </summary>
    [Serializable]
    public class AhovRd90InputData : INotifyPropertyChanged, ITaskInputDataWithEpicenter
    {
        /// <summary>
        /// The single storage of this calculation. It stays null until assigned, because the
        /// constructor does not create one.
        /// </summary>
        private Storage _storage;
        private AtmosphereType _atmosphereType;
        private double _temperature;
        private double _windSpeed;
        private double _timeAfterAccident;
        private bool _storageFormGas;
        private double _latitude;
        private double _longitude;
        private int _inputCoordSystemCode;
        private int _outputCoordSystemCode;
        private double _windDirection;

        /// <summary>
        /// Дата возникновения аварии
        /// </summary>
        public DateTime _accidentDateTime;

        /// <summary>
        /// Sets the defaults: the gas flag is off, the input coordinate code is 4326, and the
        /// accident time is the local current time from DateTime.Now. These go through the setters,
        /// which raise nothing yet because no handler can be attached during construction.
        /// </summary>
        public AhovRd90InputData()
        {
            StorageFormGas = false;
            InputCoordSystemCode = 4326;
            //Текущая дата и время по умолчанию дата аварии
            AccidentDateTime = DateTime.Now;
        }

        #region Реализация INotifyPropertyChanged

        /// <summary>
        /// The field: target applies to the compiler-generated delegate field, so attached handlers
        /// are left out of serialization. After deserialization the event is null until views
        /// subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes each setter pass its own name, so setting WindSpeed raises
        /// "WindSpeed". The null check skips raising when nobody is subscribed, because an event
        /// with no handlers holds a null delegate.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        /// <summary>
        /// Химическое вещество
        /// </summary>
        public Storage Storage
        {
            get { return _storage; }
            set { _storage = value; OnPropertyChanged(); }
        }

        public AtmosphereType AtmosphereType
        {
            get { return _atmosphereType; }
            set { _atmosphereType = value; OnPropertyChanged(); }
        }

        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; OnPropertyChanged(); }
        }

        public double WindSpeed
        {
            get { return _windSpeed; }
            set { _windSpeed = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Направление ветра
        /// </summary>
        public double WindDirection
        {
            get { return _windDirection; }
            set { _windDirection = value;  OnPropertyChanged(); }
        }

        public double TimeAfterAccident
        {
            get { return _timeAfterAccident; }
            set { _timeAfterAccident = value; OnPropertyChanged(); }
        }

        public bool StorageFormGas
        {
            get { return _storageFormGas; }
            set { _storageFormGas = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// ГШ источника заражения
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// ГД источника заражения
        /// </summary>
        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Код системы координат в которой представлены входные данные
        /// </summary>
        public int InputCoordSystemCode
        {
            get { return _inputCoordSystemCode; }
            set { _inputCoordSystemCode = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Код системы координат в которой представлены выходные данные
        /// </summary>
        public int OutputCoordSystemCode { get { return _outputCoordSystemCode; } set { _outputCoordSystemCode = value; } }

        /// <summary>
        /// Дата возникновения аварии
        /// </summary>
        public DateTime AccidentDateTime
        {
            get { return _accidentDateTime; }
            set { _accidentDateTime = value; OnPropertyChanged(); }
        }


        #region Реализация интерфейса ITaskInputDataWithEpicenter


        public double GetLatitude()
        {
            return Latitude;
        }

        public double GetLongitude()
        {
            return Longitude;
        }

        /// <summary>
        /// Latitude and Longitude hold input-side values, so the epicenter is reported in
        /// InputCoordSystemCode and not in OutputCoordSystemCode.
        /// </summary>
        public int GetEpicenterCoordSystemCode()
        {
            return InputCoordSystemCode;
        }
        #endregion

    }
}
