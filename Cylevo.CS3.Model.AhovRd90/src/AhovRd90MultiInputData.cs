/*
 * Holds the inputs of a calculation over several storages that share one set of weather, timing
 * and source-point values. Scalar setters store the value and raise PropertyChanged with their own
 * name; OutputCoordSystemCode raises nothing when set. The storage list is an
 * ObservableCollection, so additions and removals are reported through its own collection events,
 * not through this class. The source point reaches ITaskInputDataWithEpicenter as latitude,
 * longitude and the input coordinate system code.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// The constructor is skipped when runtime serialization restores an object, so the empty
    /// collection and the other defaults come from the stored data instead.
    /// </summary>
    [Serializable]
    public class AhovRd90MultiInputData : INotifyPropertyChanged, ITaskInputDataWithEpicenter
    {
        private AtmosphereType _atmosphereType;
        private double _temperature;
        private double _windSpeed;
        private double _timeAfterAccident;
        private double _windDirection;
        private int _inputCoordSystemCode;
        private int _outputCoordSystemCode;
        private double _latitude;
        private double _longitude;

        /// <summary>
        /// Дата возникновения аварии
        /// </summary>
        public DateTime _accidentDateTime;

        /// <summary>
        /// Creates an empty storage collection so Storages starts non-null. It also sets the input
        /// coordinate code to 4326 and the accident date to the local current time; no handlers
        /// exist yet to receive these changes.
        /// </summary>
        public AhovRd90MultiInputData()
        {
            Storages = new ObservableCollection<Storage>();
            InputCoordSystemCode = 4326;
            //Текущая дата и время по умолчанию дата аварии
            AccidentDateTime = DateTime.Now;
        }

        #region Реализация INotifyPropertyChanged

        /// <summary>
        /// The handler delegate is excluded from serialization, so the event is null after a
        /// restore until listeners attach again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter fills in its own property name here. If no handler is attached, the method
        /// does nothing.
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
        /// Assigning a new collection raises no PropertyChanged, so bindings are not told about the
        /// new instance. The property can also be set to null.
        /// </summary>
        public ObservableCollection<Storage> Storages { get; set; }

        public AtmosphereType AtmosphereType
        {
            get { return _atmosphereType; }
            set { _atmosphereType = value;  OnPropertyChanged(); }
        }

        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value;  OnPropertyChanged(); }
        }

        public double WindSpeed
        {
            get { return _windSpeed; }
            set { _windSpeed = value;  OnPropertyChanged(); }
        }

        /// <summary>
        /// Направление ветра
        /// </summary>
        public double WindDirection
        {
            get { return _windDirection; }
            set { _windDirection = value; OnPropertyChanged(); }
        }

        public double TimeAfterAccident
        {
            get { return _timeAfterAccident; }
            set { _timeAfterAccident = value;  OnPropertyChanged(); }
        }
        

        /// <summary>
        /// ГШ источника заражения
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value;  OnPropertyChanged(); }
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
            set { _inputCoordSystemCode = value;  OnPropertyChanged(); }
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
            set { _accidentDateTime = value;  OnPropertyChanged(); }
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
        /// The epicenter coordinates are input-side values, so the code returned is
        /// InputCoordSystemCode.
        /// </summary>
        public int GetEpicenterCoordSystemCode()
        {
            return InputCoordSystemCode;
        }
        #endregion

    }
}
