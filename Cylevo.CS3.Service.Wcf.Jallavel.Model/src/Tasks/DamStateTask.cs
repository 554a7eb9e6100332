using Cylevo.CS3.Model.Flood.DamControl;
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// Like DamControlTask, but it returns the state of each reservoir in place of valve settings.
	/// </summary>
	[DataContract]
	public class DamStateTask : Task
	{
		/// <summary>
		/// Дата на которую считать прогноз
		/// </summary>
		[DataMember]
		public DateTime? PredictionDateTime { get; set; }

		/// <summary>
		/// Уровни начала паводков
		/// </summary>
		[DataMember]
		public DamLevelMeasurement[] PreFloodingLevels { get; set; }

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
		public Results.DamStateResult Result { get; set; }
	}
}
