using System;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип транспортного средства
	/// </summary>
	public class TransportType : VehicleType
	{
		/// <summary>
		/// Грузоподъемность
		/// </summary>
		public Double? Capacity { get; set; }

		/// <summary>
		/// Единицы измерения грузоподъемности
		/// </summary>
		public String CapacityUnits { get; set; }

		/// <summary>
		/// Время посадки-высадки
		/// </summary>
		public Int32? BoardingTime { get; set; }
	}
}
