using System;
using System.Threading.Tasks;

using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Набор методов расширения для грида, обеспечивающий одновременный вызов из нескольких потоков.
    /// </summary>
    public static class ParallelGridExtensions
    {
        /// <summary>
        /// Выполняет действие в цикле для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="action">
        /// Действие.
        /// </param>
        public static IGridF ForEachCellDo(this IGridF grid, Action<Pos2I> action)
        {
            // Rows run from StartRow up to EndRow and columns up to EndCol, both ends excluded.
            // Column bounds are read once, so a resize during the loop does not change them.
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            for (int i = grid.StartRow; i < grid.EndRow; i++)
            {
                for (int j = startCol; j < endCol; j++)
                {
                    // Pos2I gets row first, then column.
                    action(new Pos2I(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет действие в цикле для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="action">
        /// Действие. Вторым параметром является точка ячейки грида.
        /// </param>
        public static IGridF ForEachCellDo(this IGridF grid, Action<Pos2I, PointD> action)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            for (int i = grid.StartRow; i < grid.EndRow; i++)
            {
                for (int j = startCol; j < endCol; j++)
                {
                    action(new Pos2I(i, j), grid.GetPoint(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет присваивание в цикле для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Аргументом является индекс в гриде.
        /// </param>
        public static IGridF Calculate(this IGridF grid, Func<Pos2I, Double> func)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            for (int i = grid.StartRow; i < grid.EndRow; i++)
            {
                for (int j = startCol; j < endCol; j++)
                {
                    // The function returns double, but the grid stores float, so precision is
                    // reduced on write.
                    grid[i, j] = (float)func(new Pos2I(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет присваивание в цикле для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Вторым аргументом является точка ячейки грида.
        /// </param>
        public static IGridF Calculate(this IGridF grid, Func<Pos2I, PointD, Double> func)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            for (int i = grid.StartRow; i < grid.EndRow; i++)
            {
                for (int j = startCol; j < endCol; j++)
                {
                    grid[i, j] = (float)func(new Pos2I(i, j), grid.GetPoint(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет действие в цикле для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент.
        /// </param>
        /// <param name="action">
        /// Действие.
        /// </param>
        public static IGridF ForEachCellDo(this IGridF grid, ExtentD extent, Action<Pos2I> action)
        {
            // The extent is turned into half-open row and column index ranges by GridOp; an extent
            // outside the grid should give empty ranges.
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);

            for (int i = iRows.Start; i < iRows.End; i++)
            {
                for (int j = iCols.Start; j < iCols.End; j++)
                {
                    action(new Pos2I(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет действие в цикле для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="action">
        /// Действие. Вторым параметром является точка ячейки грида.
        /// </param>
        public static IGridF ForEachCellDo(this IGridF grid, ExtentD extent, Action<Pos2I, PointD> action)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);

            for (int i = iRows.Start; i < iRows.End; i++)
            {
                for (int j = iCols.Start; j < iCols.End; j++)
                {
                    action(new Pos2I(i, j), grid.GetPoint(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет присваивание в цикле для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Аргументом является индекс в гриде.
        /// </param>
        public static IGridF Calculate(this IGridF grid, ExtentD extent, Func<Pos2I, Double> func)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);

            for (int i = iRows.Start; i < iRows.End; i++)
            {
                for (int j = iCols.Start; j < iCols.End; j++)
                {
                    grid[i, j] = (float)func(new Pos2I(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Выполняет присваивание в цикле для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Вторым аргументом является точка ячейки грида.
        /// </param>
        public static IGridF Calculate(this IGridF grid, ExtentD extent, Func<Pos2I, PointD, Double> func)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);

            for (int i = iRows.Start; i < iRows.End; i++)
            {
                for (int j = iCols.Start; j < iCols.End; j++)
                {
                    grid[i, j] = (float)func(new Pos2I(i, j), grid.GetPoint(i, j));
                }
            }

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет действие для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="action">
        /// Действие.
        /// </param>
        public static IGridF ForEachCellDoInParallel(this IGridF grid, Action<Pos2I> action)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            // One task per row; cells within a row run in order on that task. The action is called
            // from several threads at once, so shared state it touches needs its own locking.
            Parallel.For(
                grid.StartRow,
                grid.EndRow,
                row =>
                {
                    for (int j = startCol; j < endCol; j++)
                    {
                        action(new Pos2I(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет действие для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="action">
        /// Действие. Вторым параметром является точка ячейки грида.
        /// </param>
        public static IGridF ForEachCellDoInParallel(this IGridF grid, Action<Pos2I, PointD> action)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            Parallel.For(
                grid.StartRow,
                grid.EndRow,
                row =>
                {
                    for (int j = startCol; j < endCol; j++)
                    {
                        action(new Pos2I(row, j), grid.GetPoint(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет присваивание для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Аргументом является индекс в гриде.
        /// </param>
        public static IGridF CalculateInParallel(this IGridF grid, Func<Pos2I, Double> func)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            Parallel.For(
                grid.StartRow,
                grid.EndRow,
                row =>
                {
                    for (int j = startCol; j < endCol; j++)
                    {
                        // Each row is written by only one task, so writes to different cells do
                        // not overlap; whether the grid indexer allows concurrent writes is up to
                        // the grid type.
                        grid[row, j] = (float)func(new Pos2I(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет присваивание для каждого индекса грида.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Вторым аргументом является точка ячейки грида.
        /// </param>
        public static IGridF CalculateInParallel(this IGridF grid, Func<Pos2I, PointD, Double> func)
        {
            int startCol = grid.StartCol;
            int endCol = grid.EndCol;
            Parallel.For(
                grid.StartRow,
                grid.EndRow,
                row =>
                {
                    for (int j = startCol; j < endCol; j++)
                    {
                        grid[row, j] = (float)func(new Pos2I(row, j), grid.GetPoint(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет действие для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент.
        /// </param>
        /// <param name="action">
        /// Действие.
        /// </param>
        public static IGridF ForEachCellDoInParallel(this IGridF grid, ExtentD extent, Action<Pos2I> action)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);
            Parallel.For(
                iRows.Start,
                iRows.End,
                row =>
                {
                    for (int j = iCols.Start; j < iCols.End; j++)
                    {
                        action(new Pos2I(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет действие для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="action">
        /// Действие. Вторым параметром является точка ячейки грида.
        /// </param>
        public static IGridF ForEachCellDoInParallel(this IGridF grid, ExtentD extent, Action<Pos2I, PointD> action)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);
            Parallel.For(
                iRows.Start,
                iRows.End,
                row =>
                {
                    for (int j = iCols.Start; j < iCols.End; j++)
                    {
                        action(new Pos2I(row, j), grid.GetPoint(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет присваивание для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Аргументом является индекс в гриде.
        /// </param>
        public static IGridF CalculateInParallel(this IGridF grid, ExtentD extent, Func<Pos2I, Double> func)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);
            Parallel.For(
                iRows.Start,
                iRows.End,
                row =>
                {
                    for (int j = iCols.Start; j < iCols.End; j++)
                    {
                        grid[row, j] = (float)func(new Pos2I(row, j));
                    }
                });

            return grid;
        }

        /// <summary>
        /// Параллельно выполняет присваивание для каждого индекса грида в экстенте.
        /// </summary>
        /// <param name="grid">
        /// Целевой грид.
        /// </param>
        /// <param name="extent">
        /// Экстент расчетов.
        /// </param>
        /// <param name="func">
        /// Функция в цикле которой присваиваются значения. Вторым аргументом является точка ячейки грида.
        /// </param>
        public static IGridF CalculateInParallel(this IGridF grid, ExtentD extent, Func<Pos2I, PointD, Double> func)
        {
            IntervalI iCols = GridOp.GetColumnsInterval(grid, extent);
            IntervalI iRows = GridOp.GetRowsInterval(grid, extent);
            Parallel.For(
                iRows.Start,
                iRows.End,
                row =>
                {
                    for (int j = iCols.Start; j < iCols.End; j++)
                    {
                        grid[row, j] = (float)func(new Pos2I(row, j), grid.GetPoint(row, j));
                    }
                });

            return grid;
        }
    }
}
