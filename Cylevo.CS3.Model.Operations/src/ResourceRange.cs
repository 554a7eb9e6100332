/*
 * A resource with minimum and maximum amounts whose units, category and name fall back to its
 * Type. AmountRange gives the raw values, while ToString gives rounded ones.
 */
using System;

namespace Cylevo.CS3.Model.Operations
{
	public class ResourceRange : Resource
	{
		private string _Units;

		public double Minimum { get; set; }
		public double Maximum { get; set; }

		public string Units
		{
			get
			{
				// Explicit units take priority; otherwise the Type's units are used, or null when
				// no Type is set.
				return this._Units ?? this.Type?.Units;
			}
			set
			{
				this._Units = value;
			}
		}

		public string Category
		{
			get
			{
				return this.Type?.Category;
			}
		}

		public string Name
		{
			get
			{
				return this.Type?.Name;
			}
		}

		public string AmountRange
		{
			get
			{
				if (this.Minimum == this.Maximum)
				{
					return $"{this.Minimum}";
				}
				return $"{this.Minimum} - {this.Maximum}";
			}
		}

		public ResourceRange() { }

		/// <summary>
		/// A single amount sets both bounds, so the displays show one value.
		/// </summary>
		public ResourceRange(string resourceTypeName, string units, double amount)
			: this(resourceTypeName, units, amount, amount)
		{ }
		public ResourceRange(string resourceTypeName, string units, double minimum, double maximum)
		{
			// Units passed here are stored on the new Type, leaving the explicit override unset.
			this.Type = new ResourceType() { Name = resourceTypeName, Units = units };
			this.Minimum = minimum;
			this.Maximum = maximum;
		}

		public override string ToString()
		{
			var minimum = NumberHelper.RoundToSignificantDigits(this.Minimum);
			var maximum = NumberHelper.RoundToSignificantDigits(this.Maximum);

			// Type must be set here, unlike in the null-safe property getters.
			var s = this.Type.Name + ": ";
			if (minimum == maximum)
			{
				s += $"{minimum}";
			}
			else {
				s += $"{minimum} - {maximum}";
			}
			if (!string.IsNullOrEmpty(this.Units)) s += " " + this.Units;
			return s;
		}

		public override string GetAmountDisplay()
		{
			return this.AmountRange;
		}
	}
}
