/*
 * Checks how service-side task models turn internal calculation results into responses, and how
 * request data becomes calculation input. The AHOV and freshet tests first assert that the shipped
 * area config loads into CommonSettings, so the area settings are in place before any conversion
 * runs. Each test builds its objects directly, calls UpdateResult or ToInternalTask on the service
 * model and inspects the resulting fields. The WKT test needs no settings and only serializes
 * strings through the GeoJSON converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Service.Json;
using Cylevo.CS3.Service.Web.HeliosHost.Extensions;
using Cylevo.InterMap.Geometry;
using Newtonsoft.Json;
using Xunit;

namespace Cylevo.Tests.Host
{
    [Collection(Cylevo.Tests.Providers.CommonSettingsCollection.Name)]
    public class ResultTests
    {
        [Fact]
        public void AhovResultTakesZonesInWgsAndForcesFromOperations()
        {
            // If FromXml returns false the test stops here, before any coordinate conversion runs
            // on missing settings.
            Assert.True(CommonSettings.FromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")));
            // Зоны расчета в EPSG:3857 (система района): квадраты 1 и 2 км у точки x = 4436000 (долгота 39.849°).
            var internalTask = new AhovRd90Task
            {
                Result = new AhovRd90Result
                {
                    CoordSystemCode = 3857,
                    DepthContaminationZone1 = 1.5,
                    DepthContaminationZoneAll = 4,
                    Zone1Wkt = "POLYGON((4436000 7900000,4437000 7900000,4437000 7901000,4436000 7901000,4436000 7900000))",
                    Zone2Wkt = "",
                    EmergencyZoneWkt = "POLYGON((4436000 7900000,4438000 7900000,4438000 7902000,4436000 7902000,4436000 7900000))",
                    Quantity1 = 0.8
                }
            };
            // Cyclic operation: 2 tank trucks per cycle, 3 cycles of 40 minutes each, consuming
            // 12.5 t of neutralizer.
            var neutralization = new CyclicOperation { Name = "Операция обезвреживания разлива АХОВ (Хлор), нейтрализатор: Известковое молоко", NumCycles = 3, CycleDuration = TimeSpan.FromMinutes(40) };
            neutralization.ForcesAndEquipment.Add(new ResourceAmount { Amount = 2, Type = new VehicleType { Name = "Автоцистерны" } });
            neutralization.Resources.Add(new ResourceAmount { Amount = 12.5, Type = new ResourceType { Name = "Известковое молоко", Units = "т" } });
            // Gas-mask supply; the resource type name is what the response is expected to carry as
            // the mask mark.
            var gasMasks = new Operation { Name = "Обеспечение населения противогазами", Amount = 120 };
            gasMasks.Resources.Add(new ResourceAmount { Amount = 120, Type = new EquipmentType { Name = "ГП-7" } });
            var heliosTask = new CS3.Service.Wcf.Jallavel.Model.Tasks.AhovRdTask();

            // Both operations are passed in one list; the test expects them to be sorted into the
            // gas-mask and neutralization parts of the forces.
            heliosTask.UpdateResult(internalTask, new List<Operation> { neutralization, gasMasks });

            var results = heliosTask.Results;
            // Пустая зона вторичного облака не передается; порядок отрисовки - по глубине (0; 1,5; 4).
            Assert.Equal(new[] { "Зона поражения первичного облака", "Зона возможного заражения" }, results.Zones.ConvertAll(zone => zone.Name));
            // ZOrder follows depth once the empty zone is dropped: 1 for the zone of depth 1.5, 2
            // for the zone of depth 4.
            Assert.Equal(new[] { 1, 2 }, results.Zones.ConvertAll(zone => zone.ZOrder));
            // The possible-contamination zone carries DepthContaminationZoneAll (4) as its value.
            Assert.Equal(4, results.Zones[1].Value);
            var extent = Primitive.FromWkt(results.Zones[1].Wkt).Extent;
            // The left edge x = 4436000 in the area system is expected to come out as longitude
            // 39.849 to three decimals, so the WKT was reprojected to WGS 84.
            Assert.Equal(39.849, extent.XMin, 3);
            // Площадь зоны возможного заражения в системе района: 2000 × 2000 м.
            Assert.InRange(results.DamageZoneArea, 3.99e6, 4.01e6);
            Assert.Equal(0.8, results.Quantity1);

            // Forces is declared with a base type; a different runtime type would fail this cast
            // with InvalidCastException.
            var forces = (CS3.Service.Wcf.Jallavel.Model.Tasks.Results.AhovRdForces)results.Forces;
            Assert.Equal(120, forces.GasMaskQuantity);
            Assert.Equal("ГП-7", forces.MarkGasMask);
            Assert.Equal("Известковое молоко", forces.Neutralization.NeutralizerName);
            Assert.Equal(12.5, forces.Neutralization.NeutralizerVolume);
            // 3 рейса по 2 автоцистерны.
            Assert.Equal(6, forces.Neutralization.CisternRoutQuantity);
            // The cycle length is reported in minutes: a TimeSpan of 40 minutes gives 40.
            Assert.Equal(40, forces.Neutralization.TimeOfCisternWorkCycle);
            // No water-curtain operation was passed, so that part is expected to stay null.
            Assert.Null(forces.WaterCurtain);
        }

        [Fact]
        public void FreshetGaugeBelowZeroCountsAsZeroAndMaxDepthIsDeepestGauge()
        {
            // Loads the area settings the same way as the test above.
            Assert.True(CommonSettings.FromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")));
            // Три гидропоста с одним измерением: оно и есть прогнозный уровень; отрицательный (-0,4 м) принимается за 0.
            var heliosTask = new CS3.Service.Wcf.Jallavel.Model.Tasks.FreshetTask { PredictionDateTime = new DateTime(2024, 4, 15, 12, 0, 0) };
            foreach (var level in new[] { 1.2, 2.5, -0.4 })
            {
                var station = new CS3.Service.Wcf.Jallavel.Model.GaugingStation { Name = "ГП " + level, Latitude = 59, Longitude = 30 };
                station.Measurements.Add(new CS3.Service.Wcf.Jallavel.Model.WaterLevel { DateTime = new DateTime(2024, 4, 15, 6, 0, 0), Value = level });
                heliosTask.GaugingStationCollection.Add(station);
            }

            // Each station's single measurement becomes one measuring point, in station order,
            // with the negative level clamped: 1.2, 2.5, 0.
            var internalTask = heliosTask.ToInternalTask();
            Assert.Equal(new[] { 1.2, 2.5, 0 }, internalTask.InputData.MeasuringPoints.Select(point => point.WaterLevel));

            // Максимальная глубина в ответе - наибольший уровень по гидропостам (2,5 м), а не уровень первого.
            internalTask.Result = new CS3.Model.Flood.Freshet.FreshetZoneResult();
            heliosTask.UpdateResult(internalTask);
            Assert.Equal(2.5, heliosTask.Result.MaxDepth);
        }

        [Fact]
        public void WktIsWrittenAsGeoJson()
        {
            // The converter is given WKT strings directly; SerializeObject writes each as a
            // GeoJSON object rather than as a JSON string.
            var converter = new WktToGeoJsonConverter();
            // A polygon with a hole becomes two coordinate rings, outer first; integer coordinates
            // are written as doubles such as 0.0.
            Assert.Equal("{\"type\":\"Polygon\",\"coordinates\":[[[0.0,0.0],[4.0,0.0],[4.0,4.0],[0.0,0.0]],[[1.0,1.0],[2.0,1.0],[1.0,2.0],[1.0,1.0]]]}",
                JsonConvert.SerializeObject("POLYGON ((0 0, 4 0, 4 4, 0 0), (1 1, 2 1, 1 2, 1 1))", converter));
            Assert.Equal("{\"type\":\"Point\",\"coordinates\":[39.5,57.25]}", JsonConvert.SerializeObject("POINT(39.5 57.25)", converter));
            // Each parenthesised point of the MULTIPOINT becomes one coordinate pair.
            Assert.Equal("{\"type\":\"MultiPoint\",\"coordinates\":[[1.0,2.0],[3.0,4.0]]}", JsonConvert.SerializeObject("MULTIPOINT((1 2),(3 4))", converter));
        }
    }
}
