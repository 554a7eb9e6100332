/*
 * Holds one evacuation route's transportation operation with its water and land legs, either of
 * which may be null.
 */
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Report.Freshet {
	public class EvacuationRouteInfo {
		public TransportationOperation Operation { get; set; }
		public TransportationOperation WaterPart { get; set; }
		public TransportationOperation LandPart { get; set; }
	}
}
