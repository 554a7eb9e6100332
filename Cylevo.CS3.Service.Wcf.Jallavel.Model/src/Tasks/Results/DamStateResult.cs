/*
 * Returns an array of dam states with summed outflow figures; unlike most result types here, it
 * does not derive from Results.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class DamStateResult
	{
		[DataMember]
		public DamState[] DamStates { get; set; }

		[DataMember]
		public double SumOutflow { get; set; }

		[DataMember]
		public double SumDayOutflow { get; set; }
	}
}
