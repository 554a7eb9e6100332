/*
 * One result entry for UndefinedWaterPollutionSourceTask, extending WaterPollutionResult with a
 * pollution source, a measurement point id and the time pollution started.
 */
using Cylevo.CS3.Model.WaterSourcePollution;
using Cylevo.CS3.Service.Wcf.Jallavel.Model;
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class UndefinedWaterPollutionSourceTaskResultElement : WaterPollutionResult
	{
		/// <summary>
		/// The contract reads and writes through this property, so the private field behind it is
		/// not a member of the contract.
		/// </summary>
		[DataMember]
		public PollutionSource Source
		{
			get => _pollutionSource; set
			{
				_pollutionSource = value;
			}
		}

		/// <summary>
		/// Идентификатор точки измерения
		/// </summary>
		[DataMember]
		public string PollutionMeasurementPointId { get; set; }

		/// <summary>
		/// Время начала загрязнения
		/// </summary>
		[DataMember]
		public DateTime StartPollutionDateTime { get; set; }

		private PollutionSource _pollutionSource;
	}
}
