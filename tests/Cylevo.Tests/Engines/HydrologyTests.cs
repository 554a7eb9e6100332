using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Hydrology;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class HydrologyTests
    {
        [Fact]
        public void FloodTaskRoutesMeasuredFlowsDownTheRiverNet()
        {
            // Река (0 0)-(5000 0)-(10000 0) с притоком (5000 -3000)-(5000 0), створы A (3000 0) и B (7000 0); расход
            // 139,45009 м3/с измерен на реке выше A, 135,27979 м3/с - на притоке в EPSG:4326, так что через B идёт 274,72988 м3/с.
            // Русло - парабола y = a·x² шириной b и глубиной h (a = 4h/b²): площадь 2bh/3, смоченный периметр - длина дуги.
            // Выше бровки (Level) к руслу добавляется прямоугольник b·dh, а на поймах - треугольники шириной
            // dh·(расстояние до изолинии - b/2)/(отметка изолинии - Level). Расход Q = A·R^(2/3)·(i/1000)^0,5/n, R = A/P.
            // Створ A: b 40, h 2, n 0,03, i 0,5‰, Level 100, изолинии 220 м/102 м и 120 м/104 м, поймы n 0,05.
            // При dh = 1: русло A = 53,3333 + 40 = 93,3333, P = 40,26509, Q = 121,84450; поймы 100 м (A 50, P 100,005)
            // и 25 м (A 12,5, P 25,01999): 14,08588 и 3,51971; всего 139,45009 м3/с - уровень 101 м.
            // Створ B: b 50, h 2,5, n 0,035, i 0,4‰, Level 98, изолинии 325 м/100 м и 225 м/101 м. При dh = 1,5:
            // русло A = 83,3333 + 75 = 158,3333, P = 50,33136, Q = 194,24809; поймы 225 м и 100 м: 55,71920 и 24,76260;
            // всего 274,72988 м3/с - уровень 99,5 м.
            MapObject section(double x, double width, double depth, double roughness, double slope, double level,
                double leftDistance, double leftLevel, double rightDistance, double rightLevel) =>
                Object($"POINT({x} 0)", "RiverWidth", width, "MaxDepth", depth, "Roughness", roughness, "Slope", slope,
                    "Level", level, "LeftIsolineDistance", leftDistance, "LeftIsolineLevel", leftLevel, "RightIsolineDistance",
                    rightDistance, "RightIsolineLevel", rightLevel, "LeftCoastRoughness", 0.05, "RightCoastRoughness", 0.05);
            MapObject river(string id, string wkt)
            {
                var line = Object(wkt);
                line.Id = id;
                return line;
            }
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["Реки"] = new[] { river("1", "LINESTRING(0 0, 5000 0)"), river("2", "LINESTRING(5000 0, 10000 0)"), river("3", "LINESTRING(5000 -3000, 5000 0)") },
                ["Створы"] = new[] { section(3000, 40, 2, 0.03, 0.5, 100, 220, 102, 120, 104), section(7000, 50, 2.5, 0.035, 0.4, 98, 325, 100, 225, 101) },
                ["Водохранилища"] = new[] { Object("LINESTRING(0 5000, 100 5000)") }
            }, "<gaucklerManningFloodTask coordinateSystemCode=\"3857\"/>");
            var task = new GaucklerManningFloodTask
            {
                InputData = new GaucklerManningFloodInputData
                {
                    FlowMeasurements = new[]
                    {
                        new NumericMeasurementInPoint { Point = new PointD(1000, 0), CoordinateSystemCode = 3857, Value = 139.45009 },
                        new NumericMeasurementInPoint { Point = new PointD(0.0449158, -0.0179663), CoordinateSystemCode = 4326, Value = 135.27979 }
                    }
                }
            };

            task = new GaucklerManningFloodTaskCalculator().Calculate(task);

            Assert.True(task.IsResult);
            var states = task.Result.RiverCrossSectionStates;
            Assert.Equal(new[] { 3000.0, 7000.0 }, states.Select(state => state.RiverCrossSection.Location.X));
            Assert.Equal(new[] { 101.0, 99.5 }, states.Select(state => System.Math.Round(state.Level.Value, 3)));
            Assert.Equal(new[] { 3.0, 4.0 }, states.Select(state => System.Math.Round(state.MaxDepth.Value, 3)));
            Assert.Equal(274.72988, states[1].Flow.Value, 2);

            // Меженный расход (по бровку): 2bh/3·R^(2/3)·(i/1000)^0,5/n = 53,3333·(53,3333/40,26509)^(2/3)·0,022361/0,03
            // = 47,94491 м3/с - уровень равен отметке бровки.
            var flowCalculator = new GaucklerManningFlowCalculator();
            Assert.Equal(47.94491, flowCalculator.FlowByLevel(states[0].RiverCrossSection, 100), 4);
            Assert.Equal(100, flowCalculator.LevelByFlow(states[0].RiverCrossSection, 47.94491), 3);
        }

        [Fact]
        public void RiverFlowNetTracesInTheCalculationCoordinateSystem()
        {
            // Без явной системы координат трасса строится в системе расчётов (EPSG:3857): от точки (1000 0) на реке
            // (0 0)-(5000 0)-(10000 0) начало первого участка в 1000 м выше, узлы ниже - в 4000 и 9000 м.
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["Реки"] = new[] { Object("LINESTRING(0 0, 5000 0)"), Object("LINESTRING(5000 0, 10000 0)") }
            });

            var joints = new RiverFlowNetCalculator { RiverLayerName = "Реки" }.CalculateRiverOutflowNet(new PointD(1000, 0), new InterMapGeoService());

            Assert.Equal(new double?[] { -1000, 4000, 9000 }, joints.Select(joint => joint.Offset));
        }

        [Fact]
        public void GeneralizerKeepsTheLongestHeadAsMainChannel()
        {
            // Истоки 0, 1, 4 и 6; 1 -> 3 -> 2, 0 -> 2 -> 5, 4 -> 5 -> 7, 6 -> 7 -> 8 (устье). Длина головы в 2: через 3 - 11, через 0 - 5;
            // в 5 - 12 (через 2) против 2; в 7 - 13 (через 5) против 10 (от 6). Основное русло от устья - 8, 7, 5, 2, 3, 1.
            var links = new[] { (2, 5f), (3, 1f), (5, 1f), (2, 10f), (5, 2f), (7, 1f), (7, 10f), (8, 1f), (-1, 0f) };
            var vertices = links.Select((link, i) => new RiverVertex
                { Point = new PointD(i, 0), Next = link.Item1, Branch = -1, DistanceToNext = link.Item2 }).ToArray();

            var generalized = new RiverGraphGeneralizer().Generalize(vertices);

            Assert.Equal(new[] { 1.0, 2, 3, 5, 7, 8 }, generalized.Select(vertex => vertex.Point.X));
        }
    }
}
