namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Процедура, вычисляющая площадь области
	/// </summary>
	public class CalcAreaProcedure : GridProcedure
	{
		/// <summary>
		/// Площадь, вычесленная для растровой зоны
		/// </summary>
		public double SumArea { get; private set; }

		private double _CellArea = 1.0;

		/// <summary>
		/// Конструктор.
		/// </summary>
		public CalcAreaProcedure()
			: base(null)
		{
			this.SumArea = 0.0;
		}

		public void Reset()
		{
			this.SumArea = 0.0;
		}

		public override void Begin(IGrid grid)
		{
			base.Begin(grid);
			// The area of each cell comes from the grid steps, so Begin(grid) must be called
			// before processing.
			_CellArea = grid.StepX * grid.StepY;
		}

		public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			// For example, 3 cells at weight 0.5 with 2x2 steps give 6.
			SumArea += ((endCol - startCol) * weight) * _CellArea;
		}
	}
}
