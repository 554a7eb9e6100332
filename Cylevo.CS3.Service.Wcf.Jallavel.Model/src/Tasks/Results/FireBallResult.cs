/*
 * Extends Results with two double members for FireBallTask; both stay zero when missing.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class FireBallResult : Results
	{
		[DataMember]
		public double D { get; set; }

		[DataMember]
		public double TimeLife { get; set; }
	}
}
