using System;

namespace Cylevo.CS3.Model.Operations {
	/// <summary>
	/// Тип транспортных средств или зданий и сооружений
	/// </summary>
	public class VehicleType : EquipmentType {
		/// <summary>
		/// Скорость
		/// </summary>
		public Double? Speed { get; set; }
	}
}
