/*
 * Supplies a fixed four-step scale that links overpressure thresholds to degrees of building
 * destruction. Fill appends the steps to the inherited List in descending overpressure order, from
 * Complete at 50000 down to Slight at 10000.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.Explosion
{
	public class BuildingDamageScale : XmlProvider<BuildingDamageScaleItem>
	{
		protected override void Fill()
		{
			// Each step's name matches its destruction degree, and nothing lower than Slight is
			// listed.
			List.Add(new BuildingDamageScaleItem
			{
				Overpressure = 50000,
				Name = "Полное разрушение зданий",
				DestructionDegree = BuildingDestructionDegree.Complete
			});
			List.Add(new BuildingDamageScaleItem
			{
				Overpressure = 30000,
				Name = "Сильные разрушения зданий",
				DestructionDegree = BuildingDestructionDegree.Extensive
			});
			List.Add(new BuildingDamageScaleItem
			{
				Overpressure = 20000,
				Name = "Средние разрушения зданий",
				DestructionDegree = BuildingDestructionDegree.Moderate
			});
			List.Add(new BuildingDamageScaleItem
			{
				Overpressure = 10000,
				Name = "Слабые разрушения зданий",
				DestructionDegree = BuildingDestructionDegree.Slight
			});
		}
	}

	/// <summary>
	/// One step of the scale: a threshold, its display name and the destruction degree it stands
	/// for.
	/// </summary>
	public class BuildingDamageScaleItem
	{
		public string Name { get; set; }
		public BuildingDestructionDegree DestructionDegree { get; set; }
		public double Overpressure { get; set; }
	}
}
