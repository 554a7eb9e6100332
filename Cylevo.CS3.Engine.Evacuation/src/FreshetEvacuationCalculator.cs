/*
 * Assigns people from evacuee objects to evacuation points by building a flow network and solving
 * it with MinCostMaxFlow. Each object and each point is reduced to one point, and the cost of a
 * pair comes from its weighted straight-line distance. The network runs source → object → point →
 * sink. After solving, the flows left on the kept object-to-point edges become route head counts,
 * and each route's water distance is measured against the flood zone.
 */
using System;
using System.Linq;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class FreshetEvacuationCalculator
    {
        /// <summary>
        /// Fixed vertex numbers: source 0, sink 1, objects from 2, then points. Example: 3 objects
        /// and 2 points give objects 2 to 4, points 5 to 6, and 7 vertices in all.
        /// </summary>
        private const int START_VERTEX = 0;
        private const int END_VERTEX = 1;
        private const int FROM_VERTICES_OFFSET = 2;
        /// <summary>
        /// Caps the object-to-point edges, and the point edges whose capacity is null.
        /// </summary>
        private const int INFINITE_CAPACITY = 1000000000; // これ以上の流量を流さないという制限。
        /// <summary>
        /// Costs are int, so weights are scaled before truncation: a weight of 10.005 becomes
        /// (int)1000.5 = 1000, which keeps two decimal places.
        /// </summary>
        private const int WEIGHT_SCALE = 100; // 小数点切り捨てによる影響を緩和。

        public double WaterWeight { get; set; } = 0.1;
        public double OffroadWeight { get; set; } = 0.2;
        /// <summary>
        /// Per-distance multipliers used when building costs; since the water and land lengths in
        /// the first pass are zero, only RoadWeight changes a cost.
        /// </summary>
        public double RoadWeight { get; set; } = 1 / 60.0;

        public FreshetEvacuationResult Calculate(FreshetEvacuationInputData inputData)
        {
            var numEvacueeObjects = inputData.EvacueeObjects.Count;
            var numDestinations = inputData.EvacuationPoints.Count;
            var distWater = new float[numEvacueeObjects, numDestinations];
            var distLand = new float[numEvacueeObjects, numDestinations];
            var distPath = new float[numEvacueeObjects, numDestinations];
            var distWeight = new float[numEvacueeObjects, numDestinations];
            // Fills in the per-pair weights; with zero water and land lengths the weight is
            // distStraight × RoadWeight, so 600 becomes 10 with the default 1/60.
            for (int evacueeIndex = 0; evacueeIndex < numEvacueeObjects; evacueeIndex++)
            {
                var evacueeObj = inputData.EvacueeObjects[evacueeIndex];
                var from = _GetPoint(evacueeObj.Geometry);
                for (int destIndex = 0; destIndex < numDestinations; destIndex++)
                {
                    var to = inputData.EvacuationPoints[destIndex].Point;
                    var routeLengthWater = 0.0;
                    var routeLengthLand = 0.0;
                    var distStraight = _Distance(from, to);
                    var weight = routeLengthWater * WaterWeight + routeLengthLand * OffroadWeight + distStraight * RoadWeight;
                    distWater[evacueeIndex, destIndex] = (float)routeLengthWater;
                    distLand[evacueeIndex, destIndex] = 0F;
                    distPath[evacueeIndex, destIndex] = (float)routeLengthLand;
                    distWeight[evacueeIndex, destIndex] = (float)weight;
                }
            }

            var startEvacueeObjVertex = FROM_VERTICES_OFFSET;
            var startDestVertex = startEvacueeObjVertex + numEvacueeObjects;
            var graph = new FlowGraph(FROM_VERTICES_OFFSET + numEvacueeObjects + numDestinations);
            var evacueeObjToDestEdges = new FlowGraphEdge[numEvacueeObjects, numDestinations];
            for (int evacueeObjIndex = 0; evacueeObjIndex < numEvacueeObjects; evacueeObjIndex++)
            {
                // Source edges limit the people leaving each object to its NumEvacuees, at zero
                // cost.
                graph.AddEdge(START_VERTEX, startEvacueeObjVertex + evacueeObjIndex, inputData.EvacueeObjects[evacueeObjIndex].NumEvacuees, 0);
            }
            for (int evacueeObjIndex = 0; evacueeObjIndex < numEvacueeObjects; evacueeObjIndex++)
            {
                for (int destIndex = 0; destIndex < numDestinations; destIndex++)
                {
                    // Each forward edge is kept so that its Flow can be read after solving.
                    evacueeObjToDestEdges[evacueeObjIndex, destIndex] = graph.AddEdge(startEvacueeObjVertex + evacueeObjIndex, startDestVertex + destIndex, INFINITE_CAPACITY, (int)(distWeight[evacueeObjIndex, destIndex] * WEIGHT_SCALE));
                }
            }
            for (int destIndex = 0; destIndex < numDestinations; destIndex++)
            {
                // A null point capacity means no limit beyond INFINITE_CAPACITY.
                graph.AddEdge(startDestVertex + destIndex, END_VERTEX, inputData.EvacuationPoints[destIndex].Capacity ?? INFINITE_CAPACITY, 0);
            }

            var solver = new MinCostMaxFlow();
            // The assignment is read from the Flow values of the kept edges once this call
            // returns.
            solver.FindMinCostMaxFlow(graph, START_VERTEX, END_VERTEX);

            var freshetEvacuationResult = new FreshetEvacuationResult();
            for (int evacueeIndex = 0; evacueeIndex < numEvacueeObjects; evacueeIndex++)
            {
                var evacueeObj = inputData.EvacueeObjects[evacueeIndex];
                var from = _GetPoint(evacueeObj.Geometry);
                for (int destIndex = 0; destIndex < numDestinations; destIndex++)
                {
                    var to = inputData.EvacuationPoints[destIndex].Point;
                    var edge = evacueeObjToDestEdges[evacueeIndex, destIndex];
                    // Pairs with zero flow produce no route.
                    if (edge.Flow > 0)
                    {
                        var waterDist = _GetWaterDistance(from, to, inputData.FloodZone);
                        // Taking the larger of the straight and water distances keeps RoadDistance
                        // from going negative: straight 500 and water 120 give RoadDistance 380.
                        var distStraight = Math.Max(_Distance(from, to), waterDist);
                        var route = new EvacuationRoute()
                        {
                            Source = inputData.EvacueeObjects[evacueeIndex],
                            Target = inputData.EvacuationPoints[destIndex],
                            NumPeople = edge.Flow,
                            WaterDistance = waterDist,
                            OffroadDistance = 0,
                            RoadDistance = distStraight - waterDist,
                        };
                        freshetEvacuationResult.Routes.Add(route);
                    }
                }
            }

            return freshetEvacuationResult;
        }

        private double _Distance(PointD start, PointD end)
        {
            var dx = end.X - start.X;
            var dy = end.Y - start.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// A point or a polygon uses its first vertex, a multipolygon its centre; other geometry
        /// types throw.
        /// </summary>
        private PointD _GetPoint(Primitive geometry)
        {
            if (geometry.GeometryType == GeometryType.Point || geometry.GeometryType == GeometryType.Polygon)
            {
                return (PointD)geometry[0][0];
            }
            else if (geometry.GeometryType == GeometryType.Multipolygon)
            {
                return (PointD)PrimitiveOp.GetCenter(geometry);
            }
            throw new NotImplementedException();
        }

        private double _GetWaterDistance(PointD fromPoint, PointD toPoint, Primitive floodZone)
        {
            // The route is the straight segment between the two points, converted to float points.
            // Its water distance is the length measure that PrimitiveOp.GetPerimeter returns for
            // the segment's intersection with the flood zone.
            var line = PrimitiveFactory.Polyline(new[] { fromPoint.ToPointF(), toPoint.ToPointF() });
            var intersection = PrimitiveOp.Intersection(floodZone, line);
            return PrimitiveOp.GetPerimeter(intersection);
        }
    }
}
