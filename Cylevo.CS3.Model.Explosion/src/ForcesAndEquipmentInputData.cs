/*
 * Groups the inputs for a forces-and-equipment estimate: rubble totals, explosion task data,
 * duration, injured count, and an optional start time and air temperature.
 */
using System;

namespace Cylevo.CS3.Model.Explosion
{
	public class ForcesAndEquipmentInputData
	{
		public ForcesAndEquipmentInputData()
		{
		}
		public Rubbles RubblesData { get; set; }
		public ExplosionInputData ExplosionTaskInputData { get; set; }
		public int Duration { get; set; }
		public int InjuredPopulation { get; set; }
		public DateTime? Beginning { get; set; }
		public double? AirTemperature { get; set; }
	}
}
