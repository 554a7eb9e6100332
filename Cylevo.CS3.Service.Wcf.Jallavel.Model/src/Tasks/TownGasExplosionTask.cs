using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    /// <summary>
    /// Building, destruction degree and duration are required; the start time is optional.
    /// </summary>
    [DataContract]
	public class TownGasExplosionTask:Task
	{
		/// <summary>
		/// Здание
		/// </summary>
		[DataMember(IsRequired = true)]
		public Building Building { get; set; }

		/// <summary>
		/// Cтепень разрушения
		/// </summary>
		[DataMember(IsRequired = true)]
		public DestructionDegree DestructionDegree { get; set; }

		/// <summary>
		/// Время начала работ
		/// </summary>
		[DataMember]
		public DateTime? BeginningRescueOperation { get; set; }

		/// <summary>
		/// Продолжительность работ
		/// </summary>
		[DataMember(IsRequired = true)]
		public int DurationRescueOperation { get; set; }

		/// <summary>
		/// Результат работы задачи
		/// </summary>
		[DataMember]
		public Results.TownGasExplosionResult Result { get; set; }

		/// <summary>
		/// Only air temperature is needed.
		/// </summary>
		public override List<string> RequiredWeatherParameters()
		{
			return new List<string> { "AirTemperature" };
		}
    }
}
