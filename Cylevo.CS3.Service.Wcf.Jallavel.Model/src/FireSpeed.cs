/*
 * Records, for one moment, the fire type, weather hazard class, forest type and wind speed, with
 * the speeds of the fire's front, flanks and rear; ForestFireResults collects these.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class FireSpeed
	{
		[DataMember]
		public DateTime DateTime { get; set; }

		[DataMember]
		public ForestFireType ForestFireType { get; set; }

		[DataMember]
		public WeatherFireHazardClass WeatherFireHazardClass { get; set; }

		[DataMember]
		public ForestType ForestType { get; set; }

		[DataMember]
		public double WindSpeed { get; set; }

		[DataMember]
		public double FrontSpeed { get; set; }

		[DataMember]
		public double FlankSpeed { get; set; }

		[DataMember]
		public double RearSpeed { get; set; }
	}
}
