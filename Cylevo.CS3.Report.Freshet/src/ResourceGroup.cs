/*
 * Pairs a resource category with the norms that share it.
 */
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Report.Freshet {
	public class ResourceGroup {
		public string Category { get; set; }
		public ResourceNorm[] Resources { get; set; }
	}
}
