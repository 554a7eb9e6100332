using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Explosion;
using Cylevo.CS3.Engine.Explosion.Bleve;
using Cylevo.CS3.Engine.Explosion.SolidExplosive;
using Cylevo.CS3.Model.Explosion;
using Cylevo.CS3.Model.Explosion.Bleve;
using Cylevo.CS3.Model.Explosion.SolidExplosive;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.CS3.Service.Wcf.Explosion.Bleve;
using Cylevo.CS3.Service.Wcf.Explosion.SolidExplosive;
using Cylevo.InterMap;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Контекст расчёта волны модуля взрыва ТВВ (члены читаются через dynamic, поэтому класс открытый).
    /// </summary>
    public class SolidExplosiveContext
    {
        public double qeff { get; set; }
    }

    /// <summary>
    /// Контекст расчёта волны модуля BLEVE.
    /// </summary>
    public class BleveContext
    {
        public BleveTask Task { get; set; }
        public double mпр { get; set; }
    }

    [Collection(Providers.CommonSettingsCollection.Name)]
    public class ExplosionTests
    {
        private const string TaskSettings =
            "<accidentZonePopulationTask objectsInZoneLayerName=\"\"/>" +
            "<explosionTask settlementLayerName=\"НП\" buildingsLayerName=\"Дома\" shiftsPerDay=\"2\"/>";

        // Посёлок вокруг эпицентра (1000, 1000): дом A 10x10 м в центре, дом B в 45-50 м к востоку,
        // точечный дом C в 40 м к северу.
        private static void LoadSettlement()
        {
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["НП"] = new[] { Object("POLYGON((0 0, 2000 0, 2000 2000, 0 2000, 0 0))", "Name", "Посёлок", "Population", 500) },
                    ["Дома"] = new[]
                    {
                        Object("POLYGON((995 995, 1005 995, 1005 1005, 995 1005, 995 995))", "Population", 100, "Address", "A"),
                        Object("POLYGON((1045 998, 1050 998, 1050 1002, 1045 1002, 1045 998))", "Population", 100, "Address", "B"),
                        Object("POINT(1000 1040)", "Population", 40, "Address", "C")
                    }
                },
                TaskSettings);
        }

        // Настройки района, которые поставляются с программой.
        private static void LoadShippedSettings()
        {
            Assert.True(CommonSettings.FromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")));
        }

        private static T InputData<T>() where T : ExplosionInputData, new()
        {
            return new T
            {
                Latitude = 1000,
                Longitude = 1000,
                InputCoordSystemCode = 3857,
                OutputCoordSystemCode = 3857,
                CalculationRadiusStep = 0.1,
                ExplosionDateTime = new DateTime(2024, 6, 21, 12, 0, 0)
            };
        }

        // Собственная функция волны модуля (закрытая, за проверкой лицензии стоит только её вызов).
        private static Func<double, object, WaveValue> ModuleWave(Type module)
        {
            var method = module.GetMethod("calculateWaveValue", BindingFlags.NonPublic | BindingFlags.Static);
            return (Func<double, object, WaveValue>)Delegate.CreateDelegate(typeof(Func<double, object, WaveValue>), method);
        }

        [Fact]
        public void SolidExplosiveOverpressureAtDistance()
        {
            // 100 кг тротила: Qэф = 100, R_ = 50 / 100^(1/3) = 10.7722;
            // ΔP = 100 (0.91 + (3.5 + 10.6 / R_) / R_) / R_ = 12.3119 кПа, I = 350 * 100^(1/3) / R_ = 150.810.
            double qef = SolidExplosiveCalculator.Qef(0, 1, 100);
            double r = SolidExplosiveCalculator.R_(50, qef);
            Assert.Equal(10.77217, r, 4);
            Assert.Equal(12.3119, SolidExplosiveCalculator.dPf(r), 3);
            Assert.Equal(150.810, SolidExplosiveCalculator.t_plus(r, qef), 2);
            // Доля ε не участвует во взрыве: (1 - 0.1) * 1.3 * 100 = 117.
            Assert.Equal(117, SolidExplosiveCalculator.Qef(0.1, 1.3, 100), 9);
            // От R_ = 17.8 - вторая формула: 420 * 20^-1.45 = 420 / 77.00 = 5.4545 кПа.
            Assert.Equal(5.4545, SolidExplosiveCalculator.dPf(20), 0.001);
            Assert.False(SolidExplosiveCalculator.CheckR_(1.1));
            Assert.Throws<Exception>(() => SolidExplosiveCalculator.dPf(1.1));
        }

        [Fact]
        public void SolidExplosiveZonesCasualtiesAndRubble()
        {
            LoadSettlement();
            // 100 кг тротила (Qэф = 100); расчёт начинается с R_ = 1.2, т. е. с 1.2 * 100^(1/3) = 5.57 м.
            var result = ExplosionCalculator.CreateResult(ModuleWave(typeof(SolidExplosiveModule)), new SolidExplosiveContext { qeff = 100 },
                InputData<SolidExplosiveInputData>(), new InterMapGeoService(), 1.2 * Math.Pow(100, 1 / 3.0));

            // Радиусы - корни ΔP(R) = порог (кПа) по dPf: 14 -> 45.62 м; шкала зданий 50, 30, 20, 10 ->
            // 20.69, 27.74, 35.79, 58.29 м.
            Assert.Equal(45.62, result.ExplosionZones.Single(z => z.Overpressure == 14000).Radius, 0.1);
            Assert.Equal(new[] { 20.69, 27.74, 35.79, 58.29 }, result.BuildingDamageZones.Select(z => z.Radius), new ToleranceComparer(0.1));
            // Барабанные перепонки, 50%: Pr = -12.6 + 1.524 ln ΔP = 5, ΔP = 103.8 кПа -> 14.24 м.
            Assert.Equal(14.24, result.HumanDamageProbabilityZones[4].Radius, 0.1);

            // Дом A в зоне полного разрушения: 60/37/3 % из 100; B и точечный C - в зоне слабых: 5 % из 100 и 40.
            var settlement = result.AccidentZonePopulations.Single();
            Assert.Equal(240, settlement.PopulationInAccidentZone);
            var casualties = settlement.AffectedPeopleInfo.Casualties;
            Assert.Equal(60, casualties.Killed);
            Assert.Equal(37, casualties.SeriouslyInjured);
            Assert.Equal(3 + 5 + 2, casualties.SlightlyInjured);

            // Завалы: в зоне сильных разрушений только дом A (10x10 м, 2 этажа по 3 м):
            // V = 40 % * 10 * 10 * 6 = 240 м³, высота 40 * 6 / (100 + 0.5 * 6) = 2.3301 м, площадь (14 / 1000)².
            var rubbles = result.RubblesData;
            Assert.Equal(240, rubbles.TotalRubbleVolume, 1);
            Assert.Equal(2.3301, rubbles.AverageRubbleHeight, 3);
            Assert.Equal(0.000196, rubbles.TotalRubbleArea, 6);
            Assert.Equal(1, rubbles.LitteredProtectiveStructures);
        }

        [Fact]
        public void RubbleHeightWithoutProtectiveStructures()
        {
            // Тот же взрыв, у дома A нет защитных сооружений: объём завалов считается, заваленных сооружений нет.
            LoadSettings(new Dictionary<string, MapObject[]>
                {
                    ["НП"] = new[] { Object("POLYGON((0 0, 2000 0, 2000 2000, 0 2000, 0 0))", "Name", "Посёлок", "Population", 500) },
                    ["Дома"] = new[] { Object("POLYGON((995 995, 1005 995, 1005 1005, 995 1005, 995 995))", "Population", 100, "NumberOfProtectiveStructures", 0) }
                },
                TaskSettings);
            var rubbles = ExplosionCalculator.CreateResult(ModuleWave(typeof(SolidExplosiveModule)), new SolidExplosiveContext { qeff = 100 },
                InputData<SolidExplosiveInputData>(), new InterMapGeoService(), 1.2 * Math.Pow(100, 1 / 3.0)).RubblesData;

            Assert.Equal(240, rubbles.TotalRubbleVolume, 1);
            Assert.Equal(0, rubbles.LitteredProtectiveStructures);
            Assert.Equal(0, rubbles.AverageRubbleHeight);
        }

        [Fact]
        public void BleveOverpressureZones()
        {
            LoadSettlement();
            // mпр = 10 кг, P0 = 101325 Па: ΔP = P0 (0.8 m^0.33 / r + 3 m^0.66 / r² + 5 m / r³);
            // 14 кПа -> 18.71 м, 2 кПа -> 94.30 м.
            var task = new BleveTask { InputData = InputData<BleveInputData>() };
            task.InputData.AtmosphericPressure = 101325;
            var result = ExplosionCalculator.CreateResult(ModuleWave(typeof(BleveModule)), new BleveContext { Task = task, mпр = 10 },
                task.InputData, new InterMapGeoService());

            Assert.Equal(18.71, result.ExplosionZones.Single(z => z.Overpressure == 14000).Radius, 0.1);
            Assert.Equal(94.30, result.ExplosionZones.Single(z => z.Overpressure == 2000).Radius, 0.1);
        }

        [Fact]
        public void TypeDamageBelowTheFirstThresholdIsNone()
        {
            // Ниже 0.01 таблица разрушений не называет, а отрицательное давление - ошибка.
            var calculator = new TypeDamageCalculatorRB_G_05_039_96();
            Assert.Null(calculator.CalculateTypeDamageConstruction(0.005));
            Assert.Equal("Разрушение опор", calculator.CalculateTypeDamageConstruction(0.35));
            Assert.Throws<Exception>(() => calculator.CalculateTypeDamageConstruction(-0.005));
        }

        [Fact]
        public void RequiredForcesForRubble()
        {
            LoadShippedSettings();
            // 80° с. ш. 21 июня - полярный день, 10 °C: оба коэффициента условий равны 1.
            var input = new ForcesAndEquipmentInputData
            {
                ExplosionTaskInputData = new SolidExplosiveInputData { Latitude = 80, Longitude = 20, InputCoordSystemCode = 4326, ExplosionDateTime = new DateTime(2024, 6, 21, 8, 0, 0) },
                RubblesData = new Rubbles { TotalRubbleVolume = 1000, AverageStructureCoefficient = 0.75, ForcesRatioCoeff = 3, LitteredProtectiveStructures = 2, AverageRubbleHeight = 1.5, TotalRubbleArea = 0.01 },
                InjuredPopulation = 250,
                Duration = 24,
                AirTemperature = 10
            };

            var forces = new SolidExplosiveService().GetRequiredForces(input);

            // Механизированная группа: ceil(0.15 * 1000 * 1.8 / 24 * 0.75) = 9; на смену 9 / (11.5 * 2) = 0.3913:
            // звенья ручной разборки ceil(2 * 3 * 0.3913) = 3, спасатели ceil(2.348 * 7) = 17, разведчики 1, пожарные 1.
            Assert.Equal(new double[] { 9, 3, 17 }, forces.Deblocking.ForcesAndEquipment.Select(f => f.Amount).ToArray());
            // Вскрытие: ceil(2 * 0.8 / 48) = 1. ПМП на 250 пострадавших: 2.5 отряда -> 3, врачей 20, медсестёр 95, всего 365.
            Assert.Equal(1, forces.Opening.ForcesAndEquipment[0].Amount);
            Assert.Equal(new double[] { 3, 20, 95, 365 }, forces.MedicalAid.ForcesAndEquipment.Select(f => f.Amount).ToArray());
            // Охрана: 9 + 17 + 1 + 365 + 1 + 1 + 1 = 395 человек -> ceil(3.95 * 7) = 28 охранников, 4 звена.
            Assert.Equal(395, forces.Protection.Amount);
            Assert.Equal(new double[] { 28, 4 }, forces.Protection.ForcesAndEquipment.Select(f => f.Amount).ToArray());

            input.Duration = 0;
            Assert.Throws<ArgumentException>(() => new SolidExplosiveService().GetRequiredForces(input));
        }

        [Fact]
        public void ServicesFillSettingsThenModulesRefuseWithoutLicence()
        {
            LoadShippedSettings();

            // Доля ε не задана - из настроек задачи (по умолчанию 0.1).
            var blast = new SolidExplosiveTask { InputData = InputData<SolidExplosiveInputData>() };
            blast.InputData.ChemicalAgentName = "Тротил";
            blast.InputData.Mass = 100;
            blast.InputData.Epsilon = double.NaN;
            Assert.Throws<UnauthorizedAccessException>(() => new SolidExplosiveService().ExecuteTask(blast));
            Assert.Equal(0.1, blast.InputData.Epsilon);

            // Справочник веществ BLEVE (BleveAgents.xml); давление клапана не задано - из настроек модуля "Взрыв".
            // Тип справочника - как в applicationSettings программы (Mono во вложенном домене тестов
            // читает их не из файла настроек тестов, а по умолчанию).
            var settings = (ApplicationSettingsBase)typeof(BleveService).Assembly
                .GetType("Cylevo.CS3.Service.Wcf.Explosion.Bleve.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["ChemicalAgentProviderType"] = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Explosion.Bleve.ChemicalAgent, " +
                                                    "Cylevo.CS3.Model.Explosion.Bleve]], Cylevo.CS3.Model.Common";
            var bleveService = new BleveService();
            Assert.Equal(new[] { "Пропан", "Бутан", "Аммиак" }, bleveService.GetChemicalAgentNames());
            Assert.Equal(-42.1, bleveService.GetChemicalCharacteristics("пропан").BoilingTemperature);
            var bleve = bleveService.CreateTask();
            bleve.InputData.SafetyValvePresure = double.NaN;
            Assert.Throws<UnauthorizedAccessException>(() => bleveService.ExecuteTask(bleve));
            Assert.True(bleve.InputData.IsSafetyValve);
            Assert.Equal(1600000, bleve.InputData.SafetyValvePresure);

            Assert.Throws<UnauthorizedAccessException>(() => SolidExplosiveModule.Calculate(blast, null, null));
            Assert.Throws<UnauthorizedAccessException>(() => BleveModule.Calculate(bleve, null, null));
        }

        private class ToleranceComparer : IEqualityComparer<double>
        {
            private readonly double _tolerance;

            public ToleranceComparer(double tolerance)
            {
                _tolerance = tolerance;
            }

            public bool Equals(double x, double y) => Math.Abs(x - y) <= _tolerance;

            public int GetHashCode(double obj) => 0;
        }
    }
}
