using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.AhovRd90;
using Cylevo.CS3.Engine.AhovRd90.Calculators;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Service.Wcf.AhovRd90;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class AhovRd90Tests
    {
        // Выброс задан в WGS 84; X0, Y0 - он же в системе координат расчетов образца настроек (3857).
        private const double Longitude = 39.849, Latitude = 57.636;
        private static readonly PointD Source = GeoTransform.FromCodes(4326, 3857).Transform(new PointD(Longitude, Latitude));
        private static readonly double X0 = Source.X, Y0 = Source.Y;

        public AhovRd90Tests()
        {
            Assert.True(CommonSettings.FromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")));
        }

        [Fact]
        public void ChlorineCloudDepthAndAreasFollowRd90()
        {
            // Хлор 10 т, без обвалования (h = 0,05 м), изотермия, ветер 2 м/с, 20 °C, N = 1 ч.
            var chlorine = ChemicalAgent.StandartChemicalAgent().Single(a => a.Name == "Хлор");
            double k4 = WindSpeedCalculator.K4(2), k5 = AtmosphereCalculator.K5(AtmosphereType.Isothermy);
            double k7 = CoefK7Calculator.CalculateK7(20, chlorine.K7PrimaryCloud);
            Assert.Equal(1.33, k4, 6);
            Assert.Equal(1.0, k7, 6);

            // Qэ1 = K1·K3·K5·K7·Q0 = 0,18·1·0,23·1·10 = 0,414 т
            double qe1 = AhovRd90Calculator.Qe1(chlorine.K1, chlorine.K3, k5, k7, 10);
            Assert.Equal(0.414, qe1, 6);
            // T = h·d/(K2·K4·K7) = 0,05·1,553/(0,052·1,33) = 1,12276 ч; N = 1 < T, K6 = 1^0,8 = 1
            var bund = new NotBund();
            bund.CalcHeight(10, chlorine.DensityFluid);
            double t = AhovRd90Calculator.T(bund.H, chlorine.DensityFluid, chlorine.K2, k4, 1);
            Assert.Equal(1.12276, t, 5);
            // Qэ2 = (1-K1)·K2·K3·K4·K5·K6·K7·Q0/(h·d) = 0,82·0,052·1,33·0,23·10/0,07765 = 1,67979 т
            double qe2 = AhovRd90Calculator.Qe2(chlorine.K1, chlorine.K2, chlorine.K3, k4, k5, AhovRd90Calculator.K6(1, t), 1, 10, bund.H, chlorine.DensityFluid);
            Assert.Equal(1.67979, qe2, 4);

            // Таблица глубин, 2 м/с: 0,1 т - 0,84; 0,5 т - 1,92; 1 т - 2,84; 3 т - 5,35 км.
            // Г1 = 0,84 + (0,414-0,1)/0,4·1,08 = 1,6878; Г2 = 2,84 + 0,67979/2·2,51 = 3,6931
            double g1 = DepthInfectionZoneCalculator.DepthContaminationZone(2, qe1);
            double g2 = DepthInfectionZoneCalculator.DepthContaminationZone(2, qe2);
            Assert.Equal(1.6878, g1, 3);
            Assert.Equal(3.6931, g2, 3);
            // Г = Г' + 0,5·Г'' = 4,5370 км; перенос за 1 ч при изотермии и 2 м/с - 12 км
            double g = AhovRd90Calculator.GInfectionFull(g1, g2);
            Assert.Equal(4.5370, g, 3);
            Assert.Equal(12, AhovRd90Calculator.GTransferAir(1, SpeedTransferCloudCalculator.SpeedTransferCloud(2, AtmosphereType.Isothermy)), 6);

            // Sв = 8,72·10⁻³·Г²·φ (φ = 90° при 1 < v <= 2) = 16,153; Sф = K8·Г²·N^0,2 = 0,133·Г² = 2,7378 км²
            Assert.Equal(16.153, AhovRd90Calculator.SPossible(g, 2), 2);
            Assert.Equal(2.7378, AhovRd90Calculator.SActual(AtmosphereCalculator.K8(AtmosphereType.Isothermy), g, 1), 3);

            // Несколько емкостей: Qэ = 20·K4·K5·Σ K2·K3·K6·K7·Q/d; одна емкость 10 т хлора:
            // 20·1,33·0,23·0,052·10/1,553 = 2,04853 т
            double qe = AhovRd90Calculator.Qe(k4, k5, new[] { chlorine.K2 }, new[] { chlorine.K3 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 10.0 }, new[] { chlorine.DensityFluid });
            Assert.Equal(2.04853, qe, 4);
        }

        [Fact]
        public void ServiceReadsShippedCatalogueAndModuleRefusesWithoutLicence()
        {
            var service = new AhovRd90Service();

            Assert.Equal(new[] { "Хлор", "Аммиак1", "Аммиак2", "Нитрил акриловой кислоты" }, service.GetChemicalAgentNames());
            Assert.Equal(0.052, service.GetChemicalCharacteristics("Хлор").K2);

            // Неизвестное вещество отклоняется до расчета, известное доходит до проверки лицензии.
            var task = service.CreateTask();
            task.InputData.Storage.ChemicalAgentName = "Фосген";
            Assert.Throws<ArgumentOutOfRangeException>(() => service.ExecuteTask(task));
            Assert.Throws<UnauthorizedAccessException>(() => service.ExecuteTask(service.CreateTask()));
            Assert.Throws<UnauthorizedAccessException>(() => service.ExecuteMultiTask(service.CreateMultiTask()));
        }

        [Fact]
        public void MultiTaskConvertsStorageAmountsToTonnes()
        {
            var service = new AhovRd90Service();
            var task = service.CreateMultiTask();
            // Хлор 30 000 кг -> 30 т; нитрил акриловой кислоты 100 м3 при плотности жидкости 0,806 -> 80,6 т.
            task.InputData.Storages[0].Mass = 30000;
            task.InputData.Storages[0].StorageUnit = "кг";
            task.InputData.Storages[2].Mass = 100;
            task.InputData.Storages[2].StorageUnit = "м3";

            // Пересчет выполняется до расчета, который останавливает проверка лицензии.
            Assert.Throws<UnauthorizedAccessException>(() => service.ExecuteMultiTask(task));
            Assert.Equal(new[] { 30.0, 150.0, 80.6 }, task.InputData.Storages.Select(s => Math.Round(s.Mass, 6)));
            Assert.All(task.InputData.Storages, s => Assert.Equal("т", s.StorageUnit));
        }

        [Fact]
        public void CurtainConditionFactorIsTwoInMorningAndDayOneInEveningAndNight()
        {
            // Kусл: 2 - утренние и дневные часы, 1 - вечерние и ночные. 1 июля у выброса восход около 3:26,
            // заход около 21:22: 4:00 - утро, 10:00 - день, 22:00 - вечер, 1:00 - ночь.
            var kusl = typeof(AhovRd90OperationsCalculator).GetMethod("Kusl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var calculator = new AhovRd90OperationsCalculator();
            Assert.Equal(new[] { 2.0, 2.0, 1.0, 1.0 }, new[] { 4, 10, 22, 1 }.Select(hour =>
                (double)kusl.Invoke(calculator, new object[] { Latitude, Longitude, new DateTime(2021, 7, 1, hour, 0, 0) })));
        }

        [Fact]
        public void PrepareOperationListGivesCurtainAndGasMasks()
        {
            var service = new AhovRd90Service();
            // 1 т хлора (при массе 1 т формула расхода завесы mass·K·mass/τ не зависит от степени массы).
            var task = CreateTask(1);
            // τ = T·60 = 1,12276·60 = 67,366 мин (продолжительность испарения, как ее пишет модуль).
            task.Result = new AhovRd90Result { DurationExposureSource = 1.122759, Quantity2 = 0.168 };
            task.IsResult = true;

            var operations = service.PrepareOperationList(task, TimeSpan.Zero, null);

            // Нейтрализаторов в справочнике нет: операция обезвреживания без подопераций.
            Assert.Equal(new[] { "Операция обезвреживания разлива АХОВ (Хлор)", "Постановка водяных завес", "Обеспечение населения противогазами" },
                operations.Select(o => o.Name));
            // Днем Kусл = 1: время завесы ceil(67,366) = 68 мин; расход round(1·1/67,366, 3) = 0,015 т/мин;
            // вода 68·0,015 = 1,02 т; машин в смене ceil(0,015/0,2) = 1; всего ceil(68/12)·1 = 6, циклов 6.
            var curtain = (Cylevo.CS3.Model.Operations.CyclicOperation)operations[1];
            Assert.Equal(TimeSpan.FromMinutes(68), curtain.Duration);
            Assert.Equal(6, curtain.NumCycles);
            Assert.Equal(6, curtain.ForcesAndEquipment.Single().Amount);
            Assert.Equal(1.02, curtain.Resources.Single().Amount, 6);
            Assert.Equal("Защита отсутствует.", operations[2].Resources.Single().Type.Name);
        }

        [Fact]
        public void WaterCurtainFlowIsProportionalToMass()
        {
            // 10 т хлора, днем Kусл = 1: τ = 67,366 мин, время завесы 68 мин; расход round(10·1/67,366, 3) = 0,148 т/мин;
            // воды 68·0,148 = 10,064 т; машин в смене ceil(0,148/0,2) = 1, всего ceil(68/12)·1 = 6.
            var operation = RequiredForcesAndEquipmentCalculator.CalculateWaterCurtainOperation(CreateTask(10).InputData, null, new AgentProvider());
            Assert.Equal(68, operation.TimeOfCurtain);
            Assert.Equal(0.148, operation.NeutralizerFlowRate, 6);
            Assert.Equal(10.064, operation.NeutralizerQuantity, 6);
            Assert.Equal(1, operation.MachinesQuantityInShift);
            Assert.Equal(6, operation.MachinesTotalQuantity);
        }

        [Fact]
        public void NeutralizationOperationCountsCisterns()
        {
            var provider = new AgentProvider();
            var inputData = CreateTask(10).InputData;
            var vehicle = new VehicleCharacteristics { TravelTime = 60, FillingTime = 30, WorkTime = 10, Volume = 2.5 };

            // τ = 67,366 мин; через 20 мин осталось round(10 - 20·10/67,366, 2) = 7,03 т; нейтрализатора
            // 7,03·2 = 14,06 т; рейсов ceil(14,06/2,5) = 6; цикл 100 мин, за 300 мин 3 цикла, цистерн 6/3 = 2.
            var operation = RequiredForcesAndEquipmentCalculator.CalculateNeutralizationOperation(inputData, null, provider, 20, 300, vehicle).Single();
            Assert.Equal(14.06, operation.NeutralizerVolume, 6);
            Assert.Equal(6, operation.CisternRoutQuantity);
            Assert.Equal(2, operation.CisternQuantity);

            // Времени меньше одного цикла цистерны.
            Assert.Throws<ArgumentException>(() => RequiredForcesAndEquipmentCalculator.CalculateNeutralizationOperation(inputData, null, provider, 20, 90, vehicle));
        }

        [Fact]
        public void CloudArrivalTimeInsideZoneOnly()
        {
            var service = new AhovRd90Service();
            var task = CreateTask(10);

            // Точка в зоне в 3 км от выброса: облако идет 12 км/ч, подход через 15 мин; вне зоны - нет.
            Assert.Equal(TimeSpan.FromMinutes(15), service.GetCloudArrivalTime(new GeoPoint { Longitude = X0 + 3000, Latitude = Y0, CoordinateSystemCode = 3857 }, task));
            Assert.Null(service.GetCloudArrivalTime(new GeoPoint { Longitude = X0 - 3000, Latitude = Y0, CoordinateSystemCode = 3857 }, task));
        }

        [Fact]
        public void AccidentZonePopulationOfRuralSettlement()
        {
            var task = CreateTask(10);
            // Поселок 1001 чел. с центром в 1,2 км от выброса: облако подходит через 0,1 ч (6 мин).
            EvacuationGeoService.Layers.Clear();
            EvacuationGeoService.Add("Населенные пункты (полигон)", Square(X0 + 1200, Y0, 100), "Name", "Поселок", "Population", 1001);

            var settlement = PopulationLossCalculator.CalculateAffectedPeople(new EvacuationGeoService(), task, false, null).Single();

            // Экспозиция 60 - 6 = 54 мин; 10 ч (период 3), сельская местность вне сельхозработ (условие 2):
            // K = 0,18 + (54-30)/30·(0,16-0,18) = 0,164; пострадавших 1001·0,836 = 836,84 (ceil 837).
            // Пороговых trunc(836,84·0,55) = 460; погибших ceil(83,68) = 84, тяжелых ceil(125,53) = 126,
            // легких ceil(167,37) = 168; сумма 378 > 837-460 = 377, легких становится 167.
            var brief = settlement.AffectedPeopleInfo;
            Assert.Equal(1001, settlement.PopulationInAccidentZone);
            Assert.Equal(460, brief.AffectedPeople);
            Assert.Equal(84, brief.Casualties.Killed);
            Assert.Equal(126, brief.Casualties.SeriouslyInjured);
            Assert.Equal(167, brief.Casualties.SlightlyInjured);
            Assert.Equal(task.InputData.AccidentDateTime.AddHours(1), brief.DateTime.Value, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void CasualtiesFromRuralPopulationDensity()
        {
            var task = CreateTask(10);
            task.Result.SActualAll = 2;

            // Городов нет (t = 0): s = Sф·10⁶·плотность = 2·10⁶·0,0004321 = 864,2 (ceil 865 чел.);
            // погибших ceil(0,35·864,2) = 303, тяжелых ceil(0,4·864,2) = 346, остальные 865-649 = 216 - легкие.
            EvacuationGeoService.Layers.Clear();
            var casualties = PopulationLossCalculator.Calculate(new TestPopulationProvider(), new EvacuationGeoService(), task, new PopulationProtectionInfo());

            Assert.Equal(303, casualties.Killed);
            Assert.Equal(346, casualties.SeriouslyInjured);
            Assert.Equal(216, casualties.SlightlyInjured);
        }

        /// <summary>
        /// Хлор, изотермия, ветер 2 м/с на восток (зона в сторону +X), 20 °C, N = 1 ч, 10:00 1 июля.
        /// Результат: зона - квадрат 10 км к востоку от выброса в системе 3857.
        /// </summary>
        private static AhovRd90Task CreateTask(double mass)
        {
            return new AhovRd90Task
            {
                InputData = new AhovRd90InputData
                {
                    Storage = new Cylevo.CS3.Model.AhovRd90.Storage { ChemicalAgentName = "Хлор", Mass = mass, StorageUnit = "т", Bund = new NotBund() },
                    AtmosphereType = AtmosphereType.Isothermy,
                    Temperature = 20,
                    WindSpeed = 2,
                    WindDirection = 270,
                    TimeAfterAccident = 1,
                    Longitude = Longitude,
                    Latitude = Latitude,
                    InputCoordSystemCode = 4326,
                    OutputCoordSystemCode = 3857,
                    AccidentDateTime = new DateTime(2021, 7, 1, 10, 0, 0)
                },
                Result = new AhovRd90Result
                {
                    DepthContaminationZoneAll = 4.537,
                    ZoneAllWkt = Square(X0 + 5000, Y0, 5000).ToWkt(),
                    CoordSystemCode = 3857
                },
                IsResult = true
            };
        }

        private static Primitive Square(double x, double y, double half)
        {
            return Primitive.FromWkt(FormattableString.Invariant($"POLYGON(({x - half} {y - half},{x + half} {y - half},{x + half} {y + half},{x - half} {y + half},{x - half} {y - half}))"));
        }

        /// <summary>
        /// Справочник с хлором, для которого задан нейтрализатор (в поставляемом справочнике их нет).
        /// </summary>
        private class AgentProvider : XmlProvider<ChemicalAgent>
        {
            protected override void Fill()
            {
                var chlorine = ChemicalAgent.StandartChemicalAgent().Single(a => a.Name == "Хлор");
                List.Add(new ChemicalAgent
                {
                    Name = chlorine.Name, DensityFluid = chlorine.DensityFluid, K1 = chlorine.K1, K2 = chlorine.K2, K3 = chlorine.K3,
                    K7PrimaryCloud = chlorine.K7PrimaryCloud, K7SecondaryCloud = chlorine.K7SecondaryCloud, StorageTemperature = double.NaN,
                    Neutralizers = new List<Neutralizer> { new Neutralizer { Name = "Известковое молоко", AspectRatio = 2 } }
                });
            }
        }

        private class TestPopulationProvider : IPopulationProvider
        {
            public double GetAverageDensityBySpatialFilter(string layerName, string wkt, int coordSystemCode, string filter = null)
            {
                return layerName == "Населенные пункты (полигон)" ? 0.0004321 : double.NaN;
            }

            public int GetPopulationBySpatialFilter(string sourceName, string wkt, int coordSystemCode, string filter = null) => throw new NotSupportedException();

            public KeyValuePair<string, int>[] GetPopulationForObjectsBySpatialFilter(string sourceName, string wkt, int coordSystemCode, string filter = null) => throw new NotSupportedException();
        }
    }
}
