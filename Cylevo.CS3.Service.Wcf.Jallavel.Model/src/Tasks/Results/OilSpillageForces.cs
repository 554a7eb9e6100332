/*
 * Oil spillage forces, with counts as ints and lengths, times and skimmer performance as doubles.
 * The class stores these values without computing or checking anything.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    public class OilSpillageForces : Forces
    {

		public int AllForceQuantity { get; set; }
		public int BulldozerQuantity { get; set; }
		public int ExcavatorQuantity { get; set; }
		public double OilBoomLength { get; set; }
		public double OperationTime { get; set; }
		public double PerformanceOilSkimmer { get; set; }
		public int PersonellQuantityForCollectSpilledOil { get; set; }
		public int PersonellQuantityForDeliveryEquipment { get; set; }
		public int PersonellQuantityForLocalizationSpill { get; set; }
		public double ShoreProtectionLength { get; set; }
		public int TotalOilSkimmerQuantity { get; set; }
		/// <summary>
		/// This total is stored apart from PerformanceOilSkimmer and TotalOilSkimmerQuantity, and
		/// nothing here keeps the three consistent.
		/// </summary>
		public double TotalPerformanceOilSkimmer { get; set; }
    }
}
