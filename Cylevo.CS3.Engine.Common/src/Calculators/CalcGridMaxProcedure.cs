#region using

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Rasterization;
using Cylevo.InterMap.Grids.Rasterization.Procedures;
#endregion

namespace Cylevo.CS3.Engine.Common.Calculators
{
	/// <summary>
    /// Процедура вычисления максимального значения в сетке.
	/// </summary>
	public class CalcGridMaxProcedure : GridProcedure
	{
	    /// <summary>
	    /// Максимум.
	    /// </summary>
        public double Max
	    {
	        // NaN means no value has been seen yet; it stays NaN if every cell visited is NaN.
	        get; private set;
	    } = double.NaN;

	    /// <summary>
	    /// Конструктор.
	    /// </summary>
        public CalcGridMaxProcedure() : base(null){}

        /// <summary>
        /// Вычисление.
        /// </summary>
        /// <param name="row"> Номер строки. </param>
        /// <param name="startCol"> Начальный индекс. </param>
        /// <param name="endCol"> Конечный индекс. </param>
        /// <param name="weight"> Вес. </param>
        public override void ProcessScanLine(int row, int startCol, int endCol, float weight)
        {
            // Until a first value exists, the scan looks for the first non-NaN cell to start from,
            // because comparisons with NaN are always false.
            if (double.IsNaN(Max))
            {
                int i = startCol;
                for (; i < endCol; i++)
                {
                    var value = Grid[row, i];

                    if (double.IsNaN(value))
                    {
                        continue;
                    }

                    Max = value;
                    break;
                }

                // The whole span was NaN, so Max stays NaN for now.
                if (i >= endCol)
                {
                    return;
                }
            }

            var max = Max;
            // NaN cells are skipped because value > max is false for them.
            for (int col = startCol; col < endCol; col++)
            {
                var value = Grid[row, col];
                if (value > max)
                {
                    max = value;
                }
            }

            Max = max;
        }

        /// <summary>
        /// Clears the result so the same instance can be reused for another region.
        /// </summary>
        public void Reset()
        {
            Max = double.NaN;
        }
	}
}
