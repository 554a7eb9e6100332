/*
 * Summarizes debris for TownGasExplosionResult: total volume and area, average height, length and
 * width, each a double that stays zero when absent.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
	[DataContract]
	public class Rubbles
	{
		[DataMember]
		public double TotalRubbleVolume { get; set; }

		[DataMember]
		public double TotalRubbleArea { get; set; }

		[DataMember]
		public double AverageRubbleHeight { get; set; }

		[DataMember]
		public double RubbleLength { get; set; }

		[DataMember]
		public double RubbleWidth { get; set; }
	}
}
