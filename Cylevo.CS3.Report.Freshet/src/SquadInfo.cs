/*
 * Describes a squad type with its count and exposes the squad's combined forces and equipment.
 */
using Cylevo.CS3.Model.Operations;
using System.Collections.Generic;

namespace Cylevo.CS3.Report.Freshet {
	public class SquadInfo {
		public SquadType Type { get; set; }
		public double? Amount { get; set; }
		/// <summary>
		/// Lazily yields the type's forces first, then its equipment, and skips either list when it
		/// is null. Type itself must be set.
		/// </summary>
		public IEnumerable<ResourceAmount> ForcesAndEquipment {
			get {
				if(Type.Forces != null)
					foreach(ResourceAmount resources in Type.Forces)
						yield return resources;
				if(Type.Equipment != null)
					foreach(ResourceAmount resources in Type.Equipment)
						yield return resources;
			}
		}
	}
}
