/*
 * Extends ArgumentOutOfRangeException with messages that state the offending row and column and,
 * when given, the allowed row and column ranges. Each constructor that takes a grid reads the
 * grid's start and end bounds and delegates to the five-argument form.
 */
using Cylevo.InterMap.Grids;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    public class PositionOutOfRangeException : System.ArgumentOutOfRangeException
    {
        public PositionOutOfRangeException(string paramName = null, string message = "Позиция выходит за допустимые пределы")
            : base(paramName, message)
        {
        }

        public PositionOutOfRangeException(Pos2I actualValue) : base(null, string.Format("Позиция ({0}, {1}) выходит за допустимые пределы", actualValue.Row, actualValue.Col))
        {
        }

        /// <summary>
        /// grid must not be null, since its bounds are read before the base constructor runs.
        /// </summary>
        public PositionOutOfRangeException(Pos2I actualValue, IGrid grid) : this(actualValue, grid.StartRow, grid.StartCol, grid.EndRow, grid.EndCol)
        {
        }

        public PositionOutOfRangeException(int actualRow, int actualCol, IGrid grid) : this(new Pos2I(actualRow, actualCol), grid.StartRow, grid.StartCol, grid.EndRow, grid.EndCol)
        {
        }

        /// <summary>
        /// Rows are printed before columns, so position (5, 9) on rows 0..3 and columns 0..7 prints
        /// (5, 9) and (0..3, 0..7).
        /// </summary>
        public PositionOutOfRangeException(Pos2I actualValue, int startRow, int startCol, int endRow, int endCol) : base(
            null, string.Format("Позиция ({0}, {1}) выходит за допустимые пределы ({2}..{3}, {4}..{5})", actualValue.Row, actualValue.Col, startRow, endRow, startCol, endCol))
        {
        }
    }
}
