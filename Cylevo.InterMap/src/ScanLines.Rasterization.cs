/*
 * Rasterizes polygons into crossing points kept in the ScanLine buffer. AddPolygon copies and
 * transforms the points and walks every edge, including the closing one. For each row whose centre
 * an edge crosses, it either writes a packed crossing into the int view of m_array_scanLines or
 * toggles that row's left or right edge flag. Before each write it calls _EnsurePointsCapacity.
 * _QuickSort then puts the packed values in ascending order.
 */
using System;
using System.Drawing;

namespace Cylevo.InterMap
{
    public partial class ScanLines
    {
        /// <summary>
        /// Растеризует контур многоугольника (после преобразования Matrix): для каждой строки,
        /// центр которой пересекает ребро, добавляется упакованная точка пересечения (x + y * 65536).
        /// Пересечения левее или правее растра переключают флаги краёв строки. После
        /// упорядочения в MakeScanLines пары точек дают отрезки внутри многоугольника.
        /// </summary>
        public unsafe void AddPolygon(PointF[] points)
        {
            if (points == null || points.Length < 2)
                return;

            // Copied so that the matrix transform leaves the caller's array unchanged.
            PointF[] pts = (PointF[])points.Clone();
            if (m_matrix != null)
                m_matrix.TransformPoints(pts);

            for (int i = 0; i < pts.Length; i++)
            {
                PointF p1 = pts[i];
                // The modulo closes the outline: the last point joins the first.
                PointF p2 = pts[(i + 1) % pts.Length];
                // Horizontal edges cross no row centre, and they would divide by zero in dxdy.
                if (p1.Y == p2.Y)
                    continue;

                // Ordering by Y makes the row range ascending; dxdy comes out the same either way.
                if (p1.Y > p2.Y)
                {
                    PointF t = p1;
                    p1 = p2;
                    p2 = t;
                }

                // Строки n, центр которых n + 0.5 лежит в [p1.Y, p2.Y): вершина, общая для двух
                // рёбер, учитывается один раз.
                int nStart = (int)Math.Ceiling(p1.Y - 0.5);
                // Example: p1.Y = 1.2 and p2.Y = 3.7 give nStart = ceil(0.7) = 1 and nEnd =
                // ceil(3.2) - 1 = 3, the rows with centres 1.5, 2.5 and 3.5. An edge ending
                // exactly at Y = 2.5 gets nEnd = 1 and skips row 2, which the next edge, starting
                // there, takes.
                int nEnd = (int)Math.Ceiling(p2.Y - 0.5) - 1;
                // Clamping keeps n a valid index into m_array_bEdges; rows outside the raster are
                // dropped.
                if (nStart < 0)
                    nStart = 0;
                if (nEnd > m_size.Height - 1)
                    nEnd = m_size.Height - 1;

                double dxdy = (double)(p2.X - p1.X) / (p2.Y - p1.Y);
                for (int n = nStart; n <= nEnd; n++)
                {
                    // Column of the crossing at the row centre, rounded to the nearest with halves
                    // going up: an X of 3.5 gives column 4.
                    int x = (int)Math.Floor(p1.X + (n + 0.5 - p1.Y) * dxdy + 0.5);
                    if (x < 0)
                    {
                        // XOR toggles the flag, so two crossings left of the raster in the same
                        // row cancel each other out.
                        m_array_bEdges[n] ^= ESGE_LEFT;
                    }
                    else if (x >= m_size.Width)
                    {
                        m_array_bEdges[n] ^= ESGE_RIGHT;
                    }
                    else
                    {
                        // The buffer must grow before the write, since the pointer write below has
                        // no bounds check.
                        _EnsurePointsCapacity(m_iPointsCount + 1);
                        fixed (ScanLine* p_scanLines = m_array_scanLines)
                        {
                            // The ScanLine array is treated as a flat int array, with two packed
                            // points per ScanLine as the capacity check assumes.
                            int* p = (int*)p_scanLines;
                            p[m_iPointsCount++] = x + n * POINT_Y_FACTOR;
                        }
                    }
                }
            }
        }

        private void _EnsurePointsCapacity(int pointsCount)
        {
            // Capacity counts ScanLines, each holding two points. A raster height of zero grows it
            // by 1, so the loop still ends.
            if (pointsCount <= m_iScanLinesCapicity * 2)
                return;

            // Ёмкость увеличивается на высоту растра, как и в MakeScanLines.
            while (pointsCount > m_iScanLinesCapicity * 2)
                m_iScanLinesCapicity += m_size.Height > 0 ? m_size.Height : 1;
            ScanLine[] array_scanLinesTemp = m_array_scanLines;
            m_array_scanLines = new ScanLine[m_iScanLinesCapicity];
            // (m_iPointsCount + 1) / 2 ScanLines hold the written points: 5 points fill 3, the
            // last one half used.
            Array.Copy(array_scanLinesTemp, m_array_scanLines, (m_iPointsCount + 1) / 2);
        }

        /// <summary>
        /// Упорядочивает упакованные точки по возрастанию (по строке, затем по столбцу)
        /// нерекурсивной быстрой сортировкой: меньшая часть обрабатывается сразу, большая
        /// откладывается в стек, поэтому его глубины QUICKSORT_STACK_SIZE достаточно.
        /// </summary>
        private static unsafe void _QuickSort(int* p, int count)
        {
            int* stackLeft = stackalloc int[QUICKSORT_STACK_SIZE];
            int* stackRight = stackalloc int[QUICKSORT_STACK_SIZE];
            int top = 0;
            int left = 0;
            int right = count - 1;

            while (true)
            {
                // Ranges of nine or fewer elements are left to the insertion pass below.
                while (right - left > 8)
                {
                    // Hoare partition around the middle value: afterwards p[left..j] <= pivot <=
                    // p[i..right].
                    int pivot = p[(left + right) >> 1];
                    int i = left;
                    int j = right;
                    while (i <= j)
                    {
                        while (p[i] < pivot) i++;
                        while (p[j] > pivot) j--;
                        if (i <= j)
                        {
                            int t = p[i];
                            p[i] = p[j];
                            p[j] = t;
                            i++;
                            j--;
                        }
                    }

                    // Example: j - left = 2 and right - i = 20 pushes [i, right] and keeps sorting
                    // [left, j].
                    if (j - left < right - i)
                    {
                        stackLeft[top] = i;
                        stackRight[top] = right;
                        top++;
                        right = j;
                    }
                    else
                    {
                        stackLeft[top] = left;
                        stackRight[top] = j;
                        top++;
                        left = i;
                    }
                }

                // Короткие отрезки досортировываются вставками.
                for (int i = left + 1; i <= right; i++)
                {
                    int value = p[i];
                    int j = i - 1;
                    while (j >= left && p[j] > value)
                    {
                        p[j + 1] = p[j];
                        j--;
                    }
                    p[j + 1] = value;
                }

                // An empty stack means every range is sorted; a count of 0 or 1 ends here on the
                // first pass.
                if (top == 0)
                    break;
                top--;
                left = stackLeft[top];
                right = stackRight[top];
            }
        }
    }
}
