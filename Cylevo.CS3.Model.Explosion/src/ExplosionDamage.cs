/*
 * One row of the blast damage table, holding a class number, a coefficient K, an overpressure
 * threshold and a name. Each setter raises a change notification named after its property.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Explosion
{
	public class ExplosionDamage : NotifyPropertyChangedBase
	{
		private int _class;
		private double _k;
		private double _overpressure;
		/// <summary>
		/// Backing field for Name.
		/// </summary>
		private string _zoneName;

		public int Class
		{
			get { return _class; }
			set {
				_class = value;
				OnPropertyChanged("Class");
			}
		}
		public double K
		{
			get { return _k; }
			set {
				_k = value;
				OnPropertyChanged("K");
			}
		}
		public double Overpressure
		{
			get { return _overpressure; }
			set {
				_overpressure = value;
				OnPropertyChanged("Overpressure");
			}
		}
		public string Name
		{
			get { return _zoneName; }
			set {
				_zoneName = value;
				OnPropertyChanged("Name");
			}
		}
	}
}
