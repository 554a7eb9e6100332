/*
 * Compares strings in natural order, so runs of digits are ordered by numeric value and "a9" sorts
 * before "a10"; null sorts before any string.
 */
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

			for (var index = 0; index < x.Length && index < y.Length;)
			{
				var xChar = x[index];
				var yChar = y[index];

				if (char.IsDigit(xChar) && char.IsDigit(yChar))
				{
					var xRunEnd = index;
					while (xRunEnd < x.Length && char.IsDigit(x[xRunEnd])) xRunEnd++;
					var yRunEnd = index;
					while (yRunEnd < y.Length && char.IsDigit(y[yRunEnd])) yRunEnd++;
					// A longer digit run is treated as the larger number, so leading zeros count:
					// "007" sorts after "7".
					if (xRunEnd < yRunEnd)
						return -1;
					if (xRunEnd > yRunEnd)
						return 1;

					// Runs of equal length compare digit by digit, which matches numeric order.
					for (; index < xRunEnd; index++)
					{
						xChar = x[index];
						yChar = y[index];
						if (xChar < yChar) return -1;
						if (xChar > yChar) return 1;
					}
				}
				else
				{
					if (xChar < yChar)
						return -1;
					if (xChar > yChar)
						return 1;
					index++;
				}
			}
			// All compared characters matched, so the shorter string, being a prefix, sorts first.
			return x.Length.CompareTo(y.Length);

		}
	}
}
