namespace Cylevo.InterMap.Grids.Rasterization.Procedures
{
    /// <summary>
	/// Процедура, присваивающее ячейкам значения, вычисленного по методу Set - независимо от того, какие значения были установлены в данных ячейках ранее
    /// </summary>
    public class GridSetProcedure : GridProcedure
    {
        private double _Value;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="grid">Обрабатываемый грид</param>
        /// <param name="value">Помещаемое в ячейки значение</param>
        public GridSetProcedure(IGrid grid, double value)
            : base(grid)
        {
            _Value = value;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="value">Помещаемое в ячейки значение</param>
        public GridSetProcedure(double value)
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
            // With full coverage the value is written directly; otherwise the old value is blended
            // in proportion to the weight.
            if (weight == 1.0f)
            {
                for (int i = startCol; i < endCol; i++)
                {
                    this.Grid[row, i] = _Value;
                }
            }
            else
            {
                for (int i = startCol; i < endCol; i++)
                {
                    // For example, old 10, _Value 20 and weight 0.25 give 12.5.
                    this.Grid[row, i] = this.Grid[row, i] * (1.0f - weight) + _Value * weight;
                }
            }
        }
    }
}
