using System.Collections.Generic;

namespace Cylevo.CS3.Report.Common
{
	public class StringWithNumbersComparer : IComparer<string>
	{
		public static StringWithNumbersComparer Default { get; } = new StringWithNumbersComparer();
		public int Compare(string x, string y)
		{
			if (x == null)
			{
				if (y == null)
				{
					return 0;
				}
				return -1;
			}
			if (y == null)
			{
				return 1;
			}

			// Digit runs compare by length first, so "9" sorts before "10"; equal-length runs then
			// compare digit by digit.
			for (var index = 0; index < x.Length && index < y.Length;)
			{
				var temp = x[index];
				var temp1 = y[index];

				if (char.IsDigit(temp) && char.IsDigit(temp1))
				{
					var temp2 = index;
					while (temp2 < x.Length && char.IsDigit(x[temp2])) temp2++;
					var temp3 = index;
					while (temp3 < y.Length && char.IsDigit(y[temp3])) temp3++;
					// Run ends are absolute indices, valid only because both runs start at the
					// same index.
					if (temp2 < temp3)
						return -1;
					if (temp2 > temp3)
						return 1;

					for (; index < temp2; index++)
					{
						temp = x[index];
						temp1 = y[index];
						if (temp < temp1) return -1;
						if (temp > temp1) return 1;
					}
				}
				else
				{
					if (temp < temp1)
						return -1;
					if (temp > temp1)
						return 1;
					index++;
				}
			}
			// When one string is a prefix of the other, the shorter sorts first.
			return x.Length.CompareTo(y.Length);

		}
	}
}
