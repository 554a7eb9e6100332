namespace Cylevo.CS3.Model.Common
{
	/// <summary>
    /// Классы устойчивости атмосферы по Паскуиллу
	/// </summary>
	public enum PasquillAtmosphereStabilityClass
	{
		/// <summary>
		/// A is the most unstable class and F the most stable, numbered 0 to 5 in order.
		/// </summary>
		A,
		B,
		C,
		D,
		E,
		F
	}
}
