/*
 * Data contract for a siren: an identifier, an address, latitude and longitude, each serialized as
 * a DataMember.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
	[DataContract]
	// ReSharper disable once InconsistentNaming
	public class Siren
	{
		[DataMember]
		public string Id{ get; set; }

		[DataMember]
		public string Address { get; set; }

	    [DataMember]
		public double Latitude { get; set; }

		[DataMember]
		public double Longitude { get; set; }
	}
}
