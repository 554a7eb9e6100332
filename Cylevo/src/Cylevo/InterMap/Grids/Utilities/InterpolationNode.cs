namespace Cylevo.InterMap.Grids.Utilities
{
	/// <summary>
	/// Структура , хранящее координаты и значение для дальнейшей интерполяции
	/// </summary>
	public struct InterpolationNode
	{
		/// <summary>
		/// Координата Х.
		/// </summary>
		public float X;
		/// <summary>
		/// Координата У.
		/// </summary>
		public float Y;
		/// <summary>
		/// Значение, отвечающее координатам У,Х.
		/// </summary>
		public float Value;
		/// <summary>
		/// Вес
		/// </summary>
		public float Weight;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="x">Координата Х</param>
		/// <param name="y">Координата У</param>
		/// <param name="value">Значение</param>
		public InterpolationNode(float x, float y, float value)
		{
			this.X = x;
			this.Y = y;
			this.Value = value;
			// A node created without a weight gets weight 1.
			this.Weight = 1f;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="x">Координата Х</param>
		/// <param name="y">Координата У</param>
		/// <param name="value">Значение</param>
		/// <param name="weight">Вес</param>
		public InterpolationNode(float x, float y, float value, float weight)
		{
			this.X = x;
			this.Y = y;
			this.Value = value;
			this.Weight = weight;
		}
	}
}
