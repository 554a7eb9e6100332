/*
 * Collects horizontal spans of a raster region as pairs of packed points and derives bounds,
 * centre and pixel area from them. Each point is an int with x in the low 16 bits and y times
 * 0x10000 above, so ordering the ints numerically orders by row, then by column, while x stays
 * below 65536. Per-row edge flags add a point at column 0 or Width-1. MakeScanLines appends those
 * points, sorts, and counts the resulting lines, after which the Calc methods read them. Clear
 * resets flags and counts for reuse of the same buffers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Горизонтальные линии.
    /// </summary>
    public partial class ScanLines
    {
        #region Constants
        /// <summary>
        /// Bit flags stored per row in m_array_bEdges; shifting by ESGE_RIGHT_SHIFT turns the
        /// ESGE_RIGHT bit into a count of 0 or 1.
        /// </summary>
        private const byte ESGE_LEFT        = 1;
        private const byte ESGE_RIGHT       = 2;
        private const int  ESGE_RIGHT_SHIFT = 1;
        private const int  POINT_X_MASK     = 0x0000FFFF;
        private const int  POINT_Y_FACTOR   = 0x00010000;
        private const float PIXEL_SCALE     = 16;
        private const int  PIXEL_SHIFT      = 4;
        private const int  QUICKSORT_STACK_SIZE = 32;
        #endregion

        #region Fields
        /// <summary>
        /// Filled through an int pointer in MakeScanLines, two packed points per ScanLine; only the
        /// first LinesCount entries are meaningful.
        /// </summary>
        private ScanLine[]   m_array_scanLines;
        /// <summary>
        /// One flag byte per row, indexed by y.
        /// </summary>
        private byte[]   m_array_bEdges;
        private int      m_iScanLinesCount;
        private int      m_iPointsCount;
        private int      m_iScanLinesCapicity;
        private Size     m_size;
        private Matrix   m_matrix;
        #endregion

        #region Constructor
        public ScanLines(int iWidth, int iHeight, int iBufSize)
        {
            if (iWidth < 0) throw new ArgumentOutOfRangeException("iWidth", iWidth, "Размеры должны быть положительными.");
            if (iHeight < 0) throw new ArgumentOutOfRangeException("iHeight", iHeight, "Размеры должны быть положительными.");
            // Capacity is at least one line per row, e.g. (100, 50, 10) allocates 50 ScanLines.
            if (iBufSize < iHeight) iBufSize = iHeight;
            m_size = new Size(iWidth, iHeight);
            m_iScanLinesCapicity = iBufSize;
            m_array_scanLines = new ScanLine[m_iScanLinesCapicity];
            m_array_bEdges = new byte[iHeight];
            m_iScanLinesCount = 0;
        }
        #endregion

        #region Methods
        public unsafe void MakeScanLines()
        {
            // Growth is considered only once stored points leave less than Height lines of room; n
            // then adds one per set edge flag, e.g. a row flagged 3 adds 1 + 1 = 2.
            if (m_iPointsCount > (m_iScanLinesCapicity - m_size.Height) * 2)
            {
                int n = m_iPointsCount;
                for (int i = m_size.Height - 1; i >= 0; i--)
                    n += (m_array_bEdges[i] & ESGE_LEFT) + (m_array_bEdges[i] >> ESGE_RIGHT_SHIFT);
                if (n > m_iScanLinesCapicity * 2)
                {
                    // Grows by exactly Height lines and copies the (points + 1) / 2 entries that
                    // already hold points, keeping an odd trailing point.
                    m_iScanLinesCapicity += m_size.Height;
                    ScanLine[] array_scanLinesTemp = m_array_scanLines;
                    m_array_scanLines = new ScanLine[m_iScanLinesCapicity];
                    Array.Copy(array_scanLinesTemp, m_array_scanLines, (m_iPointsCount + 1) / 2);
                }
            }
            // Pinning keeps the array from moving while it is addressed as raw ints.
            fixed (ScanLine* p_scanLines = m_array_scanLines)
            {
                int* p = (int*)p_scanLines;

                for (int n = 0; n < m_size.Height; n++)
                {
                    if ((m_array_bEdges[n] & ESGE_LEFT) != 0)
                        p[m_iPointsCount++] = ((n * POINT_Y_FACTOR));
                    if ((m_array_bEdges[n] & ESGE_RIGHT) != 0)
                        p[m_iPointsCount++] = ((m_size.Width - 1 + n * POINT_Y_FACTOR));
                }
                // Integer division drops an odd final point from the line count.
                m_iScanLinesCount = m_iPointsCount / 2;
                if (m_iScanLinesCount == 0) return;


                {
                    _QuickSort(p, m_iPointsCount);
                }
            }
        }
        public Rectangle CalcBounds() {
            // With no lines the bounds are Rectangle.Empty.
            if (m_iScanLinesCount == 0) return Rectangle.Empty;
            int left = int.MaxValue;
            int right = int.MinValue;
            for (int i = m_iScanLinesCount - 1; i >= 0; i--) {
                if (m_array_scanLines[i].SX < left) left = m_array_scanLines[i].SX;
                if (m_array_scanLines[i].EX > right) right = m_array_scanLines[i].EX;
            }
            // Top and bottom come from the first and last lines, so lines must be in row order;
            // spans 3..7 at y 10 and 1..5 at y 12 give Rectangle(1, 10, 7, 3).
            return new Rectangle(left, m_array_scanLines[0].Y, right - left + 1, m_array_scanLines[m_iScanLinesCount - 1].Y - m_array_scanLines[0].Y + 1);
        }
        public Point CalcCenter() {
            long sum_x = 0;
            long sum_y = 0;
            int sum_x_len = 0;
            for (int i = m_iScanLinesCount - 1; i >= 0; i--) {
                int len_x = m_array_scanLines[i].EX - m_array_scanLines[i].SX + 1;
                // Each span is weighted by its length; span 2..6 at y 4 adds (2 + 6) * 5 = 40 to
                // sum_x and alone yields centre (40 / 5 / 2, 4) = (4, 4).
                sum_x += (m_array_scanLines[i].SX + m_array_scanLines[i].EX) *len_x;
                sum_y += m_array_scanLines[i].Y * len_x;
                sum_x_len += len_x;
            }
            // With no lines the centre is Point.Empty.
            if (sum_x_len == 0) return Point.Empty;
            return new Point((int)(sum_x / sum_x_len/2), (int)(sum_y / sum_x_len));
        }
        public int CalcArea() {
            int sum_x_len = 0;
            for (int i = m_iScanLinesCount - 1; i >= 0; i--) {
                // Both ends are inclusive, so span 2..6 counts 5 pixels.
                int len_x = m_array_scanLines[i].EX - m_array_scanLines[i].SX + 1;
                sum_x_len += len_x;
            }
            return sum_x_len;
        }
        public int CalcPerimeter(Graphics gr) {
            if (m_iScanLinesCount == 0) return 0;
            int currentY = m_array_scanLines[0].Y;
            int base_i = 0;
            int i = 1;
            int k = 0;
            int j = 0;

            while (i < m_iScanLinesCount && m_array_scanLines[i].Y <= currentY)
                i++;

            while (i < m_iScanLinesCount) {
                j = base_i = i;
                while (i < m_iScanLinesCount && m_array_scanLines[i].Y <= currentY)
                    i++;
                for (; j < i; j++)
                    while (k < base_i && m_array_scanLines[k].SX <= m_array_scanLines[j].EX)
                        k++;
                currentY++;
                k = base_i;
            }
            return 0;
        }
        public void Clear()
        {
            // Only flags and counts are reset; the ScanLine buffer keeps its size and old content.
            Array.Clear(m_array_bEdges, 0, m_size.Height);
            m_iScanLinesCount = 0;
            m_iPointsCount = 0;
        }
        #endregion

        #region Properties
        public ScanLine[] Lines
        {
            // Returns the live internal buffer, which is longer than LinesCount and is overwritten
            // by later MakeScanLines calls.
            get { return m_array_scanLines; }
        }
        public int LinesCount
        {
            get { return m_iScanLinesCount; }
        }
        public Matrix Matrix
        {
            get { return m_matrix; }
            set { m_matrix = value; }
        }
        #endregion
    }
}
