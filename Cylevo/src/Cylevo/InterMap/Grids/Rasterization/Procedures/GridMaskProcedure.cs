namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, умножающая значения ячеек на веса растеризации
	/// </summary>
	public class GridMaskProcedure : GridProcedure
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="grid">Обрабатываемый грид</param>
		public GridMaskProcedure(IGrid grid = null)
			: base(grid)
		{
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
				// A cell outside the primitive is not visited, so it keeps its value.
				this.Grid[row, i] *= weight;
			}
		}
	}
}
