/*
 * Describes a reactor destruction prediction at a point and time for a reactor type, with optional
 * early and middle phase dose times. It returns ReactorDestructionResults and asks for cloudiness,
 * snow cover, wind direction and wind speed. The same file declares the DestructionDegree and
 * ReactorType enums.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	[DataContract]
	public class ReactorDestructionTask : Task
	{
        [DataMember(IsRequired = true)]
		public double Latitude { get; set; }

		[DataMember(IsRequired = true)]
		public double Longitude { get; set; }
        
        [DataMember(IsRequired = true)]
		public ReactorType ReactorType { get; set; }
        
        [DataMember(IsRequired = true)]
        public DateTime PredictionDateTime { get; set; }

        /// <summary>
		/// Время выпадения доз на ранней стадии аварии
		/// </summary>
		[DataMember]
		public TimeSpan? EarlyPhaseDoseTime { get; set; }

		/// <summary>
		/// Время выпадения доз на средней стадии аварии
		/// </summary>
		[DataMember]
		public TimeSpan? MiddlePhaseDoseTime { get; set; }

        /// <summary>
        /// Serialized as "Result" by Json.NET and as "Results" by the data contract.
        /// </summary>
        [DataMember]
		[JsonProperty("Result")]
		public Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results.ReactorDestructionResults Results { get; set; }

		public override List<string> RequiredWeatherParameters()
		{
			return new List<string> { "Cloudiness", "SnowCover", "WindDirection", "WindSpeed" };
		}
	}
}

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    /// <summary>
    /// Total has the value 0, so a DestructionDegree left unset reads as total destruction; the
    /// Description texts are display labels.
    /// </summary>
    public enum DestructionDegree
	{
        [Description("Полное разрушение")]
		Total,

        [Description("Сильное разрушение")]
		Strong,

        [Description("Среднее разрушение")]
		Middle,

        [Description("Слабое разрушение")]
		Weak
	}

	/// <summary>
	/// None is 0, so a reactor type left unset reads as unknown.
	/// </summary>
	public enum ReactorType
	{
		[Description("Неизвестен")]
		None,

        [Description("ВВЭР-440")]
		Wwer440,

        [Description("ВВЭР-1000")]
		Wwer1000,

        [Description("РБМК-1000")]
		Rbmk1000
	}
}
