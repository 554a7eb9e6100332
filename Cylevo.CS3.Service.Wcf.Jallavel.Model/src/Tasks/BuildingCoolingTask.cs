using Cylevo.CS3.Model.BuildingCooling;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// Houses, cooling threshold and accumulation coefficient go in, and BuildingCoolingResult
	/// comes back in Result.
	/// </summary>
	[DataContract]
	public class BuildingCoolingTask : Task
	{
		/// <summary>
		/// Здания
		/// </summary>
		[DataMember]
		public List<FreezeHouse> FreezHouses { get; set; }

		/// <summary>
		/// Минимальная температура охлаждения
		/// </summary>
		[DataMember]
		public double? MinCoolingTemperature { get; set; }

		/// <summary>
		/// Коэффициент накопления
		/// </summary>
		[DataMember]
		public int? AccumulationCoefficient { get; set; }

		/// <summary>
		/// Результат работы задачи
		/// </summary>
		[DataMember]
		public Results.BuildingCoolingResult Result { get; set; }

		/// <summary>
		/// Cooling runs only on air temperature; other weather parameters are not asked for.
		/// </summary>
		public override List<string> RequiredWeatherParameters()
		{
			return new List<string> { "AirTemperature" };
		}
	}
}
