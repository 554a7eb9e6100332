/*
 * Turns vector primitives into grid-cell coverage, and cleans up cells in a grid that touch only
 * at a corner. Both calculators build one affine matrix that maps world coordinates to fractional
 * cell indices. Point vertices are then rounded to cells. Polyline and polygon paths are drawn in
 * white onto a reusable 256×256 bitmap, one tile at a time, and every non-black pixel is read back
 * as a covered cell. GridAndPrimitiveIntersectionCalculator counts covered cells, and those above
 * a threshold, within a single call. GridMaskCalculator writes a value into covered cells and
 * needs Begin, then any number of SetValueToPrimitive calls, then End.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Cylevo.InterMap.Grids;

using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Calculators
{
    public class MorphologicalOperations
    {
        /// <summary>
        /// Slides a 2×2 window left to right along each pair of adjacent rows. Where one diagonal
        /// of the window equals value and neither cell of the other diagonal does, it writes value
        /// into the top-row cell of the other diagonal, so the two matching cells also share an
        /// edge. Only the upper row of each pair is written. A grid less than two cells wide or
        /// high is left unchanged.
        /// </summary>
        public void ApplyClosing(Grid grid, double value)
        {
            int width = grid.Width;
            int height = grid.Height;
            for (int row = 0; row < height - 1; row++)
            {
                // The left column of the window is carried over from the previous step rather than
                // read again, so a cell written in one window is seen by the next.
                double topLeft = grid[row, 0];
                double bottomLeft = grid[row + 1, 0];
                for (int column = 0; column < width - 1; column++)
                {
                    double topRight = grid[row, column + 1];
                    double bottomRight = grid[row + 1, column + 1];
                    // With value 1, window [1 0; 0 1] matches here and becomes [1 1; 0 1], while
                    // [0 1; 1 0] matches the next branch and becomes [1 1; 1 0]. Comparisons use
                    // exact double equality, so cells must hold value exactly.
                    if (topLeft == value && bottomRight == value && topRight != value && bottomLeft != value)
                    {
                        topRight = value;
                        grid[row, column + 1] = topRight;
                    }
                    else if (topRight == value && bottomLeft == value && topLeft != value && bottomRight != value)
                    {
                        topLeft = value;
                        grid[row, column] = topLeft;
                    }
                    // The old right column, including a value just written into topRight, becomes
                    // the left column of the next window.
                    topLeft = topRight;
                    bottomLeft = bottomRight;
                }
            }
        }
    }

    /// <summary>
    /// Рассчитывает пересечение матрицы решетки и примитива.
    /// </summary>
    [Obsolete]
    public class GridAndPrimitiveIntersectionCalculator
    {
        /// <summary>
        /// Side in pixels of the square bitmap; a path whose clipped extent is larger is drawn and
        /// scanned as several 256-pixel tiles.
        /// </summary>
        const int BLOCK_SIZE = 256;
        /// <summary>
        /// With STEP 1 and INV_STEP 1.0 one bitmap pixel is one grid cell, so the divisions and
        /// multiplications by them leave coordinates unchanged.
        /// </summary>
        const int STEP = 1;
        const double INV_STEP = 1.0d;
        /// <summary>
        /// Packed ARGB of opaque Color.Black, the colour each tile is cleared to; any pixel read
        /// back with a different value counts as covered.
        /// </summary>
        const int BLACK = unchecked((int)0xff000000);

        /// <summary>
        /// Drawing state lives only for one CalcIntersection call: it is created at its start, then
        /// disposed and set to null in its finally block.
        /// </summary>
        Grid _Grid;
        float _Threshold;
        Bitmap _Bitmap;
        GraphicsPath _GraphicsPath;
        Matrix _Transform;
        Pen _Pen;
        Brush _Brush;

        /// <summary>
        /// _SumCount counts covered cells or point vertices, and _IntersectionCount the subset
        /// whose grid value is strictly greater than _Threshold; both are zeroed at the start of
        /// each CalcIntersection.
        /// </summary>
        int _IntersectionCount;
        int _SumCount;

        public GridAndPrimitiveIntersectionCalculator()
        {
            _Grid = null;
        }
        /// <summary>
        /// Maps bitmap pixel (x, y) of the tile at (blockX, blockY) to grid row blockY + y, column
        /// blockX + x. For example, tile origin (256, 0) and pixel (3, 10) give row 10, column 259.
        /// Pixels of a tile that overhangs the grid's right or bottom edge fail the bounds test and
        /// are skipped.
        /// </summary>
        private unsafe void _ProcessBlock(int blockX, int blockY)
        {
            Rectangle r = new Rectangle(0, 0, BLOCK_SIZE, BLOCK_SIZE);
            BitmapData bitmapData = _Bitmap.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int* scan0 = (int*)bitmapData.Scan0;
            // The bitmap is locked as 32-bit ARGB so each pixel is one int; Stride is in bytes,
            // hence the division by 4 to step rows in int units.
            int stride = bitmapData.Stride / 4;

            int width = _Grid.Width;
            int height = _Grid.Height;
            for (int y = 0; y < BLOCK_SIZE; y++)
            {
                for (int x = 0; x < BLOCK_SIZE; x++)
                {
                    int iy = (blockY + y) / STEP;
                    int ix = (blockX + x) / STEP;
                    int rgb = *(scan0 + y * stride + x);
                    if (rgb != BLACK && ix >= 0 && iy >= 0 && ix < width && iy < height)
                    {
                        _SumCount++;
                        // Only covered pixels that fall on a real cell count towards _SumCount
                        // and the intersection count.
                        if (_Grid[iy, ix] > _Threshold)
                        {
                            _IntersectionCount++;
                        }
                    }
                }
            }
            // The next tile draws on the same bitmap, which has to be unlocked first.
            _Bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Points are not rasterised. Each vertex is mapped with the matrix's scale and offset and
        /// rounded to the nearest cell: with StartPoint.X 1000 and ScaleX 10, X 1054 gives 5.4 and
        /// so column 5. Every vertex adds to _SumCount even when it falls outside the grid, and
        /// repeated vertices are counted again.
        /// </summary>
        private void _IntegratePoint(Primitive primitive)
        {
            if (primitive.GeometryType != GeometryType.Point)
            {
                throw new Exception();
            }

            // Elements holds m11, m12, m21, m22, dx, dy; indexes 0, 3, 4 and 5 are enough because
            // the matrix built in CalcIntersection has no rotation or shear.
            float xscale = _Transform.Elements[0];
            float yscale = _Transform.Elements[3];
            float xd = _Transform.Elements[4];
            float yd = _Transform.Elements[5];
            for (int i = 0; i < primitive.Count; i++)
            {
                Part part = primitive[i];

                for (int k = 0; k < part.Count; k++)
                {
                    PointF point = part[k];
                    // Math.Round sends halves to the even neighbour, so 4.5 gives 4 and 5.5 gives
                    // 6.
                    int x = (int)(Math.Round((point.X * xscale + xd) * INV_STEP));
                    int y = (int)(Math.Round((point.Y * yscale + yd) * INV_STEP));

                    _SumCount++;
                    if (x >= 0 && y >= 0 && x < _Grid.Width && y < _Grid.Height && _Grid[y, x] > _Threshold)
                    {
                        _IntersectionCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every part into one path, moves it into cell coordinates and strokes it with
        /// the 1-pixel white pen, so the cells counted are those the drawn line covers in the
        /// bitmap.
        /// </summary>
        private void _IntegratePolyline(Primitive primitive)
        {
            if (primitive.GeometryType != GeometryType.Polyline)
            {
                throw new Exception();
            }

            _GraphicsPath.Reset();
            for (int i = 0; i < primitive.Count; i++)
            {
                _GraphicsPath.AddLines(primitive[i].Points);
            }
            _GraphicsPath.Transform(_Transform);

            RectangleF extent = _GraphicsPath.GetBounds();
            // The path bounds are widened by one cell on each side and snapped outward to whole
            // cells, so bounds 3.2 to 7.6 give 2 to 9. They are then clipped to the grid's pixel
            // rectangle. An empty intersection leaves the loops below with nothing to draw.
            Rectangle ext = Rectangle.FromLTRB(
                (int)(Math.Floor(extent.Left / STEP - 1) * INV_STEP),
                (int)(Math.Floor(extent.Top / STEP - 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Right / STEP + 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Bottom / STEP + 1) * INV_STEP));
            Rectangle viewport = new Rectangle(0, 0, _Grid.Width * STEP, _Grid.Height * STEP);
            ext = Rectangle.Intersect(ext, viewport);

            // Tiles start at the clipped extent's top-left corner and step by BLOCK_SIZE, so a
            // large primitive never needs a bitmap bigger than one tile.
            for (int y = ext.Top; y < ext.Bottom; y += BLOCK_SIZE)
            {
                for (int x = ext.Left; x < ext.Right; x += BLOCK_SIZE)
                {
                    if (x + BLOCK_SIZE >= 0 && y + BLOCK_SIZE >= 0 &&
                        x < _Grid.Width * STEP && y < _Grid.Height * STEP)
                    {
                        using (Graphics g = Graphics.FromImage(_Bitmap))
                        {
                            // Clearing removes the previous tile's drawing. The translation by
                            // (-x, -y) puts cell (x, y) at pixel (0, 0), matching the offsets
                            // _ProcessBlock adds back.
                            g.Clear(Color.Black);
                            g.TranslateTransform(-x, -y, MatrixOrder.Append);
                            g.DrawPath(_Pen, _GraphicsPath);
                        }
                        _ProcessBlock(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same tiling as the polyline case, but each part is added as a closed polygon
        /// and filled. A GraphicsPath fills with the alternate rule by default, so a part lying
        /// inside another is left unfilled as a hole.
        /// </summary>
        private void _IntegratePolygon(Primitive primitive)
        {
            if (primitive.GeometryType != GeometryType.Polygon)
            {
                throw new Exception();
            }
            _GraphicsPath.Reset();
            for (int i = 0; i < primitive.Count; i++)
            {
                _GraphicsPath.AddPolygon(primitive[i].Points);
            }
            _GraphicsPath.Transform(_Transform);

            RectangleF extent = _GraphicsPath.GetBounds();
            Rectangle ext = Rectangle.FromLTRB(
                (int)(Math.Floor(extent.Left / STEP - 1) * INV_STEP),
                (int)(Math.Floor(extent.Top / STEP - 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Right / STEP + 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Bottom / STEP + 1) * INV_STEP));
            Rectangle viewport = new Rectangle(0, 0, _Grid.Width * STEP, _Grid.Height * STEP);
            ext = Rectangle.Intersect(ext, viewport);

            for (int y = ext.Top; y < ext.Bottom; y += BLOCK_SIZE)
            {
                for (int x = ext.Left; x < ext.Right; x += BLOCK_SIZE)
                {
                    if (x + BLOCK_SIZE >= 0 && y + BLOCK_SIZE >= 0 &&
                        x < _Grid.Width * STEP && y < _Grid.Height * STEP)
                    {
                        using (Graphics g = Graphics.FromImage(_Bitmap))
                        {
                            g.Clear(Color.Black);
                            g.TranslateTransform(-x, -y, MatrixOrder.Append);
                            g.FillPath(_Brush, _GraphicsPath);
                        }
                        _ProcessBlock(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Подсчитывает число элементов матрицы высот <paramref name="grid"/>,
        /// покрываемых примитивом <paramref name="primitive"/>, и число из них
        /// со значением больше <paramref name="threshold"/>.
        /// </summary>
        public void CalcIntersection(out int intersectionCount, out int sumCount,
            Primitive primitive, Grid grid, float threshold)
        {
            // Drawing objects are created per call and released in finally even when the primitive
            // type is rejected. The fields are then set to null so the same instance can serve the
            // next call.
            try
            {
                _Bitmap = new Bitmap(BLOCK_SIZE, BLOCK_SIZE);
                _GraphicsPath = new GraphicsPath();

                _Grid = grid;
                _Threshold = threshold;

                double sx = 1.0d / _Grid.ScaleX;
                double sy = 1.0d / _Grid.ScaleY;
                // Maps world coordinates to fractional cell indices as (X − StartPoint.X) /
                // ScaleX, and likewise for Y. For example, StartPoint.Y 500 and ScaleY 2 put Y 507
                // at row 3.5.
                _Transform = new Matrix((float)sx, 0, 0, (float)sy, -(float)(_Grid.StartPoint.X * sx), -(float)(_Grid.StartPoint.Y * sy));

                // White on the black background is what _ProcessBlock treats as covered.
                _Pen = new Pen(Color.White, 1f);
                _Brush = new SolidBrush(Color.White);

                RectangleF gridExtent = RectangleF.FromLTRB((float)_Grid.StartPoint.X,
                        (float)_Grid.StartPoint.Y, (float)_Grid.EndPoint.X, (float)_Grid.EndPoint.Y);

                _IntersectionCount = 0;
                _SumCount = 0;
                RectangleF extent = (RectangleF)primitive.Extent;
                {
                    // Only point, polyline and polygon primitives are handled; any other type
                    // throws ArgumentException and the out values are not returned.
                    if (primitive.GeometryType == GeometryType.Point)
                    {
                        _IntegratePoint(primitive);
                    }
                    else if (primitive.GeometryType == GeometryType.Polyline)
                    {
                        _IntegratePolyline(primitive);
                    }
                    else if (primitive.GeometryType == GeometryType.Polygon)
                    {
                        _IntegratePolygon(primitive);
                    }
                    else
                    {
                        throw new ArgumentException("Передан примитив недопустимого типа.");
                    }
                }


                intersectionCount = _IntersectionCount;
                sumCount = _SumCount;
            }
            finally
            {
                // Each resource is checked separately because an exception can stop creation
                // part-way, leaving later fields still null.
                if (_Bitmap != null)
                {
                    _Bitmap.Dispose();
                }
                if (_GraphicsPath != null)
                {
                    _GraphicsPath.Dispose();
                }
                if (_Transform != null)
                {
                    _Transform.Dispose();
                }
                if (_Pen != null)
                {
                    _Pen.Dispose();
                }
                if (_Brush != null)
                {
                    _Brush.Dispose();
                }

                _GraphicsPath = null;
                _Bitmap = null;
                _Grid = null;

                _Transform = null;

                _Pen = null;
                _Brush = null;
            }
        }
    }

    /// <summary>
    /// Использует небезопасный код, поэтому требуется компиляция с ключом
    /// /unsafe.
    /// </summary>
    [Obsolete("Заменить на класс Cylevo.InterMap.Grids.Utilities.GridMaskBuilder", true)]
    public class GridMaskCalculator
    {
        const int BLOCK_SIZE = 256;
        const int STEP = 1;
        const double INV_STEP = 1.0d;
        const int BLACK = unchecked((int)0xff000000);

        /// <summary>
        /// _Grid doubles as the Begin/End flag: it is non-null between Begin and End and null
        /// otherwise, and the drawing objects live for the same span.
        /// </summary>
        Grid _Grid;
        Bitmap _Bitmap;
        GraphicsPath _GraphicsPath;
        Matrix _Transform;
        Pen _Pen;
        Brush _Brush;

        public GridMaskCalculator()
        {
            _Grid = null;
        }
        private unsafe double _ScanBlock()
        {
            Rectangle r = new Rectangle(0, 0, BLOCK_SIZE, BLOCK_SIZE);
            BitmapData bitmapData = _Bitmap.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int* scan0 = (int*)bitmapData.Scan0;
            int stride = bitmapData.Stride / 4;

            int sum = 0;
            for (int y = 0; y < BLOCK_SIZE; y++)
            {
                for (int x = 0; x < BLOCK_SIZE; x++)
                {
                    int rgb = *(scan0 + y * stride + x);
                    if (rgb != BLACK)
                    {
                        sum++;
                    }
                }
            }

            _Bitmap.UnlockBits(bitmapData);

            return sum;
        }
        /// <summary>
        /// Uses the same pixel-to-cell mapping as the intersection calculator, but overwrites each
        /// covered cell with value. A cell covered by several primitives keeps the value from the
        /// last SetValueToPrimitive call.
        /// </summary>
        private unsafe void _ProcessBlock(int blockX, int blockY, float value)
        {
            Rectangle r = new Rectangle(0, 0, BLOCK_SIZE, BLOCK_SIZE);
            BitmapData bitmapData = _Bitmap.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int* scan0 = (int*)bitmapData.Scan0;
            int stride = bitmapData.Stride / 4;

            int width = _Grid.Width;
            int height = _Grid.Height;
            for (int y = 0; y < BLOCK_SIZE; y++)
            {
                for (int x = 0; x < BLOCK_SIZE; x++)
                {
                    int iy = (blockY + y) / STEP;
                    int ix = (blockX + x) / STEP;
                    int rgb = *(scan0 + y * stride + x);
                    if (rgb != BLACK && ix >= 0 && iy >= 0 && ix < width && iy < height)
                    {
                        _Grid[iy, ix] = value;
                    }
                }
            }
            _Bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Rounds each vertex to its nearest cell as the intersection calculator does, and writes
        /// value only when that cell lies inside the grid.
        /// </summary>
        private void _SetValueToPoint(Primitive primitive, float value)
        {
            if (primitive.GeometryType != GeometryType.Point)
            {
                throw new Exception();
            }

            float xscale = _Transform.Elements[0];
            float yscale = _Transform.Elements[3];
            float xd = _Transform.Elements[4];
            float yd = _Transform.Elements[5];
            for (int i = 0; i < primitive.Count; i++)
            {
                Part part = primitive[i];

                for (int k = 0; k < part.Count; k++)
                {
                    PointF point = part[k];
                    int x = (int)(Math.Round((point.X * xscale + xd) * INV_STEP));
                    int y = (int)(Math.Round((point.Y * yscale + yd) * INV_STEP));

                    if (x >= 0 && y >= 0 && x < _Grid.Width && y < _Grid.Height)
                    {
                        _Grid[y, x] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Strokes the path with the 1-pixel pen, so only cells under the drawn line receive value.
        /// </summary>
        private void _SetValueToPolyline(Primitive primitive, float value)
        {
            if (primitive.GeometryType != GeometryType.Polyline)
            {
                throw new Exception();
            }

            _GraphicsPath.Reset();
            for (int i = 0; i < primitive.Count; i++)
            {
                _GraphicsPath.AddLines(primitive[i].Points);
            }
            _GraphicsPath.Transform(_Transform);

            RectangleF extent = _GraphicsPath.GetBounds();
            Rectangle ext = Rectangle.FromLTRB(
                (int)(Math.Floor(extent.Left / STEP - 1) * INV_STEP),
                (int)(Math.Floor(extent.Top / STEP - 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Right / STEP + 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Bottom / STEP + 1) * INV_STEP));
            Rectangle viewport = new Rectangle(0, 0, _Grid.Width * STEP, _Grid.Height * STEP);
            ext = Rectangle.Intersect(ext, viewport);

            for (int y = ext.Top; y < ext.Bottom; y += BLOCK_SIZE)
            {
                for (int x = ext.Left; x < ext.Right; x += BLOCK_SIZE)
                {
                    if (x + BLOCK_SIZE >= 0 && y + BLOCK_SIZE >= 0 &&
                        x < _Grid.Width * STEP && y < _Grid.Height * STEP)
                    {
                        using (Graphics g = Graphics.FromImage(_Bitmap))
                        {
                            g.Clear(Color.Black);
                            g.TranslateTransform(-x, -y, MatrixOrder.Append);
                            g.DrawPath(_Pen, _GraphicsPath);
                        }
                        _ProcessBlock(x, y, value);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the closed parts; a part nested inside another is left as a hole under the default
        /// alternate fill rule.
        /// </summary>
        private void _SetValueToPolygon(Primitive primitive, float value)
        {
            if (primitive.GeometryType != GeometryType.Polygon)
            {
                throw new Exception();
            }
            _GraphicsPath.Reset();
            for (int i = 0; i < primitive.Count; i++)
            {
                _GraphicsPath.AddPolygon(primitive[i].Points);
            }
            _GraphicsPath.Transform(_Transform);

            RectangleF extent = _GraphicsPath.GetBounds();
            Rectangle ext = Rectangle.FromLTRB(
                (int)(Math.Floor(extent.Left / STEP - 1) * INV_STEP),
                (int)(Math.Floor(extent.Top / STEP - 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Right / STEP + 1) * INV_STEP),
                (int)(Math.Ceiling(extent.Bottom / STEP + 1) * INV_STEP));
            Rectangle viewport = new Rectangle(0, 0, _Grid.Width * STEP, _Grid.Height * STEP);
            ext = Rectangle.Intersect(ext, viewport);

            for (int y = ext.Top; y < ext.Bottom; y += BLOCK_SIZE)
            {
                for (int x = ext.Left; x < ext.Right; x += BLOCK_SIZE)
                {
                    if (x + BLOCK_SIZE >= 0 && y + BLOCK_SIZE >= 0 &&
                        x < _Grid.Width * STEP && y < _Grid.Height * STEP)
                    {
                        using (Graphics g = Graphics.FromImage(_Bitmap))
                        {
                            g.Clear(Color.Black);
                            g.TranslateTransform(-x, -y, MatrixOrder.Append);
                            g.FillPath(_Brush, _GraphicsPath);
                        }
                        _ProcessBlock(x, y, value);
                    }
                }
            }
        }

        /// <summary>
        /// A second Begin without End throws because _Grid is still set. Later SetValueToPrimitive
        /// calls write into the grid given here.
        /// </summary>
        public void Begin(Grid grid)
        {
            if (_Grid != null)
            {
                throw new Exception("Метод GridMaskCalculator.Begin вызван повторно");
            }

            _Bitmap = new Bitmap(BLOCK_SIZE, BLOCK_SIZE);
            _GraphicsPath = new GraphicsPath();

            _Grid = grid;
            double sx = 1.0d / _Grid.ScaleX;
            double sy = 1.0d / _Grid.ScaleY;
            _Transform = new Matrix((float)sx, 0, 0, (float)sy, -(float)(_Grid.StartPoint.X * sx), -(float)(_Grid.StartPoint.Y * sy));

            _Pen = new Pen(Color.White, 1f);
            _Brush = new SolidBrush(Color.White);
        }

        /// <summary>
        /// Releases the drawing objects and clears _Grid so Begin can be called again; calling End
        /// without Begin throws.
        /// </summary>
        public void End()
        {
            if (_Grid == null)
            {
                throw new Exception("Вызван метод GridMaskCalculator.End без GridMaskCalculator.Begin");
            }

            _Bitmap.Dispose();
            _GraphicsPath.Dispose();

            _Transform.Dispose();

            _Pen.Dispose();
            _Brush.Dispose();

            _GraphicsPath = null;
            _Bitmap = null;
            _Grid = null;

            _Transform = null;

            _Pen = null;
            _Brush = null;
        }

        /// <summary>
        /// Throws unless Begin was called first. A primitive whose extent does not overlap the
        /// grid's world rectangle returns without drawing anything.
        /// </summary>
        public void SetValueToPrimitive(Primitive primitive, float value)
        {
            if (_Grid == null)
            {
                throw new Exception("Не был вызван метод GridMaskCalculator.Begin");
            }

            RectangleF viewportRect = RectangleF.FromLTRB((float)_Grid.StartPoint.X,
                (float)_Grid.StartPoint.Y, (float)_Grid.EndPoint.X, (float)_Grid.EndPoint.Y);

            RectangleF extent = (RectangleF)primitive.Extent;
            {
                // RectangleF.IntersectsWith needs a strict overlap, so an extent that only touches
                // the grid's border is skipped as well.
                if (!extent.IntersectsWith(viewportRect))
                {
                    return;
                }


                if (primitive.GeometryType == GeometryType.Point)
                {
                    _SetValueToPoint(primitive, value);
                }
                else if (primitive.GeometryType == GeometryType.Polyline)
                {
                    _SetValueToPolyline(primitive, value);
                }
                else if (primitive.GeometryType == GeometryType.Polygon)
                {
                    _SetValueToPolygon(primitive, value);
                }
                else
                {
                    throw new ArgumentException("Передан примитив недопустимого типа.");
                }
            }
        }
    }
}
