using System;
using Cylevo.CS3.Service.Web.HeliosHost.Extensions;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks;
using Xunit;
using C = Cylevo.CS3.Model.Common;
using J = Cylevo.CS3.Service.Wcf.Jallavel.Model;

namespace Cylevo.Tests.Meteo
{
    public class TaskWeatherTests
    {
        [Fact]
        public void TaskKeepsItsOwnCompleteWeatherAndGetsDefaultWhenServiceFails()
        {
            var dateTime = new DateTime(2024, 5, 1, 10, 0, 0);
            var own = new J.Weather { DateTime = dateTime, AirTemperature = 15, WindSpeed = 2, AtmosphereState = C.AtmosphereState.Inversion };
            var complete = new AhovRdTask { Weather = own };

            // Состояние атмосферы задано: погода задачи полна, служба погоды не вызывается.
            TaskExecutors.UpdateWeather(complete, 57.636, 39.849, dateTime);
            Assert.Same(own, complete.Weather);

            // Без состояния атмосферы и облачности погода неполна; служба погоды не создаётся
            // (нет базы погоды), и задача получает погоду по умолчанию в своей точке.
            var incomplete = new AhovRdTask { Weather = new J.Weather { DateTime = dateTime, WindSpeed = 7 } };
            TaskExecutors.UpdateWeather(incomplete, 57.636, 39.849, dateTime);
            Assert.Equal(new[] { 20, 1, 30, 760, 57.636, 39.849 },
                new[] { incomplete.Weather.AirTemperature, incomplete.Weather.WindSpeed, incomplete.Weather.WindDirection,
                        incomplete.Weather.AirPressure, incomplete.Weather.Latitude, incomplete.Weather.Longitude });
        }
    }
}
