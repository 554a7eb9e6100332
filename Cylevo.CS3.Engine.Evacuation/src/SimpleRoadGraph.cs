/*
 * Answers shortest-route queries between arbitrary map points over a road network held as a
 * Digraph, whose vertices are junctions and whose non-negative arc keys index the edge array. Each
 * query point is snapped to its nearest road, and that road's first part is split at the point.
 * New vertices, numbered from the original vertex count, are joined to the road's Start and End
 * junctions by negatively keyed arcs weighted by the two split lengths. After the graph search
 * these temporary arcs are removed again, so the Digraph is modified for the duration of every
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.InterMap.Geometry;
using System.Drawing;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class SimpleRoadGraph
    {
        /// <summary>
        /// Fixed keys for the four temporary arcs of one _FindPath query: start vertex to the start
        /// road's Start and End, and the target road's Start and End to the target vertex. They are
        /// negative so they never clash with road arcs, whose keys are edge indices.
        /// </summary>
        internal const int ARC_FROM_HEAD = -4;
        internal const int ARC_FROM_TAIL = -3;
        internal const int ARC_TO_HEAD = -2;
        internal const int ARC_TO_TAIL = -1;

        /// <summary>
        /// One road between two junctions. Start and End are vertex indices, Length is the polyline
        /// length used as the arc weight, and for road edges Arc is the key of both directions in
        /// the Digraph and equals the edge's position in the array.
        /// </summary>
        public struct Edge
        {
            public Primitive Road;
            public double Length;
            public int Start;
            public int End;
            public int Arc;
        }

        private Digraph _Graph;
        private Edge[] _Edges;
        /// <summary>
        /// Vertex count as passed in; temporary query vertices are numbered from here upward, so
        /// they never reuse a junction index.
        /// </summary>
        private int _NumVertices;

        public System.Collections.Generic.IList<Edge> Edges { get; private set; }
        public Digraph Graph { get { return _Graph; } }
        /// <summary>
        /// Scales the temporary arc lengths in CalcPathDistanceMatrix; _FindPath takes its own
        /// weight argument instead of reading this property.
        /// </summary>
        public double OffroadDistanceWeight { get; set; }
        /// <summary>
        /// Snapping limit checked against road start points in _FindNearestEdge; the default of
        /// infinity accepts any distance.
        /// </summary>
        public double MaxOffroadDistance { get; set; }

        public SimpleRoadGraph(Digraph graph,Edge[] edges)
        {
            _Graph = graph;
            _Graph.IsAutoExpand = true;
            _NumVertices = graph.VerticesCount;
            _Edges = edges;
            Edges = Array.AsReadOnly(_Edges);
            OffroadDistanceWeight = 1;
            MaxOffroadDistance = double.PositiveInfinity;
        }
        /// <summary>
        /// Same length as the two-point overload, plus the route geometry: the split piece of the
        /// start road, each traversed road in travel order, then the split piece of the target
        /// road. The query points themselves are not included, and the array is empty when no route
        /// exists.
        /// </summary>
        public double FindPath(out PointF[] path,PointF pointFrom,PointF pointTo)
        {
            List<PointF> pathBuffer = new List<PointF>();
            double result = _FindPath(pathBuffer, pointFrom, pointTo);
            path = pathBuffer.ToArray();
            return result;
        }
        /// <summary>
        /// Passing a null buffer makes _FindPath skip all geometry work.
        /// </summary>
        public double FindPath(PointF pointFrom,PointF pointTo)
        {
            return _FindPath(null, pointFrom, pointTo);
        }

        /// <summary>
        /// Route lengths from every source point to every target point in one graph call. Each
        /// source gets a new vertex with arcs out to its road's Start and End; each target gets a
        /// new vertex with arcs in from its road's Start and End. Unlike _FindPath, the straight
        /// distance from a point to its road is not added, and OffroadDistanceWeight scales the
        /// partial road lengths.
        /// </summary>
        public double[,] CalcPathDistanceMatrix(IList<PointF> pointsFrom,IList<PointF> pointsTo)
        {
            int vc = _NumVertices;
            // Temporary arc keys count down from -1, two per snapped point: the first source gets
            // -1 and -2, the next -3 and -4, and targets continue from there.
            int ac = -1;
            int[] indFrom = new int[pointsFrom.Count];
            int[] indTo = new int[pointsTo.Count];
            int[] nearestFrom = new int[pointsFrom.Count];
            int[] nearestTo = new int[pointsTo.Count];
            // Distance along the road's first part from its Start to the split point, kept for the
            // same-road shortcut below.
            double[] headFrom = new double[pointsFrom.Count];
            double[] headTo = new double[pointsTo.Count];
            Dictionary<int, Edge> additionalArcs = new Dictionary<int, Edge>();

            for (int i = 0; i < pointsFrom.Count; i++)
            {
                PointF p = pointsFrom[i];
                int nearest = _FindNearestEdge(p);
                nearestFrom[i] = nearest;
                if (nearest != -1)
                {
                    PointF[] head, tail;
                    LineDivider.DivideLine(out head, out tail, _Edges[nearest].Road[0].Points, p);
                    headFrom[i] = _CalcLength(head);
                    additionalArcs[ac] =
                        new Edge() { Start = vc, End = _Edges[nearest].Start, Length = headFrom[i], Arc = ac };
                    int ac1 = ac;
                    ac--;                    
                    additionalArcs[ac] =
                        new Edge() { Start = vc, End = _Edges[nearest].End, Length = _CalcLength(tail), Arc = ac };
                    int ac2 = ac;
                    ac--;
                    _Graph.AddArc(ac1, vc, _Edges[nearest].Start);
                    _Graph.AddArc(ac2, vc, _Edges[nearest].End);
                }
                
                // A vertex is reserved even for a point with no road in range, so indFrom stays
                // aligned with pointsFrom; such a vertex simply has no arcs.
                indFrom[i] = vc;
                vc++;
            }
            for (int i = 0; i < pointsTo.Count; i++)
            {
                PointF p = pointsTo[i];
                int nearest = _FindNearestEdge(p);
                nearestTo[i] = nearest;
                if (nearest != -1)
                {
                    PointF[] head, tail;
                    LineDivider.DivideLine(out head, out tail, _Edges[nearest].Road[0].Points, p);
                    headTo[i] = _CalcLength(head);
                    additionalArcs[ac] = 
                        new Edge() { Start = _Edges[nearest].Start, End = vc, Length = headTo[i], Arc = ac };
                    int ac1 = ac;
                    ac--;
                    additionalArcs[ac] =
                        new Edge() { Start = _Edges[nearest].End, End = vc, Length = _CalcLength(tail), Arc = ac };
                    int ac2 = ac;
                    ac--;
                    // Target vertices have only incoming arcs and source vertices only outgoing
                    // ones, so no route can pass through another query point.
                    _Graph.AddArc(ac1, _Edges[nearest].Start, vc);
                    _Graph.AddArc(ac2, _Edges[nearest].End, vc);
                }             
                indTo[i] = vc;
                vc++;
            }

            // Road arcs use their full length unweighted; only temporary arcs are scaled. Row i
            // and column j correspond to pointsFrom[i] and pointsTo[j], which the loop below
            // relies on.
            double[,] result = _Graph.CalcPathDistanceMatrix(
                indFrom,
                indTo,
                arc => arc < 0 ? (additionalArcs[arc].Length * OffroadDistanceWeight) : _Edges[arc].Length);

            // Points on the same edge can also be joined directly along that edge.
            for (int i = 0; i < pointsFrom.Count; i++)
            {
                for (int j = 0; j < pointsTo.Count; j++)
                {
                    // Example: on a road of length 100, a source split at 30 and a target split at
                    // 80 give a direct 50 times the weight, while through the junctions the
                    // cheapest is 70 + 20 = 90 via End, or 30 + 80 = 110 via Start.
                    if (nearestFrom[i] != -1 && nearestFrom[i] == nearestTo[j])
                    {
                        double direct = Math.Abs(headFrom[i] - headTo[j]) * OffroadDistanceWeight;
                        if (direct < result[i, j])
                            result[i, j] = direct;
                    }
                }
            }

            // Every temporary arc is removed before returning, so later queries see only road
            // arcs.
            foreach (Edge e in additionalArcs.Values)
            {
                _Graph.RemoveArc(e.Arc, e.Start, e.End);
            }

            return result;
        }
        /// <summary>
        /// Returns a copy of the nearest Edge, or null when _FindNearestEdge finds nothing in
        /// range.
        /// </summary>
        public Edge? FindNearestEdge(PointF point)
        {
            int ind = _FindNearestEdge(point);
            if (ind == -1)
                return null;
            else
                return _Edges[ind];
        }
        /// <summary>
        /// Route length: the straight distances from both points to their roads times
        /// offroadDistanceWeight, plus the shortest road distance between the two split points.
        /// Returns positive infinity when either point has no road in range or no route exists. A
        /// non-null pathBuffer receives the route geometry.
        /// </summary>
        public double _FindPath(List<PointF> pathBuffer,PointF pointFrom, PointF pointTo, double offroadDistanceWeight = 1)
        {
            int nearestFrom = _FindNearestEdge(pointFrom);
            int nearestTo = _FindNearestEdge(pointTo);
            if (nearestFrom == -1 || nearestTo == -1)
                return double.PositiveInfinity;

            PointF[] fromHead, fromTail;
            LineDivider.DivideLine(out fromHead, out fromTail, _Edges[nearestFrom].Road[0].Points, pointFrom);
            PointF[] toHead,toTail;
            LineDivider.DivideLine(out toHead, out toTail, _Edges[nearestTo].Road[0].Points, pointTo);
            // The first point of each tail is taken as the place where the query point meets its
            // road.
            double offroadDistance =
                    offroadDistanceWeight *
                    (_Dist(pointFrom, fromTail[0]) + _Dist(pointTo, toTail[0]));            

            // Both points on one road: the route runs along that road between the split points and
            // the graph is not searched.
            if (nearestFrom == nearestTo)
            {
                double headLength = _CalcLength(fromHead);
                double toHeadLength = _CalcLength(toHead);
                // The start lies nearer the road's Start than the target, so travel is forward:
                // toHead is cut at pointFrom, and its tail is the stretch between the two split
                // points. Example: heads of 30 and 80 give 50 plus the off-road part.
                if (headLength < toHeadLength)
                {
                    if (pathBuffer != null)
                    {
                        PointF[] headPart, tailPart;
                        LineDivider.DivideLine(out headPart, out tailPart, toHead, pointFrom);
                        pathBuffer.AddRange(tailPart);
                    }
                    return offroadDistance + toHeadLength - headLength;
                }                    
                else if (headLength > 0)
                {
                    // The start is at or beyond the target along the road: fromHead is cut at
                    // pointTo and the tail is reversed, so points run from the start split back to
                    // the target split.
                    if (pathBuffer != null)
                    {
                        PointF[] headPart, tailPart;
                        LineDivider.DivideLine(out headPart, out tailPart, fromHead, pointTo);
                        Array.Reverse(tailPart);
                        pathBuffer.AddRange(tailPart);
                    }
                    return offroadDistance + headLength - toHeadLength;
                }                    
                else
                    return offroadDistance; //точки внутри одного ребра
            }

            // Fixed indices just past the junctions can be reused on every call because their arcs
            // are removed afterwards.
            int fromInd = _NumVertices + 0;
            int toInd = _NumVertices + 1;
            double fromHeadArcWeight = _CalcLength(fromHead);
            double fromTailArcWeight = _CalcLength(fromTail);
            double toHeadArcWeight = _CalcLength(toHead);
            double toTailArcWeight = _CalcLength(toTail);
                              
            // The start vertex gets outgoing arcs only and the target vertex incoming arcs only,
            // so a route cannot pass through either of them.
            _Graph.AddArc(ARC_FROM_HEAD, fromInd, _Edges[nearestFrom].Start);
            _Graph.AddArc(ARC_FROM_TAIL, fromInd, _Edges[nearestFrom].End);                       
            _Graph.AddArc(ARC_TO_HEAD, _Edges[nearestTo].Start, toInd);
            _Graph.AddArc(ARC_TO_TAIL, _Edges[nearestTo].End, toInd);
            SimplePath path = _Graph.FindSimplePath(
                fromInd,
                toInd,
                arc =>
                {
                    // Road arcs carry Length rounded to float; the four temporary arcs use their
                    // split lengths, and any other key throws.
                    if (arc >= 0)
                        return (float)_Edges[arc].Length;
                    if (arc == ARC_FROM_HEAD)
                        return fromHeadArcWeight;
                    if (arc == ARC_FROM_TAIL)
                        return fromTailArcWeight;
                    if (arc == ARC_TO_HEAD)
                        return toHeadArcWeight;
                    if (arc == ARC_TO_TAIL)
                        return toTailArcWeight;
                    throw new Exception();
                });
            // The arcs are removed before the null check, so the graph is restored even when no
            // route is found.
            _Graph.RemoveArc(ARC_FROM_HEAD, fromInd, _Edges[nearestFrom].Start);
            _Graph.RemoveArc(ARC_FROM_TAIL, fromInd, _Edges[nearestFrom].End);
            _Graph.RemoveArc(ARC_TO_HEAD, _Edges[nearestTo].Start, toInd);
            _Graph.RemoveArc(ARC_TO_TAIL, _Edges[nearestTo].End, toInd);

            if (path == null)
            {
                return double.PositiveInfinity;
            }

            if (pathBuffer != null)
            {
                SimplePathSegment firstSegment = path.Segments[0];
                SimplePathSegment lastSegment = path.Segments[path.Segments.Length - 1];
                // The first segment is a temporary arc leaving the start vertex: leaving through
                // Start walks fromHead backwards from the split point, and leaving through End
                // walks fromTail forwards.
                if (firstSegment.ArcKey == ARC_FROM_HEAD)
                {
                    pathBuffer.AddRange(_CloneReverse(fromHead));
                }                    
                else if (firstSegment.ArcKey == ARC_FROM_TAIL)
                {
                    pathBuffer.AddRange(fromTail);
                }                    
                else
                    throw new Exception();
                foreach (SimplePathSegment pSeg in path.Segments)
                {
                    // Road segments are copied in travel direction and reversed when traversed End
                    // to Start; temporary arcs add no points here. Adjoining pieces each add their
                    // own end point at a join.
                    if (pSeg.ArcKey >= 0)
                    {
                        Edge edg = _Edges[pSeg.ArcKey];
                        Primitive ln = edg.Road;
                        if (edg.Start == pSeg.FromVertex && edg.End == pSeg.ToVertex)
                        {
                            pathBuffer.AddRange(ln[0].Points);
                        }                            
                        else if (edg.Start == pSeg.ToVertex && edg.End == pSeg.FromVertex)
                        {
                            pathBuffer.AddRange(_CloneReverse(ln[0].Points));
                        }                            
                        else
                            throw new Exception();
                    }
                }
                // Arriving through Start walks toHead forwards to the split point; arriving
                // through End walks toTail backwards.
                if (lastSegment.ArcKey == ARC_TO_HEAD)
                {
                    pathBuffer.AddRange(toHead);
                }                    
                else if (lastSegment.ArcKey == ARC_TO_TAIL)
                {
                    pathBuffer.AddRange(_CloneReverse(toTail));
                }                    
                else
                    throw new Exception();
            }
            
            // SumWeight already includes the two partial-road arcs; the off-road distance is added
            // on top.
            return offroadDistance + path.SumWeight;
        }

        /// <summary>
        /// Nearest road to point, or -1. The first pass measures only to the first vertex of each
        /// road's first part, within MaxOffroadDistance, to get an upper bound. A point is
        /// therefore rejected when no road start is in range, even if a road passes closer. The
        /// second pass skips roads whose extent lies beyond the bound, measures true distance to
        /// the rest, and shrinks the bound as it goes.
        /// </summary>
        private int _FindNearestEdge(PointF point)
        {
            // Squared, so it compares with squared distances without a square root; an infinite
            // limit stays infinite.
            double nearestDist = MaxOffroadDistance * MaxOffroadDistance;
            int nearestIndex = -1;
            for (int i = 0; i < _Edges.Length; i++)
            {
                PointF pf = _Edges[i].Road[0][0];
                double d = ((pf.X - point.X) * (pf.X - point.X) + (pf.Y - point.Y) * (pf.Y - point.Y));
                if (d < nearestDist)
                {
                    nearestDist = d;
                    nearestIndex = i;
                }
            }

            if (nearestIndex == -1)
                return -1;

            double nearestDist2 = Math.Sqrt(nearestDist);
            for (int i = 0; i < _Edges.Length; i++)
            {
                Primitive road = _Edges[i].Road;
                ExtentF ext = road.Extent;
                if (ext.XMin > point.X + nearestDist2)
                    continue;
                if (ext.YMin > point.Y + nearestDist2)
                    continue;
                if (ext.XMax < point.X - nearestDist2)
                    continue;
                if (ext.YMax < point.Y - nearestDist2)
                    continue;
                PointF nearest;
                double d = PrimitiveOp.GetDistance(out nearest, point, road);
                if (d < nearestDist2)
                {
                    nearestDist2 = d;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }

        /// <summary>
        /// Reverses a copy, leaving the input array in its original order.
        /// </summary>
        private PointF[] _CloneReverse(PointF[] points)
        {
            PointF[] copy = (PointF[])points.Clone();
            Array.Reverse(copy);
            return copy;
        }

        /// <summary>
        /// Polyline length summed segment by segment and returned as float; fewer than two points
        /// give 0. Example: (0,0), (3,4), (3,10) gives 5 + 6 = 11.
        /// </summary>
        private float _CalcLength(PointF[] line)
        {
            if (line.Length < 2)
                return 0;
            double result = 0;
            PointF prev = line[0];
            for (int i = 1; i < line.Length; i++)
            {
                PointF cur = prev;
                prev = line[i];
                result += Math.Sqrt((prev.X - cur.X) * (prev.X - cur.X) + (prev.Y - cur.Y) * (prev.Y - cur.Y));
            }
            return (float)result;
        }

        /// <summary>
        /// Straight-line distance, as float like the other lengths in this class.
        /// </summary>
        private float _Dist(PointF ptS, PointF ptE)
        {
            return (float)Math.Sqrt((ptE.X - ptS.X) * (ptE.X - ptS.X) + (ptE.Y - ptS.Y) * (ptE.Y - ptS.Y));
        }
    }
}
