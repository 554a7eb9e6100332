/*
 * Runs the accident-zone population calculators on a small in-memory map: two 100x100 settlements
 * and two houses, loaded through the shared settings helper before each test. The tests call the
 * static AccidentZonePopulationCalculator and AffectedObjectsCalculator, and an
 * AffectedObjectCalculator instance. They then check area shares, per-house counts and the
 * open-area callback. One test uses a geo service that blanks the full-outline field of every
 * intersected object, to show the result without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.EngineCommon
{
    /// <summary>
    /// xUnit runs the classes of one collection one at a time, so another class cannot swap out the
    /// settings loaded here in the middle of a test.
    /// </summary>
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class PopulationCalculatorsTests
    {
        // Зона 200x100 м покрывает половину каждого пункта. В "Дальнем" нет домов: его 1000 жителей берутся
        // по доле площади (500). В "Ближнем" считаются дома, пересекающие его часть в зоне: дом на 30 человек
        // внутри зоны, дом на 40 - вне её.
        private const string Zone = "POLYGON((50 0, 250 0, 250 100, 50 100, 50 0))";

        /// <summary>
        /// Every test calls this or LoadSettings first, so each one starts from its own layers and
        /// task XML.
        /// </summary>
        private static void LoadTown()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["НП"] = new[]
                    {
                        Object("POLYGON((0 0, 100 0, 100 100, 0 100, 0 0))", "Name", "Дальнее", "Population", 1000),
                        Object("POLYGON((200 0, 300 0, 300 100, 200 100, 200 0))", "Name", "Ближнее", "Population", 5000)
                    },
                    ["Дома"] = new[]
                    {
                        Object("POLYGON((210 10, 220 10, 220 20, 210 20, 210 10))", "Population", 30, "Address", "Лесная, 1"),
                        Object("POLYGON((280 80, 290 80, 290 90, 280 90, 280 80))", "Population", 40, "Address", "Лесная, 9")
                    }
                },
                "<accidentZonePopulationTask objectsInZoneLayerName=\"\"/>");
        }

        [Fact]
        public void AccidentZonePopulationCountsSettlementsAndHouses()
        {
            LoadTown();
            var result = AccidentZonePopulationCalculator.Calculate(new InterMapGeoService(), "НП", "Дома", Zone, 3857, DateTime.Now,
                (mapObject, population) => new AffectedPeopleBrief { AffectedPeople = population });

            var far = result.Single(p => p.Name == "Дальнее");
            // The zone spans x 50..250, so "Дальнее" (x 0..100) overlaps at x 50..100: 5000 of its
            // 10000 m², a share of 0.5.
            Assert.Equal(0.5, far.AffectedArea, 9);
            Assert.Equal(500, far.PopulationInAccidentZone);
            Assert.Equal(500, far.AffectedPeopleInfo.AffectedPeople);

            var near = result.Single(p => p.Name == "Ближнее");
            // Single also proves that only one house is counted: "Лесная, 9" at x 280..290 lies
            // past the zone's right edge at 250, while "Лесная, 1" at x 210..220 lies inside.
            var house = near.ChildObjects.Single();
            Assert.Equal("Лесная, 1", house.Name);
            Assert.Equal(30, house.PopulationInAccidentZone);
            Assert.Equal(30, near.PopulationInAccidentZone);

            // Без слоя домов - доля населения пункта: 5000 * 0,5.
            var withoutHouses = AccidentZonePopulationCalculator.Calculate(new InterMapGeoService(), "НП", "Дома", Zone, 3857, DateTime.Now, includeBuilding: false);
            Assert.Equal(2500, withoutHouses.Single(p => p.Name == "Ближнее").PopulationInAccidentZone);
        }

        [Fact]
        public void AffectedObjectsAreSettlementsWithHouses()
        {
            LoadTown();
            var result = AffectedObjectsCalculator.Calculate(new InterMapGeoService(), "НП", "Дома", Zone, 3857, DateTime.Now)
                .Cast<AffectedAddressObject>().ToList();

            // Every top-level object is a settlement; houses appear only as ChildObjects.
            Assert.All(result, o => Assert.Equal(AddressObjectType.Settlement, o.Type));
            Assert.Equal(500, result.Single(o => o.Name == "Дальнее").PopulationInAccidentZone);
            var house = (AffectedAddressObject)result.Single(o => o.Name == "Ближнее").ChildObjects.Single();
            Assert.Equal(AddressObjectType.House, house.Type);
            Assert.Equal(30, house.PopulationInAccidentZone);
        }

        // Поставщик, у которого поле полного контура объектов пусто.
        private class NoOutlineGeoService : InterMapGeoService, IGeoService
        {
            /// <summary>
            /// The method is declared with new, and IGeoService is listed again in the base list.
            /// That re-maps the interface member to this method, so calculators calling through
            /// IGeoService get the blanked results. ToArray applies the mutation once, eagerly.
            /// </summary>
            public new IEnumerable<MapObject> GetIntersection(string layerName, Primitive geometryFilter, int? coordSystemCode = null,
                string filter = null, string originalGeometryFieldName = null) =>
                base.GetIntersection(layerName, geometryFilter, coordSystemCode, filter, originalGeometryFieldName)
                    .Select(o => { o.Semantics[originalGeometryFieldName] = null; return o; }).ToArray();
        }

        [Fact]
        public void SettlementWithoutFullOutlineHasNoAreaShare()
        {
            // Без полного контура доля пункта в зоне не определена: 0, и его 1000 жителей по доле площади - 0.
            LoadTown();
            var result = AffectedObjectsCalculator.Calculate(new NoOutlineGeoService(), "НП", "Дома", Zone, 3857, DateTime.Now)
                .Cast<AffectedAddressObject>().ToList();

            var far = result.Single(o => o.Name == "Дальнее");
            Assert.Equal(0, far.AffectedArea);
            Assert.Equal(0, far.PopulationInAccidentZone);
        }

        [Fact]
        public void HouseWithoutPopulationIsCountedByDensity()
        {
            // Расчёт по плотности включён; у жилого дома нет поля населения, его площадь 600 м², в пункте
            // 20 м² на человека: 600 / 20 = 30 жителей.
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["НП"] = new[] { Object("POLYGON((0 0, 100 0, 100 100, 0 100, 0 0))", "Name", "Дальнее", "Population", 1000, "PopulationDensity", 20.0) },
                    ["Дома"] = new[] { Object("POLYGON((60 10, 70 10, 70 20, 60 20, 60 10))", "Residential", "1", "FullArea", 600.0) }
                },
                "<accidentZonePopulationTask objectsInZoneLayerName=\"\" calcPopulationFromDensity=\"true\"><isResidental sourceFieldMapping=\"Residential\"/></accidentZonePopulationTask>");
            var calculator = new AffectedObjectCalculator();
            // The calculator reads its layer names from this property list, so the entry must be
            // added before Calculate.
            calculator.AffectedObjectCalculatorProperties.Add(new AffectedObjectCalculatorProperties { SettlementLayerName = "НП", BuildingsLayerName = "Дома" });

            // The house at x 60..70 lies wholly inside the zone (x from 50). Its drawn area is
            // only 100 m², so the 600 m² in FullArea is what yields 30.
            var settlement = (AffectedAddressObject)calculator.Calculate(DateTime.Now, Primitive.FromWkt(Zone, 3857)).Single();
            var house = settlement.ChildObjects.Cast<AffectedAddressObject>().Single();
            Assert.Equal(30, house.PopulationInAccidentZone);
        }

        [Fact]
        public void OpenAreaKeepsNoHousesOfEarlierCalculations()
        {
            // Расчёт без домов после расчёта с домами: открытая местность в обоих пунктах - вся их
            // часть в зоне, 50x100 м; дом "Ближнего" из прошлого расчёта не вычитается.
            LoadTown();
            var geo = new InterMapGeoService();
            var areas = new List<double>();
            // The callback records the area of each open-area primitive it receives and returns
            // the brief unchanged.
            Func<Primitive, double?, AffectedPeopleBrief, AffectedPeopleBrief> openArea = (area, value, brief) =>
            {
                areas.Add(area.GetArea());
                return brief;
            };

            // These two runs include houses, so the runs without houses that follow can show
            // whether anything from them carries over.
            AccidentZonePopulationCalculator.Calculate(geo, "НП", "Дома", Zone, 3857, DateTime.Now, null, openArea);
            AffectedObjectsCalculator.Calculate(geo, "НП", "Дома", Zone, 3857, DateTime.Now, null, openArea);
            // Drops the areas recorded by the runs with houses, so only the two later runs are
            // checked.
            areas.Clear();
            AccidentZonePopulationCalculator.Calculate(geo, "НП", "Дома", Zone, 3857, DateTime.Now, null, openArea, includeBuilding: false);
            AffectedObjectsCalculator.Calculate(geo, "НП", "Дома", Zone, 3857, DateTime.Now, null, openArea, includeBuilding: false);

            // Two settlements times two calculators give four open areas.
            Assert.Equal(4, areas.Count);
            // Each area should be 5000 m². If the 10x10 house of "Ближнее" were subtracted, its
            // entries would be 4900 and would not match areas[0].
            Assert.All(areas, area => Assert.Equal(areas[0], area, 3));
        }
    }
}
