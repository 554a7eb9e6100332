/*
 * Extension methods that add bounds tests, point-to-index conversion, bilinear sampling, locking,
 * conversion and cell enumeration to IGrid, IGridF and GridF, mostly by delegating to the grid's
 * own members. Row and column ranges are half-open, running from StartRow/StartCol inclusive to
 * EndRow/EndCol exclusive. The overloads that take an ExtentD share one pattern. They reject two
 * differing non-zero coordinate system codes, shift the extent corners by half a step, turn them
 * into indices through the grid's GetRowIndex and GetColIndex, call the index-based member with
 * the resulting counts, and stamp a non-zero extent code on the result.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Exceptions;

namespace Cylevo.InterMap.Grids
{
    public static class GridExtensions
    {
        /// <summary>
        /// Geometric containment is decided by the grid's Extent, not by cell indices.
        /// </summary>
        public static bool Contains(this IGrid grid, PointD point)
        {
            return grid.Extent.Contains(point);
        }

        public static bool Contains(this IGrid grid, ExtentD extent)
        {
            return grid.Extent.Contains(extent);
        }

        /// <summary>
        /// Half-open test: EndRow and EndCol lie outside the grid, so with StartRow 0 and EndRow 5,
        /// rows 0 through 4 pass and row 5 fails.
        /// </summary>
        public static bool Contains(this IGrid grid, int row, int col)
        {
            return ((row >= grid.StartRow) && (row < grid.EndRow) && (col >= grid.StartCol) && (col < grid.EndCol));
        }

        /// <summary>
        /// Same half-open test as the row/col overload, reading the indices from a Pos2I.
        /// </summary>
        public static bool Contains(this IGrid grid, Pos2I pos)
        {
            return ((pos.Row >= grid.StartRow) && (pos.Row < grid.EndRow) && (pos.Col >= grid.StartCol) &&
                    (pos.Col < grid.EndCol));
        }

        /// <summary>
        /// Wraps the coordinates in a PointD and forwards to the grid's PointD overload.
        /// </summary>
        public static double GetNeareast(this IGrid grid, double x, double y)
        {
            return grid.GetNearest(new PointD(x, y));
        }

        public static double GetBilinear(this IGrid grid, double x, double y)
        {
            return grid.GetBilinear(new PointD(x, y));
        }

        public static void SetNeareast(this IGrid grid, double x, double y, double value)
        {
            grid.SetNearest(new PointD(x, y), value);
        }

        /// <summary>
        /// Индекс строки, в которую попадает координата y
        /// </summary>
        public static int GetRowIndex(this IGrid grid, double y)
        {
            // The point passed on always has StartPoint.X as its x, so the result varies only with
            // the y argument.
            return grid.GetRowIndex(new PointD(grid.StartPoint.X, y));
        }

        /// <summary>
        /// Индекс столбца, в который попадает координата x
        /// </summary>
        public static int GetColIndex(this IGrid grid, double x)
        {
            // Mirror of GetRowIndex: y is fixed at StartPoint.Y, so only x varies the result.
            return grid.GetColIndex(new PointD(x, grid.StartPoint.Y));
        }

        /// <summary>
        /// Возвращает значение ячейки или null, если ячейка вне сетки
        /// </summary>
        public static float? TryGet(this IGridF grid, int row, int col)
        {
            // Out-of-range indices give null instead of reaching the indexer, so callers can probe
            // neighbours without a separate Contains call.
            if (!grid.Contains(row, col))
                return null;
            return grid[row, col];
        }

        /// <summary>
        /// Возвращает значение в точке с билинейной интерполяцией или null, если точка вне экстента сетки.
        /// У краев сетки недостающие соседи заменяются крайними ячейками.
        /// </summary>
        public static double? TryGetBilinear(this IGrid grid, double x, double y)
        {
            // An empty grid is rejected first because _Clamp cannot produce a valid index when
            // start >= end. A point outside Extent also yields null.
            if (grid.StartRow >= grid.EndRow || grid.StartCol >= grid.EndCol || !grid.Extent.Contains(x, y))
                return null;
            // u and v are fractional row and column positions, measured in steps from StartPoint.
            // Subtracting 0.5 puts integer values at StartPoint + (k + 0.5) * step. For example,
            // StartPoint.Y 0, StepY 10 and y 27 give u = 2.7 - 0.5 = 2.2.
            double u = (y - grid.StartPoint.Y) / grid.StepY - 0.5;
            double v = (x - grid.StartPoint.X) / grid.StepX - 0.5;
            int iu = (int)Math.Floor(u);
            int iv = (int)Math.Floor(v);
            // After flooring, u and v keep only the fraction in [0, 1). Continuing the example, iu
            // is 2 and u becomes 0.2, so rows 2 and 3 get weights 0.8 and 0.2.
            u -= iu;
            v -= iv;
            // Clamping replaces neighbours beyond an edge with the edge row or column. With
            // StartRow 0, StepY 10 and y 3, u is -0.2 and iu is -1, so both r0 and r1 become 0 and
            // the row weights no longer matter.
            int r0 = _Clamp(iu, grid.StartRow, grid.EndRow), r1 = _Clamp(iu + 1, grid.StartRow, grid.EndRow);
            int c0 = _Clamp(iv, grid.StartCol, grid.EndCol), c1 = _Clamp(iv + 1, grid.StartCol, grid.EndCol);
            double a00 = grid[r0, c0];
            double a01 = grid[r0, c1];
            double a10 = grid[r1, c0];
            double a11 = grid[r1, c1];
            // Interpolates along columns with v in both rows, then blends the two results with u.
            // When r0 equals r1, or c0 equals c1, the matching weight has no effect on the value.
            return (a00 + (a01 - a00) * v) * (1 - u) + (a10 + (a11 - a10) * v) * u;
        }

        /// <summary>
        /// Возвращает значение в точке с билинейной интерполяцией или null, если точка вне экстента сетки.
        /// </summary>
        public static float? TryGetBilinear(this IGridF grid, double x, double y)
        {
            // The cast to IGrid selects the double-returning overload; without it the call would
            // resolve to this method itself and recurse. A null result stays null through the
            // float? cast, and other values are narrowed to float.
            return (float?)((IGrid)grid).TryGetBilinear(x, y);
        }

        /// <summary>
        /// Возвращает значение в точке с билинейной интерполяцией или null, если точка вне экстента сетки.
        /// </summary>
        public static float? TryGetBilinear(this IGridF grid, PointD point)
        {
            // Same as the x/y overload, taking both coordinates from the point.
            return (float?)((IGrid)grid).TryGetBilinear(point.X, point.Y);
        }

        private static int _Clamp(int index, int start, int end)
        {
            // Clamps into [start, end - 1]; with start 0 and end 5, -1 becomes 0 and 5 becomes 4.
            // It assumes start < end, which TryGetBilinear checks beforehand.
            return index < start ? start : (index >= end ? end - 1 : index);
        }

        public static LockedGrid Lock(this IGrid grid, GridLockMode lockMode)
        {
            // Locks the whole index range, turning the half-open bounds into a start index and a
            // count.
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int rowCount = grid.EndRow - startRow;
            int colCount = grid.EndCol - startCol;

            return grid.Lock(startRow, startCol, rowCount, colCount, lockMode);
        }

        public static LockedGrid Lock(this IGrid grid)
        {
            // The mode follows IsReadonly, so this overload never asks a read-only grid for a
            // ReadWrite lock.
            if (grid.IsReadonly)
                return grid.Lock(GridLockMode.ReadOnly);

            return grid.Lock(GridLockMode.ReadWrite);
        }

        public static LockedGrid Lock(this IGrid grid, ExtentD extent, GridLockMode lockMode)
        {
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            // A code of 0 on either side counts as compatible with anything; only two different
            // non-zero codes throw.
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            // The end corner gets the same half-step shift as the start corner, and its index
            // serves as the exclusive end, giving a count of endRow - startRow. These indices are
            // not clipped to the grid here, unlike in GetCellPositions.
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            LockedGrid lockedGrid = grid.Lock(startRow, startCol, endRow - startRow, endCol - startCol, lockMode);
            // The locked grid takes the extent's code only when that code is non-zero; otherwise
            // it keeps the code Lock gave it.
            if (extent.CoordinateSystemCode != 0)
            {
                lockedGrid.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return lockedGrid;
        }

        public static LockedGrid Lock(this IGrid grid, ExtentD extent)
        {
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            // Same check and index steps as the overload with an explicit mode; this one differs
            // only in taking the mode from IsReadonly.
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            // The mode is chosen the same way as in the parameterless Lock.
            LockedGrid lockedGrid = grid.Lock(startRow, startCol, endRow - startRow, endCol - startCol,
                                              (grid.IsReadonly ? GridLockMode.ReadOnly : GridLockMode.ReadWrite));
            if (extent.CoordinateSystemCode != 0)
            {
                lockedGrid.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return lockedGrid;
        }

        public static LockedGridF Lock(this GridF grid, GridLockMode lockMode)
        {
            // GridF counterpart of the whole-grid Lock, returning the LockedGridF produced by
            // GridF's own Lock.
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int rowCount = grid.EndRow - startRow;
            int colCount = grid.EndCol - startCol;

            return grid.Lock(startRow, startCol, rowCount, colCount, lockMode);
        }

        public static LockedGridF Lock(this GridF grid)
        {
            // Same IsReadonly rule as the IGrid overload.
            if (grid.IsReadonly)
                return grid.Lock(GridLockMode.ReadOnly);

            return grid.Lock(GridLockMode.ReadWrite);
        }

        public static LockedGridF Lock(this GridF grid, ExtentD extent, GridLockMode lockMode)
        {
            // Same extent-to-index steps as the IGrid extent overload, ending in GridF's own Lock
            // and a LockedGridF.
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            LockedGridF lockedGrid = grid.Lock(startRow, startCol, endRow - startRow, endCol - startCol, lockMode);
            if (extent.CoordinateSystemCode != 0)
            {
                lockedGrid.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return lockedGrid;
        }

        public static LockedGridF Lock(this GridF grid, ExtentD extent)
        {
            // As the GridF overload above, but with the mode taken from IsReadonly.
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            LockedGridF lockedGrid = grid.Lock(startRow, startCol, endRow - startRow, endCol - startCol,
                                               (grid.IsReadonly ? GridLockMode.ReadOnly : GridLockMode.ReadWrite));
            if (extent.CoordinateSystemCode != 0)
            {
                lockedGrid.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return lockedGrid;
        }

        public static Grid ToGrid(this IGrid grid)
        {
            // Converts the whole half-open index range into a start and a count for the
            // index-based ToGrid.
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int rowCount = grid.EndRow - startRow;
            int colCount = grid.EndCol - startCol;

            return grid.ToGrid(startRow, startCol, rowCount, colCount);
        }

        public static Grid ToGrid(this IGrid grid, ExtentD extent)
        {
            // Same compatibility check, half-step shift and index conversion as the extent-based
            // Lock. The resulting Grid gets the extent's code when that code is non-zero.
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            Grid g = grid.ToGrid(startRow, startCol, endRow - startRow, endCol - startCol);
            if (extent.CoordinateSystemCode != 0)
            {
                g.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return g;
        }

        public static GridF ToGridF(this IGrid grid)
        {
            // Whole-range counterpart of ToGrid, producing a GridF.
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int rowCount = grid.EndRow - startRow;
            int colCount = grid.EndCol - startCol;

            return grid.ToGridF(startRow, startCol, rowCount, colCount);
        }

        public static GridF ToGridF(this IGrid grid, ExtentD extent)
        {
            // Same steps as ToGrid with an extent, producing a GridF.
            int gridCoordinateSystemCode = grid.CoordinateSystemCode;
            if ((gridCoordinateSystemCode != extent.CoordinateSystemCode) &&
                (gridCoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(gridCoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            double stepX = grid.StepX;
            double stepY = grid.StepY;

            // Compute the grid's start and end coordinates
            PointD startPoint = new PointD(extent.XMin + stepX*0.5, extent.YMin + stepY*0.5);
            PointD endPoint = new PointD(extent.XMax + stepX*0.5, extent.YMax + stepY*0.5);

            // Compute the grid's start row, start col, row count and col count.
            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            GridF g = grid.ToGridF(startRow, startCol, endRow - startRow, endCol - startCol);
            if (extent.CoordinateSystemCode != 0)
            {
                g.CoordinateSystemCode = extent.CoordinateSystemCode;
            }

            return g;
        }

        public static Pos2I GetNearestPosition(this IGrid grid, PointD point)
        {
            // Pairs the grid's row and column indices for the point. No range check is made here,
            // so the position can lie outside the grid.
            return new Pos2I(grid.GetRowIndex(point), grid.GetColIndex(point));
        }

        public static PointD GetPoint(this IGrid grid, Pos2I pos)
        {
            // Unpacks the position into the grid's row/col GetPoint.
            return grid.GetPoint(pos.Row, pos.Col);
        }

        public static IEnumerable<Pos2I> GetCellPositions(this IGrid grid, ExtentD extent)
        {
            // Because this method is an iterator, this check and its exception run only when
            // enumeration starts, not when the method is called.
            if ((grid.CoordinateSystemCode != extent.CoordinateSystemCode) &&
                (grid.CoordinateSystemCode != 0) &&
                (extent.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(grid.CoordinateSystemCode,
                                                                 extent.CoordinateSystemCode);
            }

            PointD startPoint = new PointD(extent.XMin + grid.StepX*0.5, extent.YMin + grid.StepY*0.5);
            PointD endPoint = new PointD(extent.XMax + grid.StepX*0.5, extent.YMax + grid.StepY*0.5);

            int startRow = grid.GetRowIndex(startPoint);
            int startCol = grid.GetColIndex(startPoint);
            int endRow = grid.GetRowIndex(endPoint);
            int endCol = grid.GetColIndex(endPoint);

            // Unlike Lock and ToGrid, the index range is clipped to the grid's own bounds. An
            // extent partly outside the grid yields only the cells inside it. One fully outside
            // yields nothing, because start reaches or passes end.
            if (startRow < grid.StartRow)
                startRow = grid.StartRow;
            if (startCol < grid.StartCol)
                startCol = grid.StartCol;
            if (endRow > grid.EndRow)
                endRow = grid.EndRow;
            if (endCol > grid.EndCol)
                endCol = grid.EndCol;

            // Positions come out row by row, with columns increasing within each row.
            for (int row = startRow; row < endRow; row++)
                for (int col = startCol; col < endCol; col++)
                    yield return new Pos2I(row, col);
        }

        public static IEnumerable<Pos2I> GetCellPositions(this IGrid grid)
        {
            // The bounds are read when enumeration starts, since an iterator's body runs lazily;
            // positions come out in the same row-major order as the extent overload.
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int endRow = grid.EndRow;
            int endCol = grid.EndCol;

            for (int row = startRow; row < endRow; row++)
                for (int col = startCol; col < endCol; col++)
                    yield return new Pos2I(row, col);
        }
    }
}
