/*
 * Builds a routable road network from polylines and answers shortest-route and distance-matrix
 * queries over it. RoadGraphBuilder collects roads between Begin and End and merges polyline
 * endpoints lying within Tolerance into shared junction vertices. It then emits a Digraph in which
 * road edge k gets forward arc 2k and backward arc 2k+1, together with a matching RoadEdge array.
 * RoadGraph snaps query points to their nearest edges, temporarily adds extra vertices and
 * negative-keyed arcs that join them to the network, runs the Digraph search with a weight
 * callback, and then removes those arcs. Each public query stores its options through Begin for
 * the length of the call and clears them in End, and subclasses change arc weights or path output
 * through virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Kernel;
using Cylevo.InterMap.ProjectionEngine;
namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// Holds the Digraph and the road edges, which are indexed by arc / 2. Vertex numbers from
    /// _NumVertices upward are free for temporary query vertices.
    /// </summary>
    public class RoadGraph
    {
        /// <summary>
        /// One road piece between two junction vertices. RoadGraph reads only the first part of
        /// Geometry for lengths, splitting and path output.
        /// </summary>
        public struct RoadEdge
        {
            /// <summary>
            /// Уникальный идентификатор сегмента дороги
            /// </summary>
            public long Id;

            public Primitive Geometry;
            /// <summary>
            /// Длина дуги, соответствующей этому ребру графа
            /// </summary>
            public double Length;

            /// <summary>
            /// Start and End are the junction vertex indices of the first and last point of the
            /// geometry. RoadGraphBuilder sets ReverseStart to End and ReverseEnd to Start.
            /// </summary>
            public int Start;
            public int End;
            /// <summary>
            /// Номер вершины, которой соответствует первая точка ребра с обратной геометрией,
            /// либо -1
            /// </summary>
            public int ReverseStart;
            /// <summary>
            /// Номер вершины, которой соответствует последняя точка ребра с обратной геометрией,
            /// либо -1
            /// </summary>
            public int ReverseEnd;
            /// <summary>
            /// Номер дуги, соответствующей прямому ребру по индексу Start
            /// </summary>
            public int FwdArc;
            /// <summary>
            /// Номер дуги, соответствующей обратному ребру по индексу End
            /// </summary>
            public int BwdArc;

            public bool IsOneWay;

            /// <summary>
            /// GetRoadEdgeWeight treats a limit of 0 as no restriction. RoadGraphBuilder uses 0 as
            /// the default when it reads the semantic field.
            /// </summary>
            public float MaxVehicleWeight { get; set; }

            public float MaxVehicleHeight { get; set; }

            public float MaxVehicleWidth { get; set; }

            public float MaxVehicleLength { get; set; }
        }

        /// <summary>
        /// Keys of the temporary arcs that _FindPath adds. Because they are negative, they cannot
        /// clash with the non-negative keys that RoadGraphBuilder assigns. FROM arcs leave the
        /// start point's vertex and TO arcs enter the end point's vertex. HEAD and TAIL name the
        /// edge piece before or after the snapped point.
        /// </summary>
        internal const int ARC_FROM_TO = -5;
        internal const int ARC_FROM_HEAD = -4;
        internal const int ARC_FROM_TAIL = -3;
        internal const int ARC_TO_HEAD = -2;
        internal const int ARC_TO_TAIL = -1;

        private Digraph _Graph;
        private RoadEdge[] _Roads;
        /// <summary>
        /// Vertex count captured at construction. _FindPath uses this value and the next one for
        /// its start and end vertices, and CalcPathDistanceMatrix numbers its extra vertices from
        /// here.
        /// </summary>
        private int _NumVertices;

        /// <summary>
        /// Options of the call in progress, set by Begin and reset to null by End.
        /// GetRoadEdgeWeight reads it, so it only has a value inside a query.
        /// </summary>
        protected RouteFindingOptions RouteFindingOptions;

        public IList<RoadEdge> Roads { get; }

        public Digraph Graph
        {
            get
            {
                return _Graph;
            }
        }

        /// <summary>
        /// When true, _FindPath puts the raw start and end points at both ends of the returned
        /// polyline, around the snapped geometry.
        /// </summary>
        public bool IsAddStartAndEndPointsToPath { get; set; }

        /// <summary>
        /// Вес, с которым учитывается внезапное смещение с дороги к месту назначения.
        /// </summary>
        public double OffroadDistanceWeight { get; set; } = 1.0;

        /// <summary>
        /// Максимальная дистанция, на которую точка может быть смещена.
        /// </summary>
        public double MaxOffroadDistance { get; set; } = Double.PositiveInfinity;

        /// <summary>
        /// Вес, с которым учитывается проезд по дороге в неправильную сторону.
        /// Только если дорога односторонняя, т. е. IsOneWay == true.
        /// </summary>
        public double WrongWayWeight { get; set; } = Double.PositiveInfinity;

        /// <summary>
        /// Roads wraps the same array that is passed in, as a read-only view, so later changes to
        /// that array show through Roads.
        /// </summary>
        public RoadGraph(Digraph graph, RoadEdge[] roads)
        {
            _Graph = graph;
            // надо для корректного вычисления матрицы расстояний.
            _Graph.IsAutoExpand = true;
            _NumVertices = graph.VerticesCount;
            _Roads = roads;
            this.Roads = Array.AsReadOnly(_Roads);
        }

        /// <summary>
        /// Fills path with the route polyline and returns its total weight. It returns positive
        /// infinity if either point has no edge in reach or no route exists. End runs even if the
        /// search throws, so the options never carry over into the next call.
        /// </summary>
        public double FindPath(out PointF[] path, PointF pointFrom, PointF pointTo, RouteFindingOptions options = null)
        {
            this.Begin(options);
            try
            {
                List<PointF> pathBuffer = new List<PointF>();
                double result = this._FindPath(pathBuffer, pointFrom, pointTo, options);
                path = pathBuffer.ToArray();
                return result;
            }
            finally
            {
                this.End();
            }
        }

        /// <summary>
        /// Same search without building geometry. It passes a null buffer, so _FindPath skips path
        /// assembly.
        /// </summary>
        public double FindPath(PointF pointFrom, PointF pointTo, RouteFindingOptions options = null)
        {
            this.Begin(options);
            try
            {
                return _FindPath(null, pointFrom, pointTo, options);
            }
            finally
            {
                this.End();
            }
        }

        /// <summary>
        /// result[i, j] is the weight of the best route from pointsFrom[i] to pointsTo[j]. Each
        /// point gets its own extra vertex, joined to both ends of its nearest edge by arcs
        /// weighted by the along-edge length times OffroadDistanceWeight. A single matrix search
        /// runs over all of them, and the arcs are removed afterwards.
        /// </summary>
        public double[,] CalcPathDistanceMatrix(IList<PointF> pointsFrom, IList<PointF> pointsTo, RouteFindingOptions options = null)
        {
            this.Begin(options);
            try
            {
                // From points take vertices _NumVertices, _NumVertices + 1 and so on, and to
                // points continue after them. For example, with 100 road vertices, 2 from points
                // and 3 to points use vertices 100–101 and 102–104. This depends on the
                // IsAutoExpand setting made in the constructor.
                int vertexIndex = _NumVertices;
                // Keys run -1, -2, … with two per snapped point. For example, 2 snapped from
                // points and 1 snapped to point use -1 to -6. The dictionary maps each key back to
                // its edge record, which supplies the length for the weight callback.
                int additionalArcKey = -1;
                int[] vertexIndexesFrom = new int[pointsFrom.Count];
                int[] vertexIndexesTo = new int[pointsTo.Count];
                int[] edgesIndexesFrom = new int[pointsFrom.Count];
                int[] edgesIndexesTo = new int[pointsTo.Count];
                double[] headsFrom = new double[pointsFrom.Count];
                double[] headsTo = new double[pointsTo.Count];
                Dictionary<int, RoadEdge> additionalArcs = new Dictionary<int, RoadEdge>();
                for (int i = 0; i < pointsFrom.Count; i++)
                {
                    PointF pt = pointsFrom[i];
                    int edgeIndex = _FindNearestEdge(pt);
                    edgesIndexesFrom[i] = edgeIndex;
                    // A point with no edge within MaxOffroadDistance still gets a vertex, but no
                    // arcs touch it.
                    if (edgeIndex != -1)
                    {
                        PointF[] headLine, tailLine;
                        // headLine runs from the edge start to the point and tailLine from the
                        // point to the edge end, so the head length is the point's distance along
                        // the edge.
                        LineDivider.DivideLine(out headLine, out tailLine, _Roads[edgeIndex].Geometry[0].Points, pt);
                        headsFrom[i] = _CalcLength(headLine);
                        // Arcs run from the point's vertex to both Start and End whatever IsOneWay
                        // says, so leaving the point is never charged WrongWayWeight here.
                        additionalArcs[additionalArcKey] = new RoadEdge
                        {
                            Start = vertexIndex,
                            End = _Roads[edgeIndex].Start,
                            ReverseStart = -1,
                            ReverseEnd = -1,
                            Length = headsFrom[i],
                            FwdArc = additionalArcKey,
                        };
                        int arcKeyTo1 = additionalArcKey;
                        additionalArcKey -= 1;
                        additionalArcs[additionalArcKey] = new RoadEdge
                        {
                            Start = vertexIndex,
                            End = _Roads[edgeIndex].End,
                            ReverseStart = -1,
                            ReverseEnd = -1,
                            Length = _CalcLength(tailLine),
                            FwdArc = additionalArcKey,
                        };
                        int arcKeyTo2 = additionalArcKey;
                        additionalArcKey -= 1;
                        // Registered under the same keys used in additionalArcs, which the cleanup
                        // loop below relies on.
                        _Graph.AddArc(arcKeyTo1, vertexIndex, _Roads[edgeIndex].Start);
                        _Graph.AddArc(arcKeyTo2, vertexIndex, _Roads[edgeIndex].End);
                    }
                    // Advanced even when no edge was found, so the vertex numbering stays aligned
                    // with the point index.
                    vertexIndexesFrom[i] = vertexIndex;
                    ++vertexIndex;
                }
                for (int i = 0; i < pointsTo.Count; i++)
                {
                    PointF pt = pointsTo[i];
                    int edgeIndex = _FindNearestEdge(pt);
                    edgesIndexesTo[i] = edgeIndex;
                    if (edgeIndex != -1)
                    {
                        PointF[] headLine, tailLine;
                        LineDivider.DivideLine(out headLine, out tailLine, _Roads[edgeIndex].Geometry[0].Points, pt);
                        headsTo[i] = _CalcLength(headLine);
                        // Mirror of the from case: arcs enter the point's vertex from both ends of
                        // its edge.
                        additionalArcs[additionalArcKey] = new RoadEdge
                        {
                            Start = _Roads[edgeIndex].Start,
                            End = vertexIndex,
                            ReverseStart = -1,
                            ReverseEnd = -1,
                            Length = headsTo[i],
                            FwdArc = additionalArcKey,
                        };
                        int arcKeyFromHead = additionalArcKey;
                        additionalArcKey -= 1;
                        additionalArcs[additionalArcKey] = new RoadEdge
                        {
                            Start = _Roads[edgeIndex].End,
                            End = vertexIndex,
                            ReverseStart = -1,
                            ReverseEnd = -1,
                            Length = _CalcLength(tailLine),
                            FwdArc = additionalArcKey,
                        };
                        int arcKeyFromTail = additionalArcKey;
                        additionalArcKey -= 1;
                        _Graph.AddArc(arcKeyFromHead, _Roads[edgeIndex].Start, vertexIndex);
                        _Graph.AddArc(arcKeyFromTail, _Roads[edgeIndex].End, vertexIndex);
                    }
                    vertexIndexesTo[i] = vertexIndex;
                    ++vertexIndex;
                }

                // Negative arcs are the temporary ones. Non-negative arcs go through the virtual
                // GetArcWeight, so subclass weights and the current options apply.
                var result = _Graph.CalcPathDistanceMatrix(vertexIndexesFrom, vertexIndexesTo, (int arc) =>
                    arc < 0 ? additionalArcs[arc].Length * OffroadDistanceWeight : this.GetArcWeight(arc));

                // Points on the same edge can also be joined directly along that edge.
                for (int i = 0; i < pointsFrom.Count; i++)
                {
                    for (int j = 0; j < pointsTo.Count; j++)
                    {
                        if (edgesIndexesFrom[i] != -1 && edgesIndexesFrom[i] == edgesIndexesTo[j])
                        {
                            // For example, two points on one edge with head lengths 40 and 15 give
                            // a direct cost of 25 × OffroadDistanceWeight. This cost is used only
                            // if it is cheaper than the graph route, and IsOneWay is not consulted
                            // here.
                            double direct = Math.Abs(headsFrom[i] - headsTo[j]) * OffroadDistanceWeight;
                            if (direct < result[i, j])
                                result[i, j] = direct;
                        }
                    }
                }

                // Removes every temporary arc, so the shared Digraph holds only its road arcs for
                // the next query. No call here removes the added vertices.
                foreach (var additionalArc in additionalArcs.Values)
                {
                    _Graph.RemoveArc(additionalArc.FwdArc, additionalArc.Start, additionalArc.End);
                }

                return result;
            }
            finally
            {
                this.End();
            }
        }

        /// <summary>
        /// Returns a copy of the nearest edge struct, or null when _FindNearestEdge finds none.
        /// </summary>
        public RoadEdge? FindNearestEdge(PointF point)
        {
            int edgeIndex = this._FindNearestEdge(point);
            if (edgeIndex == -1)
            {
                return null;
            }
            return _Roads[edgeIndex];
        }

        /// <summary>
        /// Same as above, and also gives the edge's index into Roads, or -1.
        /// </summary>
        public RoadEdge? FindNearestEdge(PointF point, out int edgeIndex)
        {
            edgeIndex = this._FindNearestEdge(point);
            if (edgeIndex == -1)
            {
                return null;
            }
            return _Roads[edgeIndex];
        }

        /// <summary>
        /// Hook that runs at the start of each public query. An override that skips base leaves
        /// RouteFindingOptions unset.
        /// </summary>
        protected virtual void Begin(RouteFindingOptions options)
        {
            RouteFindingOptions = options;
        }

        protected virtual void End()
        {
            RouteFindingOptions = null;
        }

        /// <summary>
        /// Decodes the builder's numbering: arc 2k is edge k forward and arc 2k + 1 is edge k
        /// backward. For example, arc 7 is edge 3 driven from End to Start.
        /// </summary>
        protected virtual double GetArcWeight(int arc)
        {
            return this.GetRoadEdgeWeight(arc / 2, arc % 2 == 1);
        }

        /// <summary>
        /// Returns positive infinity when a set vehicle dimension exceeds a non-zero limit of the
        /// edge. Otherwise it returns the edge length, multiplied by WrongWayWeight when a one-way
        /// edge is driven backward. With no options, no dimension check is made.
        /// </summary>
        protected virtual double GetRoadEdgeWeight(int edge, bool isBackward)
        {
            var roadEdge = _Roads[edge];
            if (RouteFindingOptions != null)
            {
                // For example, VehicleWidth 2.6 against MaxVehicleWidth 2.5 blocks the edge. A
                // MaxVehicleWidth of 0 or a null VehicleWidth skips the check.
                if (RouteFindingOptions.VehicleWidth != null && roadEdge.MaxVehicleWidth != 0 && RouteFindingOptions.VehicleWidth > roadEdge.MaxVehicleWidth)
                {
                    return Double.PositiveInfinity;
                }

                if (RouteFindingOptions.VehicleLength != null && roadEdge.MaxVehicleLength != 0 && RouteFindingOptions.VehicleLength > roadEdge.MaxVehicleLength)
                {
                    return Double.PositiveInfinity;
                }

                if (RouteFindingOptions.VehicleHeight != null && roadEdge.MaxVehicleHeight != 0 
                    && RouteFindingOptions.VehicleHeight > roadEdge.MaxVehicleHeight)
                {
                    return Double.PositiveInfinity;
                }

                if (RouteFindingOptions.VehicleWeight != null && roadEdge.MaxVehicleWeight != 0
                    && RouteFindingOptions.VehicleWeight > roadEdge.MaxVehicleWeight)
                {
                    return Double.PositiveInfinity;
                }
            }

            if (roadEdge.IsOneWay && isBackward)
            {
                // With the default WrongWayWeight of positive infinity, the backward arc of a
                // one-way road cannot be used. A finite value such as 3 makes a 100-long edge cost
                // 300. The length is cast to float first.
                return (float)roadEdge.Length * WrongWayWeight;
            }
            return (float)roadEdge.Length;
        }

        /// <summary>
        /// Weight of travelling along part of an edge from distance from to distance to, both
        /// measured from the edge start, plus the offroad gap times OffroadDistanceWeight. Moving
        /// towards the start (from &gt; to) on a one-way edge is multiplied by WrongWayWeight. For
        /// example, from 30, to 10, gap 5, one-way, WrongWayWeight 2 and OffroadDistanceWeight 1
        /// give 20 × 2 + 5 = 45.
        /// </summary>
        protected virtual double CalcEdgePartWeight(int edge, PointF[] line, double from, double to, double offRoadDistance)
        {
            if (from <= to)
            {
                return (to - from) + offRoadDistance * OffroadDistanceWeight;
            }
            else if (_Roads[edge].IsOneWay)
            {
                return (from - to) * WrongWayWeight + offRoadDistance * OffroadDistanceWeight;
            }
            else
            {
                return (from - to) + offRoadDistance * OffroadDistanceWeight;
            }
        }

        /// <summary>
        /// Appends the geometry of a road arc: even arcs add the first part as stored, and odd arcs
        /// add a reversed copy. Points where consecutive segments meet are not de-duplicated.
        /// </summary>
        protected virtual void AppendPathSegment(List<PointF> pathBuffer, int arc)
        {
            var edge = _Roads[arc / 2];
            bool isDirect = arc % 2 == 0;
            var geometry = edge.Geometry;
            if (isDirect)
            {
                pathBuffer.AddRange(geometry[0].Points);
            }
            else
            {
                pathBuffer.AddRange(_CloneReverse(geometry[0].Points));
            }
        }

        /// <summary>
        /// Distance along line from its first point to the place where point splits it.
        /// </summary>
        public double GetHeadLength(PointF[] line, PointF point)
        {
            PointF[] head, tail;
            LineDivider.DivideLine(out head, out tail, line, point);
            return _CalcLength(head);
        }

        #region Improved algorithms

        /// <summary>
        /// Single-pair search. Both points are snapped to their nearest edges and the edges are
        /// split there. Two temporary vertices are wired to the ends of those edges with four
        /// weighted arcs, plus a direct arc when both points share an edge. The Digraph search then
        /// runs, the arcs are removed, and the arc sequence is turned back into geometry. The
        /// options parameter is not read directly; weights see it through RouteFindingOptions.
        /// </summary>
        private double _FindPath(List<PointF> pathBuffer, PointF pointFrom, PointF pointTo,
            RouteFindingOptions options, double offroadDistanceWeight = 1.0)
        {
            int edgeIndexFrom = _FindNearestEdge(pointFrom);
            int edgeIndexTo = _FindNearestEdge(pointTo);
            // A point beyond the reach of every edge means there is no route.
            if (edgeIndexFrom == -1 || edgeIndexTo == -1)
            {
                return Double.PositiveInfinity;
            }
            // деление ребра на части

            PointF[] headFrom, tailFrom;
            LineDivider.DivideLine(out headFrom, out tailFrom, _Roads[edgeIndexFrom].Geometry[0].Points, pointFrom);
            PointF[] headTo, tailTo;
            LineDivider.DivideLine(out headTo, out tailTo, _Roads[edgeIndexTo].Geometry[0].Points, pointTo);

            // вычисление длин

            double distHeadFrom = _CalcLength(headFrom);
            double distHeadTo = _CalcLength(headTo);

            // distTailFrom and distTailTo are full edge lengths from the edge start to its end
            // along the line. For example, a head of 30 and a tail of 70 give 100.
            double distTailFrom = distHeadFrom + _CalcLength(tailFrom);
            double distTailTo = distHeadTo + _CalcLength(tailTo);

            // Offroad gaps: the straight-line distance from each raw point to its split point on
            // the edge, charged on every arc that leaves or enters that point.
            double distToHead = _Dist(pointFrom, tailFrom[0]);
            double distToTail = _Dist(pointTo, headTo[headTo.Length - 1]);

            // временные вершины для начальной и конечной точек

            int vertFrom = _NumVertices;
            // Vertex numbers just past the road junctions, reused by every call.
            int vertTo = _NumVertices + 1;

            PointF[] tailToHead = null;
            double distFromTo = 0.0;

            // двигаемся по одному и тому же ребру

            if (edgeIndexFrom == edgeIndexTo)
            {
                // Same edge: the direct arc carries the stretch between the two points, so a route
                // need not leave the edge to move along it.
                PointF[] _head;
                // ищем маршрут "как есть"
                if (distHeadFrom < distHeadTo)
                {
                    // The start lies before the end: splitting the end's head at the start point
                    // leaves the piece from start to end in travel order.
                    LineDivider.DivideLine(out _head, out tailToHead, headTo, pointFrom);
                }
                else if (distHeadFrom > 0.0)
                {
                    // обертываем
                    LineDivider.DivideLine(out _head, out tailToHead, headFrom, pointTo);
                    // The start lies after the end: the piece between them is cut from the start's
                    // head and reversed, so it runs in travel order towards the edge start.
                    Array.Reverse(tailToHead);
                }
                else
                {
                    // Reached only when both head lengths are 0, meaning both points snap to the
                    // edge start. The result is 0, no arcs are added and the path stays empty.
                    return distFromTo;
                }
                // Uses the head lengths as from and to, so a backward move on a one-way edge gets
                // WrongWayWeight, and both offroad gaps are charged.
                distFromTo = this.CalcEdgePartWeight(edgeIndexFrom, tailToHead, distHeadFrom, distHeadTo, distToHead + distToTail);
                _Graph.AddArc(RoadGraph.ARC_FROM_TO, vertFrom, vertTo);
            }

            // Four pieces are weighted: start towards edge start (backward, from distHeadFrom to
            // 0), start towards edge end (forward), edge start to the end point (forward), and
            // edge end back to the end point (backward, from the full length to distHeadTo). For
            // example, a head of 30 on a 100-long edge gives 30 for fromHead and 70 for fromTail,
            // each plus the gap.
            double fromHeadArcWeight = this.CalcEdgePartWeight(edgeIndexFrom, headFrom, distHeadFrom, 0.0, distToHead);
            double fromTailArcWeight = this.CalcEdgePartWeight(edgeIndexFrom, tailFrom, distHeadFrom, distTailFrom, distToHead);
            double toHeadArcWeight = this.CalcEdgePartWeight(edgeIndexTo, headTo, 0.0, distHeadTo, distToTail);
            double toTailArcWeight = this.CalcEdgePartWeight(edgeIndexTo, tailTo, distTailTo, distHeadTo, distToTail);

            // With RoadGraphBuilder edges, ReverseEnd is Start and ReverseStart is End, so these
            // arcs join the temporary vertices to both junctions of each edge.
            _Graph.AddArc(RoadGraph.ARC_FROM_HEAD, vertFrom, _Roads[edgeIndexFrom].ReverseEnd);
            _Graph.AddArc(RoadGraph.ARC_FROM_TAIL, vertFrom, _Roads[edgeIndexFrom].End);
            _Graph.AddArc(RoadGraph.ARC_TO_HEAD, _Roads[edgeIndexTo].Start, vertTo);
            _Graph.AddArc(RoadGraph.ARC_TO_TAIL, _Roads[edgeIndexTo].ReverseStart, vertTo);

            // Negative keys are answered from the weights computed above, and any other negative
            // key throws.
            SimplePath path = _Graph.FindSimplePath(vertFrom, vertTo, (int arc) =>
            {
                if (arc >= 0)
                {
                    return this.GetArcWeight(arc);
                }
                else if (arc == RoadGraph.ARC_FROM_HEAD)
                {
                    return fromHeadArcWeight;
                }
                else if (arc == RoadGraph.ARC_FROM_TAIL)
                {
                    return fromTailArcWeight;
                }
                else if (arc == RoadGraph.ARC_TO_HEAD)
                {
                    return toHeadArcWeight;
                }
                else if (arc == RoadGraph.ARC_TO_TAIL)
                {
                    return toTailArcWeight;
                }
                else if (arc == RoadGraph.ARC_FROM_TO)
                {
                    return distFromTo;
                }
                else
                {
                    throw new Exception();
                }
            });

            // RemoveArc for ARC_FROM_TO also runs when that arc was never added, which happens in
            // the cases that do not share an edge.
            _Graph.RemoveArc(RoadGraph.ARC_FROM_HEAD, vertFrom, _Roads[edgeIndexFrom].ReverseEnd);
            _Graph.RemoveArc(RoadGraph.ARC_FROM_TAIL, vertFrom, _Roads[edgeIndexFrom].End);
            _Graph.RemoveArc(RoadGraph.ARC_TO_HEAD, _Roads[edgeIndexTo].Start, vertTo);
            _Graph.RemoveArc(RoadGraph.ARC_TO_TAIL, _Roads[edgeIndexTo].ReverseStart, vertTo);
            _Graph.RemoveArc(ARC_FROM_TO, vertFrom, vertTo);
            // The arcs are already removed, so an unreachable end leaves the graph unchanged.
            if (path == null)
            {
                return Double.PositiveInfinity;
            }

            // Each temporary arc maps back to its piece of split geometry, reversed when travel
            // runs towards the edge start. Road arcs go through AppendPathSegment.
            if (pathBuffer != null)
            {
                if (this.IsAddStartAndEndPointsToPath)
                {
                    pathBuffer.Add(pointFrom);
                }
                foreach (var segment in path.Segments)
                {
                    if (segment.ArcKey == RoadGraph.ARC_FROM_HEAD)
                    {
                        pathBuffer.AddRange(_CloneReverse(headFrom));
                        continue;
                    }
                    else if (segment.ArcKey == RoadGraph.ARC_FROM_TAIL)
                    {
                        pathBuffer.AddRange(tailFrom);
                        continue;
                    }
                    else if (segment.ArcKey == RoadGraph.ARC_TO_HEAD)
                    {
                        pathBuffer.AddRange(headTo);
                        continue;
                    }
                    else if (segment.ArcKey == RoadGraph.ARC_TO_TAIL)
                    {
                        pathBuffer.AddRange(_CloneReverse(tailTo));
                        continue;
                    }
                    else if (segment.ArcKey == RoadGraph.ARC_FROM_TO)
                    {
                        pathBuffer.AddRange(tailToHead);
                        continue;
                    }
                    else
                    {
                        this.AppendPathSegment(pathBuffer, segment.ArcKey);
                    }
                }
                if (this.IsAddStartAndEndPointsToPath)
                {
                    pathBuffer.Add(pointTo);
                }
            }
            // Sum of arc weights along the route, including offroad gaps and multipliers, rather
            // than a plain geometric length.
            return path.SumWeight;
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Two-pass nearest-edge search. The first pass uses the squared distance to each edge's
        /// first vertex, capped by MaxOffroadDistance squared, only to get an upper bound. The
        /// second pass measures the exact distance to the whole geometry for edges whose extent
        /// lies within that bound. Edges whose first part has fewer than two points are ignored.
        /// The result is -1 if no first vertex lies strictly within MaxOffroadDistance.
        /// </summary>
        private int _FindNearestEdge(PointF point)
        {
            double minDist = MaxOffroadDistance * MaxOffroadDistance;
            int nearestEdgeIndex = -1;
            for (int i = 0; i < _Roads.Length; ++i)
            {
                Primitive geometry = _Roads[i].Geometry;
                if (geometry.Count >= 1 && geometry[0].Count > 1)
                {
                    PointF pt = geometry[0][0];
                    double curDist = ((pt.X - point.X) * (pt.X - point.X) + (pt.Y - point.Y) * (pt.Y - point.Y));
                    if (curDist < minDist)
                    {
                        minDist = curDist;
                        nearestEdgeIndex = i;
                    }
                }
            }
            if (nearestEdgeIndex == -1)
            {
                return -1;
            }
            // For example, if the closest first vertex is 3 away, only edges whose box comes
            // within 3 of the point on both axes are measured.
            double exactMinDist = Math.Sqrt(minDist);
            for (int i = 0; i < _Roads.Length; ++i)
            {
                Primitive geometry = _Roads[i].Geometry;
                ExtentF extent = geometry.Extent;
                if ((extent.XMin <= point.X + exactMinDist) &&
                    (extent.YMin <= point.Y + exactMinDist) &&
                    (extent.XMax >= point.X - exactMinDist) &&
                    (extent.YMax >= point.Y - exactMinDist) &&
                    geometry.Count >= 1 && geometry[0].Count > 1)
                {
                    double curDist = PrimitiveOp.GetDistance(out PointF _, point, geometry);
                    // The strict comparison keeps the edge found earlier on ties.
                    if (curDist < exactMinDist)
                    {
                        exactMinDist = curDist;
                        nearestEdgeIndex = i;
                    }
                }
            }
            return nearestEdgeIndex;
        }

        /// <summary>
        /// Reverses a copy, so the split arrays, which are reused for several pieces, keep their
        /// order.
        /// </summary>
        private PointF[] _CloneReverse(PointF[] points)
        {
            PointF[] result = (PointF[])points.Clone();
            Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Polyline length as a float; fewer than two points give 0.
        /// </summary>
        private float _CalcLength(PointF[] line)
        {
            if (line.Length < 2)
            {
                return 0.0f;
            }

            double totalDist = 0;
            PointF prevPt = line[0];
            for (int i = 1; i < line.Length; ++i)
            {
                PointF prev = prevPt;
                PointF next = prevPt = line[i];
                totalDist += Math.Sqrt((next.X - prev.X) * (next.X - prev.X) + (next.Y - prev.Y) * (next.Y - prev.Y));
            }
            return (float)totalDist;
        }

        /// <summary>
        /// Straight-line distance between two points, as a float.
        /// </summary>
        private float _Dist(PointF ptS, PointF ptE)
        {
            return (float)Math.Sqrt((ptE.X - ptS.X) * (ptE.X - ptS.X) + (ptE.Y - ptS.Y) * (ptE.Y - ptS.Y));
        }

        #endregion
    }

    /// <summary>
    /// Adds nothing to RoadGraph except its own type, which SimpleRoadGraphBuilder produces.
    /// </summary>
    [Obsolete("Перейти на использование класса RoadGraph")]
    public class SimpleRoadGraph : RoadGraph
    {
        public SimpleRoadGraph(Digraph graph, RoadEdge[] roads)
            : base(graph, roads)
        {
        }
    }

    /// <summary>
    /// Calls must come in order: Begin, any number of AddRoad calls, then End. End snaps endpoints
    /// into junctions, builds the Digraph and the RoadEdge array, and returns the graph. Each road
    /// part becomes one edge with a forward and a backward arc.
    /// </summary>
    public class RoadGraphBuilder
    {
        /// <summary>
        /// Default snapping distance, in the same units as the road coordinates.
        /// </summary>
        private const double DEFAULT_TOLERANCE = 30.0;

        /// <summary>
        /// Road as given to AddRoad. MapObject is set only by the MapObject overload and is the
        /// source of vehicle limits.
        /// </summary>
        private struct Road
        {
            public long Id { get; set; }
            public Primitive Geometry { get; set; }

            public MapObject MapObject { get; set; }

            public bool IsOneWay { get; set; }
        }

        /// <summary>
        /// Roads in the order they were added; this order fixes edge and arc numbering.
        /// </summary>
        private List<Road> _Roads = new List<Road>();
        /// <summary>
        /// Junction points; a junction's index in this list is its vertex index.
        /// </summary>
        private List<PointD> _Conjunctions = new List<PointD>();
        private MultiDictionary<int, int> _Table = new MultiDictionary<int, int>();         // ключ — хэш координат, значение — список номеров стыков
        private bool _IsBuilding = false;
        /// <summary>
        /// Hash cell size, equal to Tolerance, or 1 when Tolerance is 0; set by CreateConjunctions.
        /// </summary>
        private double _HashStep;
        private double _InvHashStep;

        public double Tolerance { get; set; } = DEFAULT_TOLERANCE;

        public string RoadSegmentIdFieldName { get; set; }

        public string MaxVehicleWidthFieldName { get; set; }

        public string MaxVehicleLengthFieldName { get; set; }
        
        public string MaxVehicleHeightFieldName { get; set; }
        
        public string MaxVehicleWeightFieldName { get; set; }

        public RoadGraphBuilder()
        {
        }

        /// <summary>
        /// A point matches the nearest stored junction strictly closer than Tolerance, or an
        /// identical one when Tolerance is zero. The 3x3
        /// neighbourhood of hash cells makes sure that junctions in cells next to the point's own
        /// cell are also checked.
        /// </summary>
        private int _FindConjunction(PointD pt)
        {
            // Starts at Tolerance squared, so only junctions strictly closer than Tolerance
            // qualify.
            double minDist = Tolerance * Tolerance;
            int result = -1;
            for (int i = -1; i <= 1; ++i)
            {
                for (int j = -1; j <= 1; ++j)
                {
                    // For example, Tolerance 30 and x = 40 probe the x cells Math.Round(10/30),
                    // Math.Round(40/30) and Math.Round(70/30), which are 0, 1 and 2.
                    double x = pt.X + j * _HashStep;
                    double y = pt.Y + i * _HashStep;
                    // Different cells can share a hash, but every candidate is still measured, so
                    // a collision adds work rather than a wrong match.
                    if (_Table.TryGetValues(_CalcLocalSensitiveHash(x, y), out var conjunctionIndicies))
                    {
                        foreach (int conjunctionIndex in conjunctionIndicies)
                        {
                            double curDist = _SqrDist(_Conjunctions[conjunctionIndex], pt);
                            // Picks the closest candidate across all probed cells, not the first
                            // one found.
                            if (curDist < minDist || (curDist == 0 && result == -1))
                            {
                                minDist = curDist;
                                result = conjunctionIndex;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends a junction and indexes it under its cell hash; its position in the list becomes
        /// its vertex index.
        /// </summary>
        private void _AddConjunction(PointF pt)
        {
            int newIndex = _Conjunctions.Count;
            _Conjunctions.Add(pt);
            int hash = _CalcLocalSensitiveHash(pt.X, pt.Y);
            _Table.Add(hash, newIndex);
        }

        /// <summary>
        /// Rounds each coordinate to a cell index at _HashStep and mixes the two with a multiplier
        /// into one int key.
        /// </summary>
        private int _CalcLocalSensitiveHash(double x, double y)
        {
            return Math.Round(x * _InvHashStep).GetHashCode() * 22013 + Math.Round(y * _InvHashStep).GetHashCode();
        }

        private double _SqrDist(PointD first, PointD second)
        {
            double dx = first.X - second.X;
            double dy = first.Y - second.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Sum of segment lengths as a double; an empty array gives 0.
        /// </summary>
        private double _GetLineLength(PointF[] points)
        {
            if (points.Length == 0)
            {
                return 0.0;
            }
            double dist = 0;
            PointF prev = points[0];
            for (int i = 1; i < points.Length; ++i)
            {
                PointF p = prev;
                p = points[i];
                dist += Math.Sqrt(_SqrDist(prev, p));
                prev = p;
            }
            return dist;
        }

        /// <summary>
        /// Starts a new build and drops the roads from any earlier build. Calling it twice without
        /// End throws.
        /// </summary>
        public virtual void Begin()
        {
            if (_IsBuilding)
            {
                throw new InvalidOperationException("Метод Begin был вызван повторно без End");
            }
            _IsBuilding = true;
            _Roads.Clear();
        }

        /// <summary>
        /// Validates Tolerance, then runs the build steps in dependency order. Junctions come first
        /// so that BuildDigraph can look up every endpoint.
        /// </summary>
        public virtual RoadGraph End()
        {
            if (this.Tolerance < 0)
            {
                throw new InvalidOperationException($"{nameof(this.Tolerance)} должен быть неотрицательным");
            }
            if (!_IsBuilding)
            {
                throw new InvalidOperationException("Метод End был вызван без Begin");
            }
            _IsBuilding = false;
            CreateConjunctions();
            var digraph = this.BuildDigraph(out RoadGraph.RoadEdge[] roads);
            digraph.Optimize();
            return this.ConstructRoadGraph(digraph, roads);
        }

        public void AddRoad(Primitive road, bool isOneWay = false)
        {
            this.AddRoad(0L, road, isOneWay);
        }

        /// <summary>
        /// Stores the polyline for End; only polylines are accepted. The overload without an id
        /// uses 0.
        /// </summary>
        public void AddRoad(long roadSegmentId, Primitive road, bool isOneWay = false)
        {
            if (!_IsBuilding)
            {
                throw new InvalidOperationException("Метод AddRoad можно вызывать только между вызовами Begin и End");
            }
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }
            if (road.GeometryType != GeometryType.Polyline)
            {
                throw new ArgumentException(nameof(road));
            }
            _Roads.Add(new Road
            {
                Id = roadSegmentId,
                Geometry = road,
                IsOneWay = isOneWay,
            });
        }

        /// <summary>
        /// The id comes from the semantic field named by RoadSegmentIdFieldName when that name is
        /// set and the field is present. Otherwise it comes from parsing the object's Id, which
        /// throws if that is not a valid integer.
        /// </summary>
        public void AddRoad(MapObject roadMapObject, bool isOneWay = false)
        {
            if (!_IsBuilding)
            {
                throw new InvalidOperationException("Метод AddRoad можно вызывать только между вызовами Begin и End");
            }
            if (roadMapObject == null)
            {
                throw new ArgumentNullException(nameof(roadMapObject));
            }
            if (roadMapObject.Geometry.GeometryType != GeometryType.Polyline)
            {
                throw new ArgumentException("road");
            }
            long roadSegmentId;
            if (this.RoadSegmentIdFieldName == null)
            {
                roadSegmentId = Int64.Parse(roadMapObject.Id);
            }
            else if (!roadMapObject.Semantics.TryGetValue(RoadSegmentIdFieldName, out roadSegmentId))
            {
                roadSegmentId = Int64.Parse(roadMapObject.Id);
            }

            _Roads.Add(new Road
            {
                Id = roadSegmentId,
                Geometry = roadMapObject.Geometry,
                MapObject = roadMapObject,
                IsOneWay = isOneWay,
            });
        }

        /// <summary>
        /// Factory hook that lets a subclass return its own RoadGraph type from End.
        /// </summary>
        protected virtual RoadGraph ConstructRoadGraph(Digraph digraph, IList<RoadGraph.RoadEdge> roads)
        {
            return new RoadGraph(digraph, roads.ToArray());
        }

        /// <summary>
        /// Registers the first and last point of every part of every road as a junction, unless one
        /// already lies within Tolerance. For example, with Tolerance 30, ends at (0,0) and (10,0)
        /// share one junction (the one added first), while (50,0) gets its own.
        /// </summary>
        protected virtual void CreateConjunctions()
        {
            _Conjunctions.Clear();
            _HashStep = Tolerance;
            // A zero Tolerance would make the inverse step infinite, so a unit cell is used and
            // only identical points merge.
            if (_HashStep == 0.0)
            {
                _HashStep = 1.0;
            }
            _InvHashStep = 1 / _HashStep;
            _Table = new MultiDictionary<int, int>();
            for (int i = 0; i < _Roads.Count; ++i)
            {
                Road road = _Roads[i];
                for (int partIndex = 0; partIndex < road.Geometry.Count; ++partIndex)
                {
                    Part part = road.Geometry[partIndex];
                    PointF start = part[0];
                    PointF end = part[part.Count - 1];
                    if (_FindConjunction(start) == -1)
                    {
                        _AddConjunction(start);
                    }
                    if (_FindConjunction(end) == -1)
                    {
                        _AddConjunction(end);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one vertex per junction. For each road part whose ends map to different
        /// junctions, it creates one RoadEdge with arcs 2k forward and 2k + 1 backward, where k is
        /// the edge's position in the result. Parts whose two ends snap to the same junction, such
        /// as closed loops, are dropped.
        /// </summary>
        protected virtual Digraph BuildDigraph(out RoadGraph.RoadEdge[] roadEdges)
        {
            Digraph digraph = new Digraph(_Conjunctions.Count);
            List<RoadGraph.RoadEdge> resultEdges = new List<RoadGraph.RoadEdge>();
            for (int i = 0; i < _Roads.Count; ++i)
            {
                Road road = _Roads[i];
                for (int partIndex = 0; partIndex < road.Geometry.Count; ++partIndex)
                {
                    Part part = road.Geometry[partIndex];
                    PointF start = part[0];
                    PointF end = part[part.Count - 1];
                    int vertexIndexStart = _FindConjunction(start);
                    int vertexIndexEnd = _FindConjunction(end);
                    // The lookups succeed only if CreateConjunctions ran over the same roads with
                    // the same Tolerance.
                    if (vertexIndexStart == -1 || vertexIndexEnd == -1)
                    {
                        throw new Exception();
                    }
                    if (vertexIndexStart != vertexIndexEnd)
                    {
                        RoadGraph.RoadEdge edge = new RoadGraph.RoadEdge();
                        // A single-part road keeps its original primitive. A part of a multi-part
                        // road gets a new polyline, so RoadGraph, which reads part 0, sees that
                        // part.
                        if (road.Geometry.Count == 1)
                        {
                            edge.Geometry = road.Geometry;
                        }
                        else
                        {
                            edge.Geometry = PrimitiveFactory.Polyline(part.Points);
                        }
                        edge.Id = road.Id;
                        edge.Start = vertexIndexStart;
                        edge.End = vertexIndexEnd;
                        edge.ReverseStart = vertexIndexEnd;
                        edge.ReverseEnd = vertexIndexStart;
                        edge.Length = _GetLineLength(part.Points);
                        edge.FwdArc = resultEdges.Count * 2;
                        edge.BwdArc = edge.FwdArc + 1;
                        edge.IsOneWay = road.IsOneWay;

                        // Vehicle limits come only from MapObject semantics. A missing or unnamed
                        // field leaves 0, which means no limit.
                        if (road.MapObject != null)
                        {
                            if (MaxVehicleWidthFieldName != null)
                            {
                                edge.MaxVehicleWidth = road.MapObject.Semantics.TryGetValue(MaxVehicleWidthFieldName, 0.0f);
                            }

                            if (MaxVehicleLengthFieldName != null)
                            {
                                edge.MaxVehicleLength = road.MapObject.Semantics.TryGetValue(MaxVehicleLengthFieldName, 0.0f);
                            }
                            
                            if (MaxVehicleHeightFieldName != null)
                            {
                                edge.MaxVehicleHeight = road.MapObject.Semantics.TryGetValue(MaxVehicleHeightFieldName, 0.0f);
                            }
                            
                            if (MaxVehicleWeightFieldName != null)
                            {
                                edge.MaxVehicleWeight = road.MapObject.Semantics.TryGetValue(MaxVehicleWeightFieldName, 0.0f);
                            }
                        }

                        resultEdges.Add(edge);
                        // Arcs go both ways even for one-way roads; direction is enforced only
                        // through weights.
                        digraph.AddArc(edge.FwdArc, vertexIndexStart, vertexIndexEnd);
                        digraph.AddArc(edge.BwdArc, vertexIndexEnd, vertexIndexStart);
                    }
                }
            }
            roadEdges = resultEdges.ToArray();
            return digraph;
        }
    }

    [Obsolete("Заменить на RoadGraphBuilder")]
    public class SimpleRoadGraphBuilder : RoadGraphBuilder
    {
        /// <summary>
        /// Hides End rather than overriding it. The cast holds because ConstructRoadGraph below
        /// always builds a SimpleRoadGraph. Calling End through a RoadGraphBuilder reference still
        /// returns a SimpleRoadGraph object, typed as RoadGraph.
        /// </summary>
        public new SimpleRoadGraph End()
        {
            return (SimpleRoadGraph)base.End();
        }

        protected override RoadGraph ConstructRoadGraph(Digraph digraph, IList<RoadGraph.RoadEdge> roads)
        {
            return new SimpleRoadGraph(digraph, roads.ToArray());
        }
    }

    /// <summary>
    /// RoadGraph variant whose Digraph may hold turn arcs numbered after all road arcs. Arcs below
    /// 2 × Roads.Count are road arcs, and the rest index Turns.
    /// </summary>
    public class RoadGraphWithTurnRestrictions : RoadGraph
    {
        /// <summary>
        /// Of these members, only IsAllowed is read by the weight code here.
        /// </summary>
        public struct RoadTurn
        {
            public PointD Location { get; set; }

            public bool IsAllowed { get; set; }
            
            public int FromVertex { get; set; }

            public int ToVertex { get; set; }
        }

        public RoadGraphWithTurnRestrictions(Digraph graph, RoadEdge[] roads) : base(graph, roads)
        {
        }

        public RoadTurn[] Turns { get; set; }

        /// <summary>
        /// For example, with 10 roads, arc 19 is edge 9 backward and arc 23 is turn 3.
        /// </summary>
        protected override double GetArcWeight(int arc)
        {
            if (arc < Roads.Count * 2)
            {
                return base.GetRoadEdgeWeight(arc / 2, arc % 2 == 1);
            }
            else
            {
                return this.GetTurnWeight(arc - Roads.Count * 2);
            }
        }

        /// <summary>
        /// Turn arcs add no geometry, so the path goes straight from one road's points to the next.
        /// </summary>
        protected override void AppendPathSegment(List<PointF> pathBuffer, int arc)
        {
            if (arc < Roads.Count * 2)
            {
                base.AppendPathSegment(pathBuffer, arc);
            }
        }

        /// <summary>
        /// Allowed turns cost nothing; any other turn blocks its arc with positive infinity.
        /// </summary>
        public double GetTurnWeight(int turn)
        {
            var roadTurn = Turns[turn];
            if (roadTurn.IsAllowed)
            {
                return 0;
            }
            else
            {
                return Double.PositiveInfinity;
            }
        }
    }
}
