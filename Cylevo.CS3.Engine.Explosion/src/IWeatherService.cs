/*
 * WCF service contract that looks up weather, fire hazard class and atmosphere state for a
 * latitude, longitude and time; atmosphere also depends on caller-supplied wind, clouds and snow.
 */
using Cylevo.CS3.Model.Common;
using System;
using System.ServiceModel;

namespace Cylevo.CS3.Engine.Explosion {

    [ServiceContract]
    interface IWeatherService {

        [OperationContract]
        Weather GetWeather (double latitude, double longitude, DateTime dateTime);

        /// <summary>
        /// Unlike the other two operations, this one takes the time before the coordinates.
        /// </summary>
        [OperationContract]
        Weather.FireHazardClass GetFireHazard (DateTime dateTime, double latitude, double longitude);

        [OperationContract]
        AtmosphereState GetAtmosphereState (double latitude, double longitude, DateTime dateTime, double windSpeed, Cloudiness clouds, bool isSnowCover);

    }

}
