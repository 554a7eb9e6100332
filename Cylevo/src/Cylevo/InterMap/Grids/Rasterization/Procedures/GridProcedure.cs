using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Rasterization;

namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
	/// <summary>
	/// Класс для процедур построения и обработки разбивок
	/// </summary>
	public abstract class GridProcedure : IScanlineGridProcedure
	{
		/// <summary>
		/// Обрабатываемый растр
		/// </summary>
		protected IGrid Grid;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="grid">Обрабатываемый грид</param>
		protected GridProcedure(IGrid grid = null)
		{
			// A null grid is allowed; Begin supplies the grid before any processing.
			this.Grid = grid;
		}

		/// <summary>
		/// Обрабатывает ряд растровой зоны
		/// </summary>
		/// <param name="row">Строка обрабатываемого растра</param>
		/// <param name="startCol">Начало интервала обработки (?)</param>
		/// <param name="endCol">Окончание интервала обработки (?)</param>
		public abstract void ProcessScanLine(int row, int startCol, int endCol, float weight);

		/// <summary>
		/// Начинает обработку грида
		/// </summary>
		/// <param name="grid">Обрабатываемый грид</param>
		public virtual void Begin(IGrid grid)
		{
			this.Grid = grid;
		}

		/// <summary>
		/// Заканчивает обработку грида
		/// </summary>
		public void End()
		{
			// Dropping the grid reference here means any later ProcessScanLine call needs a new
			// Begin.
			this.Grid = null;
		}
	}
}
