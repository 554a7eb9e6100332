/*
 * Holds the state of one reservoir: level and volume bounds, optional pre-flooding values, current
 * level, volume and filling, and outflow, with a daily outflow derived from the outflow.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class DamState
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public double MinLevel { get; set; }

		[DataMember]
		public double OptimalLevel { get; set; }

		[DataMember]
		public double MaxLevel { get; set; }

		[DataMember]
		public double? PreFloodingLevel { get; set; }

		[DataMember]
		public double MinVolume { get; set; }

		[DataMember]
		public double MaxVolume { get; set; }

		[DataMember]
		public double OptimalVolume { get; set; }

		[DataMember]
		public double? PreFloodingVolume { get; set; }

		[DataMember]
		public double Outflow { get; set; }

		/// <summary>
		/// Computed as Outflow times 86400 seconds, so an Outflow of 2.5 gives 216000. The empty
		/// private setter lets the serializer handle the member, and any incoming value is dropped.
		/// </summary>
		[DataMember]
		public double DayOutflow
		{
			get { return Outflow * 86400; }
			private set { }
		}

		[DataMember]
		public double Delta { get; set; }

		[DataMember]
		public double CurrentVolume { get; set; }

		[DataMember]
		public double FillingPercentage { get; set; }

		[DataMember]
		public double CurrentLevel { get; set; }
	}
}
