namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, вычисляющая среднее арифметическое ненулевых значений растра 
	/// </summary>
	public class CalcGridAvgProcedure : GridProcedure
	{
		/// <summary>
		/// Среднее арифметическое ненулевых значений растра
		/// </summary>
		public double Avg
		{
			get
			{
				// NaN when nothing has been processed, or when all weights were zero.
				if (_SumW == 0.0)
					return double.NaN;
				else
					return _Sum / _SumW;
			}
		}

		/// <summary>
		/// Примечание: результат также доступен в свойстве Avg
		/// </summary>
		private double _Sum = 0.0;
		private double _SumW = 0.0;

		public CalcGridAvgProcedure(Grid grid = null)
			: base(grid)
		{
		}

		public void Reset()
		{
			_Sum = 0.0;
			_SumW = 0.0;
		}

		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			double g = 0.0;
			int n = 0;
			for (int i = startCol; i < endCol; i++)
			{
				var v = this.Grid[row, i];
				if (v != 0)
				{
					g += v;
					n++;
				}
			}

			_Sum += g * weight;
			// The divisor is the total weight of non-zero cells, so the result is a coverage-weighted mean.
			_SumW += n * weight;
		}
	}
}
