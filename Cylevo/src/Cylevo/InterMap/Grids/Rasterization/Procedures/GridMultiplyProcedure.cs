namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, умножающая значения ячеек на фиксированный коэффициент
	/// </summary>
	public class GridMultiplyProcedure : GridProcedure
	{
		private double _Value;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="grid">Грид</param>
		/// <param name="value">Коэффициент</param>
		public GridMultiplyProcedure(IGrid grid, double value)
			: base(grid)
		{
			_Value = value;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="value">Коэффициент</param>
		public GridMultiplyProcedure(double value)
			: base(null)
		{
			_Value = value;
		}

		/// <summary>
		/// Обрабатывает ряд растровой зоны
		/// </summary>
		/// <param name="row">Строка обрабатываемого растра</param>
		/// <param name="startCol">Начало интервала обработки (?)</param>
		/// <param name="endCol">Окончание интервала обработки (?)</param>
		/// <param name="weight">Коэффициент, на который умножается умножаемое значение (?)</param>
		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			for (int i = startCol; i < endCol; i++)
			{
				// Blends between unchanged and multiplied: weight 1 multiplies by _Value, weight 0
				// leaves the cell as it is, and weight 0.5 with _Value 3 multiplies by 2.
				this.Grid[row, i] *= (_Value * weight + 1.0 - weight);
			}
		}
	}
}
