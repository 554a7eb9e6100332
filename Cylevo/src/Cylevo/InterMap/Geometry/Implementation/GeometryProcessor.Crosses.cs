using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal partial class GeometryProcessor
    {
        #region Vertices

        /// <summary>
        /// Adds a free vertex (point operations). Like contour vertices it is held shifted by the
        /// offset.
        /// </summary>
        private void AddVertex(float x, float y)
        {
            if (_VerticesCount >= _Vertices.Length)
            {
                Array.Resize(ref _Vertices, _Vertices.Length * 2);
            }

            _Vertices[_VerticesCount++] = new Vertex(x + _OffsetX, y + _OffsetY);
        }

        /// <summary>
        /// Sorts the vertex indices into _IndexA by X, then Y, then index, so equal points form
        /// runs and the first of a run is the earliest vertex.
        /// </summary>
        private void IndexVertices()
        {
            if (_IndexA.Length < _VerticesCount)
            {
                _IndexA = new int[_VerticesCount];
            }

            for (int i = 0; i < _VerticesCount; i++)
            {
                _IndexA[i] = i;
            }

            Array.Sort(_IndexA, 0, _VerticesCount, new VertexComparer(_Vertices));
        }

        private sealed class VertexComparer : IComparer<int>
        {
            private readonly Vertex[] _Vertices;

            public VertexComparer(Vertex[] vertices)
            {
                _Vertices = vertices;
            }

            public int Compare(int a, int b)
            {
                int result = _Vertices[a].X.CompareTo(_Vertices[b].X);
                if (result == 0) result = _Vertices[a].Y.CompareTo(_Vertices[b].Y);
                if (result == 0) result = a.CompareTo(b);
                return result;
            }
        }

        /// <summary>
        /// Marks the first vertex of every distinct point with ForwardCross = 0.
        /// </summary>
        private void SelectUniqueVertices()
        {
            _SelectVertices(count => true, false);
        }

        /// <summary>
        /// Marks every vertex whose point occurs more than once with ForwardCross = 0.
        /// </summary>
        private void SelectDuplicatedVertices()
        {
            _SelectVertices(count => count > 1, true);
        }

        /// <summary>
        /// Marks the first vertex of every point that occurs an odd number of times with
        /// ForwardCross = 0.
        /// </summary>
        private void SelectSymmetricDifferenceVertices()
        {
            _SelectVertices(count => (count & 1) != 0, false);
        }

        /// <summary>
        /// Walks the runs of equal points in _IndexA (see IndexVertices).
        /// </summary>
        private void _SelectVertices(Func<int, bool> isSelected, bool isAllOfRun)
        {
            int s = 0;
            while (s < _VerticesCount)
            {
                Vertex first = _Vertices[_IndexA[s]];
                int e = s + 1;
                while (e < _VerticesCount && _Vertices[_IndexA[e]].X == first.X && _Vertices[_IndexA[e]].Y == first.Y)
                {
                    e++;
                }

                if (isSelected(e - s))
                {
                    for (int i = s; i < (isAllOfRun ? e : s + 1); i++)
                    {
                        _Vertices[_IndexA[i]].ForwardCross = 0;
                    }
                }

                s = e;
            }
        }

        #endregion

        #region Contours

        /// <summary>
        /// Starts a contour. The slot before its first vertex is reserved: ContourEnd stores the
        /// previous point of the ring there.
        /// </summary>
        private void ContourBegin()
        {
            if (_VerticesCount + 1 >= _Vertices.Length)
            {
                Array.Resize(ref _Vertices, _Vertices.Length * 2);
            }

            _Vertices[_VerticesCount++] = new Vertex(0, 0);
            _ContourStartVertex = _VerticesCount;
        }

        /// <summary>
        /// Index of the contour that holds the segment starting at the vertex.
        /// </summary>
        private int _FindContour(int vertex)
        {
            int s = 0;
            int e = _ContoursCount - 1;
            while (s < e)
            {
                int m = (s + e + 1) / 2;
                if (_Contours[m].S <= vertex) s = m;
                else e = m - 1;
            }

            return s;
        }

        #endregion

        #region Crosses

        /// <summary>
        /// Adds a cross at parameter u of the segment starting at the vertex and returns it; an
        /// existing cross at the same place is returned instead. The crosses of each segment form a
        /// list ordered by U (Next, Prev): the vertex's ForwardCross is its head and the next
        /// vertex's BackwardCross its tail. A cross at the end of a segment is moved to the start
        /// of the next one, except at the end of the contour.
        /// </summary>
        private int AddCross(float u, int vertex, Operand operand)
        {
            if (u < U_SNAP_DISTANCE) u = 0;
            else if (u > 1 - U_SNAP_DISTANCE) u = 1;

            if (u == 1 && vertex + 1 < _Contours[_FindContour(vertex)].E)
            {
                vertex++;
                u = 0;
            }

            int prev = NIL;
            int next = _Vertices[vertex].ForwardCross;
            while (next != NIL && _Crosses[next].U < u)
            {
                prev = next;
                next = _Crosses[next].Next;
            }

            if (next != NIL && _Crosses[next].U == u)
            {
                return next;
            }

            if (_CrossesCount >= _Crosses.Length)
            {
                Array.Resize(ref _Crosses, _Crosses.Length * 2);
            }

            // A cross inside the contour has both sides; only the two end crosses made by
            // ContourEnd lack one.
            Cross cross = new Cross(u, vertex, operand);
            cross.Flags = CrossFlags.ForwardActive | CrossFlags.BackwardActive | CrossFlags.ForwardDirection | CrossFlags.BackwardDirection;
            if (_Vertices[vertex + 1].Y < _Vertices[vertex].Y)
                cross.Flags |= CrossFlags.Reversed;
            else if (_Vertices[vertex + 1].Y == _Vertices[vertex].Y && _Vertices[vertex + 1].X > _Vertices[vertex].X)
                cross.Flags |= CrossFlags.Reversed;
            cross.Prev = prev;
            cross.Next = next;

            int index = _CrossesCount++;
            _Crosses[index] = cross;

            if (prev != NIL) _Crosses[prev].Next = index;
            else _Vertices[vertex].ForwardCross = index;

            if (next != NIL) _Crosses[next].Prev = index;
            else _Vertices[vertex + 1].BackwardCross = index;

            return index;
        }

        /// <summary>
        /// Joins the groups of two crosses lying at the same point. A group is a list linked by
        /// Left and Right.
        /// </summary>
        private void ConnectCrosses(int a, int b)
        {
            int ha = _GroupHead(a);
            if (ha == _GroupHead(b))
            {
                return;
            }

            int tail = a;
            while (_Crosses[tail].Right != NIL)
            {
                tail = _Crosses[tail].Right;
            }

            _Crosses[tail].Right = _GroupHead(b);
            _Crosses[_Crosses[tail].Right].Left = tail;
        }

        private int _GroupHead(int cross)
        {
            while (_Crosses[cross].Left != NIL)
            {
                cross = _Crosses[cross].Left;
            }

            return cross;
        }

        /// <summary>
        /// The cross that ends the forward piece of the given cross; NIL for the last cross of a
        /// contour.
        /// </summary>
        private int _NextCross(int cross)
        {
            if (_Crosses[cross].Next != NIL) return _Crosses[cross].Next;
            if ((_Crosses[cross].Flags & CrossFlags.ForwardDirection) == 0) return NIL;

            for (int v = _Crosses[cross].Vertex + 1; ; v++)
            {
                if (_Vertices[v].ForwardCross != NIL) return _Vertices[v].ForwardCross;
            }
        }

        /// <summary>
        /// The cross that starts the backward piece of the given cross; NIL for the first cross of
        /// a contour.
        /// </summary>
        private int _PrevCross(int cross)
        {
            if (_Crosses[cross].Prev != NIL) return _Crosses[cross].Prev;
            if ((_Crosses[cross].Flags & CrossFlags.BackwardDirection) == 0) return NIL;

            for (int v = _Crosses[cross].Vertex; ; v--)
            {
                if (_Vertices[v].BackwardCross != NIL) return _Vertices[v].BackwardCross;
            }
        }

        private void CrossDisableForward(int cross)
        {
            _Crosses[cross].Flags &= ~CrossFlags.ForwardActive;
            int next = _NextCross(cross);
            if (next != NIL) _Crosses[next].Flags &= ~CrossFlags.BackwardActive;
        }

        /// <summary>
        /// The forward piece is to be walked from its end to the cross.
        /// </summary>
        private void CrossFlipForward(int cross)
        {
            _Crosses[cross].Flags |= CrossFlags.ForwardFlipped;
            int next = _NextCross(cross);
            if (next != NIL) _Crosses[next].Flags |= CrossFlags.BackwardFlipped;
        }

        /// <summary>
        /// Finds the active pieces that coincide with the forward piece of the cross (same end
        /// groups and the same points, in either direction), counts them with the piece itself by
        /// operand and disables all but the piece of the cross.
        /// </summary>
        private void GroupCrosses(out int firstCount, out int secondCount, int cross)
        {
            firstCount = 0;
            secondCount = 0;
            if (_Crosses[cross].Operand == Operand.First) firstCount++;
            else secondCount++;

            int next = _NextCross(cross);
            if (next == NIL)
            {
                return;
            }

            int startGroup = _GroupHead(cross);
            int endGroup = _GroupHead(next);

            for (int pass = 0; pass < 2; pass++)
            {
                int group = pass == 0 ? startGroup : endGroup;
                if (pass == 1 && endGroup == startGroup) break;

                for (int j = group; j != NIL; j = _Crosses[j].Right)
                {
                    if (j == cross || (_Crosses[j].Flags & CrossFlags.ForwardActive) == 0) continue;

                    int jNext = _NextCross(j);
                    int jEndGroup = _GroupHead(jNext);
                    bool isSame =
                        (group == startGroup && jEndGroup == endGroup && _IsSamePiece(cross, next, j, jNext, false)) ||
                        (group == endGroup && jEndGroup == startGroup && _IsSamePiece(cross, next, j, jNext, true));
                    if (isSame)
                    {
                        if (_Crosses[j].Operand == Operand.First) firstCount++;
                        else secondCount++;
                        CrossDisableForward(j);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the inner vertices of two pieces whose ends lie in the same groups.
        /// </summary>
        private bool _IsSamePiece(int a, int aNext, int b, int bNext, bool isReversed)
        {
            int aStart = _Crosses[a].Vertex + 1;
            int aEnd = _Crosses[aNext].U == 0 ? _Crosses[aNext].Vertex - 1 : _Crosses[aNext].Vertex;
            int bStart = _Crosses[b].Vertex + 1;
            int bEnd = _Crosses[bNext].U == 0 ? _Crosses[bNext].Vertex - 1 : _Crosses[bNext].Vertex;

            if (aEnd - aStart != bEnd - bStart)
            {
                return false;
            }

            for (int i = 0; i <= aEnd - aStart; i++)
            {
                Vertex va = _Vertices[aStart + i];
                Vertex vb = _Vertices[isReversed ? bEnd - i : bStart + i];
                if (va.X != vb.X || va.Y != vb.Y)
                {
                    return false;
                }
            }

            return true;
        }

        private PointF _GetCrossPoint(int cross)
        {
            int v = _Crosses[cross].Vertex;
            float u = _Crosses[cross].U;
            if (u == 0) return new PointF(_Vertices[v].X, _Vertices[v].Y);
            if (u == 1) return new PointF(_Vertices[v + 1].X, _Vertices[v + 1].Y);
            return new PointF(
                _Vertices[v].X + u * (_Vertices[v + 1].X - _Vertices[v].X),
                _Vertices[v].Y + u * (_Vertices[v + 1].Y - _Vertices[v].Y));
        }

        /// <summary>
        /// Points of the forward piece of the cross up to its end cross, the end point excluded;
        /// in reverse order from the end cross when isReversed.
        /// </summary>
        private void _AddPiecePoints(int cross, int next, bool isReversed)
        {
            int start = _Crosses[cross].Vertex + 1;
            int end = _Crosses[next].U == 0 ? _Crosses[next].Vertex - 1 : _Crosses[next].Vertex;

            if (!isReversed)
            {
                PartAddPoint(_GetCrossPoint(cross));
                for (int v = start; v <= end; v++)
                {
                    PartAddPoint(_Vertices[v].X, _Vertices[v].Y);
                }
            }
            else
            {
                PartAddPoint(_GetCrossPoint(next));
                for (int v = end; v >= start; v--)
                {
                    PartAddPoint(_Vertices[v].X, _Vertices[v].Y);
                }
            }
        }

        /// <summary>
        /// Direction of the first (isLast = false) or the last segment of a piece as it is walked.
        /// </summary>
        private PointF _GetPieceDirection(int cross, int next, bool isReversed, bool isLast)
        {
            int start = _Crosses[cross].Vertex + 1;
            int end = _Crosses[next].U == 0 ? _Crosses[next].Vertex - 1 : _Crosses[next].Vertex;
            PointF from = _GetCrossPoint(cross);
            PointF to = _GetCrossPoint(next);

            PointF p0, p1;
            if (isReversed == isLast)
            {
                // The segment at the cross: its first one when walked forward, its last one when
                // walked backward.
                p0 = from;
                p1 = end >= start ? new PointF(_Vertices[start].X, _Vertices[start].Y) : to;
            }
            else
            {
                p0 = end >= start ? new PointF(_Vertices[end].X, _Vertices[end].Y) : from;
                p1 = to;
            }

            return isReversed ? new PointF(p0.X - p1.X, p0.Y - p1.Y) : new PointF(p1.X - p0.X, p1.Y - p0.Y);
        }

        #endregion

        #region Clip Crosses

        private int AddClipCross(ClipCrossFlags flags, float pos, float x, float y, int clipVertex)
        {
            if (_ClipCrossesCount >= _ClipCrosses.Length)
            {
                Array.Resize(ref _ClipCrosses, _ClipCrosses.Length * 2);
            }

            _ClipCrosses[_ClipCrossesCount] = new ClipCross(flags, pos, x, y, clipVertex);
            return _ClipCrossesCount++;
        }

        #endregion

        #region Build

        /// <summary>
        /// Ends the part started by PartBegin. A closed part drops a last point equal to the first
        /// and needs three points, an open one two; otherwise null is returned. isShifted takes the
        /// offset off points made from the vertices.
        /// </summary>
        private Part PartEnd(bool isClosed, bool isShifted)
        {
            int count = _PartPointsCount;
            if (isClosed && count > 1 && _PartPoints[count - 1] == _PartPoints[0])
            {
                count--;
            }

            if (count < (isClosed ? 3 : 2))
            {
                return null;
            }

            PointF[] points = new PointF[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = isShifted ? new PointF(_PartPoints[i].X - _OffsetX, _PartPoints[i].Y - _OffsetY) : _PartPoints[i];
            }

            return new Part(points);
        }

        /// <summary>
        /// Joins the selected pieces into rings. A piece is walked forward, or backward when
        /// flipped; at a group the walk goes on with the piece that turns most to the left, which
        /// keeps rings touching at a point apart.
        /// </summary>
        private Primitive BuildPolygonPrimitive()
        {
            Primitive result = new Primitive(GeometryType.Polygon, _CoordinateSystemCode);

            for (int i = 0; i < _CrossesCount; i++)
            {
                if ((_Crosses[i].Flags & CrossFlags.ForwardActive) == 0)
                {
                    continue;
                }

                PartBegin();

                int owner = i;
                bool isReversed = (_Crosses[i].Flags & CrossFlags.ForwardFlipped) != 0;
                int startGroup = _GroupHead(isReversed ? _NextCross(i) : i);

                while (true)
                {
                    int next = _NextCross(owner);
                    CrossDisableForward(owner);
                    _AddPiecePoints(owner, next, isReversed);

                    int arrival = isReversed ? owner : next;
                    int group = _GroupHead(arrival);
                    if (group == startGroup)
                    {
                        break;
                    }

                    PointF inDirection = _GetPieceDirection(owner, next, isReversed, true);
                    double bestTurn = double.NegativeInfinity;
                    int bestOwner = NIL;
                    bool bestIsReversed = false;

                    for (int j = group; j != NIL; j = _Crosses[j].Right)
                    {
                        for (int side = 0; side < 2; side++)
                        {
                            int candidate = side == 0 ? j : _PrevCross(j);
                            if (candidate == NIL || (_Crosses[candidate].Flags & CrossFlags.ForwardActive) == 0)
                            {
                                continue;
                            }

                            bool isCandidateReversed = (_Crosses[candidate].Flags & CrossFlags.ForwardFlipped) != 0;
                            if (isCandidateReversed != (side == 1))
                            {
                                continue;
                            }

                            PointF outDirection = _GetPieceDirection(candidate, _NextCross(candidate), isCandidateReversed, false);
                            double turn = Math.Atan2(
                                (double)inDirection.X * outDirection.Y - (double)inDirection.Y * outDirection.X,
                                (double)inDirection.X * outDirection.X + (double)inDirection.Y * outDirection.Y);
                            if (turn > bestTurn)
                            {
                                bestTurn = turn;
                                bestOwner = candidate;
                                bestIsReversed = isCandidateReversed;
                            }
                        }
                    }

                    if (bestOwner == NIL)
                    {
                        throw new Exception("Внутренняя ошибка: контур результата не замкнут.");
                    }

                    owner = bestOwner;
                    isReversed = bestIsReversed;
                }

                Part part = PartEnd(true, true);
                if (part != null)
                {
                    result.AddPart(part);
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the selected pieces that follow each other along a contour into lines.
        /// </summary>
        private Primitive BuildPolylinePrimitive()
        {
            Primitive result = new Primitive(GeometryType.Polyline, _CoordinateSystemCode);

            for (int k = 0; k < _ContoursCount; k++)
            {
                bool isOpen = false;
                bool isRunReversed = false;
                int runEnd = NIL;

                for (int c = _Vertices[_Contours[k].S].ForwardCross; c != NIL; c = _NextCross(c))
                {
                    int next = _NextCross(c);
                    bool isActive = next != NIL && (_Crosses[c].Flags & CrossFlags.ForwardActive) != 0;
                    bool isReversed = (_Crosses[c].Flags & CrossFlags.ForwardFlipped) != 0;

                    if (isOpen && (!isActive || isReversed != isRunReversed))
                    {
                        _EndLine(result, runEnd, isRunReversed);
                        isOpen = false;
                    }

                    if (isActive)
                    {
                        if (!isOpen)
                        {
                            PartBegin();
                            isOpen = true;
                            isRunReversed = isReversed;
                        }

                        _AddPiecePoints(c, next, false);
                        runEnd = next;
                    }
                }

                if (isOpen)
                {
                    _EndLine(result, runEnd, isRunReversed);
                }
            }

            return result;
        }

        private void _EndLine(Primitive result, int endCross, bool isReversed)
        {
            PartAddPoint(_GetCrossPoint(endCross));
            Part part = PartEnd(false, true);
            if (part != null)
            {
                if (isReversed) part.Reverse();
                result.AddPart(part);
            }
        }

        /// <summary>
        /// One point for every group that holds a cross marked CrossActive.
        /// </summary>
        private Primitive BuildPointPrimitive()
        {
            Primitive result = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            HashSet<int> groups = new HashSet<int>();

            for (int i = 0; i < _CrossesCount; i++)
            {
                if ((_Crosses[i].Flags & CrossFlags.CrossActive) != 0 && groups.Add(_GroupHead(i)))
                {
                    PointF point = _GetCrossPoint(i);
                    result.AddPart(new Part(point.X - _OffsetX, point.Y - _OffsetY));
                }
            }

            return result;
        }

        private void RebuildPolygonPrimitive(Primitive primitive)
        {
            _ReplaceParts(primitive, BuildPolygonPrimitive());
        }

        private void RebuildPolylinePrimitive(Primitive primitive)
        {
            _ReplaceParts(primitive, BuildPolylinePrimitive());
        }

        private static void _ReplaceParts(Primitive primitive, Primitive source)
        {
            Part[] parts = new Part[source.Count];
            source.CopyTo(parts, 0);
            source.Clear();
            primitive.Clear();
            foreach (Part part in parts)
            {
                primitive.AddPart(part);
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// Removes repeated consecutive points, and last points equal to the first.
        /// </summary>
        private PointF[] DeleteZeroDistance(PointF[] points)
        {
            List<PointF> result = new List<PointF>(points.Length);
            foreach (PointF point in points)
            {
                if (result.Count == 0 || result[result.Count - 1] != point)
                {
                    result.Add(point);
                }
            }

            while (result.Count > 1 && result[result.Count - 1] == result[0])
            {
                result.RemoveAt(result.Count - 1);
            }

            return result.Count == points.Length ? points : result.ToArray();
        }

        /// <summary>
        /// Whether any segment of one line touches or crosses any segment of the other.
        /// </summary>
        private bool CheckCrosses(PointF[] a, bool isAClosed, ExtentF aBounds, PointF[] b, bool isBClosed, ExtentF bBounds)
        {
            if (!ExtentF.AreIntersecting(aBounds, bBounds))
            {
                return false;
            }

            List<Segment> segments = new List<Segment>();
            _AddSegments(segments, a, isAClosed, 0);
            _AddSegments(segments, b, isBClosed, 1);
            return _SweepSegments(segments, (s1, s2) => s1.Line != s2.Line);
        }

        /// <summary>
        /// Whether two segments of one line that do not follow each other touch or cross.
        /// </summary>
        private bool CheckCrosses(PointF[] a, bool isClosed, ExtentF bounds)
        {
            List<Segment> segments = new List<Segment>();
            _AddSegments(segments, a, isClosed, 0);
            int count = segments.Count;
            return _SweepSegments(segments, (s1, s2) =>
            {
                int d = Math.Abs(s1.Index - s2.Index);
                return d > 1 && !(isClosed && d == count - 1);
            });
        }

        private bool CheckCrossesPoints(PointF[] a, PointF[] b)
        {
            HashSet<PointF> points = new HashSet<PointF>(a);
            foreach (PointF point in b)
            {
                if (points.Contains(point)) return true;
            }

            return false;
        }

        private bool CheckCrossesPoints(PointF[] a)
        {
            HashSet<PointF> points = new HashSet<PointF>();
            foreach (PointF point in a)
            {
                if (!points.Add(point)) return true;
            }

            return false;
        }

        private struct Segment
        {
            public int Line;
            public int Index;
            public PointF S;
            public PointF E;
            public float MinX;
            public float MaxX;
        }

        private static void _AddSegments(List<Segment> segments, PointF[] points, bool isClosed, int line)
        {
            int count = isClosed ? points.Length : points.Length - 1;
            for (int i = 0; i < count; i++)
            {
                PointF s = points[i];
                PointF e = points[(i + 1) % points.Length];
                segments.Add(new Segment { Line = line, Index = i, S = s, E = e, MinX = Math.Min(s.X, e.X), MaxX = Math.Max(s.X, e.X) });
            }
        }

        /// <summary>
        /// Sweeps the segments by X and tests the pairs that overlap in X and pass the filter.
        /// </summary>
        private bool _SweepSegments(List<Segment> segments, Func<Segment, Segment, bool> isPairTested)
        {
            segments.Sort((s1, s2) => s1.MinX.CompareTo(s2.MinX));
            List<Segment> active = new List<Segment>();

            foreach (Segment segment in segments)
            {
                active.RemoveAll(s => s.MaxX < segment.MinX);
                foreach (Segment other in active)
                {
                    if (isPairTested(segment, other) &&
                        IsCrossing(segment.S.X, segment.S.Y, segment.E.X, segment.E.Y, other.S.X, other.S.Y, other.E.X, other.E.Y))
                    {
                        return true;
                    }
                }

                active.Add(segment);
            }

            return false;
        }

        #endregion
    }
}
