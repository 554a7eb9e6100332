using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// Its result is the base Results type, with no fields of its own.
	/// </summary>
	[DataContract]
	public class FireFlashTask : Task
	{
		/// <summary>
		/// Широта
		/// </summary>
		[DataMember(IsRequired = true)]
		public double Latitude { get; set; }

		/// <summary>
		/// Долгота
		/// </summary>
		[DataMember(IsRequired = true)]
		public double Longitude { get; set; }

		/// <summary>
		/// Масса
		/// </summary>
		[DataMember(IsRequired = true)]
		public double Mass { get; set; }

		/// <summary>
		/// Наименование топлива
		/// </summary>
		[DataMember(IsRequired = true)]
		public string FuelName { get; set; }

		/// <summary>
		/// Результат
		/// </summary>
		[DataMember]
		public Results.Results Result { get; set; }
	}
}
