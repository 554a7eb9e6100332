/*
 * Holds a named accommodation point's address, capacity and population, with capacity and
 * population left null when unknown.
 */
using System;
using Cylevo.CS3.Model.Evacuation;

namespace Cylevo.CS3.Report.Freshet {
	[Obsolete("Заменить на EvecuationPoint; свойство Population заменить на NumEvacuee")]
	public class AccommodationPointInfo {
		public string Name { get; set; }		
		public string Address { get; set; }

		/// <summary>
		/// Adress reads and writes Address, so both names share one stored value.
		/// </summary>
		[Obsolete("Исправить на Address")]
		public string Adress {
			get { return this.Address; }
			set { this.Address = value; }
		}

		public int? Capacity { get; set; }
		public int? Population { get; set; }
	}
}
