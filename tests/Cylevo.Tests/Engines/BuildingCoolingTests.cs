using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.BuildingCooling;
using Cylevo.CS3.Model.BuildingCooling;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Остывание зданий (044) и распределение жителей по ПВР. Слои в системе расчётов 3857 у
    /// начала координат: дороги J0 (0, 0) - J1 (2000, 0), J2 (4000, 0) - J1, J3 (2000, 3000) - J1;
    /// кирпичный дом A (100 чел.) у J0 и панельный дом B (50 чел.) у J2, в 300 м от дороги; ПВР P1 (30
    /// мест) у J3 и P2 (100 мест) у J2.
    /// </summary>
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class BuildingCoolingTests
    {
        public BuildingCoolingTests()
        {
            string file = Path.Combine(Path.GetTempPath(), "Cylevo.CS3.Cooling." + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file,
                "<Cylevo.Configuration defaultCS=\"3857\"><providers>" +
                "<geoProvider type=\"Cylevo.Tests.Engines.EvacuationGeoService, Cylevo.Tests\"><layers>" +
                "<layer name=\"Дороги\" initString=\"memory:roads\"><source name=\"roads\"/></layer></layers></geoProvider>" +
                "</providers><taskSettings><buildingCoolingTask calculationMethod=\"HMAO\">" +
                "<buildingType sourceFieldMapping=\"TYPE\"/>" +
                "<material sourceFieldMapping=\"WALLS\"><valueMapping from=\"кирпич\" to=\"Brick\"/>" +
                "<valueMapping from=\"панель\" to=\"Reinforced_concrete\"/></material>" +
                "</buildingCoolingTask></taskSettings></Cylevo.Configuration>");
            Assert.True(CommonSettings.FromXml(file));
            File.Delete(file);

            EvacuationGeoService.Layers.Clear();
            EvacuationGeoService.Add("Дома", Square(0, 300), "Id", "A", "WALLS", "кирпич", "Population", 100, "TYPE", "Жилой");
            EvacuationGeoService.Add("Дома", Square(4000, 300), "Id", "B", "WALLS", "панель", "Population", 50, "TYPE", "Жилой");
            EvacuationGeoService.Add("ПВР", PrimitiveFactory.Point(2000, 3100), "Id", "p1", "NAME", "Школа", "Capacity", 30);
            EvacuationGeoService.Add("ПВР", PrimitiveFactory.Point(4000, -100), "Id", "p2", "NAME", "Клуб", "Capacity", 100);
            EvacuationGeoService.Add("Дороги", PrimitiveFactory.Polyline(new PointF(0, 0), new PointF(2000, 0)));
            EvacuationGeoService.Add("Дороги", PrimitiveFactory.Polyline(new PointF(4000, 0), new PointF(2000, 0)));
            EvacuationGeoService.Add("Дороги", PrimitiveFactory.Polyline(new PointF(2000, 3000), new PointF(2000, 0)));
        }

        private static Primitive Square(float x, float y)
        {
            return PrimitiveFactory.Polygon(new PointF(x - 10, y - 10), new PointF(x + 10, y - 10), new PointF(x + 10, y + 10), new PointF(x - 10, y + 10));
        }

        private static FreezeHouse House(double x, double y)
        {
            // Дом задан широтой и долготой (WGS 84) центра контура.
            var location = GeoTransform.FromCodes(3857, 4326).Transform(new PointD(x, y));
            return new FreezeHouse { Latitude = location.Y, Longitude = location.X };
        }

        [Fact]
        public void BrickHouseCoolsAndResidentsGoToShelters()
        {
            var result = new BuildingCoolingModule().Calculate(new BuildingCoolingInputData
            {
                Temperature = -20,
                FreezHouses = { House(0, 300), House(4000, 300) }
            }, new EvacuationGeoService());

            // Методика ХМАО, 20 °C внутри, -20 °C снаружи: стена 20 - 0.75 * 0.0575^(2/3) * 40 = 15.5308 °C,
            // допустимо 12 °C. Кирпич (c = 880, p = 1800): 0.64 * (3.5308 / 40)^2 * 0.81 * 880 * 1800 *
            // 1.85^2 = 21896.8 с (6.08 ч); железобетон (840, 2300) - 26707.5 с.
            var brick = result.Buildings.Single(b => b.Id == "A");
            Assert.Equal(Material.Brick.ToString(), brick.Material);
            Assert.Equal(100, brick.Population);
            Assert.Equal(21896.8, brick.CoolingTime.TotalSeconds, 1);
            Assert.Equal(26707.5, result.Buildings.Single(b => b.Id == "B").CoolingTime.TotalSeconds, 1);
            Assert.Equal(brick.CoolingTime, result.LiquidationTime);

            // Первым остывает дом A. Каждый дом - в ближайший ПВР с местами: в P2 (100 мест) дешевле
            // B (около 0 м по дороге), чем A (4000 м): B 50, A 50; остаток A - в P1 (30 мест), ещё 20
            // человек - без эвакуации.
            Assert.Equal(new[] { "A", "B" }, result.PVRDistribution.Select(d => d.House.Id));
            var routesA = result.PVRDistribution[0].PVRRoutes;
            Assert.Equal(50, routesA.Single(r => r.PVRId == "p2").NumPeople);
            Assert.Equal(30, routesA.Single(r => r.PVRId == "p1").NumPeople);
            Assert.Equal(20, routesA.Single(r => r.PVRId == Guid.Empty.ToString()).NumPeople);
            Assert.InRange(routesA.Single(r => r.PVRId == "p1").Distance, 5250, 5330);
            Assert.NotNull(routesA.Single(r => r.PVRId == "p1").RouteWkt);
            Assert.Equal(50, result.PVRDistribution[1].PVRRoutes.Single(r => r.PVRId == "p2").NumPeople);

            // Пострадавшие: оба дома (слоя населённых пунктов нет) - 150 человек.
            Assert.Equal(150, ((AffectedAddressObject)result.AffectedObjects.Single()).PopulationInAccidentZone);
        }

        [Fact]
        public void CoolingTimeByAccumulationTable()
        {
            // Таблица потерь температуры: коэффициент 30 (между 20 и 40), -25 °C (между -20 и -30).
            // Строки смешиваются по обратным величинам: -20 °C: 1 / ((1 / 1.8 + 1 / 1.1) / 2) = 1.36552,
            // -30 °C: 1 / ((1 / 2.4 + 1 / 1.5) / 2) = 1.84615; по столбцам 1.60584 °C/ч. С 20 до 12 °C:
            // 8 / 1.60584 = 4.98183 ч.
            var time = new BuildingCoolingCalculator().Calculate(new FreezeHouse { AccumulationCoefficient = 30, MinTemperature = 12 }, -25);
            Assert.Equal(4.98183, time.TotalHours, 5);
        }
    }
}
