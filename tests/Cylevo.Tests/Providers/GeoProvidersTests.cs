/*
 * Tests map-backed providers against layers supplied through MapData.LoadSettings. It takes layer
 * objects keyed by layer name and optional XML fragments, and it prepares the settings that the
 * providers read. Because that state is shared, the class is in the common settings collection.
 * Covered are layer selection and rasterization in InterMapGeoService, a configured value
 * converter and calculated population field, area-weighted population, river search for dam
 * breaks, and gauge search for water pollution.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.CS3.Provider.Population;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;
using DamBreakGeoProvider = Cylevo.CS3.Provider.Flood.DamBreak.Geo.InterMap.InterMapGeoProvider;
using WaterPollutionGeoProvider = Cylevo.CS3.Provider.WaterSourcePollution.Geo.InterMap.InterMapGeoProvider;

namespace Cylevo.Tests.Providers
{
    [Collection(CommonSettingsCollection.Name)]
    public class GeoProvidersTests
    {
        [Fact]
        public void InterMapGeoServiceSelectsAndRasterizesLayerObjects()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                // 1° долготы на экваторе в Web Mercator: 6378137 * π / 180 = 111319,49 м
                ["Точки"] = new[] { Object("POINT(111319.49 0)", "Name", "A"), Object("POINT(500000 500000)", "Name", "B") },
                // лес покрывает левую половину решётки 4x4 с шагом 10 м
                [nameof(GeoLayerType.ForestLayer)] = new[] { Object("POLYGON((0 0, 20 0, 20 40, 0 40, 0 0))") }
            });
            var service = new InterMapGeoService();

            // A 0.2° box around lon 1, lat 0: point A at 111319.49 m east reprojects to lon 1 and
            // falls inside, while B at 500000 m lies about 4.5° east and stays outside.
            var filter = Primitive.FromWkt("POLYGON((0.9 -0.1, 1.1 -0.1, 1.1 0.1, 0.9 0.1, 0.9 -0.1))");
            filter.CoordinateSystemCode = 4326;
            // The last argument requests results in 4326, which is why A's coordinates come back
            // as (1, 0) rather than in metres.
            var found = service.GetObjects("Точки", filter, 4326).Single();
            Assert.Equal("A", found.Semantics.TryGetValue<string>("Name"));
            Assert.Equal(1.0, found.Geometry[0][0].X, 4);
            Assert.Equal(0.0, found.Geometry[0][0].Y, 4);
            // An empty extent returns both points of the layer.
            Assert.Equal(2, service.GetObjects("Точки", ExtentF.Empty).Length);
            // An unknown layer name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => service.GetObjects("Нет слоя", filter));

            // A 4x4 grid of 10 m cells over 0..40: the forest polygon spans x 0..20, so in every
            // row columns 0 and 1 give 1 and columns 2 and 3 give 0.
            var grid = service.Covering(GeoLayerType.ForestLayer, new SpatialMatrixProperties(new ExtentD(0, 0, 40, 40, 3857), 4, 4) { CoordSystemCode = 3857 }).Result;
            for (int row = 0; row < 4; row++)
                Assert.Equal(new double[] { 1, 1, 0, 0 }, Enumerable.Range(0, 4).Select(col => grid[row, col]));
        }

        [Fact]
        public void InterMapGeoServiceAppliesConfiguredConverterAndPopulationField()
        {
            // Преобразователь 041 даёт 1 для типа "ж" в любом регистре, иначе 2; поле Population - делегат
            // PopulationHelper.GetPopulationDayNight: с 8 до 20 ч поле PEOPLE_DAY, иначе PEOPLE_NIG.
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["Объекты"] = new[]
                    {
                        Object("POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))", "Id", "a", "TYPE", "Ж", "PEOPLE_DAY", 120, "PEOPLE_NIG", 15),
                        Object("POLYGON((20 0, 30 0, 30 10, 20 10, 20 0))", "Id", "b", "TYPE", "н", "PEOPLE_DAY", 7, "PEOPLE_NIG", 3)
                    }
                },
                "<accidentZonePopulationTask objectsInZoneLayerName=\"Объекты\"/>",
                "<mapping key=\"Residential\" source=\"TYPE\" converter=\"Cylevo.CS3.Configurations.ValueConverters.LordebexDataBuildingConverter, Cylevo.CS3.Configurations\"/>" +
                "<calculatedFields><field name=\"Population\" delegateType=\"Cylevo.CS3.Engine.Common.GetPopulationByTime, Cylevo.CS3.Engine.Common\"" +
                " type=\"Cylevo.CS3.Engine.Common.PopulationHelper, Cylevo.CS3.Engine.Common\" method=\"GetPopulationDayNight\"/></calculatedFields>");
            // The zone encloses both squares with a 5 m margin, so both objects intersect it.
            var zone = Primitive.FromWkt("POLYGON((-5 -5, 35 -5, 35 15, -5 15, -5 -5))");
            zone.CoordinateSystemCode = 3857;

            var objects = new InterMapGeoService().GetIntersection("Объекты", zone).OrderBy(o => o.Semantics.TryGetValue<string>("Id")).ToList();
            // The converter maps 'Ж' to 1 despite its case and 'н' to 2.
            Assert.Equal(new[] { 1, 2 }, objects.Select(o => o.Semantics.TryGetValue<int>("Residential")));
            // Population holds a delegate rather than a number, and it is evaluated later for a
            // given time.
            Assert.All(objects, o => Assert.IsType<GetPopulationByTime>(o.Semantics["Population"]));

            var calculator = new AffectedObjectCalculator();
            Func<DateTime, IEnumerable<int?>> populationAt = time => calculator
                .CalculateForObjectInZone(zone, time, new AffectedObjectCalculatorProperties(), (id, type) => false)
                .Cast<AffectedAddressObject>().OrderBy(o => o.Id).Select(o => o.PopulationInAccidentZone);
            // At 10:00 the day field applies, giving 120 and 7; at 22:00 the night field applies,
            // giving 15 and 3.
            Assert.Equal(new int?[] { 120, 7 }, populationAt(new DateTime(2024, 1, 10, 10, 0, 0)));
            Assert.Equal(new int?[] { 15, 3 }, populationAt(new DateTime(2024, 1, 10, 22, 0, 0)));
        }

        [Fact]
        public void PopulationProviderWeightsSettlementsByAreaInZone()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["НП"] = new[]
                {
                    Object("POLYGON((0 0, 100 0, 100 100, 0 100, 0 0))", "Population", 1000),
                    Object("POLYGON((200 0, 300 0, 300 100, 200 100, 200 0))", "Population", 5000),
                    Object("POLYGON((0 500, 100 500, 100 600, 0 600, 0 500))", "Population", 7000)
                }
            });
            var provider = new PopulationProvider();
            // Зона 200x100 м покрывает половину первого и половину второго пункта:
            // ceil(1000 * 0,5) + ceil(5000 * 0,5) = 3000; плотность 3000 / 20000 м² = 0,15.
            const string zone = "POLYGON((50 0, 250 0, 250 100, 50 100, 50 0))";
            // The third settlement, at y 500..600, lies outside the zone and adds nothing.
            Assert.Equal(3000, provider.GetPopulationBySpatialFilter("НП", zone, 3857));
            Assert.Equal(0.15, provider.GetAverageDensityBySpatialFilter("НП", zone, 3857), 9);
        }

        [Fact]
        public void DamBreakGeoProviderFindsRiverNearPoint()
        {
            // Имя слоя рек и радиус поиска 1000 м - из настроек 022 по умолчанию.
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["Реки"] = new[] { Object("LINESTRING(0 50, 1000 50)"), Object("LINESTRING(0 5000, 1000 5000)") }
            });
            var provider = new DamBreakGeoProvider();

            // (500, 60) is 10 m from the first river and inside the 1000 m radius; (500, 2500) is
            // 2450 m from one river and 2500 m from the other, so the search gives an empty
            // result.
            var river = provider.SearchRiver(new PointF(500, 60)).Result;
            Assert.Equal(new ExtentF(0, 50, 1000, 50, 3857), river.Extent);
            Assert.True(provider.SearchRiver(new PointF(500, 2500)).Result.IsEmpty);

            // Destruction levels are looked up by structure type name, and an unknown name throws
            // KeyNotFoundException.
            var levels = provider.GetDestructionCharacteristics("Деревянные мосты");
            Assert.Equal(new[] { 1.0, 1.0, 0.5 }, levels.Select(l => l.WaterHeight));
            Assert.Throws<KeyNotFoundException>(() => provider.GetDestructionCharacteristics("Нет такого"));
        }

        [Fact]
        public void WaterPollutionGeoProviderFindsGaugesAlongRiver()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["Реки"] = new[] { Object("LINESTRING(0 50, 1000 50)") },
                    // второй створ дальше 100 м (searchWaterGaugesTolerance по умолчанию) от реки
                    ["Створы"] = new[] { Object("POINT(300 60)", "width", 40.0, "velocity", 1.5), Object("POINT(300 400)") }
                },
                "<waterPollutionTask riverLayerName=\"Реки\" waterGaugesLayerName=\"Створы\"/>");
            var provider = new WaterPollutionGeoProvider();

            // The gauge at (300, 60) is 10 m from the river and within the 100 m tolerance; the
            // one at (300, 400) is 350 m away and is excluded.
            var river = provider.SearchRiver(new PointF(500, 60)).Result;
            var gauge = provider.SearchWaterGauges(river).Single();
            // Longitude and Latitude hold the raw 3857 metres of the gauge point here, not
            // degrees.
            Assert.Equal(300, gauge.Longitude);
            Assert.Equal(60, gauge.Latitude);
            Assert.Equal(3857, gauge.CoordSystemCode);
            Assert.Equal(40.0, gauge.Width);
            Assert.Equal(1.5, gauge.Velocity);
            // глубины в слое нет: значение по умолчанию 5 м
            Assert.Equal(5.0, gauge.Depth);
        }
    }
}
