namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, вычисляющая минимум ячеек растра
	/// </summary>
	public class CalcGridMinProcedure : GridProcedure
	{
		/// <summary>
		/// Минимум ячеек растра
		/// </summary>
		public double Min { get; private set; }

		public CalcGridMinProcedure(Grid grid = null)
			: base(grid)
		{
			Min = double.NaN;
		}

		public void Reset()
		{
			Min = double.NaN;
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
			// Min stays NaN until a non-NaN cell is seen. After that, NaN cells fail the < test
			// and are ignored.
			if (double.IsNaN(this.Min))
			{
				int p;
				for (p = startCol; p < endCol; p++)
				{
					double v = this.Grid[row, p];
					if (double.IsNaN(v)) continue;
					this.Min = v;
					break;
				}
				if (p >= endCol)
				{
					return;
				}
			}
			var min = this.Min;

			for (int i = startCol; i < endCol; i++)
			{
				var scalar = this.Grid[row, i];
				if (scalar < min)
				{
					min = scalar;
				}
			}

			this.Min = min;
		}
	}
}
