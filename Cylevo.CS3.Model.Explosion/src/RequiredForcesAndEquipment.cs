/*
 * A plain container of integer counts, one per abbreviated property, with no logic of its own.
 */
namespace Cylevo.CS3.Model.Explosion
{
	public class RequiredForcesAndEquipment
	{
		/// <summary>
		/// The empty constructor adds nothing, so every count starts at zero until set.
		/// </summary>
		public RequiredForcesAndEquipment()
		{
		}

		/// <summary>
		/// Setters accept any integer, negative values included, because no property validates its
		/// input.
		/// </summary>
		public int ABSMP { get; set; }
		public int ABSMPV { get; set; }
		public int AE { get; set; }
		public int AC { get; set; }
		public int ASM { get; set; }
		public int ASLNK { get; set; }
		public int nak { get; set; }
		public int Nbuld { get; set; }
		public int Neksk { get; set; }
		public int EO { get; set; }
		public int nkmm { get; set; }
		public int nkomp { get; set; }
		public int npavt { get; set; }
		public int nsvar { get; set; }
		public int SOV { get; set; }
		public int SSVEZ { get; set; }
		public int SSOP { get; set; }
		public int STAVB { get; set; }
		public int Razvf { get; set; }
		public int PSO { get; set; }
		public int MSPF { get; set; }
		public int SPF { get; set; }
		public int INF { get; set; }
		public int npmp { get; set; }
		public int nsmp { get; set; }
		public int Pozhf { get; set; }
		public int SPozhf { get; set; }
		public int Oopf { get; set; }
		public int Atke { get; set; }
		public int ATKVK { get; set; }
		public int ATKG { get; set; }
		public int ATKT { get; set; }
		public int SNLKF { get; set; }
		public int EVF { get; set; }
	}
}
