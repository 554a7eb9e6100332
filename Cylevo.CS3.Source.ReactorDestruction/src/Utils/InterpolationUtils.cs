using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Source.ReactorDestruction.Utils
{
	internal static class InterpolationUtils
	{
		/// <summary>
		/// Returns the index i of the bracketing pair array[i] and array[i + 1], for ascending or
		/// descending arrays. Values beyond either end clamp to the first or last pair. The array
		/// needs at least two elements.
		/// </summary>
		public static int Search(double[] array, double value)
		{
			for (int i = 0; i < array.Length - 1; i++)
			{
				//если (искомое меньше первого) XOR (искомое меньше второго) тогда 
				//			(на данной itерации искомое между первым и вторым, итерацию прерываем) конец если
				if ((value < array[i]) ^ (value < array[i + 1]))
					return i;
			}
			//Выход за край: искомое либо равно краю, либо больше		
			var first = array[0];
			var last = array[array.Length - 1];
			if (first < last) //ВОЗРАСТАНИЕ
			{
				if (value <= first)
					return 0;
				else if (value >= last)
					return array.Length - 2;
				else
					throw new InvalidCaseException();
			}
			else if (first >= last) //УБЫВАНИЕ
			{
				if (value >= first)
					return 0;
				else if (value <= last)
					return array.Length - 2;
				else
					throw new InvalidCaseException();
			}
			else
				throw new InvalidCaseException();
		}

		public static double GetClampedLerpFactor(double s, double e, double x)
		{
			// A degenerate segment returns factor 0, so Lerp yields the start value instead of
			// dividing by zero.
			if (e == s)
				return 0;

			var unclampedTFactor = (x - s) / (e - s);

			if (unclampedTFactor < 0)
				return 0;
			else if (unclampedTFactor > 1)
				return 1;
			else
				return unclampedTFactor;
		}

		public static double Lerp(double s, double e, double t)
		{
			return s + (e - s) * t;
		}
	}
}
