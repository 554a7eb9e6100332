/*
 * A resource range that also carries an optional period, which is appended in parentheses to its
 * text form.
 */
using System;

namespace Cylevo.CS3.Model.Operations
{
	public class ResourceNorm : ResourceRange
	{
		private string _Units;
		public TimeSpan? Period { get; set; }

		public override string ToString()
		{
			// Rounding to three significant digits happens before the comparison, so 1.234 and
			// 1.2341 both print as the single value 1.23.
			var minimum = NumberHelper.RoundToSignificantDigits(this.Minimum, digits: 3);
			var maximum = NumberHelper.RoundToSignificantDigits(this.Maximum, digits: 3);

			var s = this.Type.Name + ": ";
			if (minimum == maximum)
			{
				s += $"{minimum}";
			}
			else {
				s += $"{minimum} - {maximum}";
			}
			if (!string.IsNullOrEmpty(this.Units)) s += " " + this.Units;
			if (this.Period.HasValue)
			{
				s += $" ({this.Period})";
			}
			return s;
		}

		public override string GetAmountDisplay()
		{
			return this.AmountRange;
		}
	}
}
