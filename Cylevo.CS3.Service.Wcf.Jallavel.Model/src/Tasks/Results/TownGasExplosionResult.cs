/*
 * Adds the rubble volume, area, height and size figures to Results.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class TownGasExplosionResult : Results
	{
		[DataMember]
		public Rubbles RubblesData { get; set; }
	}
}
