namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, увеличивающая значения ячеек на фиксированное значение
	/// </summary>
	public class GridAddProcedure : GridProcedure
	{
		private double _Value;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="grid">Обрабатываемый грид</param>
		/// <param name="value">Помещаемое в ячейки значение</param>
		public GridAddProcedure(IGrid grid, double value)
			: base(grid)
		{
			_Value = value;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="value">Помещаемое в ячейки значение</param>
		public GridAddProcedure(double value)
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
		/// <param name="weight">Вес ячеек</param>
		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			for (int i = startCol; i < endCol; i++)
			{
				// The value added to each cell is scaled by its coverage weight.
				this.Grid[row, i] += _Value * weight;
			}
		}
	}
}
