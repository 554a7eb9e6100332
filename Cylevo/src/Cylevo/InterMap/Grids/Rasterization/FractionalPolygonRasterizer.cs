/*
 * Computes, for each grid cell a polygon or rectangle touches, the fraction of the cell's area it
 * covers, and passes runs of cells with that fraction to an IScanlineProcedure. Begin fixes a
 * world-to-cell transform and a clip rectangle in cell units. ProcessPrimitive then transforms and
 * clips each contour and cuts every edge into pieces that each lie within one cell row. It sorts
 * the pieces by row and left x and sweeps each row left to right, turning signed edge heights into
 * covered area. Calls run Begin, then any number of primitives or rectangles, then End, and the
 * segment, stack and left-edge lists are fields reused by every call.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Cylevo.InterMap.Geometry;
using System.Diagnostics;

namespace Cylevo.InterMap.Grids.Rasterization
{
    internal class FractionalPolygonRasterizer : IPrimitiveRasterizer, IGridProcessor
    {
        #region Поля

        /// <summary>
        /// Set only for the duration of a ProcessPrimitive call, so the row sweep can emit its runs
        /// to it.
        /// </summary>
        private IScanlineProcedure _RasterizingProcessor;

        /// <summary>
        /// True between Begin and End; ProcessPrimitive and End throw InvalidOperationException
        /// while it is false.
        /// </summary>
        private bool _IsProcessing;

        /// <summary>
        /// Affine map from world to cell coordinates, cell = world * M + D. Begin sets only the
        /// diagonal terms and the offsets, so _M12 and _M21 stay zero.
        /// </summary>
        private double _M11;
        private double _M12;
        private double _M21;
        private double _M22;
        private double _DX;
        private double _DY;

        /// <summary>
        /// Clip rectangle in cell units, rounded from the extent, or int.MinValue/int.MaxValue when
        /// unbounded; all row and column clipping tests against these.
        /// </summary>
        private int _ClipSX;
        private int _ClipSY;
        private int _ClipEX;
        private int _ClipEY;

        #endregion

        #region IGridProcessor Members

        /// <summary>
        /// An auto-expanding grid gets an infinite extent, so nothing is clipped against its
        /// current bounds.
        /// </summary>
        public void Begin(IGrid grid)
        {
            this.Begin(
                (!grid.IsAutoExpand ? grid.Extent : ExtentD.Infinite),
                grid.StepX,grid.StepY,grid.StartPoint.X,grid.StartPoint.Y);
        }

        public void End()
        {
            if (!_IsProcessing)
            {
                throw new System.InvalidOperationException();
            }

            _IsProcessing = false;
        }

        #endregion

        #region IPrimitiveRasterizer Members

        /// <summary>
        /// A repeated Begin only traces a warning and then overwrites the transform and clip; both
        /// steps must be positive. Example: stepX 2 and startX 10 give _M11 0.5 and _DX -5, so
        /// world x 14 maps to cell x 2.
        /// </summary>
        public void Begin(ExtentD extent, double stepX = 1.0, double stepY = 1.0, double startX = 0.0, double startY = 0.0)
        {
            if (_IsProcessing)
            {
                Trace.TraceWarning("Метод Begin() был вызыван повторно без метода End()");
            }

            if (stepX <= 0.0 || stepY <= 0.0)
            {
                throw new ArgumentOutOfRangeException();
            }

            _M11 = 1.0 / stepX;
            _M12 = 0.0;
            _M21 = 0.0;
            _M22 = 1.0 / stepY;
            _DX = -startX * _M11;
            _DY = -startY * _M22;

            if (extent.IsInfinite)
            {
                _ClipSX = int.MinValue;
                _ClipSY = int.MinValue;
                _ClipEX = int.MaxValue;
                _ClipEY = int.MaxValue;
            }
            else
            {
                // Extent edges are rounded to whole cell boundaries. Example: x from 10.9 to 15.2
                // with step 2 and start 10 gives 0.45 and 2.6, which become clip columns 0 and 3.
                _ClipSX = (int)Math.Round(extent.XMin * _M11 + _DX);
                _ClipSY = (int)Math.Round(extent.YMin * _M22 + _DY);
                _ClipEX = (int)Math.Round(extent.XMax * _M11 + _DX);
                _ClipEY = (int)Math.Round(extent.YMax * _M22 + _DY);
            }

            _IsProcessing = true;
        }

        public void ProcessPrimitive(Primitive primitive, IScanlineProcedure procedure)
        {
            if (!_IsProcessing)
            {
                throw new System.InvalidOperationException();
            }

            if (primitive.GeometryType != GeometryType.Polygon)
            {
                throw new ArgumentException("Недопустимый тип геометрии примитива", "primitive");
            }

            // The order matters: pieces are built, swapped so that SX <= EX, and then sorted by
            // row and left x, which is the order the sweep in _ProcessScanLines relies on.
            _RasterizingProcessor = procedure;
            _Segments.Clear();
            _Stack.Clear();
            this._AddPolygonSegments(primitive);
            this._NormalizeSegmentsXOrder();
            _Segments.Sort();
            this._ProcessScanLines();
            _RasterizingProcessor = null;
        }

        /// <summary>
        /// An unrotated rectangle is rasterized directly: its corners are mapped to cell
        /// coordinates, ordered and clipped, then split at whole cell boundaries. isx/isy are the
        /// first whole boundaries inside it and iex/iey the last. Cells between them are fully
        /// covered, and each edge cell gets the fraction of its width or height that lies inside.
        /// </summary>
        public void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure)
        {
            // Any rotation term sends the rectangle through the polygon path; Begin sets both
            // terms to zero, so the direct path below is the one taken.
            if (_M12 != 0.0 || _M21 != 0.0)
            {
                this.ProcessPrimitive(PrimitiveFactory.Rectangle(extent.ToExtent(), GeometryType.Polygon), procedure);
                return;
            }

            double x = extent.XMin * _M11 + _DX;
            double y = extent.YMin * _M22 + _DY;
            double x1 = extent.XMax * _M11 + _DX;
            double y1 = extent.YMax * _M22 + _DY;
            if (x1 < x)
            {
                double buf = x;
                x = x1;
                x1 = buf;
            }
            if (y1 < y)
            {
                double buf = y;
                y = y1;
                y1 = buf;
            }
            if (x < this._ClipSX) { x = this._ClipSX; }
            if (y < this._ClipSY) { y = this._ClipSY; }
            if (x1 > this._ClipEX) { x1 = this._ClipEX; }
            if (y1 > this._ClipEY) { y1 = this._ClipEY; }
            // A rectangle that is empty or lies wholly outside the clip emits nothing.
            if (x1 <= x || y1 <= y) { return; }
            int isx = (int)Math.Ceiling(x);
            int isy = (int)Math.Ceiling(y);
            int iex = (int)Math.Floor(x1);
            int iey = (int)Math.Floor(y1);
            // isx > iex means no whole column boundary lies inside. Example: x from 2.3 to 2.8
            // gives isx 3 and iex 2, so only column 2 is touched, 0.5 wide.
            if (isx > iex)
            {
                if (isy > iey) // Части сегмента осталь строки и остаток
                {
                    // A rectangle inside one cell covers just its own area. Example: x 2.3 to 2.8
                    // and y 1.1 to 1.5 give 0.5 × 0.4 = 0.2 for column 2, row 1.
                    float value = (float)((x1 - x) * (y1 - y));
                    procedure.ProcessScanLine(isy - 1, isx - 1, isx, value);
                }
                else // Начальная часть сегмента
                {
                    float width = (float)(x1 - x);
                    if (y < isy) { procedure.ProcessScanLine(isy - 1, isx - 1, isx, (float)(isy - y) * width); }
                    for (int iy = isy; iy < iey; iy++) { procedure.ProcessScanLine(iy, isx - 1, isx, width); }
                    if (y1 > iey) { procedure.ProcessScanLine(iey, isx - 1, isx, (float)(y1 - iey) * width); }
                }
            }
            else if (isy > iey) // Части сегмента начальной строки и части сегмента конечной строки
            {
                // Within one row, the left partial cell, the run of whole columns [isx, iex) and
                // the right partial cell are each scaled by the rectangle's height within that
                // row.
                float height = (float)(y1 - y);
                if (x < isx) { procedure.ProcessScanLine(isy - 1, isx - 1, isx, (float)(isx - x) * height); }
                if (isx < iex) { procedure.ProcessScanLine(isy - 1, isx, iex, height); }
                if (x1 > iex) { procedure.ProcessScanLine(isy - 1, iex, iex + 1, (float)(x1 - iex) * height); }
            }
            else // Вариант 1: начальные части сегментов начальной и конечной линий, полные линии и конечные части сегментов конечной линий; // Начальная часть сегмента
            {
                // Части сегментов начальной строки
                if (y < isy)
                {
                    float height = (float)(isy - y);
                    if (x < isx) { procedure.ProcessScanLine(isy - 1, isx - 1, isx, (float)(isx - x) * height); }
                    if (isx < iex) { procedure.ProcessScanLine(isy - 1, isx, iex, height); }
                    if (x1 > iex) { procedure.ProcessScanLine(isy - 1, iex, iex + 1, (float)(x1 - iex) * height); }
                }
                // In full rows, whole columns get 1 and edge cells get the fraction of their width
                // inside. Example: x from 1.25 to 4.5 gives 0.75 for column 1, 1 for columns 2 and
                // 3, and 0.5 for column 4.
                for (int iy = isy; iy < iey; iy++)
                {
                    if (x < isx) { procedure.ProcessScanLine(iy, isx - 1, isx, (float)(isx - x)); }
                    if (isx < iex) { procedure.ProcessScanLine(iy, isx, iex, 1f); }
                    if (x1 > iex) { procedure.ProcessScanLine(iy, iex, iex + 1, (float)(x1 - iex)); }
                }
                if (y1 > iey)
                {
                    float height = (float)(y1 - iey);
                    if (x < isx) { procedure.ProcessScanLine(iey, isx - 1, isx, (float)(isx - x) * height); }
                    if (isx < iex) { procedure.ProcessScanLine(iey, isx, iex, height); }
                    if (x1 > iex) { procedure.ProcessScanLine(iey, iex, iex + 1, (float)(x1 - iex) * height); }
                }
            }
        }

        #endregion

        #region Вспомогательные свойства и методы растеризации многоугольников

        #region Сегменты многоугольника

        /// <summary>
        /// One edge piece lying within a single cell row. Height is its signed vertical extent,
        /// negative for edges running toward larger y. Slope is |dy/dx| with the same sign, so
        /// Slope × (EX − SX) equals Height, and the row sweep relies on that to ramp coverage
        /// across the piece.
        /// </summary>
        private struct Segment : IComparable<Segment>
        {
            /// <summary>
            /// Сегмент проходит в пределах сканирующей строки
            /// </summary>
            public int Line;

            /// <summary>
            /// Начало сегмента
            /// </summary>
            public float SX;

            /// <summary>
            /// Конец сегмента
            /// </summary>
            public float EX;

            /// <summary>
            /// Высота сегмента
            /// </summary>
            public float Height;
            
            /// <summary>
            /// Наклон сегмента (солгасно формуле X2=X1+(Z-Z1)*Slope)
            /// </summary>
            public float Slope;

            /// <summary>
            /// Ordering by row and then by left x groups each row's pieces together in sweep order.
            /// </summary>
            public int CompareTo(Segment other)
            {
                if (this.Line < other.Line) { return -1; }
                if (this.Line > other.Line) { return 1; }
                if (this.SX < other.SX) { return -1; }
                if (this.SX > other.SX) { return 1; }
                return 0;
            }
        }

        /// <summary>
        /// Every edge piece of the current primitive: built contour by contour, then normalized and
        /// sorted.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
        private List<Segment> _Segments = new List<Segment>();

        #endregion

        #region Сегменты многоугольника

        /// <summary>
        /// Pieces open at the sweep's current x within one row; removal swaps in the last entry, so
        /// the order carries no meaning.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
        private List<Segment> _Stack = new List<Segment>();

        #endregion

        #region Левые границы отдельных участков плоскости

        /// <summary>
        /// Y values where the clipped outline meets the left clip edge; after sorting, consecutive
        /// pairs become vertical pieces at _ClipSX.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
        private List<float> _Left = new List<float>();

        #endregion

        /// <summary>
        /// Contours are transformed and walked in chunks of at most 16 points, so no buffer the
        /// size of a long contour is needed.
        /// </summary>
        private PointF[] _PointsBuf = new PointF[16];

        /// <summary>
        /// Builds pieces for every contour of the polygon, then adds the left-edge pieces gathered
        /// while walking them.
        /// </summary>
        private void _AddPolygonSegments(Primitive primitive)
        {
            if (primitive.GeometryType != GeometryType.Polygon)
            {
                throw new Exception();
            }

            _Segments.Clear();
            _Left.Clear();
            for (int i = 0; i < primitive.Count; i++)
            {
                this._AddContourSegments(primitive[i].Points);
            }
            this._AddLeftSegments();
        }

        /// <summary>
        /// Walks the closed contour edge by edge. The first chunk starts with the last point, so
        /// the closing edge from the last point to the first comes first. ci counts contour points
        /// already copied, pi is the next buffer index and cp the current transformed, possibly
        /// clipped, point. Example: with 20 points the first chunk holds p19 and p0..p14 (ci 15)
        /// and the second p15..p19 (ci 20); the next refill finds nothing and ends the walk.
        /// </summary>
        private void _AddContourSegments(PointF[] contour)
        {
            int bn = Math.Min(_PointsBuf.Length, contour.Length + 1);
            this._PointsBuf[0] = contour[contour.Length - 1];
            Array.Copy(contour, 0, this._PointsBuf, 1, bn - 1);
            this._TransformPointsBuf(bn);
            int ci = bn - 1;
            int pi = 1;
            PointF cp = this._PointsBuf[0];
            do
            {
                // The buffer is used up, so it is refilled from the contour at ci.
                if (pi >= bn)
                {
                    bn = Math.Min(_PointsBuf.Length, contour.Length - ci);
                    if (bn == 0) { break; }
                    Array.Copy(contour, ci, this._PointsBuf, 0, bn);
                    this._TransformPointsBuf(bn);
                    ci += bn;
                    pi = 0;
                }

                // Точки лежат выше плоскости
                if (cp.Y < this._ClipSY)
                {
                    // Points above the top clip row are skipped until one lies below it, and the
                    // edge's crossing with that row becomes the current point. Coverage in a row
                    // depends only on pieces in that row, so the dropped part changes no emitted
                    // cell.
                    for (; pi < bn; pi++)
                    {
                        PointF prevPoint = cp;
                        cp = this._PointsBuf[pi];
                        if (cp.Y > this._ClipSY)
                        {
                            cp = this._GetCrossHorz(this._ClipSY, prevPoint, cp);
                            break;
                        }
                    }
                    continue;
                }

                // Точки лежат ниже плоскости
                if (cp.Y > this._ClipEY)
                {
                    // Likewise, points below the bottom clip row are skipped until the edge comes
                    // back across it.
                    for (; pi < bn; pi++)
                    {
                        PointF prevPoint = cp;
                        cp = this._PointsBuf[pi];
                        if (cp.Y < this._ClipEY)
                        {
                            cp = this._GetCrossHorz(this._ClipEY, prevPoint, cp);
                            break;
                        }
                    }
                    continue;
                }

                // Точки лежат правее плоскости
                if (cp.X > this._ClipEX)
                {
                    // Points right of the clip are skipped up to the crossing with the right edge.
                    // A row sweep emits cells only up to _ClipEX, and their coverage comes from
                    // pieces to their left, so the outside part changes nothing.
                    for (; pi < bn; pi++)
                    {
                        PointF prevPoint = cp;
                        cp = this._PointsBuf[pi];
                        if (cp.X < this._ClipEX)
                        {
                            cp = this._GetCrossVert(this._ClipEX, prevPoint, cp);
                            break;
                        }
                    }
                    continue;
                }

                // Точки лежат левее плоскости
                #region Точки лежат левее плоскости
                if (cp.X < this._ClipSX)
                {
                    // Left of the clip, the outline still shapes the covered area, so this part is
                    // replaced by a vertical stretch on _ClipSX. The entry y is recorded here, and
                    // the exit y after the walk.
                    this._Left.Add(cp.Y);
                    for (; pi < bn; pi++)
                    {
                        PointF prevPoint = cp;
                        cp = this._PointsBuf[pi];
                        if (cp.X > this._ClipSX) { cp = this._GetCrossVert(this._ClipSX, prevPoint, cp); break; }
                        if (cp.Y < this._ClipSY) { pi++; break; } // Дополнительно этот сегмент просто не добавляется при обработке сканирующих линий
                        if (cp.Y > this._ClipEY) { pi++; break; } // Дополнительно этот сегмент просто не добавляется при обработке сканирующих линий
                    }
                    // The exit y is clamped to the clip rows, because the walk may have stopped on
                    // a point lying above or below them.
                    if (cp.Y < this._ClipSY) { this._Left.Add(this._ClipSY); }
                    else if (cp.Y > this._ClipEY) { this._Left.Add(this._ClipEY); }
                    else { this._Left.Add(cp.Y); }
                    continue;
                }
                #endregion;

                // Обработка очередного сегмента
                PointF sp = cp;
                // sp lies inside the clip here, since every outside case above ends with continue.
                cp = this._PointsBuf[pi];
                PointF ep = cp;
                pi++;

                if (cp == sp) { continue; } // "Одноточечные" сегменты не обрабатывем

                // Указанная ниже обработка приводит очередной сегмент к пределам отсекающей плоскости:
                // Находим пересечения с плоскостью, если нужно, меняем точки местами, если нужно, создаем левые сегменты

                // Точка начинается за левой границей
                if (ep.X < this._ClipSX)
                {
                    // Добавляем начальную точку
                    ep = this._GetCrossVert(this._ClipSX, sp, ep);
                    // Корректируем положение точки
                    if (ep.Y < this._ClipSY) { ep = this._GetCrossHorz(this._ClipSY, sp, ep); }
                    else if (ep.Y > this._ClipEY) { ep = this._GetCrossHorz(this._ClipEY, sp, ep); }
                    else
                    {
                        // When the left-edge crossing lies within the clip rows, the crossing y
                        // and the endpoint's y, clamped to the clip rows, are recorded. cp keeps
                        // the original endpoint, so the next pass starts in the left-of-clip
                        // branch from it.
                        this._Left.Add(ep.Y);
                        if (cp.Y < this._ClipSY)
                        {
                            this._Left.Add(this._ClipSY);
                        }
                        else if (cp.Y > this._ClipEY)
                        {
                            this._Left.Add(this._ClipEY);
                        }
                        else
                        {
                            this._Left.Add(cp.Y);
                        }
                    }
                    
                }
                // Точка начинается за правой границей
                else if (ep.X > this._ClipEX)
                {
                    // An edge ending past the right edge is cut there; the rest is dropped, as
                    // above.
                    ep = this._GetCrossVert(this._ClipEX, sp, ep);
                }

                // Корректируем положение точки "по вертикали" и добавляем левый сегмент, если точка начинается левее плоскости
                if (ep.Y < this._ClipSY)
                {
                    // An end that still lies above or below the clip rows is pulled back to that
                    // clip row.
                    ep = this._GetCrossHorz(this._ClipSY, sp, ep);
                }
                else if (ep.Y > this._ClipEY)
                {
                    ep = this._GetCrossHorz(this._ClipEY, sp, ep);
                }

                // Orients the edge so that y1 < y2. ss is -1 when the edge runs toward larger y
                // and +1 otherwise, and becomes the sign of every piece's height. Horizontal edges
                // add no height and are skipped.
                float x1, y1, x2, y2;
                int ss;
                if (sp.Y < ep.Y)
                {
                    x1 = sp.X;
                    y1 = sp.Y;
                    x2 = ep.X;
                    y2 = ep.Y;
                    ss = -1;
                }
                else if (sp.Y > ep.Y)
                {
                    x1 = ep.X;
                    y1 = ep.Y;
                    x2 = sp.X;
                    y2 = sp.Y;
                    ss = 1;
                }
                else
                {
                    continue;
                }

                // The edge spans rows ys..ye-1. A vertical edge has x2 == x1 and so an infinite
                // slope, which is harmless: its pieces have EX == SX, and the sweep adds their
                // height directly.
                int ys = (int)Math.Floor(y1);
                int ye = (int)Math.Ceiling(y2);
                float slope = Math.Abs((y2 - y1) / (x2 - x1));
                if (ye - ys == 1)
                {
                    Segment seg = new Segment();
                    seg.Line = ys;
                    seg.SX = x1;
                    seg.EX = x2;
                    seg.Height = (y2 - y1) * ss;
                    seg.Slope = slope * ss;
                    this._Segments.Add(seg);
                }
                else
                {
                    // Longer edges are cut at each whole row: stepX is the x change per row, and
                    // cx is where the edge crosses the next row boundary. Example: (0, 0.5) to (3,
                    // 3.5) gives ys 0, ye 4 and stepX 1. That yields row 0 over [0, 0.5] with
                    // height 0.5, rows 1 and 2 with height 1, and row 3 over [2.5, 3] with height
                    // 0.5, all times ss.
                    double stepX = (x2 - x1) / (y2 - y1);
                    double cx = x1 + ((ys + 1) - y1) * stepX;
                    
                    Segment seg1;
                    seg1.Line = ys;
                    seg1.SX = x1;
                    seg1.EX = (float)cx;
                    seg1.Height = ((ys + 1) - y1) * ss;
                    seg1.Slope = slope * ss;
                    this._Segments.Add(seg1);

                    for (int line = ys + 1; line < ye - 1; line++)
                    {
                        Segment segN;
                        segN.Line = line;
                        segN.SX = (float)cx;
                        cx += stepX;
                        segN.EX = (float)cx;
                        segN.Height = ss;
                        segN.Slope = slope * ss;
                        this._Segments.Add(segN);
                    }

                    Segment seg2;
                    seg2.Line = ye - 1;
                    seg2.SX = (float)cx;
                    seg2.EX = x2;
                    seg2.Height = (y2 - (ye - 1)) * ss;
                    seg2.Slope = slope * ss;
                    this._Segments.Add(seg2);
                }
            } while (true);
        }

        /// <summary>
        /// Sorts the left-edge y values and turns each consecutive pair into vertical pieces at
        /// _ClipSX, split by row; an unpaired last value is ignored. Heights here are always
        /// positive and SX equals EX, so the sweep adds them to hp. Example: 1.5 and 3.25 give rows
        /// 1, 2 and 3 with heights 0.5, 1 and 0.25.
        /// </summary>
        private void _AddLeftSegments()
        {
            this._Left.Sort();
            for (int i = 0; i + 1 < this._Left.Count; i += 2)
            {
                float sy = this._Left[i];
                float ey = this._Left[i + 1];
                if (sy != ey)
                {
                    int iy = (int)Math.Floor(sy);
                    if (iy + 1 >= ey)
                    {
                        Segment seg = new Segment();
                        seg.Line = iy;
                        seg.SX = this._ClipSX;
                        seg.EX = this._ClipSX;
                        seg.Height = ey - sy;
                        seg.Slope = float.PositiveInfinity;
                        this._Segments.Add(seg);
                    }
                    else
                    {
                        Segment seg1 = new Segment();
                        seg1.Line = iy;
                        seg1.SX = this._ClipSX;
                        seg1.EX = this._ClipSX;
                        seg1.Height = iy + 1 - sy;
                        seg1.Slope = float.PositiveInfinity;
                        this._Segments.Add(seg1);
                        iy++;
                        while (iy + 1 < ey)
                        {
                            Segment segN = new Segment();
                            segN.Line = iy;
                            segN.SX = this._ClipSX;
                            segN.EX = this._ClipSX;
                            segN.Height = 1;
                            segN.Slope = float.PositiveInfinity;
                            this._Segments.Add(segN);
                            iy++;
                        }
                        if (iy < ey)
                        {
                            Segment seg2 = new Segment();
                            seg2.Line = iy;
                            seg2.SX = this._ClipSX;
                            seg2.EX = this._ClipSX;
                            seg2.Height = ey - iy;
                            seg2.Slope = float.PositiveInfinity;
                            this._Segments.Add(seg2);
                        }
                    }
                }
            }
        }

        #region Расчет точек в пределах отсекающей плоскости

        /// <summary>
        /// Returns x where the line through s and e meets height y; every caller passes points on
        /// opposite sides of y, so the divisor is non-zero.
        /// </summary>
        private PointF _GetCrossHorz(float y, PointF s, PointF e)
        {
            return new PointF(s.X + (y - s.Y) * (e.X - s.X) / (e.Y - s.Y), y);
        }

        /// <summary>
        /// Returns y where the line meets the vertical x. Values in (-1, 1) are pushed through -2
        /// and back in float, which turns -0 into +0 and rounds tiny magnitudes such as 1e-9 to
        /// exactly 0.
        /// </summary>
        private PointF _GetCrossVert(float x, PointF s, PointF e)
        {
            float y=s.Y + (x - s.X) * (e.Y - s.Y) / (e.X - s.X);
            if (y > -1.0f && y < 1.0f)
            {
                y = y - 2.0f + 2.0f; // Исправляем случаи "отрицательного нуля"
            }
            return new PointF(x, y);
        }

        #endregion

        #region Трансформация координат

        /// <summary>
        /// Maps the first n buffer points to cell units. The full affine branch needs both rotation
        /// terms non-zero; otherwise only scale and shift apply. Every branch, the identity one
        /// included, snaps y in (-1, 1) through ±2 like _GetCrossVert, so y within about 1e-7 of
        /// zero is stored as 0.
        /// </summary>
        private void _TransformPointsBuf(int n)
        {
            if (this._M11 != 1.0 || (this._M12 != 0.0 && this._M21 != 0.0) || (this._M22 != 1.0 || this._DX != 0.0 || this._DY != 0.0))
            {
                if (this._M12 != 0.0 && this._M21 != 0.0) // Вауриант сразу с реальным поворотом
                {
                    for (int i = 0; i < n; i++)
                    {
                        PointF point = this._PointsBuf[i];
                        point = new PointF(
                            (float)(point.X * this._M11 + point.Y * this._M21 + this._DX),
                            (float)(point.X * this._M12 + point.Y * this._M22 + this._DY));
                        if (point.Y > -1.0 && point.Y < 1.0)
                        {
                            point.Y = (float)(point.Y + 2.0) - 2.0f;
                        }
                        this._PointsBuf[i] = point;
                    }
                }
                else // Вариант с нулевым углом поворота
                {
                    for (int i = 0; i < n; i++)
                    {
                        PointF point = this._PointsBuf[i];
                        point = new PointF(
                            (float)(point.X * this._M11 + this._DX),
                            (float)(point.Y * this._M22 + this._DY));
                        if (point.Y > -1.0 && point.Y < 1.0)
                        {
                            point.Y = (float)(point.Y + 2.0) - 2.0f;
                        }
                        this._PointsBuf[i] = point;
                    }
                }
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    PointF point = this._PointsBuf[i];
                    if (point.Y > -1.0 && point.Y < 1.0)
                    {
                        point.Y = (float)(point.Y + 2.0) - 2.0f;
                    }
                    this._PointsBuf[i] = point;
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes SX &lt;= EX in every piece, so sorting by SX orders pieces by their left end and
        /// the sweep can close each one at EX.
        /// </summary>
        private void _NormalizeSegmentsXOrder()
        {
            for (int i = 0; i < this._Segments.Count; i++)
            {
                Segment seg = this._Segments[i];
                if (seg.SX > seg.EX)
                {
                    float tmp = seg.SX;
                    seg.SX = seg.EX;
                    seg.EX = tmp;
                    this._Segments[i] = seg;
                }
            }
        }

        /// <summary>
        /// Splits the sorted list into runs of equal Line and sweeps each run as indices [start,
        /// end). cl starts at -1 only as a sentinel, and a first row of -1 still works because gl
        /// is already 0; an empty list emits nothing.
        /// </summary>
        private void _ProcessScanLines()
        {
            int si = 0;
            int gl = 0;
            int cl = -1;
            for (; si < _Segments.Count; si++)
            {
                Segment cseg = _Segments[si];
                if (cseg.Line != cl)
                {
                    if (si > gl) { this._ProcessScanLine(cl, gl, si); }
                    cl = cseg.Line;
                    gl = si;
                }
            }
            if (si > gl)
            {
                this._ProcessScanLine(cl, gl, si);
            }
        }

        /// <summary>
        /// Sweeps one row from left to right. hp is coverage from pieces already passed completely,
        /// x the extra height ramped in by open sloped pieces, dx the sum of their slopes, cx the
        /// current x, and width the area gathered so far in cell minSeg. Each step moves to the
        /// nearest event: the next cell boundary, the left end nextX of the next piece, or the
        /// right end minSegX of the open piece closing first. The area between events is (hp + x +
        /// dx·d/2)·d over a distance d.
        /// </summary>
        private void _ProcessScanLine(int line, int si, int ei)
        {
            int currentSi = si;
            Segment cseg = _Segments[currentSi];
            int minSeg = (int)Math.Floor(cseg.SX);


            double width = 0.0;
            double hp = 0.0;
            double x = 0.0;
            double dx = 0.0;

            float cx = minSeg;

            float nextX = cseg.SX;
            float minSegX = float.PositiveInfinity;
            int closeStackPtr = -1;

            do
            {
                if (minSeg + 1 < nextX && minSeg + 1 < minSegX)
                {
                    float nextStop = Math.Min(nextX, minSegX);

                    // With the slopes of the open edges summing to zero, the cells up to the next
                    // event have constant coverage hp + x and are emitted as one run.
                    if (dx == 0.0 && cx == minSeg)
                    {
                        // With no piece left to open or close, the loop ends, and the code after
                        // it fills the rest of the row with hp.
                        if (nextStop == float.PositiveInfinity)
                        {
                            break;
                        }

                        int nextStopInt = (int)Math.Floor(nextStop);

                        if (hp + x > 0.0)
                        {
                            _RasterizingProcessor.ProcessScanLine(line, minSeg, nextStopInt, (float)(hp + x));
                        }

                        minSeg = nextStopInt;
                        cx = minSeg;
                        continue;
                    }

                    // Finishes cell minSeg. Example: hp 0, x 0, dx 0.5 from cx 2 to 3 adds (0 +
                    // 0.25) × 1 = 0.25 and raises x to 0.5. Only positive coverage is emitted.
                    double pdx = minSeg + 1 - cx;
                    width += ((hp + x + dx * pdx * 0.5) * pdx);
                    x += dx * pdx;

                    if (width > 0.0)
                    {
                        _RasterizingProcessor.ProcessScanLine(line, minSeg, minSeg + 1, (float)(width));
                    }

                    // A non-zero dx means open pieces remain, so an infinite next stop here is an
                    // inconsistent state and throws.
                    if (dx != 0.0 && nextStop == float.PositiveInfinity)
                    {
                        throw new Exception();
                    }

                    minSeg++;
                    cx = minSeg;
                    width = 0.0;
                    continue;
                }

                if (nextX < minSegX) // Выполняем просчет до конца сегмента и добавляем новый сегмент, и продолжаем
                {
                    // A piece with horizontal extent is pushed and ramps coverage through dx until
                    // its EX. A piece with SX == EX, such as a vertical edge or a left-clip
                    // stretch, adds its whole height to hp at once.
                    double pdx = nextX - cx;
                    width += ((hp + x + dx * pdx * 0.5) * pdx);
                    x += dx * pdx;

                    if (cseg.EX > cseg.SX)
                    {
                        dx += cseg.Slope;
                        this._Stack.Add(cseg);
                        if (cseg.EX < minSegX)
                        {
                            minSegX = cseg.EX;
                            closeStackPtr = _Stack.Count - 1;
                        }
                    }
                    else
                    {
                        hp += cseg.Height;
                    }

                    cx = nextX;
                    currentSi++;
                    if (currentSi < ei)
                    {
                        cseg = _Segments[currentSi];
                        nextX = cseg.SX;
                    }
                    else
                    {
                        nextX = float.PositiveInfinity;
                    }
                    continue;
                }

                // Закрываем текущий открытый сегмент и идем далее до следующего сегмента
                Segment finishSeg = _Stack[closeStackPtr];
                // Closing a piece moves its height from the ramp x into the constant hp. Since
                // Slope × (EX − SX) equals Height, x has grown by about Height across the piece,
                // so subtracting it keeps hp + x unchanged while ending the ramp.
                double pdxF = minSegX - cx;
                width += ((hp + x + dx * pdxF * 0.5) * pdxF);
                x += dx * pdxF;
                hp += finishSeg.Height;
                x -= finishSeg.Height;
                cx = minSegX;

                // The piece is removed by overwriting it with the last entry. The next closing
                // piece and the slope sum are then recomputed from what remains, and x is zeroed
                // once the stack is empty, which discards accumulated rounding.
                _Stack[closeStackPtr] = _Stack[_Stack.Count - 1];
                _Stack.RemoveAt(_Stack.Count - 1);
                minSegX = float.PositiveInfinity;
                closeStackPtr = -1;
                dx = 0.0;
                for (int ci = 0; ci < _Stack.Count; ci++)
                {
                    Segment cStackSeg = _Stack[ci];
                    if (cStackSeg.EX < minSegX)
                    {
                        minSegX = cStackSeg.EX;
                        closeStackPtr = ci;
                    }
                    dx += cStackSeg.Slope;
                }
                if (_Stack.Count == 0)
                {
                    x = 0.0;
                }
            } while (true);

            // Cells from the last boundary up to _ClipEX, exclusive, take the row's remaining
            // coverage hp; with an unbounded clip the run reaches int.MaxValue.
            if (hp > 0.0 && minSeg < _ClipEX) // Видимый правый край
            {
                _RasterizingProcessor.ProcessScanLine(line, minSeg, _ClipEX, (float)(hp));
            }
        }

        #endregion
    }
}
