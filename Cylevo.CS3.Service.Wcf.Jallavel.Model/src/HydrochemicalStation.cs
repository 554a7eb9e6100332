/*
 * Pairs a station identifier with its list of pollution measurements; both must be present when
 * the contract is deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class HydrochemicalStation
	{
		[DataMember(IsRequired = true)]
		public string Id { get; set; }

		[DataMember(IsRequired = true)]
		public List<PollutionMeasurement> Measurements { get; set; }
	}
}
