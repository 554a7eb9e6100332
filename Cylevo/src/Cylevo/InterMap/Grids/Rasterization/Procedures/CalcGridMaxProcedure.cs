/*
 * Tracks the largest grid value over all cells passed to ProcessScanLine, ignoring the weight; Max
 * stays NaN until a non-NaN cell is seen, and Reset sets it back to NaN.
 */
namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, вычисляющая максмум ячеек растра
	/// </summary>
	public class CalcGridMaxProcedure : GridProcedure
	{
		/// <summary>
		/// Максимум ячеек растра
		/// </summary>
		public double Max { get; private set; }

		public CalcGridMaxProcedure(Grid grid = null)
			: base(grid)
		{
			Max = double.NaN;
		}

		public void Reset()
		{
			Max = double.NaN;
		}

		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			// Значения NaN пропускаются

			// NaN != NaN
			if (double.IsNaN(this.Max))
			{
				int p;
				for (p = startCol; p < endCol; p++)
				{
					double v = this.Grid[row, p];
					if (double.IsNaN(v)) continue;
					this.Max = v;
					break;
				}
				if (p >= endCol)
				{
					return;
				}
			}
			// Once Max is a number, comparing it with a NaN cell is false, so NaN cells never
			// replace it.
			double max = this.Max;
			for (int i = startCol; i < endCol; i++)
			{
				double scalar = this.Grid[row, i];
				if (scalar > max)
				{
					max = scalar;
				}
			}

			this.Max = max;
		}
	}
}
