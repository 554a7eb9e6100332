/*
 * Rounds doubles and floats to a number of significant digits, three by default. The float and
 * nullable overloads all pass through the double version, and nulls are returned unchanged.
 */
using System;

namespace Cylevo.CS3.Model.Operations
{
	public static class NumberHelper
	{
		public static double RoundToSignificantDigits(this double number, int digits = 3)
		{
			if (digits < 1)
			{
				throw new ArgumentOutOfRangeException("digits");
			}
			if (number == 0.0)
			{
				return 0.0;
			}
			// NaN and both infinities fail this test and are returned unchanged.
			if (number > Double.NegativeInfinity && number < Double.PositiveInfinity)
			{
				// Counts the digits left of the point. For example, 0.012345 gives floor(-1.91)+1
				// = -1, so magnitude is 0.1 and 0.12345 rounds to 0.123, giving 0.0123.
				var integerDigits = Math.Floor(Math.Log10(Math.Abs(number))) + 1.0;
				// Numbers with more integer digits than requested are only rounded to a whole
				// number, e.g. 1234.7 becomes 1235.
				if (integerDigits > digits)
				{
					return Math.Round(number);
				}
				var magnitude = Math.Pow(10.0, integerDigits);
				return magnitude * Math.Round(number / magnitude, digits);
			}
			return number;
		}

		public static float RoundToSignificantDigits(this float number, int digits = 3)
		{
			return (float)RoundToSignificantDigits((double)number, digits);
		}

		public static double? RoundToSignificantDigits(this double? number, int digits = 3)
		{
			if (number != null)
				return number.Value.RoundToSignificantDigits(digits);
			return number;
		}
		public static float? RoundToSignificantDigits(this float? number, int digits = 3)
		{
			if (number != null)
				return number.Value.RoundToSignificantDigits(digits);
			return number;
		}
	}
}
