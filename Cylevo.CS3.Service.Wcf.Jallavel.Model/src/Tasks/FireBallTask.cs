using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// Coordinates and mass are required; radiation intensity and the ball center height may be
	/// left out.
	/// </summary>
	[DataContract]
	public class FireBallTask:Task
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
		/// Плотность теплового излучения
		/// </summary>
		[DataMember]
		public double? ThermalRadiationIntensity { get; set; }

		/// <summary>
		/// Высота центра огненного шара
		/// </summary>
		[DataMember]
		public double? FireBallCenterHeight { get; set; }

		/// <summary>
		/// Результат работы задачи
		/// </summary>
		[DataMember]
		public Results.FireBallResult Result { get; set; }
	}
}
