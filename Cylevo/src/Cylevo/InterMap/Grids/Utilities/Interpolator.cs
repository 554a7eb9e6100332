/*
 * Builds a grid of interpolated values from scattered nodes in two passes. The first pass gives
 * every cell the value and squared distance, in cell units, of the node nearest to the cell
 * center. The second pass sets each output cell to the mean of those values over all cells whose
 * stored squared distance is at least their squared index distance to the output cell. Each cell
 * thus spreads its value over a disk whose radius is its distance to its node. Per output row, a
 * half-open column window [left, right) is kept for each nearby row; these windows slide column by
 * column, and rows are added or dropped above and below.
 */
using System;

namespace Cylevo.InterMap.Grids.Utilities
{
    public static class Interpolator
    {
        
        /// <summary>
        /// Per-cell result of the first pass. It feeds the disk test of the second pass.
        /// </summary>
        private struct Cell
        {
            public Cell(float sqrDistance, float u)
            {
                SqrDistance = sqrDistance;
                U = u;
            }

            /// <summary>
            /// Squared distance from the cell center to its nearest node, in cell units. It is the
            /// squared radius of the disk this cell contributes to.
            /// </summary>
            public float SqrDistance;
            /// <summary>
            /// Value of that nearest node. It is averaged into every cell inside the disk.
            /// </summary>
            public float U;

        }
        
        /// <summary>
        /// Rows follow Y and columns follow X, with row 0 at yMin. The node array must hold at
        /// least one node, because node 0 seeds the nearest-node search.
        /// </summary>
        public static Grid InterpolateNearestNaighbour(InterpolationNode[] interpolationNodes, float xMin, float yMin,
                                                       float xMax, float yMax, float cellSize)
        {
            // Coordinates are scaled by 1/cellSize so that distances are in cells. Example: with
            // cellSize 1, xMin 0.3 and xMax 2.2, minXIndex is 0 and maxXIndex is 3.
            var inverseCellSize = 1 / cellSize;
            var minXIndex = (int)Math.Floor(xMin * inverseCellSize);
            var minYIndex = (int)Math.Floor(yMin * inverseCellSize);
            var maxYIndex = (int)Math.Ceiling(yMax * inverseCellSize);
            var maxXIndex = (int)Math.Ceiling(xMax * inverseCellSize);

            // The +1 keeps the ceiling index inside the grid. In the example above this gives 4
            // columns, 0..3.
            var nCols = maxXIndex - minXIndex + 1;
            var nRows = maxYIndex - minYIndex + 1;
            var cells = new Cell[nRows, nCols];
            for (var row = 0; row < nRows; row++)
                for (var col = 0; col < nCols; col++)
                {
                    var rowN = row + minYIndex;
                    var colN = col + minXIndex;
                    // The cell center is at index + 0.5. Example: a node at X 1.7 and column index
                    // 1 gives dx = 1.7 - 1.5 = 0.2.
                    var sqrDistance = GetSqrDistance(interpolationNodes[0].X * inverseCellSize - (colN + 0.5f),
                                                     interpolationNodes[0].Y * inverseCellSize - (rowN + 0.5f));
                    var u = interpolationNodes[0].Value;
                    for (var nodeIndex = 1; nodeIndex < interpolationNodes.Length; nodeIndex++)
                    {
                        float curSqrDistance =
                            GetSqrDistance(interpolationNodes[nodeIndex].X * inverseCellSize - (colN + 0.5f), 
                                           interpolationNodes[nodeIndex].Y * inverseCellSize - (rowN + 0.5f));
                        // A node replaces the current best only when it is strictly closer, so on
                        // equal distances the earliest node in the array wins.
                        if (curSqrDistance >= sqrDistance) continue;
                        sqrDistance = curSqrDistance;
                        u = interpolationNodes[nodeIndex].Value;
                    }
                    cells[row, col] = new Cell(sqrDistance, u);
                }
            var result = new Grid(new System.Drawing.Size(maxXIndex - minXIndex + 1, 
                                                          maxYIndex - minYIndex + 1), 0);
            // For each row, these hold the column window [left, right) of cells whose disks cover
            // the current output cell. They persist across columns so each window can be nudged
            // rather than rebuilt.
            var lastLeftIndexes = new int[nRows];
            var lastRightIndexes = new int[nRows];
            // Each output row starts with a vertical range holding only itself. Windows of other
            // rows are set again when the range grows into them.
            for (var curRow = 0; curRow < nRows; curRow++)
            {
                var vertBottom = curRow;
                var vertTop = curRow;
                // Left -1 and right 0 make the first slide produce the window [0, 1) at column 0,
                // without adding anything to sum.
                lastLeftIndexes[curRow] = -1;
                lastRightIndexes[curRow] = 0;
                // sum1/count1 total the cells that entered a window and sum/count total the cells
                // that left it. Their difference is the total of the current windows.
                var sum = 0.0;
                double sum1 = 0.0;
                var count = 0;
                var count1 = 0;
                for (var curCol = 0; curCol < nCols; curCol++)
                {
                    // Each row already in the vertical range is updated for the new column.
                    for (var vertRow = vertBottom; vertRow <= vertTop; vertRow++)
                    {
                        var leftPos = lastLeftIndexes[vertRow];
                        var rightPos = lastRightIndexes[vertRow];
                        // First the window is shifted right by one column. The column leaving on
                        // the left moves into sum, and the column entering on the right moves into
                        // sum1.
                        if (leftPos < nCols - 1)
                        {
                            if (leftPos >= 0)
                            {
                                sum += cells[vertRow, leftPos].U;
                                count += 1;
                            }
                            leftPos++;
                        }
                        if (rightPos < nCols)
                        {
                            if (rightPos >= 0)
                            {
                                sum1 += cells[vertRow, rightPos].U;
                                count1 += 1;
                            }
                            rightPos++;
                        }
                        // If the rightmost cell still covers the current cell, the window is
                        // extended right while the next cell covers it as well. Otherwise cells
                        // are dropped from the right until the last one covers it or the window is
                        // empty.
                        if ((rightPos-1-curCol)*(rightPos-1-curCol) + (vertRow - curRow)*(vertRow - curRow) <= cells[vertRow, rightPos - 1].SqrDistance)
                        {
                            while (rightPos < nCols)
                            {
                                // Index distances are integers because both points are cell
                                // centers. Example: a cell 2 columns away in the same row gives 4,
                                // which is within a SqrDistance of 4.5. The same cell one row off
                                // gives 5, which is outside it.
                                if ((rightPos - curCol)*(rightPos - curCol) + (vertRow - curRow)*(vertRow - curRow) >
                                    cells[vertRow, rightPos].SqrDistance) break;
                                sum1 += cells[vertRow, rightPos].U;
                                count1 += 1;
                                rightPos++;
                            }
                        }
                        else
                        {
                            while (rightPos > leftPos && (rightPos-1-curCol)*(rightPos-1-curCol) + (vertRow - curRow)*(vertRow - curRow) > cells[vertRow, rightPos - 1].SqrDistance)
                            {
                                rightPos--;
                                sum1 -= cells[vertRow, rightPos].U;
                                count1 -= 1;
                            }
                        }
                        // The left edge is handled the same way. Growing left subtracts from sum,
                        // which widens the window total, and shrinking adds the dropped cell to
                        // sum.
                        if ((leftPos-curCol)*(leftPos-curCol) + (vertRow - curRow)*(vertRow - curRow) <= cells[vertRow, leftPos].SqrDistance)
                        {
                            while (leftPos > 0)
                            {
                                if ((leftPos-1-curCol)*(leftPos-1-curCol) + (vertRow - curRow)*(vertRow - curRow) > cells[vertRow, leftPos - 1].SqrDistance) break;
                                leftPos--;
                                sum -= cells[vertRow, leftPos].U;
                                count -= 1;
                            }
                        }
                        else
                        {
                            // The leftPos < rightPos guard stops the window at empty instead of
                            // letting it cross the right edge.
                            while (leftPos < rightPos && (leftPos-curCol)*(leftPos-curCol) + (vertRow - curRow)*(vertRow - curRow) > cells[vertRow, leftPos].SqrDistance)
                            {
                                sum += cells[vertRow, leftPos].U;
                                count += 1;
                                leftPos++;
                            }
                        }
                        // The adjusted window is stored for the next column.
                        lastLeftIndexes[vertRow] = leftPos;
                        lastRightIndexes[vertRow] = rightPos;
                    }
                    var bottomShrunk = false;
                    // Rows below curRow are scanned downward. At the first row whose window became
                    // empty, the range stops just above it and no downward growth is tried for
                    // this column.
                    for (var vertRow = curRow - 1; vertRow >= vertBottom; vertRow--)
                        if (lastLeftIndexes[vertRow] >= lastRightIndexes[vertRow])
                        {
                            vertBottom = vertRow + 1;
                            bottomShrunk = true;
                            break;
                        }
                    // Otherwise the range grows downward one row at a time. The next row's window
                    // is guessed as the current bottom window widened by one column on each side,
                    // and then it is tightened or extended by the same covering test.
                    while (!bottomShrunk && vertBottom - 1 >= 0)
                    {
                        var leftPos = lastLeftIndexes[vertBottom];
                        var rightPos = lastRightIndexes[vertBottom];
                        if (leftPos > 0) leftPos--;
                        if (rightPos < nCols) rightPos++;
                        if ((leftPos-curCol)*(leftPos-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) <= cells[vertBottom - 1, leftPos].SqrDistance)
                        {
                            while (leftPos > 0)
                            {
                                if ((leftPos-1-curCol)*(leftPos-1-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) > cells[vertBottom - 1, leftPos-1].SqrDistance) break;
                                leftPos--;
                            }
                        }
                        else
                        {
                            while (leftPos < rightPos && (leftPos-curCol)*(leftPos-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) > cells[vertBottom-1, leftPos].SqrDistance)
                                leftPos++;
                        }
                        if ((rightPos-1-curCol)*(rightPos-1-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) <= cells[vertBottom - 1, rightPos-1].SqrDistance)
                        {
                            while (rightPos < nCols)
                            {
                                if ((rightPos-curCol)*(rightPos-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) > cells[vertBottom - 1, rightPos].SqrDistance) break;
                                rightPos++;
                            }
                        }
                        else
                        {
                            while (leftPos < rightPos && (rightPos-1-curCol)*(rightPos-1-curCol) + (vertBottom-1 - curRow)*(vertBottom-1 - curRow) > cells[vertBottom - 1, rightPos-1].SqrDistance)
                                rightPos--;
                        }
                        // Growth stops at the first row whose adjusted window is empty.
                        if (leftPos >= rightPos) break;
                        vertBottom--;
                        lastLeftIndexes[vertBottom] = leftPos;
                        lastRightIndexes[vertBottom] = rightPos;
                        // A newly added row has no earlier window total, so all of its window
                        // cells go into sum1.
                        for (var addingCol = leftPos; addingCol < rightPos; addingCol++)
                        {
                            sum1 += cells[vertBottom, addingCol].U;
                            count1 += 1;
                        }
                    }
                    // Mirror of the downward step for rows above curRow, bounded by nRows.
                    var topShrunk = false;
                    for (var vertRow = curRow + 1; vertRow <= vertTop; vertRow++)
                        if (lastLeftIndexes[vertRow] >= lastRightIndexes[vertRow])
                        {
                            vertTop = vertRow - 1;
                            topShrunk = true;
                            break;
                        }
                    while (!topShrunk && vertTop + 1 < nRows)
                    {
                        var leftPos = lastLeftIndexes[vertTop];
                        var rightPos = lastRightIndexes[vertTop];
                        if (leftPos > 0) leftPos--;
                        if (rightPos < nCols) rightPos++;
                        if ((leftPos-curCol)*(leftPos-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) <= cells[vertTop + 1, leftPos].SqrDistance)
                        {
                            while (leftPos > 0)
                            {
                                if ((leftPos-1-curCol)*(leftPos-1-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) > cells[vertTop + 1, leftPos-1].SqrDistance) break;
                                leftPos--;
                            }
                        }
                        else
                        {
                            while (leftPos < rightPos && (leftPos-curCol)*(leftPos-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) > cells[vertTop+1, leftPos].SqrDistance)
                                leftPos++;
                        }
                        if ((rightPos-1-curCol)*(rightPos-1-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) <= cells[vertTop + 1, rightPos-1].SqrDistance)
                        {
                            while (rightPos < nCols)
                            {
                                if ((rightPos-curCol)*(rightPos-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) > cells[vertTop + 1, rightPos].SqrDistance) break;
                                rightPos++;
                            }
                        }
                        else
                        {
                            while (leftPos < rightPos && (rightPos-1-curCol)*(rightPos-1-curCol) + (vertTop + 1 - curRow)*(vertTop + 1 - curRow) > cells[vertTop + 1, rightPos-1].SqrDistance)
                                rightPos--;
                        }
                        if (leftPos >= rightPos) break;
                        vertTop++;
                        lastLeftIndexes[vertTop] = leftPos;
                        lastRightIndexes[vertTop] = rightPos;
                        for (var addingCol = leftPos; addingCol < rightPos; addingCol++)
                        {
                            sum1 += cells[vertTop, addingCol].U;
                            count1 += 1;
                        }
                    }
                    // The mean over all windows is the difference of entered and left totals
                    // divided by the difference of their counts. A cell always covers itself,
                    // because distance 0 is within its SqrDistance.
                    result[curRow, curCol] = (float)((sum1 - sum) / (count1 - count));
                }
            }
            return result;
        }

        private static double Sqr(float a)
        {
            return a*a;
        }

        /// <summary>
        /// Squared Euclidean length of (dx, dy). The first pass uses it to compare nodes without
        /// taking a square root.
        /// </summary>
        private static float GetSqrDistance(float dx, float dy)
        {
            return (float)(dx * dx + dy * dy);
        }

        private static float Min(float a, float b, float c, float d)
        {
            var min = a;
            if (b < min) min = b;
            if (c < min) min = c;
            if (d < min) min = d;
            return min;
        }

        private static float Max(float a, float b, float c, float d)
        {
            var max = a;
            if (b > max) max = b;
            if (c > max) max = c;
            if (d > max) max = d;
            return max;
        }
    }
}
