namespace Cylevo.CS3.Model.Hydrology
{
	/// <summary>
	/// Единицы, в которых выражен угол наклона поверхности.
	/// </summary>
	public enum SlopeUnits
	{
		/// <summary>
		/// The units a slope value can be expressed in.
		/// </summary>
		Tangent,
		Percent,
		Permille,
		Degrees,
		Radians,
		Fraction = Tangent, Promille = Permille, IntegerPerMill = Permille, Degree = Degrees, Radian = Radians
	}
}
