/*
 * Builds a SimpleRoadGraph from polyline roads in three steps: Begin, any number of AddRoad calls,
 * then End. End snaps the end points of every part of every road to junctions, merging a point
 * into an existing junction closer than Tolerance. Candidate junctions are found through a grid
 * hash whose cell size is Tolerance. Each part whose two ends fall on different junctions then
 * becomes one Edge, with an arc in each direction under the same key.
 */
using System.Drawing;
using Cylevo.InterMap.Geometry;
using System;
using Cylevo.CS3.Engine.Common.Calculators;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class SimpleRoadGraphBuilder
    {
        /// <summary>
        /// Snapping radius used until Tolerance is set otherwise.
        /// </summary>
        const double DEFAULT_TOLERANCE = 30;

        private List<Primitive> _Roads = new List<Primitive>();
        private List<PointF> _Conjunctions = new List<PointF>();
        /// <summary>
        /// Maps a grid-cell hash to indices into _Conjunctions. Different cells can share a hash,
        /// which only adds candidates that the exact distance test then rejects.
        /// </summary>
        private MultiDictionary<int, int> _Table = new MultiDictionary<int, int>();
        bool _IsBuilding;
        /// <summary>
        /// Grid cell size, equal to Tolerance, or 1 when Tolerance is zero; End sets it before any
        /// lookup.
        /// </summary>
        double _HashStep;
        double _InvHashStep;
        public double Tolerance { get; set; }

        public SimpleRoadGraphBuilder()
        {
            Tolerance = DEFAULT_TOLERANCE;
        }

        /// <summary>
        /// Searches the point's own grid cell and its eight neighbours. Because the cell size
        /// equals Tolerance, any junction within Tolerance is at most one cell away on each axis
        /// after rounding. Example: with Tolerance 30, point (100, 100) lies in cell (3, 3), and a
        /// junction at (120, 100) lies in cell (4, 3); its squared distance of 400 is below 900, so
        /// it matches.
        /// </summary>
        private int _FindConjunction(PointF pt)
        {
            double nearestSqrDist = Tolerance * Tolerance;
            int nearest = -1;
            // Returns the nearest junction strictly closer than Tolerance, or -1 if there is none.
            // With a zero tolerance only an identical point matches.
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    double x = pt.X + j * _HashStep;
                    double y = pt.Y + i * _HashStep;
                    MultiDictionary<int, int>.ValueCollection values;
                    if (_Table.TryGetValues(_CalcLocalSensitiveHash(x, y), out values))
                    {
                        foreach (int a in values)
                        {
                            double d = _SqrDist(_Conjunctions[a], pt);
                            if (d < nearestSqrDist || (d == 0 && nearest == -1))
                            {
                                nearestSqrDist = d;
                                nearest = a;
                            }
                        }
                    }
                }
            }
            return nearest;
        }

        private void _AddConjunction(PointF pt)
        {
            int ind = _Conjunctions.Count;
            _Conjunctions.Add(pt);
            int hash = _CalcLocalSensitiveHash(pt.X, pt.Y);
            _Table.Add(hash, ind);
        }

        /// <summary>
        /// Combines the rounded cell coordinates. In the default unchecked context the product can
        /// wrap around, which only changes the bucket that is chosen.
        /// </summary>
        private int _CalcLocalSensitiveHash(double x, double y)
        {
            return Math.Round(x * _InvHashStep).GetHashCode() * 22013 + Math.Round(y * _InvHashStep).GetHashCode();
        }

        private double _SqrDist(PointF first, PointF second)
        {
            double x = first.X - second.X;
            double y = first.Y - second.Y;
            return x * x + y * y;
        }

        /// <summary>
        /// Polyline length in double precision; empty or single-point input gives 0.
        /// </summary>
        private double _GetLineLength(PointF[] points)
        {
            if (points.Length == 0)
                return 0;
            double sum = 0;
            PointF last = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                PointF cur = last;
                last = points[i];
                sum += Math.Sqrt(_SqrDist(cur, last));
            }
            return sum;
        }

        /// <summary>
        /// Starts a build and discards the roads of any earlier build; calling it twice without End
        /// throws.
        /// </summary>
        public void Begin()
        {
            if (_IsBuilding)
                throw new Exception("Метод Begin был вызван повторно без End");
            _IsBuilding = true;
            _Roads.Clear();
            
        }
        /// <summary>
        /// Rebuilds all junctions from scratch, then the edges. The road list is kept, so a new
        /// build needs Begin to clear it.
        /// </summary>
        public SimpleRoadGraph End()
        {
            if (Tolerance < 0)
                throw new Exception("Tolerance должен быть неотрицательным");
            if (!_IsBuilding)
                throw new Exception("Метод End был вызван без Begin");

            _IsBuilding = false;

            // A zero Tolerance would make the inverse step infinite, so a cell size of 1 is used;
            // only identical points match in that case anyway.
            _HashStep = Tolerance;
            if (_HashStep == 0)
                _HashStep = 1;
            _InvHashStep = 1 / _HashStep;
            _Conjunctions.Clear();
            _Table = new MultiDictionary<int, int>();

            // First pass: the first end point seen in an area becomes its junction, so junction
            // positions depend on road order.
            for (int i = 0; i < _Roads.Count; i++)
            {
                Primitive pol = _Roads[i];
                for (int j = 0; j < pol.Count; j++)
                {
                    Part part = pol[j];
                    PointF first = part[0];
                    PointF last = part[part.Count - 1];
                    if (_FindConjunction(first) == -1)
                        _AddConjunction(first);
                    if (_FindConjunction(last) == -1)
                        _AddConjunction(last);
                }
            }

            Digraph graph = new Digraph(_Conjunctions.Count);
            List<SimpleRoadGraph.Edge> edges = new List<SimpleRoadGraph.Edge>();
            for (int i = 0; i < _Roads.Count; i++)
            {
                Primitive pol = _Roads[i];
                for (int j = 0; j < pol.Count; j++)
                {
                    Part part = pol[j];
                    PointF first = part[0];
                    PointF last = part[part.Count - 1];
                    // Every end point either matched a junction or became one in the first pass,
                    // so it is found again here.
                    int firstInd = _FindConjunction(first);
                    int lastInd = _FindConjunction(last);
                    if (firstInd == -1 || lastInd == -1)
                        throw new Exception();

                    // A part whose two ends snap to one junction, such as a closed loop, gets no
                    // edge.
                    if (firstInd != lastInd)
                    {
                        SimpleRoadGraph.Edge edg = new SimpleRoadGraph.Edge();
                        // A single-part road is used as it is. Each part of a multi-part road
                        // becomes its own polyline, because SimpleRoadGraph reads only the first
                        // part of each road.
                        if (pol.Count == 1)
                            edg.Road = pol;
                        else
                            edg.Road = PrimitiveFactory.Polyline(part.Points);
                        edg.Start = firstInd;
                        edg.End = lastInd;
                        edg.Length = _GetLineLength(part.Points);
                        // The arc key equals the edge's index, which SimpleRoadGraph uses to look
                        // up edges from arc keys; both directions share it.
                        edg.Arc = edges.Count;
                        edges.Add(edg);
                        graph.AddArc(edg.Arc, firstInd, lastInd);
                        graph.AddArc(edg.Arc, lastInd, firstInd);
                    }
                }
            }
            graph.Optimize();
            return new SimpleRoadGraph(graph, edges.ToArray());

        }
        /// <summary>
        /// Accepts only polylines, and only between Begin and End; the road is stored by reference
        /// and read when End runs.
        /// </summary>
        public void AddRoad(Primitive road)
        {
            if (!_IsBuilding)
                throw new Exception("Метод AddRoad можно вызывать только между вызовами Begin и End");
            if (road == null)
                throw new ArgumentNullException("road");
            if (road.GeometryType != GeometryType.Polyline)
                throw new ArgumentException("road");
            _Roads.Add(road);
        }
    }
}
