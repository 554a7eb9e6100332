/*
 * Declares the WCF service contract for weather queries at a point given by latitude and longitude
 * at a moment in time.
 */
using System;
using System.ServiceModel;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Service.Wcf.Weather
{
    [ServiceContract]
    public interface IWeatherService
    {
        /// <summary>
        /// Метод получения погоды в точке для заданной даты/времени
        /// </summary>
        /// <param name="latitude">Широта</param>
        /// <param name="longitude">Долгота</param>
        /// <param name="dateTime">Дата/время</param>
        /// <returns>Погода</returns>
        [OperationContract]
        Model.Common.Weather GetWeather(double latitude, double longitude, DateTime dateTime);

        /// <summary>
        /// Returns the fire hazard class nested in the Weather model; here the date/time comes
        /// before latitude and longitude, unlike the other two operations.
        /// </summary>
        [OperationContract]
        Model.Common.Weather.FireHazardClass GetFireHazard(DateTime dateTime, double latitude, double longitude);

        /// <summary>
        /// Besides position and time, the caller supplies wind speed, cloudiness and whether snow
        /// covers the ground.
        /// </summary>
        [OperationContract]
        AtmosphereState GetAtmosphereState(double latitude, double longitude, DateTime dateTime, double windSpeed,
            Cloudiness clouds, bool isSnowCover);
    }
}
