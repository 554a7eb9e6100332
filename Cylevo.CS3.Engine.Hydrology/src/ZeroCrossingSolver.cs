/*
 * Finds a zero of function between lower and upper by bisection, then refines it with one linear
 * interpolation between the final bracket ends.
 */
using System;

namespace Cylevo.CS3.Engine.Hydrology
{
	internal class ZeroCrossingSolver
	{
		public static readonly ZeroCrossingSolver Instance = new ZeroCrossingSolver();

		public double FindZeroCross(double lower, double upper, double precision, Func<double, double> function)
		{
			var x0 = lower;
			var x1 = upper;
			var y0 = function(lower);
			var y1 = function(upper);

			// sign makes x1 track the side where y*sign is positive; function must change sign
			// across the bracket.
			double sign;
			if (y0 > y1)
				sign = -1;
			else
				sign = 1;

			while (x1 - x0 > precision)
			{
				var x = (x0 + x1) * 0.5;
				var y = function(x);
				if (y * sign > 0)
				{
					x1 = x;
					y1 = y;
				}
				else
				{
					x0 = x;
					y0 = y;
				}
			}

			if(y1 == y0)
				return (x0 + x1) * 0.5;
			else
				return x0 - y0 * (x1 - x0) / (y1 - y0);
		}
	}
}
