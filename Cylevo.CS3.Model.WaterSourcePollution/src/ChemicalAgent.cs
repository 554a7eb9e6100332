/*
 * Holds the properties of a named chemical agent as plain values. Each setter stores its value and
 * then calls OnPropertyChanged with the property's name. Six of the factors are nullable, so they
 * can be left unset.
 */
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.WaterSourcePollution
{
	public class ChemicalAgent : NamedElement
	{
		#region Properties

		private double _density;
		/// <summary>
		/// The setter raises the notification even when the new value equals the old one, since it
		/// makes no equality check.
		/// </summary>
		public double Density { get { return _density; }
		set { _density = value; OnPropertyChanged("Density"); } }

		private double _maximumPermissibleConcentration;
		public double MaximumPermissibleConcentration { get { return _maximumPermissibleConcentration; }
		set { _maximumPermissibleConcentration = value; OnPropertyChanged("MaximumPermissibleConcentration"); } }

		private double _boilingTemperature;
		public double BoilingTemperature { get { return _boilingTemperature; }
		set { _boilingTemperature = value; OnPropertyChanged("BoilingTemperature"); } }

		/// <summary>
		/// These three self-purification factors and the evaporation factors below are nullable, so
		/// a missing value stays null rather than zero; callers must check HasValue before using
		/// them.
		/// </summary>
		private double? _selfPurificationRateFactor15;
		public double? SelfPurificationRateFactor15 { get { return _selfPurificationRateFactor15; }
		set { _selfPurificationRateFactor15 = value; OnPropertyChanged("SelfPurificationRateFactor15"); } }

		private double? _selfPurificationRateFactor1015;
		/// <summary>
		/// The notification string must match the property name, SelfPurificationRateFactor10_15,
		/// not the field name, so that listeners keyed on the property see the change.
		/// </summary>
		public double? SelfPurificationRateFactor10_15 { get { return _selfPurificationRateFactor1015; }
		set { _selfPurificationRateFactor1015 = value; OnPropertyChanged("SelfPurificationRateFactor10_15"); } }

		private double? _selfPurificationRateFactor10;
		public double? SelfPurificationRateFactor10 { get { return _selfPurificationRateFactor10; }
		set { _selfPurificationRateFactor10 = value; OnPropertyChanged("SelfPurificationRateFactor10"); } }

		private double? _evaporationFactor0;
		public double? EvaporationFactor0 { get { return _evaporationFactor0; }
		set { _evaporationFactor0 = value; OnPropertyChanged("EvaporationFactor0"); } }

		private double? _evaporationFactor10;
		public double? EvaporationFactor10 { get { return _evaporationFactor10; }
		set { _evaporationFactor10 = value; OnPropertyChanged("EvaporationFactor10"); } }

		private double? _evaporationFactor20;
		public double? EvaporationFactor20 { get { return _evaporationFactor20; }
		set { _evaporationFactor20 = value; OnPropertyChanged("EvaporationFactor20"); } }

		private bool _isConservative;
		public bool IsConservative { get { return _isConservative; }
		set { _isConservative = value; OnPropertyChanged("IsConservative"); } }

		#endregion Properties
	}
}
