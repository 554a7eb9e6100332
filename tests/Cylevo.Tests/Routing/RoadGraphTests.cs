using System.Data;
using System.Drawing;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Routing;
using Xunit;

namespace Cylevo.Tests.Routing
{
    /// <summary>
    /// Дороги (метры):  A(0,0) - B(100,0) - C(200,0),  A - D(0,100) - E(200,100) - C.
    /// Маршрут от середины AB (50,0) до середины EC (200,50):
    /// через B и C: 50 + 100 + 50 = 200; через D и E: 50 + 100 + 200 + 50 = 400.
    /// </summary>
    public class RoadGraphTests
    {
        private static readonly PointF From = new PointF(50, 0);
        private static readonly PointF To = new PointF(200, 50);

        // AB, CB, AD, DE, EC (BC нарисована от C к B)
        private static readonly PointF[][] Lines =
        {
            new[] { new PointF(0, 0), new PointF(100, 0) },
            new[] { new PointF(200, 0), new PointF(100, 0) },
            new[] { new PointF(0, 0), new PointF(0, 100) },
            new[] { new PointF(0, 100), new PointF(200, 100) },
            new[] { new PointF(200, 100), new PointF(200, 0) },
        };

        private static T Build<T>(T builder, bool isBcOneWay) where T : RoadGraphBuilder
        {
            builder.Begin();
            for (int i = 0; i < Lines.Length; i++)
                builder.AddRoad(PrimitiveFactory.Polyline(Lines[i]), isBcOneWay && i == 1);
            return builder;
        }

        [Fact]
        public void ShortestRouteKeepsOneWayDirection()
        {
            // BC двусторонняя: проезд против направления рисования разрешён
            RoadGraph graph = Build(new RoadGraphBuilder(), false).End();
            Assert.Equal(200, graph.FindPath(out PointF[] path, From, To), 3);
            Assert.Equal(From, path[0]);
            Assert.Equal(To, path[path.Length - 1]);
            Assert.Contains(new PointF(200, 0), path);
            Assert.DoesNotContain(new PointF(0, 100), path);

            // BC односторонняя от C к B: туда - в объезд через D и E, обратно - напрямую
            RoadGraph oneWay = Build(new RoadGraphBuilder(), true).End();
            Assert.Equal(400, oneWay.FindPath(out path, From, To), 3);
            Assert.Contains(new PointF(0, 100), path);
            Assert.Contains(new PointF(200, 100), path);
            Assert.Equal(200, oneWay.FindPath(To, From), 3);
        }

        [Fact]
        public void DistanceAlongOneRoadIsDirect()
        {
            // обе точки на AB: 60, а не 100 через A или B
            RoadGraph graph = Build(new RoadGraphBuilder(), false).End();
            Assert.Equal(60, graph.FindPath(new PointF(20, 0), new PointF(80, 0)), 3);
        }

        [Fact]
        public void ObstacleClosesRoadUntilRemoved()
        {
            BlockableRoadGraph graph = Build(new BlockableRoadGraphBuilder(), false).End();
            // точка на BC с бесконечным штрафом закрывает проезд
            graph.Obstacles.Add(new PointObstacle { Geometry = PrimitiveFactory.Point(150, 0) });
            Assert.Equal(400, graph.FindPath(From, To), 3);

            graph.Obstacles.Clear();
            Assert.Equal(200, graph.FindPath(From, To), 3);
        }

        [Fact]
        public void ObstacleOnStartRoadChargesOnlyTraversedPart()
        {
            BlockableRoadGraph graph = Build(new BlockableRoadGraphBuilder(), false).End();
            // штраф на AB позади начала (50,0) не пройден: от начала до B - 50 м, а не вся AB
            graph.Obstacles.Add(new PointObstacle { Geometry = PrimitiveFactory.Point(20, 0), Penalty = 1000 });
            Assert.Equal(200, graph.FindPath(From, To), 3);
        }

        [Fact]
        public void HeavyVehicleDetoursRoadWithWeightLimit()
        {
            var table = new DataTable();
            table.Columns.Add("segment", typeof(long));
            table.Columns.Add("max_weight", typeof(double));
            var builder = new RoadGraphBuilder { RoadSegmentIdFieldName = "segment", MaxVehicleWeightFieldName = "max_weight" };
            builder.Begin();
            for (int i = 0; i < Lines.Length; i++)
            {
                DataRow row = table.NewRow();
                row["segment"] = 101 + i;
                // 10 т на BC, 0 - без ограничения
                row["max_weight"] = i == 1 ? 10.0 : 0.0;
                builder.AddRoad(new MapObject(PrimitiveFactory.Polyline(Lines[i]), row));
            }
            RoadGraph graph = builder.End();

            Assert.Equal(102, graph.Roads[1].Id);
            Assert.Equal(200, graph.FindPath(From, To, new RouteFindingOptions { VehicleWeight = 5 }), 3);
            Assert.Equal(400, graph.FindPath(From, To, new RouteFindingOptions { VehicleWeight = 20 }), 3);
        }

        [Fact]
        public void MinCostMaxFlowPrefersCheapPaths()
        {
            // s=0, a=1, b=2, t=3. В t входит не больше 1 + 2 = 3. Единица идёт s-a-t (2),
            // две - s-a-b-t (по 3) дешевле, чем s-b-t (по 6): 2 + 6 = 8.
            var graph = new FlowGraph(4);
            graph.AddEdge(0, 1, 3, 1);
            graph.AddEdge(1, 3, 1, 1);
            graph.AddEdge(1, 2, 2, 1);
            FlowGraphEdge sb = graph.AddEdge(0, 2, 2, 5);
            graph.AddEdge(2, 3, 2, 1);

            FlowResult result = new MinCostMaxFlow().FindMinCostMaxFlow(graph, 0, 3);

            Assert.Equal(3, result.Flow);
            Assert.Equal(8, result.FlowCost);
            Assert.Equal(0, sb.Flow);
        }
    }
}
