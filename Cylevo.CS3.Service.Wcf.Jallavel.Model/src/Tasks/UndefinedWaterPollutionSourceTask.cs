/*
 * Sends the hydrochemical stations and their measurements, which must be present, and receives a
 * list of result elements. It asks for the WaterTemperature and IsFreezingOver weather parameters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	[DataContract]
	public class UndefinedWaterPollutionSourceTask:Task
	{

		/// <summary>
		/// Гидрохимические станции
		/// </summary>
		[DataMember(IsRequired = true)]
		public List<HydrochemicalStation> HydrochemicalStations { get; set; }

		/// <summary>
		/// Результат работы задачи
		/// </summary>
		[DataMember]
		public List<Results.UndefinedWaterPollutionSourceTaskResultElement> Result { get; set; }

		public override List<string> RequiredWeatherParameters()
		{
			return new List<string> { "WaterTemperature", "IsFreezingOver" };
		}

	}
}
