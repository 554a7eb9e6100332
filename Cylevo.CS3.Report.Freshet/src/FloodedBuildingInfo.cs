/*
 * Carries a flooded building's address and optional population for the report.
 */
namespace Cylevo.CS3.Report.Freshet {
	public class FloodedBuildingInfo {
		public string Adress { get; set; }
		public int? Population { get; set; }
	}
}
