namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Тип подстилающей (в данном случае, снежной) поверхности.
	/// </summary>
	public class SurfaceType
	{
		/// <summary>
		/// Название типа подстилающей поверхности.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Описание типа подстилающей поверхности.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Коэффициент шероховатости, от 0 до 1. Чем больше это число, тем шероховатее поверхность.
		/// </summary>
		public double RoughnessFactor { get; set; }
	}
}
