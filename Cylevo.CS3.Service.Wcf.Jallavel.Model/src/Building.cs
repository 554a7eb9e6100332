/*
 * Carries one building's position and description across the service contract. Both coordinates
 * must be present on deserialization and the nullable counts may be absent; ObjectType and Id have
 * no DataMember, so the contract leaves them out.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class Building
	{
		[DataMember(IsRequired = true)]
		public double Latitude { get; set; }

		[DataMember(IsRequired = true)]
		public double Longitude { get; set; }

		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public string Material { get; set; }

		[DataMember]
		public int? PorchesNumber { get; set; }

		[DataMember]
		public int? Level { get; set; }

		[DataMember]
		public int? RegisteredResidentsNumber { get; set; }

		[DataMember]
		public string Address { get; set; }

		public string ObjectType { get; set; }
		public string Id { get; set; }
	}
}
