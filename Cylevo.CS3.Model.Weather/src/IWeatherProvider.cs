using Cylevo.CS3.Model.Common;
using System;

using C = Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Weather
{
	/// <summary>
	/// Implemented in a plug-in assembly; instances are created once per assembly name and then
	/// shared.
	/// </summary>
	public interface IWeatherProvider
	{
		/// <summary>Инициализация провайдера параметрами</summary>
		void Init(string settings);

		/// <summary>Задает фильтр по полигону и СК для выборки</summary>
		/// <param name="wkt">Полигон в WKT</param>
		/// <param name="defaultCS">Текущая СК полигона</param>
		void SetFilter(string wkt, int defaultCS);

		/// <summary>Задает фильтр по контрольным пунктам для выборки</summary>
		/// <param name="points">Метеостанции</param>
		void SetFilter(C.GeoPoint[] points);

		/// <summary>Получить расширенную информацию о текущей и прогнозируемой погоде</summary>
		/// <param name="name">Наименование метеостанции</param>
		/// <remarks>
		/// Координаты указаны в СК EPSG: 4326 (WGS84)
		/// </remarks>
		MeteoData GetMeteoData(string name, double latitude, double longitude);

		/// <summary>Получить информацию о текущей погоде</summary>
		/// <param name="latitude">Широта</param>
		/// <param name="longitude">Долгота</param>
		/// <remarks>
		/// Координаты указаны в СК EPSG: 4326 (WGS84)
		/// </remarks>
		C.Weather GetWeather(double latitude, double longitude);

		/// <summary>Получить прогноз погоды</summary>
		/// <param name="latitude">Широта</param>
		/// <param name="longitude">Долгота</param>
		/// <param name="dateTime">Дата и время, для которых требуеся прогноз погоды (время по Гринвичу)</param>
		/// <remarks>
		/// Координаты указаны в СК EPSG: 4326 (WGS84)
		/// </remarks>
		C.Weather GetForecast(double latitude, double longitude, DateTime dateTime);

		/// <summary>Получить прогноз погоды на сутки</summary>
		/// <param name="latitude">Широта</param>
		/// <param name="longitude">Долгота</param>
		/// <param name="baseUtcOffset">Смещение времени относительно UTC</param>
		/// <remarks>
		/// Координаты указаны в СК EPSG: 4326 (WGS84)
		/// </remarks>
		C.Weather[] DailyForecast(double latitude, double longitude, TimeSpan baseUtcOffset);

		/// <summary>Получить список контрольных пунктов</summary>
		ControlPoint[] ControlPoints { get; }
	}
}
