/*
 * Weather source queried by coordinates, numeric id or name, each with an optional time. It also
 * gives a daily forecast for coordinates and a station list.
 */
using System;

namespace Cylevo.CS3.Model.Common
{
    public interface IWeatherProvider
    {
        Weather GetWeather(double latitude, double longitude, DateTime? dateTime);
        Weather GetWeather(int id, DateTime? dateTime);
        Weather GetWeather(string name, DateTime? dateTime);
        Weather[] DailyForecast(double latitude, double longitude);
        WeatherStation[] Stations { get; }
    }
}
