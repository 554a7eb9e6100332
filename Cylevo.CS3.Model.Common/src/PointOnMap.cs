namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Точка на карте.
	/// </summary>
	public class PointOnMap
	{
		/// <summary>
		/// Получает или устанавливает географическую широту (Y).
		/// </summary>
		/// <value>Географическая широта</value>
		public double Latitude { get; set; }

		/// <summary>
		/// Получает или устанавливает географическую долготу (X).
		/// </summary>
		/// <value>Географическая долгота</value>
		public double Longitude { get; set; }

		/// <summary>
		/// Код системы координат в которой определены значения Y и X.
		/// </summary>
		/// <value>Код системы координат</value>
		public int CoordSystemCode { get; set; }
	}
}
