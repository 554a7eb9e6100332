/*
 * One timed concentration reading for a named agent. Name and concentration are required, and a
 * missing DateTime stays at its default value.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class PollutionMeasurement
	{
		[DataMember]
		public DateTime DateTime { get; set; }

		[DataMember(IsRequired = true)]
		public string AgentName { get; set; }

		[DataMember(IsRequired = true)]
		public double Concentration { get; set; }
	}
}
