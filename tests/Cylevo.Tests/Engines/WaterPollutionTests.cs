using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.WaterSourcePollution;
using Cylevo.CS3.Service.Wcf.WaterSourcePollution;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class WaterPollutionTests
    {
        [Fact]
        public void PollutionWaveReachesGaugeDownstream()
        {
            // Река вдоль оси x (EPSG:3857), створ в 10 км ниже места сброса, посёлок у реки между ними.
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["Реки"] = new[] { Object("LINESTRING(0 0, 30000 0)") },
                    ["Створы"] = new[] { Object("POINT(11000 20)", "width", 50.0, "velocity", 0.5, "depth", 2.0) },
                    ["НП"] = new[] { Object("POLYGON((5000 -500, 6000 -500, 6000 500, 5000 500, 5000 -500))", "Name", "Заречье", "Population", 1000) }
                },
                "<waterPollutionTask riverLayerName=\"Реки\" waterGaugesLayerName=\"Створы\" settlementLayerName=\"НП\"/>" +
                "<accidentZonePopulationTask objectsInZoneLayerName=\"\"/>");

            // Поставщики - по настройкам задачи (по умолчанию): карта 026, справочник веществ
            // WaterPollutionSubstances.xml (042/config), коэффициенты 009.
            var service = new WaterSourcePollutionService();
            Assert.Equal(new[] { "Аммиак", "Фенол" }, service.GetChemicalAgentNames());

            var task = service.ExecuteTask(new WaterSourcePollutionTask
            {
                InputData = new WaterSourcePollutionInputData
                {
                    AccidentDateTime = new DateTime(2020, 7, 1, 12, 0, 0),
                    ChemicalAgentName = "Аммиак",
                    Concentration = 10000,
                    IsPureSubstance = false,
                    Volume = 360,
                    EmissionsDuration = TimeSpan.FromHours(1),
                    Temperature = 8,
                    Longitude = 1000,
                    Latitude = 10,
                    CoordSystemCode = 3857
                }
            });

            // Расход сброса q = 360 * 1 / (3600 * 1) = 0,1 м3/с (коэффициентов испарения у аммиака в
            // справочнике нет - множитель 1); расход реки Q = 0,5 * 50 * 2 = 50 м3/с.
            // Добегание tд = 10 км / (3,6 * 0,5) = 5,5556 ч, tmax = tд + 1 / 2 = 6,0556 ч.
            // Перемешивание (10 км, Q = 50): 0,5; J = 0,1 / (0,5 * 50 + 0,1) = 0,0039841.
            // Дисперсия (глубина 2 м, шероховатость 0,03 по умолчанию): 5,6; Z = 5,6 * 6,0556 / (6 * 0,5 * 1) = 11,3037 > 3
            // и tmax > to: поправка 3,1415 / (1 + Z) = 0,25533; самоочищения нет - множитель 1.
            // Cmax = 10000 * 0,0039841 * 0,25533 = 10,172 мг/л - ниже 10 ПДК (20 мг/л), 10 и 100 ПДК не достигнуты.
            Assert.True(task.IsResult);
            var gauge = task.Result.WaterGauges.Single();
            Assert.Equal(10000, gauge.Distance, 1);
            Assert.Equal(6.0556, gauge.PollutionReachTime.TotalHours, 4);
            Assert.Equal(10.172, gauge.MaximumConcentration, 3);
            Assert.Equal(TimeSpan.Zero, gauge.HighConcentrationPassingDuration);
            Assert.Equal(TimeSpan.Zero, gauge.ExtremelyHighConcentrationPassingDuration);

            // Загрязнённый участок - от места сброса до створа; посёлок в зоне ЧС (100 м от него).
            var path = Primitive.FromWkt(task.Result.TraversingPathWkt).Extent;
            Assert.Equal(1000, path.XMin, 1);
            Assert.Equal(11000, path.XMax, 1);
            Assert.Equal("Заречье", task.Result.AffectedObjects.Cast<AffectedAddressObject>().Single().Name);
        }
    }
}
