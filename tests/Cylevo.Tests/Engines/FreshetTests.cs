using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cylevo.CS3.Engine.Flood.Freshet;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.CS3.Provider.Population;
using Cylevo.CS3.Service.Wcf.Flood.Freshet;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.Tests.Providers;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class FreshetTests
    {
        private const string Taiga = "Глухие, сплошь заросшие, труднопроходимые поймы таежного типа"; // 0,2

        /// <summary>
        /// Настройки района (defaultCS 3857) со слоями <see cref="MapDataProvider"/>, рельефом из файла
        /// Surfer и поставщиком населения - как их читают службы (ProviderHelpers).
        /// </summary>
        internal static void LoadFloodSettings(Dictionary<string, MapObject[]> layers, string reliefPath, string taskSettings)
        {
            LoadSettings(layers, taskSettings, providersXml:
                $"<reliefProvider type=\"Cylevo.CS3.Provider.Relief.File.FileReliefService, Cylevo.CS3.Provider.Relief.File\" initString=\"{reliefPath}\" coordSystemCode=\"3857\"/>" +
                "<populationProvider type=\"Cylevo.CS3.Provider.Population.PopulationProvider, Cylevo.CS3.Provider.Population\"/>");
        }

        private static WaterGauge Gauge(string code, double y, double depth, double width, double speed, double level, double area)
        {
            return new WaterGauge
            {
                Code = code, Longitude = 1650, Latitude = y, CoordSystemCode = 3857, FlowDepth = depth, FlowWidth = width,
                FlowSpeed = speed, WaterLevel = level, CatchmentArea = area
            };
        }

        /// <summary>
        /// Задача половодья по реке на дне долины (x = 1650) со створами 0, 1 и 2 в 0, 1 и 2,5 км ниже первого,
        /// заданными в порядке <paramref name="codes"/>.
        /// </summary>
        private static FreshetTask ExecuteInValley(string relief, params string[] codes)
        {
            LoadFloodSettings(new Dictionary<string, MapObject[]> { ["Реки"] = new[] { Object("LINESTRING(1650 0, 1650 3200)") } },
                relief, "<freshetTask riverLayerName=\"Реки\"/>");
            var gauges = new Dictionary<string, WaterGauge>
            {
                ["0"] = Gauge("0", 250, 2, 50, 1.0, 100.5, 100),
                ["1"] = Gauge("1", 1250, 2, 60, 0.8, 100.4, 120),
                ["2"] = Gauge("2", 2750, 2.5, 70, 0.7, 100.3, 150)
            };
            var task = new FreshetTask();
            task.InputData.CoordSystemCode = 3857;
            task.InputData.MaximumDailyPrecipitation = 50;
            task.InputData.RainwaterIrrigatedFactor = 0.5;
            task.InputData.FormValleysFactor = 1;
            task.InputData.RoughnessFactorName = Taiga;
            task.InputData.FlowRateInFirstWaterGauge = 10;
            task.InputData.MaximumFlowRateInFirstWaterGauge = 5000;
            foreach (var code in codes)
                task.InputData.WaterGauges.Add(gauges[code]);
            return new FreshetService().ExecuteTask(task);
        }

        [Fact]
        public void ServiceCalculatesWaveAlongGaugesAndFloodZone()
        {
            // Река по дну долины (x = 1650, рельеф 100,5 м, шаг 100 м), створы в 0, 1 и 2,5 км ниже первого.
            string relief = FloodZoneTests.WriteValleyRelief(100);
            try
            {
                var task = ExecuteInValley(relief, "0", "1", "2");

                Assert.True(task.IsResult);
                var gauges = task.Result.WaterGaugesResult;
                Assert.Equal(new[] { 0.0, 1.0, 2.5 }, gauges.Select(g => Math.Round(g.Distance, 6)));
                // Створ 0 (k = 1, τ = 0,2): W = X·F·n·1000 = 50·100·0,5·1000 = 2,5e6 м3;
                // Tx = 4,324·W/(3,6·Qm·k^0,667) = 4,324·2,5e6/(3,6·5000) = 600,5556 ч;
                // Hm = Hb·(τ·Qm/Qb)^(1/(k+1,667)) = 2·100^0,374953 = 11,2444 м; Zm = 100,5 + 11,2444 - 2 = 109,7444 м.
                Assert.Equal(0, gauges[0].WaveFrontLagTime);
                Assert.Equal(600.5556, gauges[0].WaveTailLagTime, 4);
                Assert.Equal(11.2444, gauges[0].MaximumFloodingDepth, 4);
                Assert.Equal(109.7444, gauges[0].WaterLevelAtMaximumFloodingDepth, 4);
                // Створ 1, L = 1 км: Cf = (9,81·2/2)^0,5 = 3,132092; Tf = 0 + 2·1/(3,6·(1 + 3,132092)) = 0,134449 ч;
                // Tx = 600,5556 + 2·1/(3,6·1) = 601,1111 ч; Qm = 2·W/(3,6·(Tx - Tf)) = 2·3e6/(3,6·600,976662) = 2773,2635 м3/с;
                // Qb = Hb·Bb·Vb/((k+1)·τ) = 2·60·0,8/0,4 = 240; Hm = 2·(0,2·2773,2635/240)^0,374953 = 2,738052 м.
                Assert.Equal(0.134449, gauges[1].WaveFrontLagTime, 6);
                Assert.Equal(601.1111, gauges[1].WaveTailLagTime, 4);
                Assert.Equal(2773.264, gauges[1].MaximumFlowRate, 3);
                Assert.Equal(2.7381, gauges[1].MaximumFloodingDepth, 4);
                // Створ 2, L = 1,5 км: Cf = (9,81·2,5/2)^0,5 = 3,501785; Tf = 0,134449 + 3/(3,6·(0,8 + 3,501785)) = 0,328167 ч;
                // Tx = 601,1111 + 3/(3,6·0,8) = 602,152778 ч; Qm = 2·3,75e6/(3,6·601,824611) = 3461,6951 м3/с;
                // Hm = 2,5·(0,2·3461,6951/306,25)^0,374953 = 3,394411 м; скорость гребня 0,65·0,7·(Hm/Hb)^(2/3) = 0,557906 м/с.
                Assert.Equal(0.328167, gauges[2].WaveFrontLagTime, 6);
                Assert.Equal(602.152778, gauges[2].WaveTailLagTime, 5);
                Assert.Equal(3461.6951, gauges[2].MaximumFlowRate, 3);
                Assert.Equal(3.3944, gauges[2].MaximumFloodingDepth, 4);
                Assert.Equal(0.5579, gauges[2].WaveCrestSpeed, 4);
                // Площадь участка S = Bsm·L/1000, Bsm = (Bb1 + Bb2)/2·Hm2/Hb2: 55·2,738052/2·1/1000 + 65·3,394411/2,5·1,5/1000 = 0,207678.
                Assert.Equal(0.20768, task.Result.TotalFloodingArea, 5);

                // Зона затопления: уровень 109,74 м у створа 0 заливает долину до столбцов 7..24 (рельеф до 109,5 м).
                Assert.Equal(3857, task.Result.CoordSystemCode);
                var zone = Primitive.FromWkt(task.Result.FloodZoneWkt);
                Assert.True(PrimitiveOp.IsPointInside(new System.Drawing.PointF(1650, 250), zone));
                Assert.True(PrimitiveOp.IsPointInside(new System.Drawing.PointF(850, 250), zone));
                Assert.False(PrimitiveOp.IsPointInside(new System.Drawing.PointF(550, 250), zone));
            }
            finally
            {
                File.Delete(relief);
            }
        }

        [Fact]
        public void SectionsJoinNeighbouringGaugesWhateverTheInputOrder()
        {
            // Те же створы, что выше, но створ в 2,5 км задан раньше створа в 1 км: участки 0-1 и 1-2, площадь 0,20768 км2.
            string relief = FloodZoneTests.WriteValleyRelief(100);
            try
            {
                var task = ExecuteInValley(relief, "0", "2", "1");

                Assert.Equal(new[] { "0-1", "1-2" }, task.Result.RiverSectionsResult.Select(s => s.FirstWaterGauge.Code + "-" + s.LastWaterGauge.Code));
                Assert.Equal(0.20768, task.Result.TotalFloodingArea, 5);
            }
            finally
            {
                File.Delete(relief);
            }
        }

        [Fact]
        public void ZoneTaskRefusesWithoutLicence()
        {
            string relief = FloodZoneTests.WriteValleyRelief(100);
            try
            {
                LoadFloodSettings(new Dictionary<string, MapObject[]>(), relief, "<freshetTask/>");
                var service = new FreshetService();
                Assert.Throws<UnauthorizedAccessException>(() => service.ExecuteFreshetZoneTask(service.CreateFreshetZoneTask(), "zone"));
            }
            finally
            {
                File.Delete(relief);
            }
        }

        [Fact]
        public void DepthOfFloodingIsReadFromSavedGridAtPointInCalculationSystem()
        {
            // Сетка глубин, которую расчёт зоны сохраняет под ключом задачи (%TEMP%/ключ.grd, EPSG:3857):
            // глубина = столбец/10. Точка передана в WGS 84: x = 1650 м - долгота 1650/6378137·180/π = 0,0148222°,
            // y = 1050 м - широта 0,0094323°; это центр ячейки (строка 10, столбец 16), глубина 1,6 м.
            string key = Guid.NewGuid().ToString("N");
            string relief = FloodZoneTests.WriteValleyRelief(100);
            string depths = FloodZoneTests.WriteGrid(Path.Combine(Path.GetTempPath(), key + ".grd"), 100, (row, col) => col / 10.0);
            try
            {
                LoadFloodSettings(new Dictionary<string, MapObject[]>(), relief, "<freshetTask/>");
                double depth = new FreshetService().GetDepthOfFlooding(key, "POINT(0.0148222 0.0094323)", 4326);
                Assert.Equal(1.6, depth, 3);
            }
            finally
            {
                File.Delete(relief);
                File.Delete(depths);
            }
        }

        /// <summary>
        /// Зона затопления 4x3 км для расчёта операций; в ней город 1 км2 (дома 600 + 400 чел.), два села (120 и 80 чел.)
        /// и река 5 км, ПВР - за зоной.
        /// </summary>
        private const string OperationsZone = "POLYGON((0 0, 4000 0, 4000 3000, 0 3000, 0 0))";

        private static void LoadOperationsMap(string relief)
        {
            LoadFloodSettings(new Dictionary<string, MapObject[]>
            {
                ["Города"] = new[] { Object("POLYGON((1000 1000, 2000 1000, 2000 2000, 1000 2000, 1000 1000))") },
                ["Дома"] = new[]
                {
                    Object("POLYGON((1100 1100, 1200 1100, 1200 1200, 1100 1200, 1100 1100))", "Population", 600),
                    Object("POLYGON((1500 1500, 1600 1500, 1600 1600, 1500 1600, 1500 1500))", "Population", 400)
                },
                ["НП"] = new[]
                {
                    Object("POLYGON((3000 500, 3200 500, 3200 700, 3000 700, 3000 500))", "Population", 120),
                    Object("POLYGON((3000 2300, 3200 2300, 3200 2500, 3000 2500, 3000 2300))", "Population", 80)
                },
                ["Реки"] = new[] { Object("LINESTRING(-500 1500, 4500 1500)") },
                ["ПВР"] = new[] { Object("POINT(6000 1500)", "Capacity", 5000, "NAME", "ПВР-1") }
            }, relief, "<freshetTask townLayerName=\"Города\" settlementLayerName=\"НП\" buildingsLayerName=\"Дома\" " +
                "riverLayerName=\"Реки\" evacuationPointsLayerName=\"ПВР\"/>");
        }

        [Fact]
        public void ServicePlansRescueAndEvacuationForces()
        {
            string relief = FloodZoneTests.WriteValleyRelief(100);
            try
            {
                LoadOperationsMap(relief);

                var forces = new FreshetService().GetRequiredForces(OperationsZone, 3857,
                    new TransportType[0], new TransportType[0]);

                // Зона 12 км2. Разведка (2 смены, экипаж 4, по 24 ч): город ceil(8,4·1·1,25·1,5·2/(24·4)) = 1,
                // река ceil(0,28·5·2/(24·4)·1,5·1,25) = 1, воздух ceil(0,013·12·1,25·2/(24·4)) = 1.
                // Город: санитарные потери ceil(0,05·1000) = 50, медпомощь ceil(0,0033·50) = 1, порядок ceil(0,0033·1000) = 4,
                // спасение ceil(0,0033·1000) = 4; по одной группе на каждое из двух сёл.
                Assert.Equal(1, forces.FloodedCityArea.Value, 6);
                Assert.Equal(1000, forces.TownPopulation);
                Assert.Equal(200, forces.RuralPopulation);
                Assert.Equal(1, forces.ResearchOnWaterForces);
                Assert.Equal(1, forces.ResearchOnWaterForcesForRiver);
                Assert.Equal(1, forces.AerialReconnaissanceForces);
                Assert.Equal(1 + 2, forces.MedicalAid);
                Assert.Equal(4 + 2, forces.PublicOrderForces);
                Assert.Equal(4 + 2, forces.PowerOfSalvation);

                // Эвакуация за 240 мин (4 ч) в ПВР (6000 1500) от первой вершины объекта; по воде - до границы зоны x = 4000,
                // плавсредство 9 км/ч, 10 чел., посадка 5 мин; автобус 30 км/ч, 40 чел.; циклы ×1,875, потребность ×1,2.
                // Город из (1000 2000): 5024,94 м, по воде 0,6 - 3014,96 м; цикл (6,02993·1,45/9 + 5/60)·1,875 = 1,97779 ч,
                // плавсредств ceil(1000·1,97779·1,2/10/4) = 60; по суше (4,01995/30 + 5/60)·1,875 = 0,40750 ч,
                // автобусов ceil(1000·0,40750·1,2/40/4) = 4. Село 120 чел. из (3000 500): 3162,28 м, по воде 1/3 -
                // ceil(120·0,79310·1,2/10/4) = 3 и 1; село 80 чел. из (3000 2300): 3104,83 м - ceil(80·0,78153·1,2/10/4) = 2 и 1.
                Assert.Equal(240, forces.EvacuationTime);
                Assert.Equal(1200, forces.EvacuationOperation.Amount);
                Assert.Equal(60 + 3 + 2, forces.NFloatingCrafts);
                Assert.Equal(4 + 1 + 1, forces.NCars);
                var water = (TransportationOperation)forces.EvacuationOperation.Suboperations[0].Suboperations[0];
                Assert.Equal(3014.96, water.RouteLength, 2);
                Assert.Equal(1.97779, water.CycleDuration.Value.TotalHours, 5);
            }
            finally
            {
                File.Delete(relief);
            }
        }
        [Fact]
        public void RepairOperationsFollowFloodedPlaces()
        {
            // Рельеф калькулятору не нужен: в настройках только имя файла.
            LoadOperationsMap("relief.grd");
            var result = new FreshetRepairOperationsCalculator().Calculate(
                new FreshetRepairOperationsInputData { FloodZoneWkt = OperationsZone, FloodZoneCoordSystemCode = 3857 },
                new InterMapGeoService(), new PopulationProvider());

            // 1 город и 2 села; смена 4 ч, 2 смены, коэффициенты 1,5·1,25. ЛЭП 2 км на пункт: 6 км,
            // ceil(375·6·1,875·2/(4·25)) = 85 звеньев; связь 1,5 км на пункт: ceil(100·4,5·1,875·2/(4·25)) = 17;
            // водопровод ceil(1,25·1 км2) = 2 аварии: ceil(30·2·1,875·2/(4·25)) = 3.
            Assert.Equal(1000, result.FloodZoneTownPopulation);
            Assert.Equal(1, result.FloodedTownArea, 6);
            Assert.Equal(85, result.MagistralPowerLinesSquadsNumber);
            Assert.Equal(17, result.CommunicationLinkSquadsNumber);
            Assert.Equal(3, result.WaterSupplyNetworkSquadsNumber);
            // Канализация - те же 2 аварии: 3 звена; теплосети ceil(0,75·1 км2) = 1 авария: ceil(30·1·1,875·2/(4·25)) = 2.
            Assert.Equal(3, result.SewerageSquadsNumber);
            Assert.Equal(2, result.HeatSupplyNetworkSquadsNumber);
        }
    }
}
