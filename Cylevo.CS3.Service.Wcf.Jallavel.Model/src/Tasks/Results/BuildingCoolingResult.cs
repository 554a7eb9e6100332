using Cylevo.CS3.Model.BuildingCooling;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	/// <summary>
	/// Carries the liquidation deadline, the cooling zone of each building and the field
	/// distribution.
	/// </summary>
	[DataContract]
	public class BuildingCoolingResult : Results
	{
		/// <summary>
		/// Предельное время ликвидации
		/// </summary>
		[DataMember]
		public DateTime LimitLiquidationTime { get; set; }

		/// <summary>
		/// Зоны охлаждения
		/// </summary>
		[DataMember]
		public List<FreezeHouse> Buildings { get; set; }

		/// <summary>
		/// Распределение полей
		/// </summary>
		[DataMember]
		public List<PVRDistribution> PVRDistribution { get; set; }
	}
}
