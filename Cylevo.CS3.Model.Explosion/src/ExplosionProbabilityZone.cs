/*
 * An explosion zone that also carries a value, which its text form prints as a whole-number
 * percentage.
 */
using System;

namespace Cylevo.CS3.Model.Explosion
{
	[Serializable]
	public class ExplosionProbabilityZone : ExplosionZone
	{
		private double _value;

		public double Value
		{
			get { return _value; }
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		public override string ToString()
		{
			if (!String.IsNullOrEmpty(Comments))
				return Comments;
			if (IsEmpty)
			{
				return String.Format("{{{0}; Empty}}", Title);
			}
			// Value, argument 4, prints right after Title: Value 35 and Overpressure 28000 give
			// "35%" and "dP=28 kPa".
			return String.Format("{{{0}; {4:0}%; R = {1:0.00} m; dP={2:0} kPa; I={3:0} Pa*sec}}", Title, Radius, Overpressure / 1000, WaveImpulse, Value);
		}
	}
}
