/*
 * Tests how WarningZone.Calculate picks the warning system level for an accident zone and which
 * polygon it returns as the warning zone. Each test first loads map layers with LoadSettings:
 * districts in "МО", and a hazardous object in "ПОО" whose attributes hold its local warning zone
 * WKT and that zone's coordinate system code. InterMapGeoService serves those layers to Calculate,
 * which gets the accident zone WKT, its code and, in some calls, the object's location. The
 * expected level rises from Local to Territorial to Federal as the accident zone grows past the
 * local zone and then across the district border.
 */
using System.Collections.Generic;
using Cylevo.CS3.Engine.WarningSystem;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so the layers set by LoadSettings here do
    /// not race other tests in the same collection.
    /// </summary>
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class WarningZoneTests
    {
        [Fact]
        public void WarningLevelFollowsLocalZoneAndDistricts()
        {
            // Два района ("МО") бок о бок; на западе ПОО с зоной локальной системы оповещения 400x400 м.
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["МО"] = new[]
                {
                    Object("POLYGON((0 0, 1000 0, 1000 1000, 0 1000, 0 0))", "Name", "Западный"),
                    Object("POLYGON((1000 0, 2000 0, 2000 1000, 1000 1000, 1000 0))", "Name", "Восточный")
                },
                ["ПОО"] = new[]
                {
                    Object("POLYGON((280 280, 320 280, 320 320, 280 320, 280 280))",
                        "LocalWarningZone", "POLYGON((100 100, 500 100, 500 500, 100 500, 100 100))",
                        "CoordSystemCodeLocalWarningZone", 3857)
                }
            });
            var geoService = new InterMapGeoService();
            // The point is the centre of the 280..320 object square, inside the 100..500 local
            // zone.
            var poo = new GeoPoint { Longitude = 300, Latitude = 300, CoordinateSystemCode = 3857 };

            // Зона ЧС внутри локальной зоны ПОО - локальная система, зона оповещения - зона ПОО.
            var local = new WarningZone();
            // The 250..350 accident square lies wholly inside the 100..500 local zone, so the
            // local level applies.
            local.Calculate(geoService, "POLYGON((250 250, 350 250, 350 350, 250 350, 250 250))", 3857, poo);
            Assert.Equal(WarningSystemType.Local, local.WarningSystemType);
            // The warning zone is the object's local zone, not the accident zone: its extent is
            // 100..500 rather than 250..350.
            Assert.Equal(new ExtentF(100, 100, 500, 500), Primitive.FromWkt(local.Wkt).Extent);
            Assert.Equal(3857, local.CoordSystemCode);

            // Зона выходит за локальную зону, но лежит в одном районе - территориальный уровень, зона - район.
            var territorial = new WarningZone();
            // The 200..800 square passes the local zone's 500 edge but stays inside the western
            // district's 0..1000, so the level becomes territorial.
            territorial.Calculate(geoService, "POLYGON((200 200, 800 200, 800 800, 200 800, 200 200))", 3857, poo);
            Assert.Equal(WarningSystemType.Territorial, territorial.WarningSystemType);
            Assert.Equal(new[] { "Западный" }, territorial.MuniсipalityNames);
            Assert.Equal(new ExtentF(0, 0, 1000, 1000), Primitive.FromWkt(territorial.Wkt).Extent);

            // Зона захватывает оба района - федеральный уровень, зона - их объединение.
            var federal = new WarningZone();
            // The 900..1100 square crosses x = 1000, the edge shared by both districts; this call
            // passes no object location.
            federal.Calculate(geoService, "POLYGON((900 400, 1100 400, 1100 600, 900 600, 900 400))", 3857);
            Assert.Equal(WarningSystemType.Federal, federal.WarningSystemType);
            Assert.Equal(new[] { "Западный", "Восточный" }, federal.MuniсipalityNames);
            // The returned zone joins both districts, so its extent is 0..2000 by 0..1000.
            Assert.Equal(new ExtentF(0, 0, 2000, 1000), Primitive.FromWkt(federal.Wkt).Extent);
        }

        [Fact]
        public void LocalZoneInGeographicCoordinatesCoversAccidentZone()
        {
            // Зона локальной системы оповещения ПОО хранится в WGS84: 0,0009..0,0045° - около 100..500 м в EPSG:3857.
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                ["МО"] = new[] { Object("POLYGON((0 0, 1000 0, 1000 1000, 0 1000, 0 0))", "Name", "Западный") },
                ["ПОО"] = new[]
                {
                    Object("POLYGON((280 280, 320 280, 320 320, 280 320, 280 280))",
                        "LocalWarningZone", "POLYGON((0.0009 0.0009, 0.0045 0.0009, 0.0045 0.0045, 0.0009 0.0045, 0.0009 0.0009))",
                        "CoordSystemCodeLocalWarningZone", 4326)
                }
            });
            var poo = new GeoPoint { Longitude = 300, Latitude = 300, CoordinateSystemCode = 3857 };

            var local = new WarningZone();
            // The local zone is stored in EPSG:4326 and compared in EPSG:3857, where x = 6378137 ·
            // 0.0009 · π/180 ≈ 100.2 m and 0.0045° gives ≈ 500.9 m, so the 250..350 accident
            // square lies inside it.
            local.Calculate(new InterMapGeoService(), "POLYGON((250 250, 350 250, 350 350, 250 350, 250 250))", 3857, poo);
            Assert.Equal(WarningSystemType.Local, local.WarningSystemType);
            Assert.Equal(3857, local.CoordSystemCode);
            var extent = Primitive.FromWkt(local.Wkt).Extent;
            // With precision 0, xUnit rounds both sides to whole metres, so 100.2 and 500.9
            // compare as 100 and 501.
            Assert.Equal(100.2, extent.XMin, 0);
            Assert.Equal(500.9, extent.XMax, 0);
        }
    }
}
