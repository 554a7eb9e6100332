/*
 * Builds a directed network of river vertices from polyline geometry and relief heights. Callers
 * must call Begin, then AddRiver for each river, then End; calling Begin again before End, or
 * AddRiver outside that pair, throws. AddRiver resamples every part at Step spacing and chains the
 * samples through Next, recording each chain's first vertex as a head. End joins dangling chain
 * ends to nearby vertices and links heads to nearby vertices through a circular Branch list. It
 * returns all vertices as an array that Next and Branch index into.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.CS3.Configurations;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.FloodZone
{
    public class RiverNetCalculator
    {
        /// <summary>
        /// Spacing of samples along rivers. When it is zero, Begin(IGrid) takes the relief cell
        /// size, and once set the value is kept for later runs.
        /// </summary>
        public double Step { get; set; }

        public double RiverConnectionTolerance { get; set; } = CommonSettings.Instance.TaskSettings.FreshetTask.FloodInterpolationRiverConnectionTolerance;

        /// <summary>
        /// Largest distance at which End links a chain head to another vertex as a branch.
        /// </summary>
        public double RiverBranchTolerance { get; set; } = 50;

        public void Begin(IGrid relief)
        {
            if (relief == null)
            {
                throw new ArgumentNullException("relief");
            }

            if (_ReliefProvider != null)
            {
                throw new InvalidOperationException("Метод Begin() вызван повторно без метода End()");
            }

            // Shrinking by two cells keeps the 3×3 window read by _GetLevel inside the grid for
            // any point that passes the extent test.
            var extent = ExtentD.Inflate(relief.Extent, -relief.StepX * 2);
            _ReliefProvider = pt => _GetLevel(pt, relief, extent);
            _Vertices.Clear();
            _Heads.Clear();
            if (Step == 0)
            {
                Step = relief.StepX;
            }
        }

        public void Begin(Func<PointD, double> reliefProvider)
        {
            if (reliefProvider == null)
            {
                throw new ArgumentNullException("reliefProvider");
            }

            if (_ReliefProvider != null)
            {
                throw new InvalidOperationException("Метод Begin() вызван повторно без метода End()");
            }

            _ReliefProvider = reliefProvider;
            _Vertices.Clear();
            _Heads.Clear();

            if (Step == 0)
            {
                throw new Exception("Не задано свойство Step");
            }
        }

        public RiverVertex[] End()
        {
            if (_ReliefProvider == null)
            {
                throw new InvalidOperationException("Метод End() вызван без метода Begin()");
            }

            _ReliefProvider = null;

            // First pass: each vertex without Next is connected to the nearest other vertex within
            // RiverConnectionTolerance, comparing squared distances. Any vertex from which this
            // one is reachable is skipped, since linking to it would close a cycle. Connecting
            // removes the target from the heads.
            for (int i = 0; i < _Vertices.Count; i++)
            {
                RiverVertex vertex = _Vertices[i];

                if (vertex.Next == -1)
                {
                    int nearest = -1;
                    double d = RiverConnectionTolerance * RiverConnectionTolerance;

                    for (int j = 0; j < _Vertices.Count; j++)
                    {
                        double dd = _SqrDist(_Vertices[j].Point, vertex.Point);

                        if (dd < d && !_IsReachable(j, i) && i != j)
                        {
                            d = dd;
                            nearest = j;
                        }
                    }

                    if (nearest != -1)
                        _ConnectVertices(i, nearest);
                }
            }

            foreach (var index in _Heads)
            {
                RiverVertex vertex = _Vertices[index];

                // Heads whose Next is still -1 are skipped. The candidate must not lie downstream
                // along the head's own chain.
                if (vertex.Next != -1)
                {
                    int nearest = -1;
                    double d = RiverBranchTolerance * RiverBranchTolerance;

                    for (int j = 0; j < _Vertices.Count; j++)
                    {
                        if (index != j)
                        {
                            double dd = _SqrDist(_Vertices[j].Point, vertex.Point);

                            if (dd < d && !_IsReachable(index, j) && index != j)
                            {
                                d = dd;
                                nearest = j;
                            }
                        }
                    }

                    if (nearest != -1)
                        _AddBranch(index, nearest);
                }
            }

            return this._Vertices.ToArray();
        }

        public void AddRiver(Primitive river)
        {
            if (_ReliefProvider == null)
            {
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            }

            foreach (Part part in river)
            {
                int prevIndex = -1;

                foreach (PointD point in this._GetPoints(part, Step))
                {
                    int vertexIndex = _Vertices.Count;

                    // Level is NaN wherever the provider returns NaN, for example outside the
                    // shrunk extent.
                    _Vertices.Add(new RiverVertex {Point = point, Level = _ReliefProvider(point), Next = -1, Branch = -1});

                    // The first sample of each part starts a new chain; each later sample is
                    // linked from the previous one.
                    if (prevIndex == -1)
                        _Heads.Add(vertexIndex);
                    else
                        _ConnectVertices(prevIndex, vertexIndex);

                    prevIndex = vertexIndex;
                }
            }
        }

        /// <summary>
        /// Yields the first vertex, then a point every step along the polyline, carrying leftover
        /// length across vertices. The last vertex is yielded only when it lies more than half a
        /// step past the previous sample. With step 10, a 28-unit line gives 0, 10, 20, 28, and a
        /// 22-unit line gives 0, 10, 20.
        /// </summary>
        private IEnumerable<PointD> _GetPoints(Part part, double step)
        {
            if (step <= 0)
            {
                throw new ArgumentException("step");
            }

            PointF p = part[0];

            yield return p;

            int end = part.Count;
            double pos = step;

            for (int i = 1; i < end; p = part[i++])
            {
                PointF prev = p;
                p = part[i];

                double dx = p.X - prev.X;
                double dy = p.Y - prev.Y;

                double len = _Len(dx, dy);

                while (pos < len)
                {
                    yield return new PointD(prev.X + pos * dx / len, prev.Y + pos * dy / len);
                    pos += step;
                }

                // pos becomes the distance into the next segment at which the next sample falls.
                pos -= len;
            }

            if (pos < step * 0.5)
            {
                yield return part[part.Count - 1];
            }
        }

        /// <summary>
        /// Throws if the source already has a successor, so a vertex never gets two Next links. The
        /// updated vertex is written back into the list.
        /// </summary>
        private void _ConnectVertices(int vertexIndex, int next)
        {
            RiverVertex vertex = _Vertices[vertexIndex];

            if (vertex.Next != -1)
            {
                throw new Exception();
            }

            _Heads.Remove(next);
            vertex.Next = next;
            vertex.DistanceToNext = _Dist(vertex.Point, _Vertices[next].Point);
            _Vertices[vertexIndex] = vertex;
        }

        /// <summary>
        /// When head and nearest share a point, their Branch rings are spliced: j walks nearest's
        /// ring to the member that points back to nearest, that member is pointed at head's ring,
        /// and head is pointed at nearest. Two lone vertices N and H end as N→H→N. Otherwise a new
        /// vertex is added at nearest's point, flowing into head, and the call repeats with it,
        /// which then takes the first case.
        /// </summary>
        private void _AddBranch(int head, int nearest)
        {
            RiverVertex vHead = _Vertices[head];
            RiverVertex vNearest = _Vertices[nearest];

            if (vHead.Point == vNearest.Point)
            {
                // Соединение не требуется, достаточно включить вершину в кольцо ветвей
                int j = nearest;

                if (_Vertices[j].Branch != -1)
                {
                    while (_Vertices[j].Branch != nearest)
                    {
                        j = _Vertices[j].Branch;
                    }
                }

                int branch;

                if (vHead.Branch == -1)
                {
                    branch = head;
                }
                else
                {
                    branch = vHead.Branch;
                }

                RiverVertex vj = _Vertices[j];
                vj.Branch = branch;
                vHead.Branch = nearest;
                _Vertices[j] = vj;
                _Vertices[head] = vHead;
                return;
            }

            // Требуется добавить вершину и соединить её с ближайшей вершиной
            RiverVertex branchLink = new RiverVertex
            {
                Point = vNearest.Point, RiverId = vHead.RiverId, Next = head,
                DistanceToNext = _Dist(vHead.Point, vNearest.Point), Level = vNearest.Level, Branch = -1,
            };
            int newVertex = _Vertices.Count;
            _Vertices.Add(branchLink);
            _AddBranch(newVertex, nearest);
        }

        /// <summary>
        /// Returns the lowest relief in the 3×3 cells around the point. It returns NaN when the
        /// point is outside the shrunk extent or when that lowest value is not strictly between
        /// MIN_LEVEL and MAX_LEVEL. NaN cells never win the comparison, so an all-NaN window also
        /// yields NaN.
        /// </summary>
        private double _GetLevel(PointD point, IGrid relief, ExtentD extent)
        {

            if (!extent.Contains(point))
            {
                return double.NaN;
            }

            int rowIndex = relief.GetRowIndex(point);
            int colIndex = relief.GetColIndex(point);

            double level = double.PositiveInfinity;

            int radius = 1;

            for (int dr = -radius; dr <= radius; dr++)
            {
                for (int dc = -radius; dc <= radius; dc++)
                {
                    double l = relief[rowIndex + dr, colIndex + dc];

                    if (l < level)
                    {
                        level = l;
                    }
                }
            }

            if (level > MIN_LEVEL && level < MAX_LEVEL)
            {
                return level;
            }

            return double.NaN;
        }

        /// <summary>
        /// Follows Next links from the start vertex. This ends because the links form no cycle,
        /// which the reachability checks in End preserve.
        /// </summary>
        private bool _IsReachable(int from, int to)
        {
            for (int i = from; i != -1; i = _Vertices[i].Next)
            {
                if (i == to)
                {
                    return true;
                }
            }

            return false;
        }

        private double _Len(double dx, double dy)
        {
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private double _Dist(PointD first, PointD second)
        {
            return Math.Sqrt(_SqrDist(first, second));
        }

        private double _SqrDist(PointD first, PointD second)
        {
            double dx = second.X - first.X;
            double dy = second.Y - first.Y;

            return dx * dx + dy * dy;
        }

        #region Attributes

        private const double MIN_LEVEL = -1000.0;

        private const double MAX_LEVEL = 10000.0;

        /// <summary>
        /// Next and Branch hold indexes into this list, with -1 meaning none.
        /// </summary>
        private List<RiverVertex> _Vertices = new List<RiverVertex>();

        /// <summary>
        /// First vertex of each added part, removed once another vertex is connected to it.
        /// </summary>
        private HashSet<int> _Heads = new HashSet<int>();

        /// <summary>
        /// Set by Begin and cleared at the start of End; whether it is null is how the methods
        /// check call order.
        /// </summary>
        private Func<PointD, double> _ReliefProvider;

        #endregion //Attributes
    }
}
