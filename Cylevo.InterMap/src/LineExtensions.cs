using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Lines;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Построение цепочки с позициями (LineOp) в форме метода расширения, как его вызывает
    /// расстановщик.
    /// </summary>
    internal static class LineExtensions
    {
        public static ChainPointF[] BuildChainWithPositions(this IEnumerable<PointF> line, double step, double shift)
        {
            return LineOp.BuildChainWithPositions(line, step, shift);
        }
    }
}
