using System;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Engine.Evacuation;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Engines
{
    public class EvacuationTests
    {
        /// <summary>
        /// Дороги (м): J0 (0, 0) - J1 (2000, 0), J2 (4000, 0) - J1, J3 (2000, 3000) - J1. Дом H1 (100 чел.)
        /// в 300 м к северу от J0, дом H2 (50 чел.) в 300 м к северу от J2. ПВР P1 (80 мест) у J3,
        /// P2 (100 мест) у J2, оба в 100 м от дороги.
        /// </summary>
        private static FreshetEvacuationInputData RoadNetwork()
        {
            return new FreshetEvacuationInputData
            {
                Roads =
                {
                    PrimitiveFactory.Polyline(new PointF(0, 0), new PointF(2000, 0)),
                    PrimitiveFactory.Polyline(new PointF(4000, 0), new PointF(2000, 0)),
                    PrimitiveFactory.Polyline(new PointF(2000, 3000), new PointF(2000, 0)),
                },
                EvacueeObjects =
                {
                    new EvacueeObject { Name = "H1", Geometry = PrimitiveFactory.Point(0, 300), NumEvacuees = 100 },
                    new EvacueeObject { Name = "H2", Geometry = PrimitiveFactory.Point(4000, 300), NumEvacuees = 50 },
                },
                EvacuationPoints =
                {
                    new EvacuationPoint { Name = "P1", Point = new PointD(2000, 3100), Capacity = 80 },
                    new EvacuationPoint { Name = "P2", Point = new PointD(4000, -100), Capacity = 100 },
                },
                FloodZone = new Primitive(GeometryType.Polygon, 0)
            };
        }

        private static int People(FreshetEvacuationResult result, string source, string target)
        {
            return result.Routes.Where(r => r.Source.Name == source && r.Target.Name == target).Sum(r => r.NumPeople);
        }

        [Fact]
        public void RoutesAndFlowsOnRoadGraph()
        {
            // Стоимость: пешком 0.2 за метр (около 300 м до дороги у обоих домов), по дороге 1/60 за
            // метр: H1 - P2 4000 м (66.7), H1 - P1 2000 + 3000 м (83.3); H2 - P2 около 0, H2 - P1 5000 м.
            // Поток минимальной стоимости: H2 - P2 50, остаток P2 (50) - H1, ещё 50 человек H1 - P1.
            var result = new FreshetEvacuationCalculatorEx().Calculate(RoadNetwork());

            Assert.Equal(50, People(result, "H2", "P2"));
            Assert.Equal(50, People(result, "H1", "P2"));
            Assert.Equal(50, People(result, "H1", "P1"));
            Assert.Equal(0, People(result, "H2", "P1"));

            // Маршрут H1 - P1: пешком до дороги (клетки 30 м), затем по дорогам 2000 + 3000 м до P1.
            var route = result.Routes.Single(r => r.Source.Name == "H1" && r.Target.Name == "P1");
            Assert.InRange(route.OffroadDistance, 250, 330);
            Assert.InRange(route.RoadDistance, 4970, 5030);
            Assert.Equal(2000, route.RoadPart.Last().X, 0);
            Assert.Equal(3100, route.RoadPart.Last().Y, 0);
        }

        [Fact]
        public void RoadRouteBetweenPointsOfOneRoad()
        {
            // Дом H в 300 м к северу от отметки 100 м дороги (0, 0) - (2000, 0), ПВР P у отметки 400 м той
            // же дороги: по дороге 400 - 100 = 300 м, а не через её начало 100 + 400 = 500 м.
            var result = new FreshetEvacuationCalculatorEx().Calculate(new FreshetEvacuationInputData
            {
                Roads = { PrimitiveFactory.Polyline(new PointF(0, 0), new PointF(2000, 0)) },
                EvacueeObjects = { new EvacueeObject { Name = "H", Geometry = PrimitiveFactory.Point(100, 300), NumEvacuees = 30 } },
                EvacuationPoints = { new EvacuationPoint { Name = "P", Point = new PointD(400, 100), Capacity = 100 } },
                FloodZone = new Primitive(GeometryType.Polygon, 0)
            });

            var route = result.Routes.Single();
            Assert.Equal(30, route.NumPeople);
            Assert.InRange(route.RoadDistance, 270, 330);
        }

        [Fact]
        public void NoRoutesWithoutRoadList()
        {
            // Список дорог не задан (null): выходов на дорогу нет, расчёт проходит без маршрутов.
            var input = RoadNetwork();
            input.Roads = null;

            Assert.Empty(new FreshetEvacuationCalculatorEx().Calculate(input).Routes);
        }

        [Fact]
        public void StraightRouteWithoutRoadsFromPoint()
        {
            // Без сети дорог - по прямой: от дома-точки (0, 0) до ПВР (300, 400) 500 м; в ПВР 8 мест
            // из 10 нужных.
            var result = new FreshetEvacuationCalculator().Calculate(new FreshetEvacuationInputData
            {
                EvacueeObjects = { new EvacueeObject { Name = "H", Geometry = PrimitiveFactory.Point(0, 0), NumEvacuees = 10 } },
                EvacuationPoints = { new EvacuationPoint { Name = "P", Point = new PointD(300, 400), Capacity = 8 } },
                FloodZone = new Primitive(GeometryType.Polygon, 0)
            });

            var route = result.Routes.Single();
            Assert.Equal(8, route.NumPeople);
            Assert.Equal(500, route.RoadDistance, 3);
        }

        [Fact]
        public void SupplyNormsForEvacuees()
        {
            // 100 человек, 2 % детей до года, 55 % женщин; 10 суток с 10 января - зима.
            var result = new EvacueesResourceNormCalculator().CalculateEvacueesResourceNorm(new EvacueesResourceNormInputData
            {
                NumEvacuees = 100,
                BabyRatio = 0.02,
                FemaleRatio = 0.55,
                EvacuationDate = new DateTime(2024, 1, 10),
                EvacuationDuration = TimeSpan.FromDays(10)
            });

            Assert.Equal(2, result.NumBabies);
            // 7 предметов первой необходимости, 12 продуктов, 3 нормы воды, 8 норм размещения и по 6
            // видов зимней одежды мужчин и женщин.
            Assert.Equal(42, result.Resources.Length);
            // Хлеб 250/300 г в сутки на 98 человек (без детей до года) за 10 суток: 245/294 кг.
            AssertNorm(result, "Хлеб и хлебобулочные изделия", "кг", 245, 294);
            // Текст нормы - в её единицах, а не в единицах таблицы.
            Assert.Equal("Хлеб и хлебобулочные изделия: 245 - 294 кг", result.Resources.Single(r => r.Name == "Хлеб и хлебобулочные изделия").ToString());
            // Вода питьевая 2/3 л в сутки: 2000/3000 л.
            AssertNorm(result, "Вода питьевая", "л", 2000, 3000);
            // Мыло 100/200 г в месяц, срок меньше месяца: 10/20 кг.
            AssertNorm(result, "Мыло туалетное", "кг", 10, 20);
            // Умывальник на 10-15 человек: 100/15 = 6.7 -> 7, 100/10 = 10.
            AssertNorm(result, "Умывальник", "шт", 7, 10);
            // Топливо 40/60 кг у.т. в месяц: 4000/6000 кг у.т. = 4/6 т у.т.
            AssertNorm(result, "Топливо на обогрев помещений", "т у.т.", 4, 6);
            // Зимняя одежда: куртки 45 мужчинам, пальто 55 женщинам.
            AssertNorm(result, "Куртка зимняя", "шт", 45, 45);
            AssertNorm(result, "Пальто зимнее", "шт", 55, 55);
        }

        private static void AssertNorm(EvacueesResourceNormResult result, string name, string units, double minimum, double maximum)
        {
            var norm = result.Resources.Single(r => r.Name == name);
            Assert.Equal(units, norm.Units);
            Assert.Equal(minimum, norm.Minimum, 6);
            Assert.Equal(maximum, norm.Maximum, 6);
        }
    }
}
