/*
 * Totals the population and casualty figures of every building on every street of one locality and
 * returns them as display strings. Each total sums the nullable per-building counts, and any
 * building without a count marks the total as a lower bound. Streets must be set before either
 * total is read.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Report.Common
{
	public class StreetsGroupByPopulatedLocality
	{
		public BuildingsGroupByStreet[] Streets { get; set; }

		public string PopulatedLocality { get; set; }
		public string TotalPopulation
		{
			get
			{
				var p = 0;
				var isExact = true;
				foreach (var street in Streets)
				{
					foreach (var building in street.Buildings)
					{
						if (building.Population != null)
						{
							p += building.Population.Value;
						}
						else
						{
							// A missing count still lets the known values add up, but the result
							// is then only a minimum.
							isExact = false;
						}
					}
				}
				return _FormatNumberOfPeople(p, isExact);
			}
		}
		public string TotalCasualties
		{
			get
			{
				var p = 0;
				var isExact = true;
				foreach (var street in Streets)
				{
					foreach (var building in street.Buildings)
					{
						if (building.Casualties != null)
						{
							p += building.Casualties.Value;
						}
						else
						{
							isExact = false;
						}
					}
				}
				return _FormatNumberOfPeople(p, isExact);
			}
		}

		/// <summary>
		/// Worked cases: 12 exact gives "12", 12 inexact gives "≥12", 0 exact gives "0", 0 inexact
		/// gives null.
		/// </summary>
		private string _FormatNumberOfPeople(int numberOfPeople, bool isExact)
		{
			if (numberOfPeople > 0)
			{
				if (isExact)
				{
					return numberOfPeople.ToString();
				}
				return string.Format("≥{0}", numberOfPeople);
			}
			else if(isExact)
			{
				return "0";
			} else
			{
				return null;
			}
		}
	}
}
