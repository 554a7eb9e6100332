using System;

namespace Cylevo.CS3.Source.ReactorDestruction.Utils
{
	internal class ZeroCrossingSolver
	{
		/// <summary>
		/// Нахождение корня на отрезке lower ~ upper с точностью precision через дихотомию
		/// </summary>
		public double FindZeroCross(double lower, double upper, double precision, Func<double, double> function)
		{
			var currLower = lower;
			var currUpper = upper;
			var lowerValue = function(lower);
			var upperValue = function(upper);
			double dir;
			if (lowerValue > upperValue)
				dir = -1;
			else
				dir = +1;
			while (currUpper - currLower > precision)
			{
				var split = (currLower + currUpper) / 2;
				var splitValue = function(split);
				if (splitValue * dir > 0)
				{
					currUpper = split;
					upperValue = splitValue;
				}
				else
				{
					currLower = split;
					lowerValue = splitValue;
				}
			}
			// Equal end values would make the secant step divide by zero, so the midpoint is
			// returned instead.
			if (upperValue == lowerValue)
			{
				//эти значения равны - уравнение не имеет смысла
				//(этого не должно случиться в принципе)
				//вернем что-нибудь не вызывающее исключения
				return (currLower + currUpper) / 2;

			}
			return currLower - lowerValue * (currUpper - currLower) / (upperValue - lowerValue);
		}
	}
}
