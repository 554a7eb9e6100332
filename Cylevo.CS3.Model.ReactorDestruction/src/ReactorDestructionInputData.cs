using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Общие исходные данные расчётов аварии на АЭС: реактор, его местоположение, время аварии и
    /// погода.
    /// </summary>
    [Serializable]
    public class ReactorDestructionInputData : NotifyPropertyChangedBase
    {
        private ReactorType _reactorType;
        private Weather _weather;
        private double _reactorLatitude;
        private double _reactorLongitude;
        private int _coordSystemCode;
        private DateTime _dateTime;

        /// <summary>
        /// Тип реактора
        /// </summary>
        public ReactorType ReactorType
        {
            get { return _reactorType; }
            set
            {
                _reactorType = value;
                OnPropertyChanged("ReactorType");
            }
        }

        /// <summary>
        /// Метеоусловия
        /// </summary>
        public Weather Weather
        {
            get { return _weather; }
            set
            {
                _weather = value;
                OnPropertyChanged("Weather");
            }
        }

        /// <summary>
        /// Широта (координата Y) реактора
        /// </summary>
        public double ReactorLatitude
        {
            get { return _reactorLatitude; }
            set
            {
                _reactorLatitude = value;
                OnPropertyChanged("ReactorLatitude");
            }
        }

        /// <summary>
        /// Долгота (координата X) реактора
        /// </summary>
        public double ReactorLongitude
        {
            get { return _reactorLongitude; }
            set
            {
                _reactorLongitude = value;
                OnPropertyChanged("ReactorLongitude");
            }
        }

        /// <summary>
        /// Код системы координат местоположения реактора
        /// </summary>
        public int CoordSystemCode
        {
            get { return _coordSystemCode; }
            set
            {
                _coordSystemCode = value;
                OnPropertyChanged("CoordSystemCode");
            }
        }

        /// <summary>
        /// Дата и время аварии
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                OnPropertyChanged("DateTime");
            }
        }

        /// <summary>
        /// Копирует общие исходные данные; производные классы копируют и свои, если источник
        /// того же типа.
        /// </summary>
        public virtual void CopyPropertiesFrom(ReactorDestructionInputData source)
        {
            ReactorType = source.ReactorType;
            Weather = source.Weather;
            ReactorLatitude = source.ReactorLatitude;
            ReactorLongitude = source.ReactorLongitude;
            CoordSystemCode = source.CoordSystemCode;
            DateTime = source.DateTime;
        }
    }
}
