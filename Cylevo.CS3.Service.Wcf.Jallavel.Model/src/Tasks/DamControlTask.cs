using Cylevo.CS3.Model.Flood.DamControl;
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// Valve positions and reservoir levels are required; the prediction date and the expected
	/// freshet are optional.
	/// </summary>
	[DataContract]
	public class DamControlTask : Task
	{
		/// <summary>
		/// Дата на которую считать прогноз
		/// </summary>
		[DataMember]
		public DateTime? PredictionDateTime { get; set; }

		/// <summary>
		/// Объем ожидаемого паводка м2
		/// </summary>
		[DataMember]
		public double? ExpectedFreshetVolume { get; set; }

		/// <summary>
		/// Дата пика ожидаемого паводка
		/// </summary>
		[DataMember]
		public DateTime? ExpectedFreshetPeakDateTime { get; set; }

		/// <summary>
		/// Положения задвижек
		/// </summary>
		[DataMember(IsRequired = true)]
		public ValveRecord[] ValveRecords { get; set; }

		/// <summary>
		/// Уровни водохранилищ
		/// </summary>
		[DataMember(IsRequired = true)]
		public DamLevelMeasurement[] DamLevelMeasurements { get; set; }

		/// <summary>
		/// Результат работы задачи
		/// </summary>
		[DataMember]
		public Results.DamControlResult Result { get; set; }
	}
}
