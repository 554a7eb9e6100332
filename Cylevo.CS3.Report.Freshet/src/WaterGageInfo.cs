/*
 * Records one water gauge's latitude, longitude and measured water level.
 */
namespace Cylevo.CS3.Report.Freshet {
	public class WaterGageInfo {
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double WaterLevel { get; set; }
	}
}
