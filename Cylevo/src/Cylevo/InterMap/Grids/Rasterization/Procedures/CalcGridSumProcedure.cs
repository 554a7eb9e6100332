namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, вычисляющая сумму значений всех ячеек растра
	/// </summary>
	public class CalcGridSumProcedure : GridProcedure
	{
		/// <summary>
		/// Сумма значений ячеек
		/// </summary>
		public double Sum { get; private set; }

		public CalcGridSumProcedure(Grid grid = null)
			: base(grid)
		{
		}

		public void Reset()
		{
			Sum = 0.0;
		}

		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			double g = 0.0;
			for (int i = startCol; i < endCol; i++)
			{
				g += this.Grid[row, i];
			}

			// Weighted sum: a cell covered at half weight contributes half its value.
			Sum += g * weight;
		}
	}
}
