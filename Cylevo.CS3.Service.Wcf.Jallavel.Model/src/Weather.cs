/*
 * Weather at a place and time used by the tasks: air pressure and temperature, atmosphere state,
 * cloudiness, precipitation, snow cover and wind. AtmosphereState, Cloudiness and SnowCover are
 * nullable, so AhovRdTask.CheckWeather can tell missing values from given ones. Latitude and
 * Longitude have no DataMember attribute, so DataContractSerializer leaves them out.
 */
using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    /// <summary>
    /// DataContractSerializer follows the DataContract attribute, while Serializable serves
    /// formatters that copy every field, including the coordinate fields.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class Weather
    {
        public Weather()
        {
            // The default of 20 applies only to objects built in code. A deserialized Weather with
            // no AirTemperature element gets 0, because the constructor is skipped.
            AirTemperature = 20;
        }

        /// <summary>
        /// Давление воздуха
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double AirPressure
        {
            get;
            set;
        }

        /// <summary>
        /// Температура воздуха
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double AirTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// Состояние атмосферы(стратификация)
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public AtmosphereState? AtmosphereState
        {
            get;
            set;
        }

        /// <summary>
        /// Облачность, в долях
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int? Cloudiness
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor does not set this, so it stays DateTime.MinValue unless assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public DateTime DateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized by DataContractSerializer, so coordinates do not travel with the weather.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Количество осадков
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Precipitation
        {
            get;
            set;
        }

        /// <summary>
        /// Наличие снежного покрова
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public bool? SnowCover
        {
            get;
            set;
        }

        /// <summary>
        /// Направление ветра
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double WindDirection
        {
            get;
            set;
        }

        /// <summary>
        /// Скорость ветра
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double WindSpeed
        {
            get;
            set;
        }
    }
}
