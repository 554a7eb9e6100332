/*
 * Bundles the data gathered for a freshet report: water gauges, flooded localities, buildings and
 * objects, accommodation points, sirens and warning-zone localities, prerendered map bitmaps,
 * flooding area and request details. It is a plain property holder with no behaviour, and its
 * arrays are null until assigned.
 */
using System;
using System.Drawing;
using Cylevo.CS3.Report.Common;
using Cylevo.CS3.Model.Evacuation;

namespace Cylevo.CS3.Report.Freshet {
	public class FreshetReportInputData {
		/// <summary>
		/// Информация про измерители уровня воды
		/// </summary>
		public WaterGageInfo[] WaterGages { get; set; }
		public PopulatedLocalityInfo[] FloodedLocalities { get; set; }
		public FloodedBuildingInfo[] FloodedBuildings { get; set; }
		public ObjectOfInterestInfo[] FloodedMplObjects { get; set; }
		public ObjectOfInterestInfo[] ObjectsOfInterest { get; set; }
		public EvacuationPoint[] TemporaryAccommodationPoints { get; set; }
		public EvacuationPoint[] LongStayPoints { get; set; }
		/// <summary>
		/// Nullable, so a missing vehicle count stays distinct from zero.
		/// </summary>
		public int? TotalSupplyVehicles { get; set; }
		public Bitmap FreshetZoneMapImage { get; set; }
		public Bitmap WarningZoneMapImage { get; set; }
		public double FloodingArea { get; set; }
		public Guid RequestId { get; set; }
		public string Symbol { get; set; }
		public PopulatedLocalityInfo[] ObjectsInWarningZone { get; set; }
		public SirenInfo[] Sirens { get; set; }
	}
}
