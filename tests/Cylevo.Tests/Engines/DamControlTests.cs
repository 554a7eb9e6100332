/*
 * Checks the dam cascade model against values worked out by hand from the settings tables. It
 * covers one simulation step with fixed valve positions, the momentary state estimated from two
 * level readings, the flood-season valve plan, and the allowed excess over fpu. Each test first
 * loads the same two-dam cascade into the global settings. The cascade, the simulation and the
 * module tasks are all built from those settings afterwards, so the load must come first. Expected
 * numbers come from linear interpolation in the volume and spillway tables described on
 * LoadCascadeSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Flood.DamControl;
using Cylevo.CS3.Engine.Flood.DamControl.ValveControllers;
using Cylevo.CS3.Model.Flood.DamControl;
using Cylevo.InterMap;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Joins the collection that shares the global settings; xUnit runs the tests of one collection
    /// one after another, so settings loaded by another test cannot interleave with this one.
    /// </summary>
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class DamControlTests
    {
        /// <summary>
        /// Каскад в настройках: Верхнее (В, id 1) сбрасывает в Нижнее (Н, id 2); у обоих таблицы TagilTables: объём
        /// H 100/101/102/103/104 м - 0/1/3/6/10 млн м3, водосброс H 100/102/104 м - 0/50/100 м3/с при открытии 0,5
        /// и 0/100/200 м3/с при открытии 1.
        /// </summary>
        private static void LoadCascadeSettings()
        {
            // Both dams share umo 100.5 m, npu 102 m and fpu 103.5 m and one volume table; umo
            // gives the minimum volume checked below and fpu the ceiling checked in the last test.
            const string dam = "umo=\"100.5\" npu=\"102\" fpu=\"103.5\" volumeTableFileName=\"Водохранилище-Объём.txt\"";
            // Each dam gets one spillway valve with id 1; the valve records below address it by
            // dam id plus this valve id.
            const string valve = "<valve id=\"1\" spillwayType=\"Spillway\" valveTableFileName=\"Водохранилище-Водосброс.txt\"/>";
            // No map layers are needed, so the map-object dictionary is empty.
            LoadSettings(new Dictionary<string, MapObject[]>(),
                "<damControlTask lowWaterInflow=\"100\" highWaterInflow=\"300\"><dams>" +
                $"<dam id=\"1\" name=\"Верхнее\" shortName=\"В\" next=\"Н\" {dam}>{valve}</dam>" +
                $"<dam id=\"2\" name=\"Нижнее\" shortName=\"Н\" {dam}>{valve}</dam>" +
                "</dams></damControlTask>");
        }

        [Fact]
        public void CascadeStepFollowsValveSettingsAndTables()
        {
            // Must run before FromConfiguration, which reads the cascade from the settings this
            // call loads.
            LoadCascadeSettings();
            DamCascade cascade = DamCascade.FromConfiguration(CommonSettings.Instance.TaskSettings.DamControlTask);

            // The assertions below treat index 0 as the upper dam and index 1 as the lower one.
            var dams = cascade.HydroObjects.Cast<Dam>().ToArray();
            Assert.Equal(5e5, dams[0].MinVolume, 3);     // 100,5 м: 0 + (1 - 0)·0,5 = 0,5 млн м3
            Assert.Equal(200, dams[0].MaxOutflow);        // правый нижний угол таблицы водосброса
            // next="Н" names the lower dam by its short name, and it is resolved to that dam
            // object.
            Assert.Same(dams[1], dams[0].Next);

            // States are created per dam and filled in place below; they become the simulation's
            // starting point.
            var initialStates = dams.Select(d => d.CreateState()).ToArray();
            var start = new DateTime(2024, 4, 20, 6, 0, 0);
            // Zip pairs the upper dam with 102.5 m and the lower with 101.5 m; each volume is
            // taken from the table, so level and volume agree.
            foreach (var (state, level) in initialStates.Cast<DamState>().Zip(new[] { 102.5, 101.5 }, (s, l) => (s, l)))
            {
                state.Level = level;
                state.Volume = cascade.GetVolumeTable(state.Object).VolumeByLevel(level); // 4,5 и 2 млн м3
            }
            // Приток 100 м3/с делится 1 : 0,5.
            var simulation = new DamCascadeSimulation
            {
                DamCascade = cascade,
                InitialStates = initialStates,
                Inflow = new DiscreteInfow { LowWaterInflow = 100, Distribution = new[] { 1, 0.5 } }
            };
            // Reset puts the clock at start; the states are read only after it, and the valve
            // controllers are bound to those states, which DoStep advances and the asserts read.
            simulation.Reset(start);
            var states = simulation.States.Cast<DamState>().ToArray();
            // Затвор Верхнего открыт на 0,75, Нижнего закрыт (записи положений затворов).
            FixedPositionValveController.FromValveRecords(new[] { new ValveRecord { DamId = "1", ValveId = "1", Position = 0.75 } }, states[0])
                .ControlDamValves(TimeSpan.FromHours(1));
            // Position 0 keeps the lower spillway shut, so all of its inflow is stored.
            FixedPositionValveController.FromValveRecords(new[] { new ValveRecord { DamId = "2", ValveId = "1", Position = 0 } }, states[1])
                .ControlDamValves(TimeSpan.FromHours(1));

            // One step of one hour, matching the hour given to the controllers and the 3600 s used
            // in the volume arithmetic.
            simulation.DoStep();

            // Верхнее, 102,5 м, открытие 0,75: по открытию 75 (102 м) и 150 (104 м), по уровню 75 + 0,25·75 = 93,75 м3/с;
            // объём 4,5e6 + (100 - 93,75)·3600 = 4 522 500 м3, уровень 102 + 1 522 500/3e6 = 102,5075 м.
            Assert.Equal(93.75, states[0].Outflow, 9);
            Assert.Equal(4522500, states[0].Volume, 3);
            Assert.Equal(102.5075, states[0].Level, 9);
            // Нижнее: 50 + 93,75 = 143,75 м3/с, сброса нет; объём 2e6 + 143,75·3600 = 2 517 500 м3, уровень 101,75875 м.
            Assert.Equal(143.75, states[1].Inflow, 9);
            Assert.Equal(0, states[1].Outflow);
            // 2 517 500 m3 lies between 1e6 m3 at 101 m and 3e6 m3 at 102 m: 101 + 1 517 500 / 2e6
            // = 101.75875 m.
            Assert.Equal(101.75875, states[1].Level, 9);
            // The clock has advanced by exactly one step.
            Assert.Equal(start.AddHours(1), simulation.CurrentTime);
        }
        [Fact]
        public void ModuleEstimatesMomentaryStateAndPlansValves()
        {
            LoadCascadeSettings();
            var t0 = new DateTime(2024, 4, 20, 6, 0, 0);
            // Two readings two hours apart per dam give the level trend from which inflow is
            // derived; the valve records at t0 give the positions used for the outflow.
            var input = new DamControlInputData
            {
                ExpectedFreshetVolume = 5e6,
                DamLevelMeasurements = new[]
                {
                    new DamLevelMeasurement { DamId = "1", DateTime = t0, Level = 102.0 },
                    new DamLevelMeasurement { DamId = "1", DateTime = t0.AddHours(2), Level = 102.01 },
                    new DamLevelMeasurement { DamId = "2", DateTime = t0, Level = 101.0 },
                    new DamLevelMeasurement { DamId = "2", DateTime = t0.AddHours(2), Level = 101.1 }
                },
                ValveRecords = new[]
                {
                    new ValveRecord { DamId = "1", ValveId = "1", DateTime = t0, Position = 0.5 },
                    new ValveRecord { DamId = "2", ValveId = "1", DateTime = t0, Position = 0 }
                },
                PreFloodingDamLevels = new DamLevelMeasurement[0]
            };

            // Верхнее: за 2 ч уровень 102 -> 102,01 м, объём 3e6 -> 3,03e6 м3 (+4,1667 м3/с); сброс при открытии 0,5 -
            // 50 м3/с на 102 м и 50 + 0,005·50 = 50,25 м3/с на 102,01 м; приток = сброс 50 + 4,1667 = 54,1667 м3/с.
            var state = DamControlModule.Execute(new MomentaryDamStateTask { InputData = input }).Result.DamStates[0];
            Assert.Equal(102.01, state.Level);
            Assert.Equal(3.03e6, state.Volume, 3);
            Assert.Equal(50.25, state.Outflow, 9);
            Assert.Equal(54.1667, state.Inflow, 3);

            // План на паводок: положения паводковых водосбросов обоих водохранилищ на текущий час и
            // моделирование на 14 суток с шагом 1 ч.
            var control = DamControlModule.Execute(new DamControlTask { InputData = input });
            Assert.True(control.IsResult);
            // One position per dam, in dam id order.
            Assert.Equal(new[] { "1", "2" }, control.Result.ValvePositionsToSet.Select(record => record.DamId));
            Assert.All(control.Result.ValvePositionsToSet, record => Assert.InRange(record.Position, 0, 1));
            // 14 days of hourly steps: 14 · 24 = 336 entries.
            Assert.Equal(14 * 24, control.Result.TimeSeries.Count);
        }

        [Fact]
        public void MomentaryStateAllowsConfiguredExcessOverFpu()
        {
            LoadCascadeSettings();
            var t0 = new DateTime(2024, 4, 20, 6, 0, 0);
            // Builds otherwise identical input with the upper dam held at the given level, so only
            // that level differs between the two calls.
            Func<double, DamControlInputData> input = level => new DamControlInputData
            {
                DamLevelMeasurements = new[]
                {
                    new DamLevelMeasurement { DamId = "1", DateTime = t0, Level = level },
                    new DamLevelMeasurement { DamId = "1", DateTime = t0.AddHours(2), Level = level },
                    new DamLevelMeasurement { DamId = "2", DateTime = t0, Level = 101.0 },
                    new DamLevelMeasurement { DamId = "2", DateTime = t0.AddHours(2), Level = 101.0 }
                },
                ValveRecords = new[]
                {
                    new ValveRecord { DamId = "1", ValveId = "1", DateTime = t0, Position = 0.5 },
                    new ValveRecord { DamId = "2", ValveId = "1", DateTime = t0, Position = 0 }
                },
                PreFloodingDamLevels = new DamLevelMeasurement[0]
            };

            // ФПУ 103,5 м, допустимое превышение по умолчанию 0,1 м: 103,55 м - только предупреждение, 103,7 м - отказ.
            var task = DamControlModule.Execute(new MomentaryDamStateTask { InputData = input(103.55) });
            // 103.55 m is 0.05 m over fpu, within the default 0.1 m, so a result is still produced
            // and the level is reported as measured.
            Assert.True(task.IsResult);
            Assert.Equal(103.55, task.Result.DamStates[0].Level);
            // 103.7 m is 0.2 m over fpu, so Execute itself throws LevelOutOfRangeException instead
            // of returning a task.
            Assert.Throws<LevelOutOfRangeException>(() => DamControlModule.Execute(new MomentaryDamStateTask { InputData = input(103.7) }));
        }
    }
}
