/*
 * Builds vertex, cross and contour tables from polygon and polyline parts, and from them computes
 * intersections, point-in-area tests and an interior point of a polygon. Each public processor
 * calls Init, feeds every part through the contour builders and then calls FindCrosses, a
 * selection routine and a builder. The contour builders shift and optionally jitter each vertex,
 * drop repeats and seal each contour with a forward and a backward cross. Selection disables or
 * flips crosses by count parity and by operand membership. Point tests count edge crossings with
 * half-open rules, segment tests solve for the crossing with determinants, and a recursive box
 * scan finds an interior point.
 */
using Cylevo.InterMap.Geometry.Utilities;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Threading.Tasks;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Implementation;


namespace Cylevo.InterMap.Geometry.Implementation
{
    internal partial class GeometryProcessor
    {
        #region AddContour

        /// <summary>
        /// Seals the contour that starts at _ContourStartVertex. It closes the contour if asked and
        /// drops it when too short. It then attaches a forward cross to the first edge and a
        /// backward cross to the last edge, and records the contour with its bounds.
        /// </summary>
        private void ContourEnd(bool isClosed, Operand operand)
        {
            // Doubling copies only the used entries, so a full table of 16 becomes 32 with 16 live
            // records.
            if (_ContoursCount >= _Contours.Length)
            {
                Contour[] newData = _Contours;
                _Contours = new Contour[_Contours.Length * 2];
                Array.Copy(newData, _Contours, _ContoursCount);
            }

            // Two crosses are written below. The +1 makes the table grow when only one free slot
            // is left.
            if (_CrossesCount + 1 >= _Crosses.Length)
            {
                Cross[] newData = _Crosses;
                _Crosses = new Cross[_Crosses.Length * 2];
                Array.Copy(newData, _Crosses, _CrossesCount);
            }

            int sv = _ContourStartVertex;       // Start vertex
            if (isClosed)
            {
                // Repeats the first vertex so the last edge returns to the start. The offset is
                // taken off because ContourAddVertex adds it back. If the previous vertex already
                // equals the start, no second copy is stored.
                ContourAddVertex(_Vertices[sv].X - _OffsetX, _Vertices[sv].Y - _OffsetY);

                // A closed ring needs three distinct vertices plus the repeat: a triangle gives 4
                // entries. With fewer, rolling _VerticesCount back to sv drops the contour, with
                // no crosses and no record.
                if (_VerticesCount - sv < 4)
                {
                    _VerticesCount = sv;
                    return;
                }
            }
            else if (_VerticesCount - sv < 2)
            {
                _VerticesCount = sv;
                return;
            }

            int ev = _VerticesCount - 1;         // Last vertex
            // Writes to the slot just before sv, so sv must be at least 1. For a closed ring the
            // last vertex repeats the first, so this slot holds the true predecessor of the start
            // vertex.
            _Vertices[sv - 1].X = _Vertices[ev - 1].X;      // Make prev to end
            _Vertices[sv - 1].Y = _Vertices[ev - 1].Y;

            // Reversed is set when the first edge sv to sv+1 runs toward lower y. It is also set
            // when the edge is horizontal and runs toward higher x.
            int xf = _CrossesCount++;                       // Forward cross
            _Crosses[xf] = new Cross(0, sv, operand);

            if (_Vertices[sv + 1].Y < _Vertices[sv].Y)
                _Crosses[xf].Flags |= CrossFlags.Reversed;
            else if (_Vertices[sv + 1].Y == _Vertices[sv].Y && _Vertices[sv + 1].X > _Vertices[sv].X)
                _Crosses[xf].Flags |= CrossFlags.Reversed;

            // Applies the same direction rule to the last edge, ev-1 to ev.
            int xb = _CrossesCount++;                       // Backward cross
            _Crosses[xb] = new Cross(1, ev - 1, operand);

            if (_Vertices[ev].Y < _Vertices[ev - 1].Y)
                _Crosses[xb].Flags |= CrossFlags.Reversed;
            else if (_Vertices[ev].Y == _Vertices[ev - 1].Y && _Vertices[ev].X > _Vertices[ev - 1].X)
                _Crosses[xb].Flags |= CrossFlags.Reversed;

            _Vertices[sv].ForwardCross = xf;
            _Vertices[ev].BackwardCross = xb;

            // With one segment, the first and the last edge are the same edge, so the two crosses
            // link straight to each other. Otherwise the neighbouring vertices refer to them.
            if (ev - sv == 1)       // Contour arm
            {
                _Crosses[xf].Next = xb;
                _Crosses[xb].Prev = xf;
            }
            else                    // Regular contour
            {
                _Vertices[sv + 1].BackwardCross = xf;
                _Vertices[ev - 1].ForwardCross = xb;
            }

            if (isClosed)
            {
                // Only a closed ring joins its end crosses. An open line keeps two free ends.
                ConnectCrosses(xf, xb);
            }
            
            // The bounds start at the first vertex, so the else-if cannot miss a value: while min
            // is at most max, no value is both below min and above max. The closing repeat lies
            // inside the range.
            float minX = _Vertices[sv].X, minY = _Vertices[sv].Y;
            float maxX = minX, maxY = minY;

            for (int i = sv + 1; i <= ev; i++)
            {
                float x = _Vertices[i].X;
                float y = _Vertices[i].Y;

                if (x < minX)
                    minX = x;
                else if (x > maxX)
                    maxX = x;

                if (y < minY)
                    minY = y;
                else if (y > maxY)
                    maxY = y;
            }

            // S and E are inclusive vertex indices, so the contour's edges are i to i+1 for i in
            // [S, E).
            _Contours[_ContoursCount++] = new Contour(sv, ev, minX, minY, maxX, maxY, operand);
        }

        /// <summary>
        /// Appends a vertex in offset coordinates and returns its index. A point equal to the
        /// previous one returns the previous index instead. Input (1,1),(1,1),(2,1) stores two
        /// vertices, and the second call returns the first index. The first vertex of a contour is
        /// always stored, even when it equals the last vertex of the previous contour.
        /// </summary>
        private int ContourAddVertex(float x, float y)
        {
            if (_VerticesCount >= _Vertices.Length)
            {
                Vertex[] newData = _Vertices;
                _Vertices = new Vertex[_Vertices.Length * 2];
                Array.Copy(newData, _Vertices, _VerticesCount);
            }

            // The offset is added before the duplicate test, so the comparison works on shifted
            // values.
            x += _OffsetX;
            y += _OffsetY;

            if (x == _ContourPrevX && y == _ContourPrevY && _VerticesCount != _ContourStartVertex)
            {
                return _VerticesCount - 1;
            }
            else
            {
                _Vertices[_VerticesCount] = new Vertex(x, y);

                _ContourPrevX = x;
                _ContourPrevY = y;

                return _VerticesCount++;
            }
        }

        /// <summary>
        /// NextDouble is in [0,1), so each axis moves by an amount in [-_NoiseLevel, _NoiseLevel).
        /// With a level of 0.5, an x of 10 becomes a value in [9.5, 10.5). The jitter comes before
        /// the duplicate test, so repeated input points usually no longer merge.
        /// </summary>
        private int ContourAddNoiseVertex(float x, float y)
        {
            if (_NoiseLevel > 0)
            {
                x += (float)((_Random.NextDouble() * 2 - 1) * _NoiseLevel);
                y += (float)((_Random.NextDouble() * 2 - 1) * _NoiseLevel);
            }

            return ContourAddVertex(x, y);
        }
        
        /// <summary>
        /// Builds a closed contour from one part. The noise check is made once outside the loop.
        /// ContourEnd(true) closes the ring, so the input need not repeat its first point. If the
        /// input does repeat it and there is no noise, the repeat merges with the closing vertex.
        /// </summary>
        private void AddPolygonContour(PointF[] polygon, Operand operand)
        {
            int count = polygon.Length;

            ContourBegin();

            if (_NoiseLevel > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    ContourAddNoiseVertex(polygon[i].X, polygon[i].Y);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    ContourAddVertex(polygon[i].X, polygon[i].Y);
                }
            }

            ContourEnd(true, operand);
        }

        /// <summary>
        /// Builds an open contour from one part. If fewer than two distinct points remain,
        /// ContourEnd discards it.
        /// </summary>
        private void AddLineContour(PointF[] line, Operand operand)
        {
            int count = line.Length;
            
            ContourBegin();

            if (_NoiseLevel > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    ContourAddNoiseVertex(line[i].X, line[i].Y);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    ContourAddVertex(line[i].X, line[i].Y);
                }
            }

            ContourEnd(false, operand);
        }

        #endregion

        #region Contains

        /// <summary>
        /// Returns one extent per part, in the same order as the parts, as IsPtInPolygon expects.
        /// It reads points[0], so every part needs at least one point. It scans the part's Count
        /// entries, not the array length.
        /// </summary>
        private ExtentF[] GetPartsBounds(Primitive primitive)
        {
            ExtentF[] extents = new ExtentF[primitive.Count];
            for (int p = 0; p < primitive.Count; p++)
            {
                PointF[] points = primitive[p].Points;
                int count = primitive[p].Count;

                float minX = points[0].X, minY = points[0].Y;
                float maxX = minX, maxY = minY;
                for (int i = 0; i < count; i++)
                {
                    float x = points[i].X;
                    float y = points[i].Y;

                    if (x < minX)
                        minX = x;
                    else if (x > maxX)
                        maxX = x;

                    if (y < minY)
                        minY = y;
                    else if (y > maxY)
                        maxY = y;
                }

                extents[p] = new ExtentF(minX, minY, maxX, maxY, 0);
            }

            return extents;
        }

        /// <summary>
        /// Gives the parity of edges crossed by a ray from the point toward +x. An upward edge
        /// counts when sy &lt;= py &lt; ey and the point is on or left of it. A downward edge
        /// counts when ey &lt;= py &lt; sy and the point is right of it. Horizontal edges never
        /// count. For the square (0,0),(2,0),(2,2),(0,2),(0,0) and the point (1,1), only the edge
        /// at x=2 counts, so the result is true.
        /// </summary>
        private bool IsPtInContour(double px, double py, float lsx, float lsy, float lex, float ley, int contour)
        {
            bool result = false;

            int sv = _Contours[contour].S;
            int ev = _Contours[contour].E;

            for (int i = sv; i < ev; i++)
            {
                float sx = _Vertices[i].X;
                float sy = _Vertices[i].Y;
                float ex = _Vertices[i + 1].X;
                float ey = _Vertices[i + 1].Y;

                if (py >= sy && py < ey)
                {
                    if (Det(ex - sx, px - sx, ey - sy, py - sy) >= 0)
                    {
                        result = !result;
                        // The first determinant is zero when the edge is parallel to the segment
                        // from (lsx,lsy) to (lex,ley). The second is zero when sx,sy lies on that
                        // segment's line. Together they mean the edge lies on that line, and the
                        // toggle is undone, so such an edge adds nothing.
                        if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                            Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                        {
                            result = !result;
                        }
                    }
                }
                else if (py < sy && py >= ey && Det(ex - sx, px - sx, ey - sy, py - sy) < 0)
                {
                    result = !result;
                    if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                        Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                    {
                        result = !result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a signed crossing count instead of a parity. Ascending edges add 1 and
        /// descending edges subtract 1, along the same +x ray. For the counter-clockwise square
        /// (0,0),(2,0),(2,2),(0,2),(0,0) and the point (1,1), the edge at x=2 adds 1 and the edge
        /// at x=0 fails det&lt;0, so the result is 1.
        /// </summary>
        private int IsPtOnContour(double px, double py, float lsx, float lsy, float lex, float ley, int contour)
        {
            int result = 0;

            int s = _Contours[contour].S;
            int e = _Contours[contour].E;
            
            bool isHorizontal = false;
            // Seeds the flag from the nearest non-horizontal edge, found by walking back from the
            // last edge. The flag is true when that edge descends. It stays false if every edge is
            // horizontal.
            for (int i = e - 1; i >= s; i--)
            {
                float y1 = _Vertices[i].Y;
                float y2 = _Vertices[i + 1].Y;

                if (y1 < y2) { isHorizontal = false; break; }
                if (y1 > y2) { isHorizontal = true; break; }
            }

            for (int i = s; i < e; i++)
            {
                float sx = _Vertices[i].X;
                float sy = _Vertices[i].Y;
                float ex = _Vertices[i + 1].X;
                float ey = _Vertices[i + 1].Y;

                if (sy < ey)        // Sv
                {
                    // The y range is open at the bottom and closed at the top here. A vertex
                    // exactly at ray height is handled by the next branch instead.
                    if (sy < py && py <= ey)
                    {
                        if (Det(ex - sx, px - sx, ey - sy, py - sy) >= 0)
                        {
                            result++;
                        }
                        else if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                            Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                        {
                            result++;
                        }
                    }
                    else if (sy == py && isHorizontal)
                    {
                        if (Det(ex - sx, px - sx, ey - sy, py - sy) >= 0)
                        {
                            result++;
                        }
                        else if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                            Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                        {
                            result++;
                        }
                    }
	                // From here on the flag follows the direction of the last non-horizontal edge:
	                // false after an ascent, true after a descent.
	                isHorizontal = false;
                }
                else if (sy > ey)    // Ar
                {
                    // A descending edge that is collinear with the segment gets the 1 added back,
                    // so it nets zero.
                    if (ey <= py && py < sy && Det(ex - sx, px - sx, ey - sy, py - sy) < 0)
                    {
                        result--;
                        if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                            Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                        {
                            result++;
                        }
                    }
                    // A vertex at ray height after an ascent, so the ring turns downward there.
                    // With sy == py, det < 0 reduces to px < sx.
                    if (sy == py && !isHorizontal && Det(ex - sx, px - sx, ey - sy, py - sy) < 0)
                    {
                        result--;
                        if (Det(lex - lsx, ex - sx, ley - lsy, ey - sy) == 0 &&
                            Det(sx - lsx, lex - lsx, sy - lsy, ley - lsy) == 0)
                        {
                            result++;
                        }
                    }
                    isHorizontal = true;
                }
                else if (py == sy)
                {
                    // A horizontal edge at ray height, with the point strictly inside its x span.
                    // A left-to-right edge counts after an ascent, and a right-to-left edge counts
                    // after a descent.
                    if (sx < px && px < ex)
                    {
                        if (!isHorizontal) result++;
                    }
                    else if (ex < px && px < sx)
                    {
                        if (isHorizontal) result++;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Tests a raw point array whose closing edge, from the last point to the first, is
        /// implied. A point on the boundary returns true at once and sets isPtOnContour. Otherwise
        /// the result is the parity along a +x ray.
        /// </summary>
        private bool IsPtInContour(out bool isPtOnContour, float px, float py, PointF[] contour)
        {
            bool result = false;
            float sx = contour[0].X;
            float sy = contour[0].Y;

            // Walks backward, pairing contour[i] with the point after it. The first edge examined
            // is contour[n-1] to contour[0].
            for (int i = contour.Length - 1; i >= 0; i--)
            {
                float nx = sx;
                float ny = sy;
                sx = contour[i].X;
                sy = contour[i].Y;
                if (sy <= py && py < ny)
                {
                    double det = Det(nx - sx, px - sx, ny - sy, py - sy);
                    if (det >= 0)
                    {
                        if (py < ny) result = !result;
                        // A zero determinant here means the point is collinear and inside the
                        // half-open y range, so it lies on this edge.
                        if (det == 0) { isPtOnContour = true; return true; }
                    }
                }
                else if (ny <= py && py <= sy)
                {
                    double det = Det(nx - sx, px - sx, ny - sy, py - sy);
                    if (det < 0)
                    {
                        if (py < sy) result = !result;
                    }
                    else if (det == 0)
                    {
                        // For a horizontal edge the x span includes sx and excludes nx, in either
                        // direction.
                        if (sy == ny)
                        {
                            if (px >= sx && px < nx) { isPtOnContour = true; return true; }
                            if (px <= sx && px > nx) { isPtOnContour = true; return true; }
                        }
                        else
                        {
                            // A sloped edge counts as touched everywhere except its ny end.
                            if (py != ny) { isPtOnContour = true; return true; }
                        }
                    }
                }
            }
            isPtOnContour = false;
            return result;
        }
        
        /// <summary>
        /// XORs the per-contour parity over the contours of one operand. Contours whose bounding
        /// box excludes the point are skipped. The segment from (sx,sy) to (ex,ey) is passed on so
        /// that edges along its line are ignored.
        /// </summary>
        private bool IsPtInOperand(double px, double py, float sx, float sy, float ex, float ey, Operand operand)
        {
            bool result = false;

            for (int i = 0; i < _ContoursCount; i++)
            {
                if (_Contours[i].Operand == operand && _Contours[i].Extent.Contains((float)px, (float)py))
                {
                    result ^= IsPtInContour(px, py, sx, sy, ex, ey, i);
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the signed counts of IsPtOnContour over the operand's contours whose extent
        /// contains the point.
        /// </summary>
        private int IsPtOnOperand(double px, double py, float sx, float sy, float ex, float ey, Operand operand)
        {
            int result = 0;

            for (int i = 0; i < _ContoursCount; i++)
            {
                if (_Contours[i].Operand == operand && _Contours[i].Extent.Contains(px, py))
                {
                    result += IsPtOnContour(px, py, sx, sy, ex, ey, i);
                }
            }

            return result;
        }

        /// <summary>
        /// XORs the parity across parts, and any boundary touch returns true. bounds must come from
        /// GetPartsBounds for the same primitive, index for index.
        /// </summary>
        private bool IsPtInPolygon(float px, float py, Primitive polygon, ExtentF[] bounds)
        {
            int parts = polygon.Count;
            bool result = false;
            for (int i = 0; i < parts; i++)
            {
                if (bounds[i].Contains(px, py))
                {
                    bool isPtOnContour;
                    result ^= IsPtInContour(out isPtOnContour, px, py, polygon[i].Points);
                    if (isPtOnContour) return true;
                }
            }
            return result;
        }

        #endregion

        #region RelatedAlgo

        /// <summary>
        /// Sums a triangle fan from contour[0]. Each step adds twice the signed area of the
        /// triangle from contour[0], the previous point and the current point. The first two steps
        /// add zero, and a closing repeat of contour[0] adds zero. At least two points are needed.
        /// For (0,0),(1,0),(1,1),(0,1) the steps add 1 and 1, giving 1. The result is positive for
        /// counter-clockwise order in y-up axes.
        /// </summary>
        internal double GetContourArea(PointF[] contour)
        {
            int count = contour.Length;

            double result = 0;

            float x0 = contour[0].X;
            float y0 = contour[0].Y;

            float x = contour[1].X;
            float y = contour[1].Y;

            for (int i = 0; i < count; i++)
            {
                float x2 = contour[i].X;
                float y2 = contour[i].Y;

                double det = (x - x2) * (y - y0) - (y - y2) * (x - x0);

	            result += det;

	            x = x2;
	            y = y2;
            }

            return result * 0.5;
        }

        #endregion

        #region Debug

        /// <summary>
        /// Writes the message and the operation name to Exception.txt, and saves both operands to
        /// A.dat and B.dat. All three paths are relative to the working directory, and existing
        /// files are replaced.
        /// </summary>
        private void OutputExceptionInformation(Exception exception, string operation, Primitive a, Primitive b)
        {
            StreamWriter writer = new StreamWriter("Exception.txt");

            writer.WriteLine("Message:   " + exception.Message);
            writer.WriteLine("Operation: " + operation);
            writer.Close();

            PrimitiveFile.Save("A.dat", a);
            PrimitiveFile.Save("B.dat", b);
        }

        #endregion

        #region Tools
        
        /// <summary>
        /// Returns the 2x2 determinant m11*m22 - m12*m21. Callers pass (ex-sx, px-sx, ey-sy,
        /// py-sy), which gives the cross product of the edge and the point offset. It is positive
        /// when the point lies left of the edge in y-up axes, and zero when collinear.
        /// </summary>
        private double Det(double m11, double m12, double m21, double m22)
        {
            return m11 * m22 - m12 * m21;
        }

        private double SqrDist(float dx, float dy)
        {
            // Converting dx first makes both products use double precision.
            return (double)dx * dx + dy * dy;
        }

        #endregion

        #region Cross

        /// <summary>
        /// Tests two closed segments for a common point, so touching endpoints count. For
        /// (0,0)-(2,2) and (0,2)-(2,0): detVector is 8, det1 is 4 and det2 is 4. Both lie in [0,8],
        /// so the result is true.
        /// </summary>
        private bool IsCrossing(
            float sx1, float sy1, float ex1, float ey1,
            float sx2, float sy2, float ex2, float ey2)
        {
            // By Cramer's rule, det1/detVector is the parameter along segment 1 and det2/detVector
            // is the parameter along segment 2. Checking that each numerator lies between 0 and
            // detVector tests a parameter in [0,1] without dividing. The range is mirrored when
            // detVector is negative.
            double detVector = Det(ex1 - sx1, sx2 - ex2, ey1 - sy1, sy2 - ey2);
            double det1 = Det(sx2 - sx1, sx2 - ex2, sy2 - sy1, sy2 - ey2);
            double det2 = Det(ex1 - sx1, sx2 - sx1, ey1 - sy1, sy2 - sy1);

            if (detVector > 0)
            {
                if (det1 >= 0 && det1 <= detVector &&
                    det2 >= 0 && det2 <= detVector)
                {
                    return true;
                }
            }
            else if (detVector < 0)
            {
                if (det1 <= 0 && det1 >= detVector &&
                    det2 <= 0 && det2 >= detVector)
                {
                    return true;
                }
            }
            else if (det1 == 0 && det2 == 0)
            {
                double scalar1 = (ex1 - sx1) * (ex2 - sx2) + (ey1 - sy1) * (ey2 - sy2);
                double scalar2 = (sx2 - sx1) * (ex2 - sx2) + (sy2 - sy1) * (ey2 - sy2);
                double scalar3 = (ex2 - sx1) * (ex2 - sx2) + (ey2 - sy1) * (ey2 - sy2);
                double scalar4 = (ex1 - sx1) * (sx1 - sx2) + (ey1 - sy1) * (sy1 - sy2);
                double scalar5 = (ex1 - sx1) * (ex1 - sx2) + (ey1 - sy1) * (ey1 - sy2);

                if (scalar1 >= 0)
                {
                    if (scalar2 >= 0 && scalar2 <= scalar1) return true;
                    if (scalar3 >= 0 && scalar3 <= scalar1) return true;
                    if (scalar4 >= 0 && scalar4 <= scalar1) return true;
                    if (scalar5 >= 0 && scalar5 <= scalar1) return true;
                }
                else
                {
                    if (scalar2 <= 0 && scalar2 >= scalar1) return true;
                    if (scalar3 <= 0 && scalar3 >= scalar1) return true;
                    if (scalar4 <= 0 && scalar4 >= scalar1) return true;
                    if (scalar5 <= 0 && scalar5 >= scalar1) return true;
                }
            }
	        return false;
        }

	    /// <summary>
	    /// Uses the same classification as IsCrossing, but returns the point at parameter t along
	    /// segment 1. The example (0,0)-(2,2) with (0,2)-(2,0) gives t = 0.5, so the point is
	    /// (1,1). For collinear overlap it returns the first endpoint that passes, tried in the
	    /// order s2, e2, s1, e1. When nothing is found it returns PointF.Empty.
	    /// </summary>
	    public PointF GetCross(
            float sx1, float sy1, float ex1, float ey1,
		    float sx2, float sy2, float ex2, float ey2)
	    {
            double detVector = Det(ex1 - sx1, sx2 - ex2, ey1 - sy1, sy2 - ey2);
            double det1 = Det(sx2 - sx1, sx2 - ex2, sy2 - sy1, sy2 - ey2);
            double det2 = Det(ex1 - sx1, sx2 - sx1, ey1 - sy1, sy2 - sy1);

            if (detVector > 0)
            {
                if (det1 >= 0 && det1 <= detVector &&
                    det2 >= 0 && det2 <= detVector)
                {
                    double t = det1 / detVector;
                    return new PointF((float)(sx1 + t * (ex1 - sx1)), (float)(sy1 + t * (ey1 - sy1)));
                }
            }
            else if (detVector < 0)
            {
                if (det1 <= 0 && det1 >= detVector &&
                    det2 <= 0 && det2 >= detVector)
                {
                    double t = det1 / detVector;
                    return new PointF((float)(sx1 + t * (ex1 - sx1)), (float)(sy1 + t * (ey1 - sy1)));
                }
            }
            else if (det1 == 0 && det2 == 0)
            {
                double scalar1 = (ex1 - sx1) * (ex2 - sx2) + (ey1 - sy1) * (ey2 - sy2);
                double scalar2 = (sx2 - sx1) * (ex2 - sx2) + (sy2 - sy1) * (ey2 - sy2);
                double scalar3 = (ex2 - sx1) * (ex2 - sx2) + (ey2 - sy1) * (ey2 - sy2);
                double scalar4 = (ex1 - sx1) * (sx1 - sx2) + (ey1 - sy1) * (sy1 - sy2);
                double scalar5 = (ex1 - sx1) * (ex1 - sx2) + (ey1 - sy1) * (ey1 - sy2);

                if (scalar1 >= 0)
                {
                    if (scalar2 >= 0 && scalar2 <= scalar1) return new PointF(sx2, sy2);
                    if (scalar3 >= 0 && scalar3 <= scalar1) return new PointF(ex2, ey2);
                    if (scalar4 >= 0 && scalar4 <= scalar1) return new PointF(sx1, sy1);
                    if (scalar5 >= 0 && scalar5 <= scalar1) return new PointF(ex1, ey1);
                }
                else
                {
                    if (scalar2 <= 0 && scalar2 >= scalar1) return new PointF(sx2, sy2);
                    if (scalar3 <= 0 && scalar3 >= scalar1) return new PointF(ex2, ey2);
                    if (scalar4 <= 0 && scalar4 >= scalar1) return new PointF(sx1, sy1);
                    if (scalar5 <= 0 && scalar5 >= scalar1) return new PointF(ex1, ey1);
                }
            }
            return PointF.Empty;
	    }

        #endregion

        #region Rectangle

        /// <summary>
        /// Bounds are inclusive, so boxes that only touch count. The x ranges [0,1] and [1,2]
        /// overlap.
        /// </summary>
        private bool IsCrossingRectangles(float minx1, float miny1, float maxx1, float maxy1, float minx2, float miny2, float maxx2, float maxy2)
        {
            if (maxx2 >= minx1 && maxx1 >= minx2 && maxy2 >= miny1 && maxy1 >= miny2)
            {
	            return true;
	        }
            return false;
        }

        /// <summary>
        /// True when box 1 lies within box 2. Shared borders are allowed.
        /// </summary>
        private bool IsRectangleInsideRectangle(float minx1, float miny1, float maxx1, float maxy1, float minx2, float miny2, float maxx2, float maxy2)
        {
	        if (minx1 < minx2 || miny1 < miny2 ||
		        maxx1 > maxx2 || maxy1 > maxy2) 
	        {
		        return false;
	        }
	        return true;
        }

        #endregion

        #region MultiThreadingSupport
        
        /// <summary>
        /// Removes and waits on every queued task until the collection is empty. A faulted task
        /// makes Wait throw AggregateException.
        /// </summary>
        private void _WaitForAllTasks()
        {
            Task task;

            while (_Tasks.TryTake(out task))
            {
                if (!task.IsCompleted) task.Wait();
            }
        }

        /// <summary>
        /// The lock serializes pool use and the recording list across worker tasks. Each array
        /// handed out is recorded so that _ReleaseAllocatedArrays can return it.
        /// </summary>
        private int[] _AllocateIntArray(int minSize)
        {
            lock (_IntArrayPool)
            {
                int[] result = _IntArrayPool.Allocate(minSize);
                _AllocatedIntArrays.Add(result);
                return result;
            }
        }

        private int[] _CloneIntArray(int[] source, int size)
        {
            lock (_IntArrayPool)
            {
                int[] result = _IntArrayPool.Clone(source, size);
                _AllocatedIntArrays.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Hands every recorded array back to the pool and empties the record.
        /// </summary>
        private void _ReleaseAllocatedArrays()
        {
            foreach (var item in _AllocatedIntArrays)
            {
                _IntArrayPool.Release(item);
            }
            _AllocatedIntArrays.Clear();
        }

        #endregion

        #region Scan

        /// <summary>
        /// Searches boxes recursively for one that no edge crosses and whose centre is inside.
        /// _IndexA[s,e) holds the start vertices of the edges still undecided for this box.
        /// _IndexA[0,s) holds the edges found to lie left of it. Swaps stay inside [s,e), so a
        /// sibling call sees the same set of edges.
        /// </summary>
        private void Scan(int s, int e, int level, float minX, float minY, float maxX, float maxY)
        {
            // After a hit at level L, the cap becomes L, or 0 in fast mode. All calls at or below
            // that depth then return at once.
            if (level >= _ScanMaxLevel) return; // Stop if get something

            // Level 0 skips classification, because every edge lies inside the full bounds.
            if (level != 0)
            {
                for (int i = s; i < e; i++)
                {
                    int t;
                    int vc = _IndexA[i];            // Vertex index
                    float sx = _Vertices[vc].X;
	                float sy = _Vertices[vc].Y;
                    float ex = _Vertices[vc + 1].X;
                    float ey = _Vertices[vc + 1].Y;

                    // -1 means the edge lies wholly left of the box across its y band, which
                    // matters for the parity. 1 means the edge cannot affect the box: it is below,
                    // above or wholly to the right. 0 keeps the edge for deeper levels.
                    int side = 0;                   // -1: put left, 1: put right

                    if (sy <= minY)
                    {
                        if (ey <= minY)
                        {
                            side = 1;
                        }
                        else if (ey < maxY)
                        {
                            if (Det(ex - sx, minX - sx, ey - sy, minY - sy) <= 0 && ex <= minX) side = -1;
                            else if (Det(ex - sx, maxX - sx, ey - sy, minY - sy) >= 0 && ex >= maxX) side = 1;
                        }
                        else
                        {
                            double det1 = Det(ex - sx, minX - sx, ey - sy, minY - sy);
                            double det2 = Det(ex - sx, minX - sx, ey - sy, maxY - sy);
                            if (det1 <= 0 && det2 <= 0) side = -1;
                            else
                            {
                                double det3 = Det(ex - sx, maxX - sx, ey - sy, minY - sy);
                                double det4 = Det(ex - sx, maxX - sx, ey - sy, maxY - sy);
                                if (det3 >= 0 && det4 >= 0) side = 1;
                            }
                        }
                    }
                    else if (sy < maxY)
                    {
                        if (ey <= minY)
                        {
                            if (Det(ex - sx, minX - sx, ey - sy, minY - sy) >= 0 && sx <= minX) side = -1;
                            else if (Det(ex - sx, maxX - sx, ey - sy, minY - sy) <= 0 && sx >= maxX) side = 1;
                        }
                        else if (ey < maxY)
                        {
                            if (sx <= minX && ex <= minX) side = -1;
                            else if (sx >= maxX && ex >= maxX) side = 1;
                        }
                        else
                        {
                            double det1 = Det(ex - sx, minX - sx, ey - sy, maxY - sy);
                            if (sx <= minX && det1 <= 0) side = -1;
                            else
                            {
                                double det2 = Det(ex - sx, maxX - sx, ey - sy, maxY - sy);
                                if (sx >= maxX && det2 >= 0) side = 1;
                            }
                        }
                    }
                    else
                    {
                        if (ey <= minY)
                        {
                            double det1 = Det(ex - sx, minX - sx, ey - sy, minY - sy);
                            double det2 = Det(ex - sx, minX - sx, ey - sy, maxY - sy);
                            if (det1 >= 0 && det2 >= 0) side = -1;
                            else
                            {
                                double det3 = Det(ex - sx, maxX - sx, ey - sy, minY - sy);
                                double det4 = Det(ex - sx, maxX - sx, ey - sy, maxY - sy);
                                if (det3 <= 0 && det4 <= 0) side = 1;
                            }
                        }
                        else if (ey >= maxY)
                        {
                            side = 1;
                        }
                        else
                        {
                            if (Det(ex - sx, minX - sx, ey - sy, maxY - sy) >= 0 && ex <= minX) side = -1;
                            else if (Det(ex - sx, maxX - sx, ey - sy, maxY - sy) <= 0 && ex >= maxX) side = 1;
                        }
                    }

                    // Swaps the edge into the left block at s. i is stepped back so that the
                    // element swapped into i is examined, unless i == s.
                    if (side < 0)           // Put left
                    {
                        t = _IndexA[i];
                        _IndexA[i] = _IndexA[s];
                        _IndexA[s] = t;
                        if (i != s) i--;
                        s++;
                    }
                    else if (side > 0)      // Put right
                    {
                        // Shrinks e and brings the last unexamined edge into i, to be examined
                        // next.
                        e--;
                        t = _IndexA[i];
                        _IndexA[i] = _IndexA[e];
                        _IndexA[e] = t;
                        i--;
                    }
                }
            }
            
            // No edge crosses the box. The parity of the left block against the box's mid-height
            // line then shows whether the whole box is inside. The same half-open y rule is used.
            if (e - s == 0)
            {
                bool isPtInside = false;
                float minY2 = (minY + maxY) * 0.5f;

                for (int i = 0; i < s; i++)
                {
                    int vi = _IndexA[i];
                    float sy2 = _Vertices[vi].Y;
                    float ey2 = _Vertices[vi + 1].Y;
                    if (sy2 <= minY2 && ey2 > minY2)
                    {
                        isPtInside = !isPtInside;
                    }
                    else if (ey2 <= minY2 && sy2 > minY2)
                    {
                        isPtInside = !isPtInside;
                    }
                }

                if (isPtInside)
                {
                    _ScanInternalPoint = new PointF((maxX + minX) * 0.5f, (maxY + minY) * 0.5f);
                    _ScanResult = true;
                    // Fast mode ends the whole search. Otherwise only boxes at shallower levels,
                    // which are larger, can replace this point.
                    if (_isScanFast) _ScanMaxLevel = 0;
                    else _ScanMaxLevel = level;
                    return;
                }
            }
            else
            {
                // Splits the longer side. The order alternates every two levels: levels 0, 1, 4
                // and 5 try the low half first, while levels 2, 3, 6 and 7 try the high half
                // first.
                if (maxX - minX > maxY - minY)
                {
                    float minX2 = (minX + maxX) * 0.5f;
                    if ((level & 0x02) == 0)
                    {
                        Scan(s, e, level + 1, minX, minY, minX2, maxY);
                        Scan(s, e, level + 1, minX2, minY, maxX, maxY);
                    }
                    else
                    {
                        Scan(s, e, level + 1, minX2, minY, maxX, maxY);
                        Scan(s, e, level + 1, minX, minY, minX2, maxY);
                    }
                }
                else
                {
                    float minY2 = (minY + maxY) * 0.5f;
                    if ((level & 0x02) == 0)
                    {
                        Scan(s, e, level + 1, minX, minY, maxX, minY2);
                        Scan(s, e, level + 1, minX, minY2, maxX, maxY);
                    }
                    else
                    {
                        Scan(s, e, level + 1, minX, minY2, maxX, maxY);
                        Scan(s, e, level + 1, minX, minY, maxX, minY2);
                    }
                }
            }
        }
        
        /// <summary>
        /// Tries the polygon centre first if asked. Otherwise it builds closed contours from the
        /// parts and runs Scan over all of their edges within the overall bounds. It returns false
        /// when every part was dropped as degenerate, or when no interior box was found.
        /// </summary>
        public bool FindInternalPointPolygon(out PointF internalPoint, Primitive polygon, bool isTryCenter, bool isScanFast)
        {
            if (isTryCenter)
            {
                internalPoint = DistanceOperations.Instance.GetCenterPolygon(polygon);
                if (PrimitiveOp.IsPointInside(internalPoint, polygon, false))
                {
                    return true;
                }
            }
            else
            {
                internalPoint = PointF.Empty;
            }
            
            Init();

            for (int i = 0; i < polygon.Count; i++)
            {
                AddPolygonContour(polygon[i].Points, Operand.First);
            }

            if (_ContoursCount == 0)
            {
                return false;
            }

            // Edges never outnumber vertices, so this size holds every edge index.
            if (_IndexA.Length < _VerticesCount)
            {
                _IndexA = new int[_VerticesCount];
            }

            // sv ends as the edge count, since each contour adds E - S edges.
            int sv = 0;
            for (int i = 0; i < _ContoursCount; i++)
            {
                int s = _Contours[i].S;
                int e = _Contours[i].E;
                for (int j = s; j < e; j++)
                {
                    _IndexA[sv++] = j;
                }
            }

            // Combines the bounding boxes of all contours into the root box for Scan.
            float minX = _Contours[0].Extent.XMin;
            float minY = _Contours[0].Extent.YMin;
            float maxX = _Contours[0].Extent.XMax;
            float maxY = _Contours[0].Extent.YMax;

            for (int i = 1; i < _ContoursCount; i++)
            {
                ExtentF extent = _Contours[i].Extent;
                if (extent.XMin < minX) minX = extent.XMin;
                if (extent.YMin < minY) minY = extent.YMin;
                if (extent.XMax > maxX) maxX = extent.XMax;
                if (extent.YMax > maxY) maxY = extent.YMax;
            }

            // Seeds the result with the rejected centre or with Empty. This value is returned
            // unchanged when Scan finds nothing.
            _ScanInternalPoint = internalPoint;
            _ScanResult = false;
            _ScanMaxLevel = MAX_SCAN_LEVEL;
            _isScanFast = isScanFast;
            Scan(0, sv, 0, minX, minY, maxX, maxY);

            internalPoint = _ScanInternalPoint;
            return _ScanResult;
        }

        #endregion

        #region Processors

        /// <summary>
        /// Both operands become closed contours, and FindCrosses runs before selection and
        /// building.
        /// </summary>
        public Primitive IntersectionPolygonPolygon(Primitive A, Primitive B)
        {
            Init();

            for (int i = 0; i < A.Count; i++)
            {
                AddPolygonContour(A[i].Points, Operand.First);
            }
            for (int i = 0; i < B.Count; i++)
            {
                AddPolygonContour(B[i].Points, Operand.Second);
            }

            FindCrosses();

            SelectIntersectionPolygonPolygon();

            return BuildPolygonPrimitive();
        }
        
        public Primitive IntersectionPolygonPolyline(Primitive A, Primitive B)
        {
            Init();

            for (int i = 0; i < A.Count; i++)
            {
                AddPolygonContour(A[i].Points, Operand.First);
            }
            for (int i = 0; i < B.Count; i++)
            {
                AddLineContour(B[i].Points, Operand.Second);
            }

            FindCrosses();

            SelectIntersectionPolygonPolyline();

            return BuildPolylinePrimitive();
        }
        
        /// <summary>
        /// Each point of B is a vertex, and A is tested directly through its part bounds, with no
        /// contours built.
        /// </summary>
        public Primitive IntersectionPolygonPoint(Primitive A, Primitive B)
        {
            Init();

            ExtentF[] bounds = GetPartsBounds(A);

            for (int pi = 0; pi < B.Count; pi++)
            {
                int c = B[pi].Count;
                PointF[] points = B[pi].Points;
                for (int i = 0; i < c; i++)
                {
                    AddVertex(points[i].X, points[i].Y);
                }
            }

            IndexVertices();
            SelectUniqueVertices();
            
            Primitive result = new Primitive
            (
                GeometryType.Point,
                _CoordinateSystemCode
            );
            // Only vertices whose ForwardCross is 0 after SelectUniqueVertices are tested. A point
            // on A's boundary counts as inside.
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    // AddVertex shifts by the offset; A and the result are in input coordinates.
                    float x = _Vertices[i].X - _OffsetX;
                    float y = _Vertices[i].Y - _OffsetY;
                    if (IsPtInPolygon(x, y, A, bounds))
                    {
                        result.AddPart(new Part(x, y));
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Both operands become open contours, and the result is built from points.
        /// </summary>
        public Primitive IntersectionPolylinePolyline(Primitive A, Primitive B)
        {
	        Init();

            for (int i = 0; i < A.Count; i++)
            {
                AddLineContour(A[i].Points, Operand.First);
            }
            for (int i = 0; i < B.Count; i++)
            {
                AddLineContour(B[i].Points, Operand.Second);
            }

            FindCrosses();

	        SelectIntersectionPolylinePolyline();

	        return BuildPointPrimitive();
        }

        #endregion

        #region Common

        /// <summary>
        /// Keeps the parts of each operand's boundary that lie inside the other, using Xor counts
        /// and membership flags.
        /// </summary>
        private void SelectIntersectionPolygonPolygon()
        {
            _FillCrossSelectionElements();

            int vertexEndB;
            int[] vertex = _BuildVertexIndexForBothOperands(out vertexEndB);

            FillIsReversedVertexFlags();

            CalculateCrossSelectionCount(_CrossSelection, 0, _CrossesCount, vertex, 0, vertexEndB, FillRules.Xor);

            // Any queued counting tasks must finish before the selection elements are read.
            _WaitForAllTasks();

            for (int xf = 0; xf < _CrossesCount; xf++)
            {
                CrossSelectionElement element = _CrossSelection[xf];
                int xi = element.CrossIndex;
                if ((_Crosses[xi].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int count1;
                    int count2;
                    // GroupCrosses returns count1 and count2 for the group at xi, and the parity
                    // of each decides the case.
                    GroupCrosses(out count1, out count2, xi);

                    bool isReversed = (_Crosses[xi].Flags & CrossFlags.Reversed) != 0;

                    // count1 and count2 are both odd. A first-operand-only membership, or a
                    // second-operand-only membership, is disabled. Membership in both keeps the
                    // cross, flipped when it is not Reversed. Membership in neither keeps it,
                    // flipped when it is Reversed.
                    if ((count1 & 1) != 0)
                    {
                        if ((count2 & 1) != 0)
                        {
                            if (element.IsInFirstOperand)
                            {
                                if (!element.IsInSecondOperand)
                                {
                                    CrossDisableForward(xi);
                                }
                                else if (!isReversed)
                                {
                                    CrossFlipForward(xi);
                                }
                            }
                            else
                            {
                                if (element.IsInSecondOperand)
                                {
                                    CrossDisableForward(xi);
                                }
                                else if (isReversed)
                                {
                                    CrossFlipForward(xi);
                                }
                            }
                        }
                        else
                        {
                            // Only count1 is odd. The cross survives only inside the second
                            // operand, and it is flipped when IsInFirstOperand differs from
                            // isReversed.
                            if (!element.IsInSecondOperand)
                            {
                                CrossDisableForward(xi);
                            }
                            else if (element.IsInFirstOperand ^ isReversed)
                            {
                                CrossFlipForward(xi);
                            }
                        }
                    }
                    else
                    {
                        if ((count2 & 1) != 0)
                        {
                            // Only count2 is odd. The cross survives only inside the first
                            // operand, and it is flipped when IsInSecondOperand differs from
                            // isReversed.
                            if (!element.IsInFirstOperand)
                            {
                                CrossDisableForward(xi);
                            }
                            else if (element.IsInSecondOperand ^ isReversed)
                            {
                                CrossFlipForward(xi);
                            }
                        }
                        else
                        {
                            // Both counts are even, so the group cancels out and is disabled.
                            CrossDisableForward(xi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a vertex index for the polygon operand alone, so that membership is judged
        /// against the first operand.
        /// </summary>
        private void SelectIntersectionPolygonPolyline()
        {
            _FillCrossSelectionElements();

            int vertexEndB;
            int[] vertex = _BuildVertexIndexForOperand(out vertexEndB, Operand.First);

            FillIsReversedVertexFlags();

            CalculateCrossSelectionCount(_CrossSelection, 0, _CrossesCount, vertex, 0, vertexEndB, FillRules.Xor);

            _WaitForAllTasks();

            for (int xf = 0; xf < _CrossesCount; xf++)
            {
                CrossSelectionElement element = _CrossSelection[xf];
                int xi = element.CrossIndex;
                if ((_Crosses[xi].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int count1;
                    int count2;
                    GroupCrosses(out count1, out count2, xi);

                    if ((count1 & 1) != 0)
                    {
                        // A polygon edge with odd count1 survives only where polyline crosses
                        // coincide with it, that is, when count2 is above zero.
                        if (count2 == 0)
                        {
                            CrossDisableForward(xi);
                        }
                    }
                    else
                    {
                        // With even count1, a polyline group survives only when it lies inside the
                        // first operand. A group with no polyline crosses is disabled.
                        if (count2 > 0)
                        {
                            if (!element.IsInFirstOperand)
                            {
                                CrossDisableForward(xi);
                            }
                        }
                        else
                        {
                            CrossDisableForward(xi);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
