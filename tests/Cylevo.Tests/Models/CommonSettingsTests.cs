/*
 * Checks that CommonSettings.FromXml loads a configuration file into the shared
 * CommonSettings.Instance and reports success as a bool, and that typed values, defaults, type
 * references and keyless collections come out as expected. These tests change process-wide state,
 * so the class joins a shared xUnit collection and does not run in parallel with other tests that
 * read the settings. The test that loads a temporary file reloads the sample in its finally block,
 * so later tests see the sample settings again. The sample config and the relief grid are read
 * from the test output directory, so both must be copied there with the build.
 */
using System;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Provider.Relief.File;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Models
{
    [Collection(Cylevo.Tests.Providers.CommonSettingsCollection.Name)]
    public class CommonSettingsTests
    {
        /// <summary>
        /// Resolved against the test output directory; the typed-collections test reloads this file
        /// afterwards to restore the shared settings.
        /// </summary>
        private static readonly string SampleFile =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config");

        [Fact]
        public void FromXmlLoadsShippedAreaConfig()
        {
            // FromXml gives true on success, and the instance is read only after the load so that
            // it reflects this file.
            Assert.True(CommonSettings.FromXml(SampleFile));
            CommonSettings settings = CommonSettings.Instance;

            Assert.Equal(3857, settings.DefaultCS);
            // Only the start of the area polygon is pinned; its coordinates are lon/lat, as the
            // 4326 to 3857 transform further down relies on.
            Assert.StartsWith("POLYGON((35 54", settings.AreaWKT);
            Assert.Equal("/usr/share/cylevo/prognoz/MapData/relief.grd", settings.Providers.ReliefProvider.InitString);
            Assert.Equal(3857, settings.Providers.ReliefProvider.CoordSystemCode);
            Assert.True(double.IsNaN(settings.Providers.ReliefProvider.MaxTruthfulHeight));
            // Single fails if the layer name is missing or occurs twice, so duplicates in the
            // config also break the test; the mapping ties the Population key to the settlements
            // source's population field.
            var layer = settings.Providers.GeoProvider.Layers.Single(l => l.LayerName == "Населенные пункты (полигон)");
            var source = layer.Sources.Single();
            Assert.Equal("settlements", source.Name);
            Assert.Equal("population", source.Mappings.Single(m => m.Key == "Population").Source);
            // Слои, которые задачи читают без значения по умолчанию, описаны у картографического поставщика.
            var layerNames = settings.Providers.GeoProvider.Layers.Select(l => l.LayerName).ToList();
            // Each of these task layer names must match one of the layers declared on the geo
            // provider.
            Assert.Contains(settings.TaskSettings.AhovRd90Task.TownLayer, layerNames);
            Assert.Contains(settings.TaskSettings.WaterPollutionTask.WaterGaugesLayerName, layerNames);
            // Пример рельефа (install.sh кладёт его по пути reliefProvider) покрывает район: ровные 150 м.
            var relief = new FileReliefService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host", "Data",
                Path.GetFileName(settings.Providers.ReliefProvider.InitString)), settings.Providers.ReliefProvider.CoordSystemCode);
            // The area is projected from 4326 to 3857 before its extent is taken, because the
            // relief grid uses the provider's code, asserted above as 3857; both extent corners
            // must fall inside the grid for the lookups to give 150.
            var area = Primitive.FromWkt(settings.AreaWKT).Transform(GeoTransform.FromCodes(4326, 3857)).Extent;
            // .Result blocks on the async lookup; a corner outside the sample grid would not read
            // 150 and the test would fail.
            Assert.Equal(150, relief.ReliefPointAsync(new PointD(area.XMin, area.YMin)).Result);
            Assert.Equal(150, relief.ReliefPointAsync(new PointD(area.XMax, area.YMax)).Result);

            Assert.Equal(new DateTime(2000, 4, 15), settings.TaskSettings.AhovRd90Task.BeginningOfAgriculturalWork);
            // Объём цистерны читается из атрибута (значение по умолчанию — 60).
            Assert.Equal(50.0, settings.TaskSettings.PoolFireTask.CisternVolume);
            Assert.Equal("Разлив нефти", settings.TaskSettings.OilSpillageTask.TaskName);
            Assert.Equal("Реки", settings.TaskSettings.FreshetTask.RiverLayerName);
            // Атрибут не задан — значение по умолчанию.
            Assert.Equal("Name", settings.TaskSettings.AccidentZonePopulationTask.NameFieldName);
            // Engine task settings come back as strings, so the number is compared as text; the
            // second lookup expects null for a name that has no engine task element in the loaded
            // settings.
            Assert.Equal("1600000", EngineTaskElement.FromConfiguration("Взрыв").GetSettingValue("SafetyValvePresure"));
            Assert.Null(EngineTaskElement.FromConfiguration("Пожар"));
        }

        [Fact]
        public void TypedCollectionsKeepKeylessItemsAndResolveTypes()
        {
            string file = Path.Combine(Path.GetTempPath(), "Cylevo.CS3." + Guid.NewGuid().ToString("N") + ".config");
            // One provider names a framework type and the other a type and assembly that do not
            // exist, so the test checks that an unresolvable type yields a null Type instead of a
            // failed load.
            File.WriteAllText(file,
                "<Cylevo.Configuration>" +
                "<providers><populationProvider type=\"System.Text.StringBuilder\"/><forestProvider type=\"No.Such.Type, Nowhere\"/></providers>" +
                "<taskSettings><accidentZonePopulationTask><isResidental sourceFieldMapping=\"TYPE\">" +
                "<valueMapping from=\"ж\" to=\"1\"/><valueMapping from=\"н\" to=\"0\"/></isResidental></accidentZonePopulationTask>" +
                "<buildingCoolingTask><types><type buildingtype=\"Жилой\"/><type buildingtype=\"Школа\"/></types></buildingCoolingTask></taskSettings>" +
                "</Cylevo.Configuration>");
            try
            {
                // Loading must still succeed despite the unknown type name.
                Assert.True(CommonSettings.FromXml(file));
                var settings = CommonSettings.Instance;
                Assert.Equal(typeof(System.Text.StringBuilder), settings.Providers.PopulationProvider.Type);
                Assert.Null(settings.Providers.ForestProvider.Type);
                // Сопоставление значений без учёта регистра.
                Assert.Equal("1", settings.TaskSettings.AccidentZonePopulationTask.IsResidental.GetValue("Ж"));
                // Элементы без ключевых свойств не сливаются.
                Assert.Equal(2, settings.TaskSettings.BuildingCoolingTask.BuildingCharacteristics.Count());
            }
            finally
            {
                File.Delete(file);
                // Runs after the delete, so if File.Delete throws, the sample is not reloaded and
                // the minimal settings stay in place for later tests.
                CommonSettings.FromXml(SampleFile);
            }
        }

        [Fact]
        public void FromXmlReportsBrokenFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "Cylevo.CS3." + Guid.NewGuid().ToString("N") + ".config");
            // defaultCS holds a non-numeric value, so parsing it must fail.
            File.WriteAllText(file, "<Cylevo.Configuration defaultCS=\"много\"/>");
            try
            {
                // A parse failure and a missing file are both reported as false rather than as an
                // exception.
                Assert.False(CommonSettings.FromXml(file));
                Assert.False(CommonSettings.FromXml(file + ".absent"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
