/*
 * Runs two kinds of dam-cascade task against a cascade built from the shared task settings: a full
 * flood-control run and a momentary dam-state calculation. Both first check the measured reservoir
 * levels, which may trace warnings or throw. The control run then estimates past inflows from
 * levels and valve records and predicts future inflow from that estimate. It optimises a per-dam
 * fill strategy and turns it into valve controllers that drive a stepped cascade simulation. The
 * valve positions for the current moment and the simulated inflow, outflow, level, volume and
 * valve-position series are written back into the task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Flood.DamControl.ValveControllers;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Stateless apart from SimulationDuration, so every call rebuilds the cascade from
    /// CommonSettings and shares no data with earlier calls.
    /// </summary>
    public static class DamControlModule
    {
        /// <summary>
        /// Length of the forecast simulation in _Simulate, measured from the current time; being
        /// static and settable, a change affects all later runs.
        /// </summary>
        public static TimeSpan SimulationDuration { get; set; } = TimeSpan.FromDays(14);

        /// <summary>
        /// Fills task.Result with the valve positions to set now and the simulated series, then
        /// marks IsResult; the same task instance is returned.
        /// </summary>
        public static DamControlTask Execute(DamControlTask task)
        {
            DamCascade damCascade = DamCascade.FromConfiguration(CommonSettings.Instance.TaskSettings.DamControlTask);

            HydroObject[] hydroObjects = damCascade.HydroObjects;

            // Throws LevelOutOfRangeException before any estimation if a measured level is more
            // than MaxFPUExcess above its dam's MaxLevel.
            _CheckLevels(damCascade, task.InputData.DamLevelMeasurements, 1, CommonSettings.Instance.TaskSettings.DamControlTask.MaxFPUExcess);

            DamCascadeInflowEstimator damCascadeInflowEstimator = new DamCascadeInflowEstimator
                                                                      {
                                                                          DamCascade = damCascade
                                                                      };
            // Calculate must run before the predictor is built, because _CreateInflowPredictor
            // reads the estimator's InflowMatrix.
            damCascadeInflowEstimator.Calculate(task.InputData.DamLevelMeasurements, task.InputData.ValveRecords);
            DateTime estimatorTime = damCascadeInflowEstimator.StartTime;

            // An explicit time in the input wins; otherwise the newest measurement time is used,
            // and an empty measurement array then makes _GetMaxTime throw.
            DateTime currentTime = task.InputData.DateTime ?? _GetMaxTime(task.InputData.DamLevelMeasurements);

            DateTime endTime;
            // ExpectedFreshetVolume is nullable and read through Value, so a missing volume throws
            // InvalidOperationException here; endTime comes back from the prediction builder and
            // fixes the freshet horizon.
            IInflow inflowPredictor = _CreateInflowPredictor(task.InputData.ExpectedFreshetVolume.Value,
                                                             hydroObjects,
                                                             damCascadeInflowEstimator,
                                                             damCascade.LowWaterInflow,
                                                             damCascade.HighWaterInflow,
                                                             currentTime,
                                                             out endTime);

            // The same initialStates array is handed to both the optimizer and the simulation
            // below.
            HydroObjectState[] initialStates = _GetHydroObjectInitialStates(damCascade, task.InputData.DamLevelMeasurements, currentTime);

            // The optimizer may look ahead only as far as the predicted freshet, endTime minus
            // currentTime.
            DamCascadeFillOptimizer.DamControlStrategy[] damControlStrategies =
                _CalculateFreshetDamControlStrategies(damCascade, initialStates, inflowPredictor, currentTime, endTime - currentTime);

            DamCascadeSimulation cascadeSimulation = new DamCascadeSimulation
                                                         {
                                                             DamCascade = damCascade,
                                                             InitialStates = initialStates,
                                                             Inflow = inflowPredictor
                                                         };
            // Reset runs before the controllers are built, so they capture the state objects the
            // simulation holds after the reset.
            cascadeSimulation.Reset(currentTime);

            // The returned array is indexed like damCascade.HydroObjects; slots for objects
            // without a controller stay null.
            IValveController[] valveControllers = _ValveControllersFromDamControlStrategies(damCascade, cascadeSimulation, damControlStrategies);

            // Runs before _Simulate and acts on the same simulation states, so the positions
            // reported are those for the first control hour from the current time.
            List<ValveRecord> valvePositionsToSet = _GetValvePositionsToSet(valveControllers, currentTime);

            _Simulate(cascadeSimulation, valveControllers, currentTime, out TimeSeries simulationTimeSeries, out List<NumericSeries> simulationSeries);

            DamControlResult damControlResult = new DamControlResult
                                                    {
                                                        ValvePositionsToSet = valvePositionsToSet.ToArray(),
                                                        TimeSeries = simulationTimeSeries,
                                                        Series = simulationSeries.ToArray()
                                                    };

            task.Result = damControlResult;

            task.IsResult = true;

            return task;
        }

        /// <summary>
        /// Checks the levels, then delegates the whole result to MomentaryDamStateCalculator; no
        /// inflow estimate or simulation is involved.
        /// </summary>
        public static MomentaryDamStateTask Execute(MomentaryDamStateTask task)
        {
            MomentaryDamStateCalculator momentaryDamStateCalculator = new MomentaryDamStateCalculator();

            DamCascade damCascade = DamCascade.FromConfiguration(CommonSettings.Instance.TaskSettings.DamControlTask);

            // For the momentary state only the configured excess is passed here, as the high
            // threshold, and 0 as the low threshold.
            _CheckLevels(damCascade, task.InputData.DamLevelMeasurements, 0, CommonSettings.Instance.TaskSettings.DamControlTask.MaxFPUExcess);

            task.Result = momentaryDamStateCalculator.CalculateMomentaryDamState(damCascade, task.InputData);

            task.IsResult = true;

            return task;
        }

        /// <summary>
        /// Validates each measurement against its dam's MinLevel and MaxLevel; only the high side
        /// can throw, and of each kind only the first warning is traced while the rest are merely
        /// counted.
        /// </summary>
        private static void _CheckLevels(DamCascade damCascade, DamLevelMeasurement[] damLevelMeasurements, double lowLevelWarningThreshold = 0, double highLevelWarningThreshold = 0)
        {
            // ToDictionary throws if two dams share an Id, and the lookup below throws
            // KeyNotFoundException for a measurement whose DamId is not a dam of the cascade.
            Dictionary<string, Dam> hydroObjectsByStringId = damCascade.HydroObjects.OfType<Dam>().ToDictionary(dam => dam.Id);
            int outOufRangeLevelWarningCount = 0;
            int highLevelWarningCount = 0;
            foreach (DamLevelMeasurement damLevelMeasurement in damLevelMeasurements)
            {
                Dam dam = hydroObjectsByStringId[damLevelMeasurement.DamId];
                if (damLevelMeasurement.Level < dam.MinLevel)
                {
                    string warning;
                    // Adds a hint about a local height system when shifting the dam's range by the
                    // correction would contain the level, e.g. MinLevel 90, MaxLevel 100,
                    // correction 2: level 89 lies within 88..98 and gets the hint.
                    if (dam.HeightSystemCorrection != 0
                        && damLevelMeasurement.Level >= dam.MinLevel - dam.HeightSystemCorrection
                        && damLevelMeasurement.Level <= dam.MaxLevel - dam.HeightSystemCorrection)
                    {
                        warning =
                            $"Переданный уровень воды {damLevelMeasurement.Level}м водохранилища '{dam.Name}' ниже УМО ({dam.MinLevel}м); Возможно, переданный уровень задан в локальной системе высот, отличающейса от Балтийской системы на {dam.HeightSystemCorrection}м";
                    }
                    else
                    {
                        warning =
                            $"Переданный уровень воды {damLevelMeasurement.Level}м водохранилища '{dam.Name}' ниже УМО ({dam.MinLevel}м)";
                    }

                    // Only the first low-level warning reaches the trace, so a batch of low
                    // readings yields one message.
                    if (outOufRangeLevelWarningCount == 0)
                        Trace.TraceWarning(warning);
                    outOufRangeLevelWarningCount++;
                }
                else if (damLevelMeasurement.Level > dam.MaxLevel)
                {
                    string warning;
                    // With level already above MaxLevel, this range test can only pass when
                    // HeightSystemCorrection is negative, shifting the range upward.
                    if (dam.HeightSystemCorrection != 0
                        && damLevelMeasurement.Level >= dam.MinLevel - dam.HeightSystemCorrection
                        && damLevelMeasurement.Level <= dam.MaxLevel - dam.HeightSystemCorrection)
                    {
                        warning =
                            $"Переданный уровень воды {damLevelMeasurement.Level}м водохранилища '{dam.Name}' выше ФПУ ({dam.MaxLevel}м); Возможно, переданный уровень задан в локальной системе высот, отличающейса от Балтийской системы на {dam.HeightSystemCorrection}м";
                    }
                    else
                    {
                        warning =
                            $"Переданный уровень воды {damLevelMeasurement.Level}м водохранилища '{dam.Name}' выше ФПУ ({dam.MaxLevel}м)";
                    }

                    // Levels up to MaxLevel plus the threshold only warn; e.g. MaxLevel 100 and
                    // threshold 0.5: 100.3 warns, 100.6 throws with the same message text.
                    if (damLevelMeasurement.Level > dam.MaxLevel + highLevelWarningThreshold)
                    {
                        throw new LevelOutOfRangeException(warning);
                    }

                    if (highLevelWarningCount == 0)
                        Trace.TraceWarning(warning);
                    highLevelWarningCount++;
                }
            }
        }

        /// <summary>
        /// Thin wrapper that feeds the estimator's inflow matrix and the cascade's low- and
        /// high-water inflows to InflowPredictionBuilder; the builder decides endTime.
        /// </summary>
        private static IInflow _CreateInflowPredictor(double expectedSumFreshetVolume, HydroObject[] hydroObjects, DamCascadeInflowEstimator damCascadeInflowEstimator,
                                                      double lowWaterInflow, double highWaterInflow, DateTime currentTime, out DateTime endTime)
        {
            InflowPredictionBuilder inflowPredictionBuilder = new InflowPredictionBuilder
                                                                  {
                                                                      HydroObjects = hydroObjects
                                                                  };

            IInflow inflow = inflowPredictionBuilder.Calculate(damCascadeInflowEstimator.InflowMatrix,
                                                               expectedSumFreshetVolume,
                                                               lowWaterInflow,
                                                               highWaterInflow,
                                                               currentTime,
                                                               out endTime);
            return inflow;
        }

        /// <summary>
        /// Creates one state per hydro object in cascade order and sets level, volume and time only
        /// on dam states; other objects keep whatever CreateState gives them.
        /// </summary>
        private static HydroObjectState[] _GetHydroObjectInitialStates(DamCascade damCascade, IList<DamLevelMeasurement> damLevelMeasurements, DateTime startTime)
        {
            HydroObjectState[] initialStates = damCascade.HydroObjects.Select(hydroObject => hydroObject.CreateState()).ToArray();
            // Инициализация состояний по данным измерений
            foreach (DamState damState in initialStates.OfType<DamState>())
            {
                // Starting from DateTime.MinValue with a strict comparison means the latest
                // measurement wins and, on equal times, the first one seen is kept.
                DateTime maxDateTime = DateTime.MinValue;
                // A dam with no measurement starts at its MaxLevel.
                double level = damState.Object.MaxLevel;
                foreach (DamLevelMeasurement damLevelMeasurement in damLevelMeasurements)
                {
                    if (damLevelMeasurement.DamId == damState.Object.Id && damLevelMeasurement.DateTime > maxDateTime)
                    {
                        maxDateTime = damLevelMeasurement.DateTime;
                        level = damLevelMeasurement.Level;
                    }
                }

                VolumeTable volumeTable = damCascade.GetVolumeTable(damState.Object);

                damState.Level = level;
                // Volume is derived from the chosen level through the dam's volume table, so level
                // and volume start consistent.
                damState.Volume = volumeTable.VolumeByLevel(level);
                // All dam states get the run's start time rather than the time of the measurement
                // their level came from.
                damState.Time = startTime;
            }

            return initialStates;
        }

        /// <summary>
        /// Returns the optimizer's strategies, which _ValveControllersFromDamControlStrategies
        /// reads by the same index as the cascade's hydro objects.
        /// </summary>
        private static DamCascadeFillOptimizer.DamControlStrategy[] _CalculateFreshetDamControlStrategies(DamCascade damCascade, HydroObjectState[] initialStates, IInflow inflow,
                                                                                                          DateTime currentTime, TimeSpan freshetDuration)
        {
            DamCascadeFillOptimizer damCascadeFillOptimizer = new DamCascadeFillOptimizer
                                                                  {
                                                                      DamCascade = damCascade,
                                                                      InitialStates = initialStates,
                                                                      Inflow = inflow,
                                                                      CurrentTime = currentTime,
                                                                      MaxDuration = freshetDuration
                                                                  };

            return damCascadeFillOptimizer.Work();
        }

        /// <summary>
        /// Вычисляет список положений затворов, которое нужно установить на текущей момент.
        /// </summary>
        /// <param name="valveControllers">Опорожнители.</param>
        /// <param name="startTime">Текущее время.</param>
        /// <returns>Список положений.</returns>
        private static List<ValveRecord> _GetValvePositionsToSet(IValveController[] valveControllers, DateTime startTime)
        {
            // Only emergency-spillway valves are reported; positions of other valve types are left
            // out of the result.
            List<ValveRecord> result = new List<ValveRecord>();
            foreach (IValveController valveController in valveControllers)
            {
                // Null slots belong to objects that got no controller and are skipped.
                if (valveController != null)
                {
                    // Each controller acts on a one-hour horizon; its DamState is the simulation's
                    // state object, so the positions read next come from that shared state.
                    valveController.ControlDamValves(TimeSpan.FromHours(1));
                    DamState damState = valveController.DamState;
                    result.AddRange(from valveState in damState.ValveStates
                                    where valveState.Valve.SpillwayType == SpillwayType.EmergencySpillway
                                    select new ValveRecord
                                           {
                                               // DateTime is the dam state's time, not the
                                               // startTime argument.
                                               DamId = damState.Object.Id,
                                               ValveId = valveState.Valve.ValveId,
                                               DateTime = damState.Time,
                                               Position = valveState.Position
                                           });
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a FreshetFlowConstraintValveController only for dams with at least one
        /// emergency-spillway valve, limited by that dam's strategy MaxFlow and PeakTime.
        /// </summary>
        private static IValveController[] _ValveControllersFromDamControlStrategies(DamCascade damCascade, DamCascadeSimulation cascadeSimulation,
                                                                                    DamCascadeFillOptimizer.DamControlStrategy[] damControlStrategies)
        {
            // Sized to all hydro objects, so indices match cascadeSimulation.States and
            // damControlStrategies; damControlStrategies must therefore have an entry at every
            // such dam's index.
            ValveController[] result = new ValveController[damCascade.HydroObjects.Length];

            for (int index = 0; index < result.Length; index++)
            {
                if (damCascade.HydroObjects[index] is Dam dam)
                {
                    if (dam.Valves.Any(valve => valve.SpillwayType == SpillwayType.EmergencySpillway))
                    {
                        result[index] = new FreshetFlowConstraintValveController
                                            {
                                                DamCascade = damCascade,
                                                DamState = (DamState)cascadeSimulation.States[index],
                                                MaxOutflow = damControlStrategies[index].MaxFlow,
                                                PeakTime = damControlStrategies[index].PeakTime
                                            };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Steps the simulation from its current time until it reaches startTime plus
        /// SimulationDuration, recording one point per object and series after each step, and
        /// returns only series that received data.
        /// </summary>
        private static void _Simulate(DamCascadeSimulation cascadeSimulation, IValveController[] valveControllers, DateTime startTime, out TimeSeries timeSeries,
                                      out List<NumericSeries> numericSeries)
        {
            // Создание временных рядов
            timeSeries = new TimeSeries();
            // One series per hydro object in each group, so index i in every group refers to the
            // same object as cascadeSimulation.States[i].
            NumericSeries[] inflowSeries = cascadeSimulation.HydroObjects.Select(hydroObject =>
                                                                                 {
                                                                                     NumericSeries result = new NumericSeries();
                                                                                     result.Title = "Приточный расход в " + hydroObject.ShortName;
                                                                                     result.Units = "м3/с";
                                                                                     result.Tags.Add("Inflow");
                                                                                     result.Tags.Add(hydroObject.ShortName);
                                                                                     return result;
                                                                                 })
                                            .ToArray();

            NumericSeries[] outflowSeries = cascadeSimulation.HydroObjects.Select(hydroObject =>
                                                                                  {
                                                                                      NumericSeries result = new NumericSeries();
                                                                                      result.Title = "Сбросный расход из " + hydroObject.ShortName;
                                                                                      result.Units = "м3/с";
                                                                                      // Outflow series carry typed Tag entries, including
                                                                                      // the object Id, while the inflow series above use
                                                                                      // plain string tags.
                                                                                      result.Tags.Add(new Tag("Type", "Outflow"));
                                                                                      result.Tags.Add(hydroObject.ShortName);
                                                                                      result.Tags.Add(new Tag("Id", hydroObject.Id));
                                                                                      return result;
                                                                                  })
                                             .ToArray();
            NumericSeries[] levelSeries = cascadeSimulation.HydroObjects.Select(hydroObject =>
                                                                                {
                                                                                    NumericSeries result = new NumericSeries();
                                                                                    result.Title = "Уровень воды в " + hydroObject.ShortName;
                                                                                    result.Units = "м";
                                                                                    result.Tags.Add(new Tag("Type", "Level"));
                                                                                    result.Tags.Add(hydroObject.ShortName);
                                                                                    return result;
                                                                                })
                                           .ToArray();
            NumericSeries[] volumeSeries = cascadeSimulation.HydroObjects.Select(hydroObject =>
                                                                                 {
                                                                                     NumericSeries result = new NumericSeries();
                                                                                     result.Title = "Объём воды в " + hydroObject.ShortName;
                                                                                     result.Units = "м3";
                                                                                     result.Tags.Add(new Tag("Type", "Volume"));
                                                                                     result.Tags.Add(hydroObject.ShortName);
                                                                                     return result;
                                                                                 })
                                            .ToArray();

            NumericSeries[] valvePositionSeries = cascadeSimulation.HydroObjects
                                                                   .Select(hydroObject =>
                                                                           {
                                                                               NumericSeries result = new NumericSeries();
                                                                               result.Title = "Положение затвора паводкового водосброса " + hydroObject.ShortName;
                                                                               result.Tags.Add(new Tag("Type", "ValvePosition"));
                                                                               result.Tags.Add(hydroObject.ShortName);
                                                                               return result;
                                                                           })
                                                                   .ToArray();

            // If each step advanced one hour, the default 14 days would give 336 points; the step
            // length itself is set by DoStep, not here.
            while (cascadeSimulation.CurrentTime < startTime + SimulationDuration)
            {
                for (int index = 0; index < valveControllers.Length; index++)
                {
                    // Controllers adjust valves before each step so the step uses the new
                    // positions; null slots are skipped by the null-conditional call.
                    valveControllers[index]?.ControlDamValves(TimeSpan.FromHours(1));
                }

                cascadeSimulation.DoStep();

                timeSeries.Add(cascadeSimulation.CurrentTime);
                for (int index = 0; index < cascadeSimulation.HydroObjects.Length; index++)
                {
                    HydroObjectState hydroObjectState = cascadeSimulation.States[index];
                    inflowSeries[index].Add(hydroObjectState.Inflow);
                    outflowSeries[index].Add(hydroObjectState.Outflow);
                    if (hydroObjectState is DamState damState)
                    {
                        levelSeries[index].Add(damState.Level);
                        volumeSeries[index].Add(damState.Volume);
                        // Only the dam's first valve state is recorded as its valve position,
                        // whatever its spillway type.
                        valvePositionSeries[index].Add(damState.ValveStates[0].Position);
                    }
                }
            }

            // Level, volume and valve series of non-dam objects never receive points and are
            // dropped by the Count filter; inflow and outflow series are kept whenever the loop
            // ran at least once.
            numericSeries = new List<NumericSeries>();
            numericSeries.AddRange(inflowSeries.Where(series => series.Count > 0));
            numericSeries.AddRange(outflowSeries.Where(series => series.Count > 0));
            numericSeries.AddRange(levelSeries.Where(series => series.Count > 0));
            numericSeries.AddRange(volumeSeries.Where(series => series.Count > 0));
            numericSeries.AddRange(valvePositionSeries.Where(series => series.Count > 0));
        }

        /// <summary>
        /// Turns the estimator's inflow matrix, rows being objects and columns time steps, into one
        /// tagged series per object on a shared time axis.
        /// </summary>
        private static void _MakeEstimatedInflowSeries(DamCascadeInflowEstimator damCascadeInflowEstimator, out TimeSeries timeSeries, out List<NumericSeries> series)
        {
            // Создание временных рядов с данными из матрицы
            float[,] inflowMatrix = damCascadeInflowEstimator.InflowMatrix;
            int damCount = inflowMatrix.GetLength(0);
            int timeSeriesCount = inflowMatrix.GetLength(1);
            series = new List<NumericSeries>();
            for (int index = 0; index < damCount; index++)
            {
                series.Add(new NumericSeries
                               {
                                   Tags =
                                   {
                                       "Inflow",
                                       damCascadeInflowEstimator.HydroObjects[index].ShortName,
                                       "Estimated"
                                   }
                               });
            }

            timeSeries = new TimeSeries();
            for (int seriesElementIndex = 0; seriesElementIndex < timeSeriesCount; seriesElementIndex++)
            {
                // Point i lies i time steps after the estimator's start, e.g. a one-hour TimeStep
                // puts column 3 at StartTime plus 3 hours.
                timeSeries.Add(damCascadeInflowEstimator.StartTime + TimeSpan.FromSeconds(seriesElementIndex * damCascadeInflowEstimator.TimeStep.TotalSeconds));
                for (int damIndex = 0; damIndex < damCount; damIndex++)
                {
                    series[damIndex].Add(inflowMatrix[damIndex, seriesElementIndex]);
                }
            }
        }

        /// <summary>
        /// Enumerable.Max throws InvalidOperationException on an empty array, so Execute needs
        /// either an explicit time or at least one measurement.
        /// </summary>
        private static DateTime _GetMaxTime(DamLevelMeasurement[] damLevelMeasurements)
        {
            return damLevelMeasurements.Max(measurement => measurement.DateTime);
        }
    }
}
