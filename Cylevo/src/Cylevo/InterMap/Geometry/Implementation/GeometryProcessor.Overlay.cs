/*
 * Boolean overlay operations on primitives (subtraction, symmetric difference and union of
 * polygons, polylines and point sets), plus polygon simplification and splitting into polygons
 * with one outer contour each. The polygon and polyline operations share one pipeline: Init resets
 * state, contours are loaded with an operand tag, FindCrosses builds the crossing graph, a Select
 * method disables or flips each crossing's forward direction, and a Build method assembles the
 * result. For polygons, each crossing is classified by a test point just past it; that point is
 * counted against indexed segments by a divide-and-conquer on Y that may spawn tasks, and
 * _WaitForAllTasks must finish before the counts are read. Buffers such as _IndexA,
 * _CrossSelection and _Points are fields that are grown on demand and reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading.Tasks;

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal partial class GeometryProcessor
    {
        #region IntersectPublic

        /// <summary>
        /// Walks every crossing and sets CrossActive on those whose Left link exists (-1 means
        /// none) and points to a crossing of the other operand, where the two operands meet.
        /// </summary>
        void SelectIntersectionPolylinePolyline()
        {
            for (int i = 0; i < _CrossesCount; i++)
            {
                if (_Crosses[i].Left != -1)
                {
                    if (_Crosses[_Crosses[i].Left].Operand != _Crosses[i].Operand)
                    {
                        int j;
                        for (j = _Crosses[i].Left; j != -1; j = _Crosses[j].Left)
                        {
                            if ((_Crosses[i].Flags & CrossFlags.CrossActive) != 0)
                                break;
                        }
                        for (j = _Crosses[i].Right; j != -1; j = _Crosses[j].Right)
                        {
                            if ((_Crosses[i].Flags & CrossFlags.CrossActive) != 0)
                                break;
                        }
                        _Crosses[i].Flags |= CrossFlags.CrossActive;
                    }
                }
            }
        }       

        #endregion

        #region Interseсt Help Funcs

        /// <summary>
        /// Collects the start index of every segment (vertex i joined to i + 1) in contours of the
        /// given operand into _IndexA, in contour order. Only the first count entries are valid.
        /// The buffer is grown to _VerticesCount when too short and otherwise reused, and the
        /// returned array is the field itself, so a later call overwrites it.
        /// </summary>
        int[] _BuildVertexIndexForOperand(out int count, Operand operand)
        {
            int k = 0;
            if (_IndexA.Length < _VerticesCount)
                _IndexA = new int[_VerticesCount];

            for (int a = 0; a < _ContoursCount; a++)
            {
                Contour ai = _Contours[a];
                if (ai.Operand == operand)
                {
                    for (int i = ai.S; i < ai.E; i++)
                        _IndexA[k++] = i;
                }
            }
            count = k;
            return _IndexA;
        }

        /// <summary>
        /// Same as _BuildVertexIndexForOperand, but takes the segments of every contour, whatever
        /// its operand.
        /// </summary>
        int[] _BuildVertexIndexForBothOperands(out int count)
        {
            int k = 0;
            if (_IndexA.Length < _VerticesCount)
                _IndexA = new int[_VerticesCount];

            for (int a = 0; a < _ContoursCount; a++)
            {
                Contour ai = _Contours[a];
                for (int i = ai.S; i < ai.E; i++)
                    _IndexA[k++] = i;                
            }
            count = k;
            return _IndexA;
        }

        /// <summary>
        /// Builds one CrossSelectionElement per crossing, with a test point halfway along the piece
        /// of segment that follows the crossing: either up to the next crossing on the same segment
        /// or up to the segment end. Example: U = 0.25 with a Next on the same vertex at U = 0.75
        /// gives um = 0.5; with no such Next, um = (0.25 + 1) / 2 = 0.625. Counters start at zero,
        /// and CrossIndex keeps the crossing because later partitioning reorders the array.
        /// </summary>
        int _FillCrossSelectionElements()
        {
            if (_CrossSelection == null || _CrossSelection.Length < _CrossesCount)
                _CrossSelection = new CrossSelectionElement[_CrossesCount];

            for (int i = 0; i < _CrossesCount; i++)
            {
                //calculating M coordinates
                Cross c = _Crosses[i];
                int iVertex = c.Vertex;
                float x0 = _Vertices[iVertex].X;
                float y0 = _Vertices[iVertex].Y;
                float x1 = _Vertices[iVertex + 1].X;
                float y1 = _Vertices[iVertex + 1].Y;
                float u0 = c.U;
                float u1 = 1;
                // Next is -1 at the end of the chain. A Next lying on another segment leaves u1 at
                // the segment end.
                if (c.Next != -1 && _Crosses[c.Next].Vertex == iVertex)
                    u1 = _Crosses[c.Next].U;
                double um = (u0 + u1) * 0.5;

                CrossSelectionElement cse = default(CrossSelectionElement);
                cse.CrossIndex = i;
                cse.Vertex = iVertex;
                cse.X = x0 + um * (x1 - x0);
                cse.Y = y0 + um * (y1 - y0);

                _CrossSelection[i] = cse;
            }

            return _CrossesCount;
        }

        /// <summary>
        /// Tags each vertex with its contour's operand flag and sets IsReversed on segment starts.
        /// The flag on segment i follows the vertical direction of the nearest non-horizontal
        /// segment before it, wrapping around the contour, so a horizontal run inherits the
        /// direction of the segment that led into it.
        /// </summary>
        void FillIsReversedVertexFlags()
        {
            for (int k = 0; k < _ContoursCount; k++)
            {
                Contour contour = _Contours[k];
                int s = contour.S;
                int e = contour.E;

                bool reversed = false;

                // Seeds the direction from the contour's tail by scanning backward for the last
                // non-horizontal segment; reversed means that segment goes downward (start Y above
                // end Y). An all-horizontal contour stays false. The final segment reads the
                // vertex at index E.
                for (int i = e - 1; i >= s; i--)
                {
                    float sy = _Vertices[i + 0].Y;
                    float ey = _Vertices[i + 1].Y;
                    if (sy < ey)
                        break;
                    if (sy > ey)
                    {
                        reversed = true;
                        break;
                    }
                }

                // The flag is written before the segment's own direction updates reversed. Example
                // with segments up, flat, down, flat: the seed is down, so the up segment and the
                // last flat one get IsReversed, while the first flat and the down segment do not.
                for (int i = s; i < e; i++)
                {
                    float sy = _Vertices[i + 0].Y;
                    float ey = _Vertices[i + 1].Y;

                    if (reversed)
                        _Vertices[i].Flags |= VertexFlags.IsReversed;

                    switch (contour.Operand)
                    {
                        case Operand.First:
                            _Vertices[i].Flags |= VertexFlags.FirstOperand;
                            break;
                        case Operand.Second:
                            _Vertices[i].Flags |= VertexFlags.SecondOperand;
                            break;
                    }

                    if (sy < ey)
                        reversed = false;
                    else if (sy > ey)
                        reversed = true;
                }
            }            
        }

        /// <summary>
        /// Test point for one crossing with one counter per operand. Under the Xor rule a counter
        /// holds parity; under the Positive rule it holds a signed winding sum. A nonzero counter
        /// marks the point as inside that operand.
        /// </summary>
        struct CrossSelectionElement
        {
            public int CrossIndex;
            public double X;
            public double Y;
            public int Vertex;

            public int FirstCount;
            public int SecondCount;

            public bool IsInFirstOperand => FirstCount != 0;

            public bool IsInSecondOperand => SecondCount != 0;
        }

        /// <summary>
        /// For each element in elements[sa, ea), counts the segments in indexB[sb, eb) that a
        /// horizontal ray from its test point meets, split by operand. Small inputs are counted
        /// directly. Larger ones pick a Y threshold, partition segments and elements around it,
        /// count the segments that straddle the threshold against every element, and recurse on
        /// each side with only that side's segments. Both arrays are reordered in place.
        /// </summary>
        void CalculateCrossSelectionCount(CrossSelectionElement[] elements, int sa, int ea, int[] indexB, int sb, int eb, FillRules fillRule)
        {
            // An empty element range or an empty segment range adds nothing.
            if (ea == sa || eb == sb)
                return;

            // Below MIN_VERTICES_TO_SPLIT on either side, the quadratic loop is used directly.
            if (ea - sa < MIN_VERTICES_TO_SPLIT || eb - sb < MIN_VERTICES_TO_SPLIT)
            {
                //параметры маленькие - досчитываем вручную

                switch (fillRule)
                {
                    case FillRules.Xor:
                        ProcessCalculateCrossSelectionCountXor(elements, sa, ea, indexB, sb, eb);
                        break;
                    case FillRules.Positive:
                        ProcessCalculateCrossSelectionCountPositive(elements, sa, ea, indexB, sb, eb);
                        break;
                }
                return;
            }

            // The segments are partitioned twice: first by start Y against sy (boundary smb), then
            // each half by end Y (boundaries mb and mmb). The pairing below treats [sb, mb) as
            // segments on the lower side, [mmb, eb) as those on the upper side, and [mb, mmb) as
            // those that straddle sy.
            float sy = SelectSplitThresholdY(indexB, sb, eb);

            int smb = SplitVerticesBySY(indexB, sb, eb, sy);
            int mb = SplitVerticesByEY(indexB, sb, smb, sy);
            int mmb = SplitVerticesByEY(indexB, smb, eb, sy);

            // Elements with Y below sy move to [sa, ma), the rest to [ma, ea).
            int ma = SplitCrossSelectionElementsByY(elements, sa, ea, sy);

            // When every element lands on one side and one outer segment band is empty, the whole
            // block is counted directly and the recursion stops here.
            if (ma == sa || ma == ea)
            {
                if (mb == sb || mmb == eb)
                {
                    switch (fillRule)
                    {
                        case FillRules.Xor:
                            ProcessCalculateCrossSelectionCountXor(elements, sa, ea, indexB, sb, eb);
                            break;
                        case FillRules.Positive:
                            ProcessCalculateCrossSelectionCountPositive(elements, sa, ea, indexB, sb, eb);
                            break;
                    }
                    return;
                }
            }


            // Straddling segments [mb, mmb) can reach test points on both sides. They are counted
            // once against every element here, and the recursion never sees them again.
            switch (fillRule)
            {
                case FillRules.Xor:
                    ProcessCalculateCrossSelectionCountXor(
                        elements, sa, ea,
                        indexB, mb, mmb);
                    break;
                case FillRules.Positive:
                    ProcessCalculateCrossSelectionCountPositive(
                        elements, sa, ea,
                        indexB, mb, mmb);
                    break;
            }

            // With _IsParallel set and a large block, the lower half runs as a task added to
            // _Tasks while this thread takes the upper half. The halves use disjoint element and
            // segment ranges, and counter writes take _Sync.
            if (_IsParallel && (ea - sa > MIN_VERTICES_TO_PARALLELLIZE || eb - sb > MIN_VERTICES_TO_PARALLELLIZE))
            {
                _Tasks.Add(Task.Run(() =>
                    {
                        CalculateCrossSelectionCount(elements, sa, ma, indexB, sb, mb, fillRule);
                    }));
            }
            else
            {
                CalculateCrossSelectionCount(elements, sa, ma, indexB, sb, mb, fillRule);
            }
            // The upper half pairs elements [ma, ea) with segments [mmb, eb).
            CalculateCrossSelectionCount(elements, ma, ea, indexB, mmb, eb, fillRule);
        }

        /// <summary>
        /// Brute-force parity count. For each element, flips its first or second bit for every
        /// segment that crosses the test point's height with the point on the side chosen by the
        /// sign of Det. Local bits are then merged into the stored element, which is written back
        /// because it is a struct copy.
        /// </summary>
        void ProcessCalculateCrossSelectionCountXor(
            CrossSelectionElement[] elements, int sa, int ea,
            int[] indexB, int sb, int eb)
        {
            for (int i = sa; i < ea; i++)
            {
                CrossSelectionElement cs = elements[i];

                double cx = cs.X;
                double cy = cs.Y;

                //M vertex
                float cs0x = _Vertices[cs.Vertex].X;
                float cs0y = _Vertices[cs.Vertex].Y;
                float cs1x = _Vertices[cs.Vertex + 1].X;
                float cs1y = _Vertices[cs.Vertex + 1].Y;

                int cs0 = 0;
                int cs1 = 0;

                for (int j = sb; j < eb; j++)
                {
                    int k = indexB[j];

                    Vertex v = _Vertices[k];

                    float x0 = v.X;
                    float y0 = v.Y;

                    float x1 = _Vertices[k + 1].X;
                    float y1 = _Vertices[k + 1].Y;

                    bool toggle = false;

                    // Half-open Y test: an upward segment counts when y0 <= cy < y1, so a vertex
                    // shared by two segments counts for at most one of them, and a horizontal
                    // segment never counts.
                    if (y0 <= cy && cy < y1)
                    {
                        if (Det(x1 - x0, cx - x0, y1 - y0, cy - y0) >= 0)
                        {
                            toggle = true;
                            // Both Det values being zero means the segment is parallel to the
                            // crossing's own segment and x0 lies on its line. Such a collinear
                            // segment, on which the test point itself sits, does not toggle.
                            if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                            {
                                toggle = false;
                            }
                        }
                    }
                    else if (y1 <= cy && cy < y0)
                        if (Det(x1 - x0, cx - x0, y1 - y0, cy - y0) < 0)
                        {
                            toggle = true;
                            if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                            {
                                toggle = false;
                            }
                        }

                    if (toggle)
                    {
                        // The segment's vertex flag decides which counter changes, so
                        // FillIsReversedVertexFlags must already have run.
                        if ((v.Flags & VertexFlags.FirstOperand) != 0)
                            cs0 ^= 1;
                        else if ((v.Flags & VertexFlags.SecondOperand) != 0)
                            cs1 ^= 1;
                    }
                }

                // Only elements whose counters changed take the lock.
                if (cs0 != 0 || cs1 != 0)
                {
                    lock (_Sync)
                    {
                        cs.FirstCount ^= cs0;
                        cs.SecondCount ^= cs1;
                        elements[i] = cs;
                    }
                }
            }
        }

        /// <summary>
        /// Signed winding count: an upward segment adds 1 and a downward one subtracts 1, so a
        /// nonzero sum marks the point as inside under the positive rule. Intervals are half-open
        /// the other way from the Xor variant (y0 &lt; cy &lt;= y1 upward, y1 &lt;= cy &lt; y0
        /// downward). Segments that start exactly at cy are resolved with the IsReversed flag.
        /// </summary>
        void ProcessCalculateCrossSelectionCountPositive(
            CrossSelectionElement[] elements, int sa, int ea,
            int[] indexB, int sb, int eb)
        {
            for (int i = sa; i < ea; i++)
            {
                CrossSelectionElement cs = elements[i];

                double cx = cs.X;
                double cy = cs.Y;

                float cs0x = _Vertices[cs.Vertex].X;
                float cs0y = _Vertices[cs.Vertex].Y;
                float cs1x = _Vertices[cs.Vertex + 1].X;
                float cs1y = _Vertices[cs.Vertex + 1].Y;

                int cs0 = 0;
                int cs1 = 0;

                for (int j = sb; j < eb; j++)
                {
                    int k = indexB[j];

                    Vertex v = _Vertices[k];

                    float x0 = v.X;
                    float y0 = v.Y;
                    float x1 = _Vertices[k + 1].X;
                    float y1 = _Vertices[k + 1].Y;

                    int toggle = 0;

                    bool isReversed = (v.Flags & VertexFlags.IsReversed) != 0;

                    if (y0 < y1)
                    {
                        if (y0 < cy && cy <= y1)
                        {
                            // For an upward segment, a point on the counted side adds 1, and so
                            // does a segment collinear with the crossing's own segment.
                            if (Det(x1 - x0, cx - x0, y1 - y0, cy - y0) >= 0)
                                toggle++;
                            else if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                     Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                                toggle++;
                        }
                        else if (y0 == cy && isReversed)
                        {
                            if (Det(x1 - x0, cx - x0, y1 - y0, cy - y0) >= 0)
                                toggle++;
                            else if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                     Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                                toggle++;
                        }
                    }
                    else if (y0 > y1)
                    {
                        // A downward segment subtracts 1 when the point is on the opposite side.
                        // For a collinear segment the extra increment cancels the count back to
                        // zero.
                        if (y1 <= cy && cy < y0)
                            if (Det(x1 - x0, cx - x0, y1 - y0, cy - y0) < 0)
                            {
                                toggle--;
                                if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                    Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                                    toggle++;
                            }
                        // A downward segment starting exactly at cy counts only after upward
                        // travel. After a downward segment, the vertex was already counted through
                        // y1 <= cy.
                        if (y0 == cy && !isReversed && Det(x1 - x0, cx - x0, y1 - y0, cy - y0) < 0)
                        {
                            toggle--;
                            if (Det(cs1x - cs0x, x1 - x0, cs1y - cs0y, y1 - y0) == 0 &&
                                Det(x0 - cs0x, cs1x - cs0x, y0 - cs0y, cs1y - cs0y) == 0)
                                toggle++;
                        }
                    }
                    else //y0 == y1
                    if (cy == y0)
                    {
                        // For a horizontal segment at the point's height, the count is 1 when the
                        // point lies strictly between its ends and the segment runs in +X after
                        // upward travel, or in -X after downward travel. Endpoints never count.
                        if (x0 < cx && cx < x1)
                        {
                            if (!isReversed)
                                toggle++;
                        }
                        else if (x1 < cx && cx < x0)
                        {
                            if (isReversed)
                                toggle++;
                        }
                    }

                    // toggle is -1, 0 or 1 here, because the branches above exclude each other.
                    if (toggle != 0)
                    {
                        if ((v.Flags & VertexFlags.FirstOperand) != 0)
                            cs0 += toggle;
                        else if ((v.Flags & VertexFlags.SecondOperand) != 0)
                            cs1 += toggle;
                    }
                }

                if (cs0 != 0 || cs1 != 0)
                {
                    lock (_Sync)
                    {
                        cs.FirstCount += cs0;
                        cs.SecondCount += cs1;
                        elements[i] = cs;
                    }
                }
            }
        }

        /// <summary>
        /// Hoare-style in-place partition of elements[s, e) by Y. It returns m such that [s, m) has
        /// Y &lt; threshold and [m, e) has Y &gt;= threshold; order within each side is not kept.
        /// Example: Y = 5, 1, 7, 2 with threshold 4 swaps 5 and 2, giving 2, 1, 7, 5 and m = 2. An
        /// all-below range returns e, and an all-above range returns s.
        /// </summary>
        int SplitCrossSelectionElementsByY(CrossSelectionElement[] elements, int s, int e, float threshold)
        {
            int start = s;
            int end = e - 1;

            while (start <= end)
            {
                while (start <= end && elements[start].Y < threshold)
                    start++;

                while (start <= end && elements[end].Y >= threshold)
                    end--;

                if (start >= end)
                    return start;

                CrossSelectionElement cse = elements[start];
                elements[start] = elements[end];
                elements[end] = cse;

                start++;
                end--;
            }
            return start;
        }
        #endregion

        #region SimplifyPolygon

        /// <summary>
        /// Adds one closed contour for the operand after simplification. The first point, the last
        /// point, and every point on or outside the open box (minX, maxX) x (minY, maxY) are kept
        /// unchanged. Runs of interior points are reduced in two passes: first a chain is gathered
        /// in _Points, then adjacent chain corners are merged into one point where the distance and
        /// angle bounds allow. Inputs with fewer than three points add nothing.
        /// </summary>
        void AddPolygonSimplifyContour(
            PointF[] points,
            Operand operand,
            float maxSimplifyDistance,
            float minX,
            float minY,
            float maxX,
            float maxY)
        {
            int n = points.Length;
            if (points.Length < 3)
                return;

            // radius holds the squared distance, compared with squared lengths so that no square
            // roots are taken.
            double radius = maxSimplifyDistance * maxSimplifyDistance;
            // Grows the shared _Points buffer by doubling until it can hold n entries.
            while (_Points.Length < n)
                _Points = new PointF[_Points.Length * 2];

            ContourBegin();
            //first point
            ContourAddVertex(points[0].X, points[0].Y);
            int i = 1;            

            for (; i < n - 1; i++)
            {
                // Each run restarts the chain. Entry 0 holds p0 and entry 1 the anchor s, both
                // equal to the run's first point, so the backtracking below can always read
                // _PointsCount - 2.
                _PointsCount = 0;


                float p0x = points[i].X;
                float p0y = points[i].Y;
                // A point on or outside the box is added unchanged, and no run starts from it.
                if (p0x <= minX || p0x >= maxX || p0y <= minY || p0y >= maxY)
                {
                    ContourAddVertex(p0x, p0y);
                    continue;
                }

                i++;

                float s_x = p0x;
                float s_y = p0y;
                
                float p1x = points[i].X;
                float p1y = points[i].Y;
                
                _Points[_PointsCount++] = new PointF(p0x, p0y);
                _Points[_PointsCount++] = new PointF(s_x, s_y);

                // marker is the chain length below which backtracking may not pop. It moves up
                // whenever a point leaves the radius, which freezes the chain before it.
                int marker = _PointsCount;
                
                for (; i < n - 1; i++)
                {
                    float p2x = points[i].X;
                    float p2y = points[i].Y;

                    // A boundary point ends the run. The pending p1 joins the chain, and the
                    // boundary point becomes p1, so it is appended last below; the outer loop's
                    // increment then moves past it.
                    if (p2x <= minX || p2x >= maxX || p2y <= minY || p2y >= maxY)
                    {
                        _Points[_PointsCount++] = new PointF(p1x, p1y);
                        p1x = p2x;
                        p1y = p2y;
                        break;
                    }

                    //test radius.
                    if ((p2x - s_x) * (p2x - s_x) + (p2y - s_y) * (p2y - s_y) > radius)
                    {
                        // Once p2 is farther than maxSimplifyDistance from the anchor, p1 is fixed
                        // as a chain point and becomes the new anchor, and marker moves so earlier
                        // points can no longer be popped.
                        _Points[_PointsCount++] = new PointF(p1x, p1y);

                        p0x = s_x;
                        p0y = s_y;

                        s_x = p1x;
                        s_y = p1y;

                        marker = _PointsCount;
                        goto NextElement;
                    }

                    //test triangle
                    if ((p1x - s_x) * (p2y - s_y) - (p1y - s_y) * (p2x - s_x) > 0)
                    {
                        // A positive cross product of (p1 - s) and (p2 - s) puts p2 on the
                        // positive side of s -> p1. In that case p1 is kept and becomes the
                        // anchor, but marker stays, so later points may still pop it.
                        _Points[_PointsCount++] = new PointF(p1x, p1y);

                        p0x = s_x;
                        p0y = s_y;

                        s_x = p1x;
                        s_y = p1y;

                        goto NextElement;
                    }

                    // Otherwise, chain points are popped while p2 stays within the radius of p0
                    // and s is not on the positive side of p0 -> p2, moving s and p0 back one
                    // chain point per pop. Leaving the radius freezes the chain at its current
                    // length.
                    while (_PointsCount > marker)
                    {
                        if ((p2x - p0x) * (p2x - p0x) + (p2y - p0y) * (p2y - p0y) > radius)
                        {
                            marker = _PointsCount;
                            break;
                        }

                        if ((s_x - p0x) * (p2y - p0y) - (s_y - p0y) * (p2x - p0x) > 0)
                            break;

                        s_x = p0x;
                        s_y = p0y;
                        _PointsCount--;

                        p0x = _Points[_PointsCount - 2].X;
                        p0y = _Points[_PointsCount - 2].Y;
                    }
                    NextElement:;
                    p1x = p2x;
                    p1y = p2y;
                }

                // Appends the run's final pending point.
                _Points[_PointsCount++] = new PointF(p1x, p1y);

                // Entry 0 only duplicates entry 1, so output starts at index 1 in both branches.
                if (_PointsCount < 4)
                {
                    //since we have at most three points that does not appear related to the previous ones 
                    //e.g. are in the inside the circle    
                    //we add as they are
                    for (int ip = 1; ip < _PointsCount; ip++)
                        ContourAddVertex(_Points[ip].X, _Points[ip].Y);

                    continue;
                }

                //else we have processed a set of point that form a chain: relevant points + points in the circle
                {
                    // The second pass slides a window p0, s, p1, p2 along the chain. Each step
                    // either replaces s with the intersection of line p0 -> s and line p2 -> p1,
                    // dropping one corner, or emits s and slides by one point.
                    p0x = _Points[1].X;
                    p0y = _Points[1].Y;

                    s_x = _Points[2].X;
                    s_y = _Points[2].Y;

                    p1x = _Points[3].X;
                    p1y = _Points[3].Y;

                    ContourAddVertex(p0x, p0y);

                    for (int ip = 4; ip < _PointsCount; ip++)
                    {
                        float p2x = _Points[ip].X;
                        float p2y = _Points[ip].Y;

                        // A merge needs both turns, s, p1, p2 and p0, s, p1, to be strictly
                        // positive.
                        if ((p1x - s_x) * (p2y - s_y) - (p1y - s_y) * (p2x - s_x) <= 0)
                            goto AddIntermediat2;
                        
                        if ((s_x - p0x) * (p1y - p0y) - (s_y - p0y) * (p1x - p0x) <= 0)
                            goto AddIntermediat2;

                        // vv is the dot product of p1 - p2 and p0 - s. A non-positive value
                        // refuses the merge.
                        double vv = (p1x - p2x) * (p0x - s_x) + (p1y - p2y) * (p0y - s_y);

                        if (vv <= 0)
                            goto AddIntermediat2;

                        // v is the cross product of the same two directions. v = 0 would mean
                        // parallel lines with no intersection, and only v < 0 goes on.
                        double v = (p1x - p2x) * (p0y - s_y) - (p1y - p2y) * (p0x - s_x);
                        double b = (p1x - p2x) * (p1x - p2x) + (p1y - p2y) * (p1y - p2y);

                        if (v >= 0)
                            goto AddIntermediat2;

                        // l / v is the parameter r of the intersection along p2 -> p1, at squared
                        // distance b * r * r from p2. The comparison therefore rejects a new point
                        // farther than maxSimplifyDistance from p2 without dividing.
                        double l = (p0x - p2x) * (p0y - s_y) - (p0y - p2y) * (p0x - s_x);

                        if (b * l * l > radius * v * v)
                            goto AddIntermediat2;

                        {
                            // d / v is the intersection's parameter along p0 -> s, so w * d * d >
                            // radius * v * v rejects a point farther than maxSimplifyDistance from
                            // p0.
                            double d = (p1x - p2x) * (p0y - p2y) - (p1y - p2y) * (p0x - p2x);
                            double w = (s_x - p0x) * (s_x - p0x) + (s_y - p0y) * (s_y - p0y);

                            if (w * d * d > radius * v * v)
                                goto AddIntermediat2;

                            // b * w > 2 * vv * vv means the squared cosine of the angle between p1
                            // - p2 and p0 - s is below one half, so corners whose directions
                            // differ by more than 45 degrees are kept.
                            if (b * w > 2.0d * vv * vv)
                                goto AddIntermediat2;

                            float r = (float)(l / v);
                            float x = p2x + r * (p1x - p2x);
                            // The merged point must also lie strictly inside the box.
                            if (x <= minX || x >= maxX)
                                goto AddIntermediat2;

                            float y = p2y + r * (p1y - p2y);
                            if (y <= minY || y >= maxY)
                                goto AddIntermediat2;

                            // On acceptance, the intersection replaces s and the window slides
                            // without emitting anything, so the next step may merge again.
                            s_x = x;
                            s_y = y;
                            p1x = p2x;
                            p1y = p2y;
                            continue;
                        }

                        // On rejection, s is emitted as is and the window slides by one point.
                        AddIntermediat2:
                        ContourAddVertex(s_x, s_y);
                        p0x = s_x;
                        p0y = s_y;

                        s_x = p1x;
                        s_y = p1y;

                        p1x = p2x;
                        p1y = p2y;
                    }

                    // Flushes the last two window points once the chain is exhausted.
                    ContourAddVertex(s_x, s_y);
                    ContourAddVertex(p1x, p1y);
                }
            }

            // The last input point is always added, and the contour is closed with the operand
            // tag.
            ContourAddVertex(points[n - 1].X, points[n - 1].Y);
            ContourEnd(true, operand);
        }
        #endregion

        #region SimplifyPolygon

        /// <summary>
        /// Simplifies every part as a first-operand contour, runs FindCrosses and SelectBuffer so
        /// the result is rebuilt from the crossing graph, then normalizes the order of parts. Parts
        /// with fewer than three points contribute nothing.
        /// </summary>
        public Primitive SimplifyPolygon(
            Primitive polygon,
            float minX,
            float minY,
            float maxX,
            float maxY,
            float maxSimplifyDistance)
        {
            Init();

            for (int i = 0; i < polygon.Count; i++)
            {
                Part part = polygon[i];

                AddPolygonSimplifyContour(
                        part.Points,
                        Operand.First,
                        maxSimplifyDistance,
                        minX, minY,
                        maxX, maxY
                    );
            }

            FindCrosses();
            SelectBuffer();

            var simplifiedPolygon = BuildPolygonPrimitive();
            NormalizePolygonPartsOrder(simplifiedPolygon);

            return simplifiedPolygon;
        }
        #endregion

        #region Split Polygon
        /// <summary>
        /// Splits a polygon by signed part area: positive parts are outers, negative ones holes,
        /// and zero-area parts are dropped. The input primitive is cleared and its parts moved into
        /// the result. Outers are visited from the smallest up to the second largest, each taking
        /// the holes its test accepts; the largest outer goes to index 0 together with every hole
        /// left over.
        /// </summary>
        public Primitive[] SplitPolygon(Primitive polygon)
        {
            int n = polygon.Count;
            Part[] parts = new Part[n];
            ((ICollection<Part>)polygon).CopyTo(parts, 0);
            polygon.Clear();

            int[] order = new int[n];
            double[] areas = new double[n];

            for (int i = 0; i < n; i++)
            {
                order[i] = i;
                areas[i] = GetContourArea(parts[i].Points);
            }

            // Sorts areas ascending and applies the same permutation to order, so order[k] is the
            // part with the k-th smallest area: holes first, then zero-area parts, then outers.
            Array.Sort(areas, order);

            int negCount = 0;
            int posStart = 0;
            int posCount = 0;

            // Example: sorted areas -3, -1, 0, 2, 7 give negCount = 2, posStart = 3 and posCount =
            // 2. If every area is negative, negCount and posCount stay 0 and an empty array is
            // returned.
            for (int i = 0; i < n; i++)
            {
                if (areas[i] >= 0)
                {
                    negCount = i;
                    for (; i < n; i++)
                        if (areas[i] > 0)
                            break;

                    posStart = i;
                    posCount = n - posStart;
                    break;
                }
            }

            Primitive[] polygons = new Primitive[posCount];

            // Index i maps to sorted position n - i - 1, so i = posCount - 1 is the smallest outer
            // and i = 1 the second largest. In the example above, i = 1 reads position 3 (area 2).
            for (int i = posCount - 1; i > 0; i--)
            {
                Part part = parts[order[n - i  - 1]];
                double area = areas[n - i  - 1];

                Primitive newPolygon = new Primitive(GeometryType.Polygon, _CoordinateSystemCode);
                newPolygon.AddPart(part);

                for (int j = 0; j < negCount; j++)
                {
                    // A claimed hole has its order entry set to -1 so that no later polygon takes
                    // it.
                    if (order[j] == -1)
                        continue;
                    if (areas[j] > area)
                        continue;

                    Part hole = parts[order[j]];

                    bool isIn;
                    float x0 = hole[0].X;
                    float y0 = hole[0].Y;
                    // Only the hole's first vertex is tested against the outer contour.
                    if (IsPtInContour(out isIn, x0, y0, part.Points) && isIn == false)
                    {
                        newPolygon.AddPart(hole);
                        order[j] = -1;
                    }
                }

                polygons[i] = newPolygon;
            }

            // The largest outer takes every unclaimed hole without a containment test.
            if (posCount > 0)
            {
                Primitive newPolygon = new Primitive(GeometryType.Polygon, _CoordinateSystemCode);
                newPolygon.AddPart(parts[order[n - 1]]);

                for (int j = 0; j < negCount; j++)
                {
                    if (order[j] != -1)
                    {
                        newPolygon.AddPart(parts[order[j]]);
                        order[j] = -1;
                    }
                }

                polygons[0] = newPolygon;
            }

            return polygons;
        }
        #endregion

        #region Substruction
        /// <summary>
        /// Computes A minus B for polygons. A's contours form the first operand and B's the second,
        /// and SelectSubstructionPolygonPolygon filters the crossing graph before the polygon is
        /// rebuilt.
        /// </summary>
        public Primitive SubstructionPolygonPolygon(Primitive A, Primitive B)
        {
            Init();

            for (int i = 0; i < A.Count; i++)
                AddPolygonContour(A[i].Points, Operand.First);

            for (int i = 0; i < B.Count; i++)
                AddPolygonContour(B[i].Points, Operand.Second);

            FindCrosses();

            SelectSubstructionPolygonPolygon();
            return BuildPolygonPrimitive();
        }

        /// <summary>
        /// Clips polylines of A by polygon B. Line pieces survive only where the selection finds
        /// them outside B.
        /// </summary>
        public Primitive SubstructionPolylinePolygon(Primitive A, Primitive B)
        {
            Init();

            for (int i = 0; i < A.Count; i++)
                AddLineContour(A[i].Points, Operand.First);

            for (int i = 0; i < B.Count; i++)
                AddPolygonContour(B[i].Points, Operand.Second);            

            FindCrosses();

            SelectSubstructionPolylinePolygon();            
            return BuildPolylinePrimitive();
        }

        /// <summary>
        /// Keeps the points of A that lie outside polygon B. Vertices with ForwardCross 0 after
        /// SelectUniqueVertices are the candidates, and each is tested against B using the per-part
        /// bounds from GetPartsBounds.
        /// </summary>
        public Primitive SubstructionPointPolygon(Primitive A, Primitive B)
        {
            Init();

            for (int i = 0; i < A.Count; i++)
            {
                int count = A[i].Count;
                PointF[] points = A[i].Points;
                for (int j = 0; j < count; j++)
                {
                    AddVertex(points[j].X, points[j].Y);
                }
            }

            var PartRects = GetPartsBounds(B);
            IndexVertices();

            SelectUniqueVertices();

            Primitive p = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    Vertex v = _Vertices[i];

                    if (IsPtInPolygon(v.X, v.Y, B, PartRects) == false)
                        p.AddPart(new Part(v.X, v.Y));
                }
            }

            if (_OffsetX != 0 || _OffsetY != 0)
                throw new Exception();

            return p;
        }

        /// <summary>
        /// Classifies each crossing of A and B. Test points are counted against the segments of
        /// both operands, so each element knows whether the piece after its crossing lies inside A
        /// and whether it lies inside B. Only the oddness of a and b from GroupCrosses is used.
        /// </summary>
        void SelectSubstructionPolygonPolygon()
        {
            // Order matters: elements and index are built, vertex flags are set, counting runs,
            // and _WaitForAllTasks completes spawned tasks before any count is read.
            _FillCrossSelectionElements();
            int countB;
            int[] indexB = _BuildVertexIndexForBothOperands(out countB);                        
            FillIsReversedVertexFlags();

            CalculateCrossSelectionCount(
                _CrossSelection, 0, _CrossesCount,
                indexB, 0, countB,
                FillRules.Xor);

            _WaitForAllTasks();
            // _CrossSelection has been reordered by the partitioning, so CrossIndex links each
            // element back to its crossing.
            for (int i = 0; i < _CrossesCount; i++)
            {
                CrossSelectionElement cs = _CrossSelection[i];
                int j = cs.CrossIndex;
                if ((_Crosses[j].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int a, b;
                    GroupCrosses(out a, out b, j);

                    bool isReversed = (_Crosses[j].Flags & CrossFlags.Reversed) != 0;

                    // With odd a and odd b, the piece is dropped when it is inside both operands
                    // or outside both. It is flipped when it is inside only A and not reversed, or
                    // inside only B and reversed.
                    if ((a & 1) != 0)
                    {
                        if ((b & 1) != 0)
                        {
                            if (cs.IsInFirstOperand)
                            {
                                if (cs.IsInSecondOperand)
                                    CrossDisableForward(j);
                                else if (!isReversed)
                                    CrossFlipForward(j);
                            }
                            else
                            {
                                if (!cs.IsInSecondOperand)
                                    CrossDisableForward(j);
                                else if (isReversed)
                                    CrossFlipForward(j);
                            }
                        }
                        else
                        {
                            // With only a odd, the piece is dropped inside B; otherwise it is
                            // flipped when inside-A and the Reversed flag differ.
                            if (cs.IsInSecondOperand)
                                CrossDisableForward(j);
                            else if (cs.IsInFirstOperand ^ isReversed)
                                CrossFlipForward(j);
                        }
                    }
                    else if ((b & 1) != 0)
                    {
                        // With only b odd, the piece is dropped outside A; otherwise it is flipped
                        // when outside-B and the Reversed flag differ.
                        if (!cs.IsInFirstOperand)
                            CrossDisableForward(j);
                        else if (!cs.IsInSecondOperand ^ isReversed)
                            CrossFlipForward(j);
                    }
                    else
                    {
                        // With a and b both even, the crossing is always disabled.
                        CrossDisableForward(j);
                    }
                }
            }
        }

        /// <summary>
        /// Only B's segments are indexed, so the counts tell whether the line piece after each
        /// crossing lies inside B. A crossing is disabled when a is zero, when b is odd, or when
        /// its piece lies inside B.
        /// </summary>
        void SelectSubstructionPolylinePolygon()
        {
            _FillCrossSelectionElements();
            int countB;
            int[] indexB = _BuildVertexIndexForOperand(out countB, Operand.Second);
            FillIsReversedVertexFlags();

            CalculateCrossSelectionCount(
                _CrossSelection, 0, _CrossesCount,
                indexB, 0, countB,
                FillRules.Xor);

            _WaitForAllTasks();
            for (int i = 0; i < _CrossesCount; i++)
            {
                CrossSelectionElement cs = _CrossSelection[i];
                int j = cs.CrossIndex;
                if ((_Crosses[j].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int a, b;
                    GroupCrosses(out a, out b, j);

                    if (a == 0 || (b & 1) != 0 || cs.IsInSecondOperand)
                        CrossDisableForward(j);
                }
            }
        }

        #endregion

        #region SymmetricDifference

        /// <summary>
        /// Both inputs are loaded as the first operand, so Xor parity over all contours together
        /// decides which pieces survive.
        /// </summary>
        public Primitive SymmetricDifferencePolygons(
            Primitive a, Primitive b)
        {
            Init();

            for (int i = 0; i < a.Count; i++)
                AddPolygonContour(a[i].Points, Operand.First);

            for (int i = 0; i < b.Count; i++)
                AddPolygonContour(b[i].Points, Operand.First);            

            FindCrosses();
            SelectSymmetricDifferencePolygons();
            
            return BuildPolygonPrimitive();
        }

        /// <summary>
        /// Both polylines are loaded as the first operand, and SelectSymmetricDifferencePolylines
        /// filters the crossings by parity.
        /// </summary>
        public Primitive SymmetricDifferencePolylines(
            Primitive a, Primitive b)
        {
            Init();

            for (int i = 0; i < a.Count; i++)
                AddLineContour(a[i].Points, Operand.First);

            for (int i = 0; i < b.Count; i++)
                AddLineContour(b[i].Points, Operand.First);


            FindCrosses();
            SelectSymmetricDifferencePolylines();            
            
            return BuildPolylinePrimitive();
        }

        /// <summary>
        /// Merges both point sets and emits the vertices whose ForwardCross is 0 after
        /// SelectSymmetricDifferenceVertices, shifting the result back by the negated offset when
        /// an offset was applied.
        /// </summary>
        public Primitive SymmetricDifferencePoints(
            Primitive a, Primitive b)
        {
            Init();

            for (int i = 0; i < a.Count; i++)
            {
                int count = a[i].Count;
                PointF[] points = a[i].Points;
                for (int j = 0; j < count; j++)
                {
                    AddVertex(points[j].X, points[j].Y);
                }
            }

            for (int i = 0; i < b.Count; i++)
            {
                int count = b[i].Count;
                PointF[] points = b[i].Points;
                for (int j = 0; j < count; j++)
                {
                    AddVertex(points[j].X, points[j].Y);
                }
            }

            IndexVertices();
            SelectSymmetricDifferenceVertices();

            Primitive p = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    p.AddPart(new Part(_Vertices[i].X, _Vertices[i].Y));
                }
            }

            if (_OffsetX != 0 || _OffsetY != 0)
                PrimitiveOp.Translate(p, -_OffsetX, -_OffsetY);
            return p;
        }


        /// <summary>
        /// Same as SymmetricDifferencePolygons, for any number of inputs, with every contour loaded
        /// as a first-operand contour.
        /// </summary>
        public Primitive SymmetricDifferencePolygonList(List<Primitive> operands)
        {            
            Init();

            foreach (var operand in operands)
            {
                for (int i = 0; i < operand.Count; i++)
                    AddPolygonContour(operand[i].Points, Operand.First);
            }

            FindCrosses();
            SelectSymmetricDifferencePolygons();

            return BuildPolygonPrimitive();
        }

        /// <summary>
        /// Polyline counterpart of SymmetricDifferencePolygonList.
        /// </summary>
        public Primitive SymmetricDifferencePolylineList(List<Primitive> operands)
        {
            Init();

            foreach (var operand in operands)
            {
                for (int i = 0; i < operand.Count; i++)
                    AddLineContour(operand[i].Points, Operand.First);
            }

            FindCrosses();
            SelectSymmetricDifferencePolylines();

            return BuildPolylinePrimitive();
        }

        /// <summary>
        /// Point-set counterpart of SymmetricDifferencePolygonList, with the same offset correction
        /// as SymmetricDifferencePoints.
        /// </summary>
        public Primitive SymmetricDifferencePointList(List<Primitive> operands)
        {
            Init();

            foreach (var operand in operands)
            {
                for (int i = 0; i < operand.Count; i++)
                {
                    PointF[] points = operand[i].Points;
                    for (int j = 0; j < points.Length; j++)
                    {
                        AddVertex(points[j].X, points[j].Y);
                    }
                }
            }

            IndexVertices();
            SelectSymmetricDifferenceVertices();

            Primitive p = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    p.AddPart(new Part(_Vertices[i].X, _Vertices[i].Y));
                }
            }

            if (_OffsetX != 0 || _OffsetY != 0)
                PrimitiveOp.Translate(p, -_OffsetX, -_OffsetY);
            return p;
        }


        /// <summary>
        /// All contours are first-operand contours, so test points are counted against every
        /// segment. A crossing with odd a is kept, and flipped when IsInFirstOperand and the
        /// Reversed flag differ; an even a disables it.
        /// </summary>
        void SelectSymmetricDifferencePolygons()
        {
            _FillCrossSelectionElements();
            int countB;
            int[] indexB = _BuildVertexIndexForOperand(out countB, Operand.First);
            FillIsReversedVertexFlags();
            CalculateCrossSelectionCount(
                _CrossSelection, 0, _CrossesCount,                
                indexB, 0, countB,  
                FillRules.Xor);

            _WaitForAllTasks();
            for (int i = 0; i < _CrossesCount; i++)
            {
                CrossSelectionElement cs = _CrossSelection[i];
                int j = cs.CrossIndex;
                if ((_Crosses[j].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int a, b;
                    GroupCrosses(out a, out b, j);

                    bool isReversed = (_Crosses[j].Flags & CrossFlags.Reversed) != 0;

                    if ((a & 1) != 0)
                    {                        
                        if (cs.IsInFirstOperand ^ isReversed)
                            CrossFlipForward(j);
                    }
                    else
                    {
                        CrossDisableForward(j);
                    }
                }
            }
        }

        /// <summary>
        /// Lines need no point counting: a crossing stays active only when a + b is odd. Since +
        /// binds tighter than &amp;, the test reads (a + b) &amp; 1.
        /// </summary>
        void SelectSymmetricDifferencePolylines()
        {
            for (int i = 0; i < _CrossesCount; i++)
            {
                if ((_Crosses[i].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int a, b;
                    GroupCrosses(out a, out b, i);

                    if ((a + b & 1) == 0)
                        CrossDisableForward(i);
                }
            }
        }
        #endregion

        #region Union

        /// <summary>
        /// A is the first operand and B the second, and SelectUnionPolygons filters the crossings.
        /// </summary>
        public Primitive UnionPolygons(Primitive a, Primitive b)
        {
            Init();
       
            for (int i = 0; i < a.Count; i++)
                AddPolygonContour(a[i].Points, Operand.First);

            for (int i = 0; i < b.Count; i++)
                AddPolygonContour(b[i].Points, Operand.Second);
           

            FindCrosses();
            SelectUnionPolygons();           
            
            return BuildPolygonPrimitive();
        }

        /// <summary>
        /// Both polylines are loaded as the first operand before SelectUnionPolylines runs.
        /// </summary>
        public Primitive UnionPolylines(Primitive a, Primitive b)
        {
            Init();           

            for (int i = 0; i < a.Count; i++)
                AddLineContour(a[i].Points, Operand.First);

            for (int i = 0; i < b.Count; i++)
                AddLineContour(b[i].Points, Operand.First);

            FindCrosses();
            SelectUnionPolylines();

            return BuildPolylinePrimitive();
        }

        /// <summary>
        /// Merges both point sets and emits the vertices whose ForwardCross is 0 after
        /// SelectUniqueVertices, undoing the offset as the other point operations do.
        /// </summary>
        public Primitive UnionPoints(
            Primitive a, Primitive b)
        {
            Init();

            for (int i = 0; i < a.Count; i++)
            {
                int count = a[i].Count;
                PointF[] points = a[i].Points;
                for (int j = 0; j < count; j++)
                {
                    AddVertex(points[j].X, points[j].Y);
                }
            }

            for (int i = 0; i < b.Count; i++)
            {
                int count = b[i].Count;
                PointF[] points = b[i].Points;
                for (int j = 0; j < count; j++)
                {
                    AddVertex(points[j].X, points[j].Y);
                }
            }

            IndexVertices();
            SelectUniqueVertices();

            Primitive p = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    p.AddPart(new Part(_Vertices[i].X, _Vertices[i].Y));
                }
            }

            if (_OffsetX != 0 || _OffsetY != 0)
                PrimitiveOp.Translate(p, -_OffsetX, -_OffsetY);
            return p;
        }
        #endregion
    }
}
