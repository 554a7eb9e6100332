/*
 * Returns the valve positions to set. TimeSeries and Series have no DataMember, so the data
 * contract serializer leaves them out.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class DamControlResult : Results
	{
		[DataMember]
		public ValveRecord[] ValvePositionsToSet { get; set; }

		public TimeSeries TimeSeries { get; set; }

		public NumericSeries[] Series { get; set; }
	}
}
