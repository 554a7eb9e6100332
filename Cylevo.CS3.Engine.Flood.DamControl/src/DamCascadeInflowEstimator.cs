/*
 * Back-calculates, for each dam, the external inflow that makes a water-balance replay match the
 * measured levels on a fixed time grid. Calculate picks a window covered by every dam's level
 * series and sizes InflowMatrix and OutflowMatrix as [object, step]. It then builds each object's
 * list of upstream objects and processes dams in array order. _ProcessDam replays valve records
 * and steps the balance with _DoStep between consecutive level measurements, then corrects its
 * inflow estimate by the gap between simulated and measured volume. Upstream inflow is read from
 * OutflowMatrix, so only dams processed earlier contribute; rows of objects that are not dams stay
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;
using HydroObject = Cylevo.CS3.Model.Flood.DamControl.HydroObject;
namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Алгоритм оценки притоков в водохранилища.
    /// </summary>
    public class DamCascadeInflowEstimator
    {
        /// <summary>
        /// For each object index, holds the indices of objects whose Next is that object; filled by
        /// _PrepareDamGraph.
        /// </summary>
        private int[][] _DamGraph;

        public DamCascade DamCascade { get; set; }

        public HydroObject[] HydroObjects => DamCascade.HydroObjects;

        /// <summary>
        /// Grid spacing of both matrices; every grid time is StartTime plus a whole multiple of it.
        /// </summary>
        public TimeSpan TimeStep { get; set; } = TimeSpan.FromHours(1);

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Estimated external inflow per object and grid step, in volume units per second.
        /// </summary>
        public float[,] InflowMatrix { get; private set; }

        /// <summary>
        /// Outflow from each dam's replay at each grid step; downstream dams read it in _DoStep.
        /// </summary>
        public float[,] OutflowMatrix { get; private set; }

        public void Calculate(IList<DamLevelMeasurement> damLevelMeasurements, IList<ValveRecord> valveRecords)
        {
            // Max over groups of each group's Min; an empty level list makes Max throw.
            DateTime maxStartTime = damLevelMeasurements
                .GroupBy(measurement => measurement.DamId)
                .Max(group => group.Min(measurement => measurement.DateTime));
            // Valve records can only move the start later; an empty valve list leaves the start to
            // the level data.
            if (valveRecords.Count > 0)
            {
                maxStartTime = _MaxTime(maxStartTime, valveRecords
                  .GroupBy(valveRecord => valveRecord.DamId)
                  .Max(group => group.Min(valveRecord => valveRecord.DateTime)));
            }
            // Earliest of the per-dam last measurements, so every dam has level data up to the end
            // of the window.
            DateTime minEndTime = damLevelMeasurements
                                    .GroupBy(measurement => measurement.DamId)
                                    .Min(group => group.Max(measurement => measurement.DateTime));
            StartTime = _RoundStartTime(maxStartTime, TimeStep);
            int arraySize = HydroObjects.Length;
            // Example: a start of 06:00, an end of 10:00 and a 1 h step give four columns; the
            // count is rounded, not floored.
            int arrayLength = (int)Math.Round((minEndTime - StartTime).TotalHours / TimeStep.TotalHours);
            InflowMatrix = new float[arraySize, arrayLength];
            OutflowMatrix = new float[arraySize, arrayLength];

            _PrepareDamGraph();
            for (int i = 0; i < HydroObjects.Length; i++)
            {
                var dam = HydroObjects[i] as Dam;
                if (dam != null)
                {
                    // Each dam gets only its own records, sorted by time, which _ProcessDam walks
                    // with forward-only cursors.
                    _ProcessDam(i, dam,
                      damLevelMeasurements.Where(measurement => measurement.DamId == dam.Id).OrderBy(measurement => measurement.DateTime).ToList(),
                      valveRecords.Where(valveRecord => valveRecord.DamId == dam.Id).OrderBy(valveRecord => valveRecord.DateTime).ToList());
                }
            }
        }

        /// <summary>
        /// Throws if the dam has no level measurement, since the first measurement seeds the state.
        /// </summary>
        private void _ProcessDam(int damIndex, Dam dam, IList<DamLevelMeasurement> damLevelMeasurements, IList<ValveRecord> valveRecords)
        {
            var state = (DamState)dam.CreateState();
            state.Time = StartTime;
            int outflowMatrixLength = InflowMatrix.GetLength(1);
            int damLevelMeasurementsIndex = 0;
            int valveRecordsIndex = 0;
            int stepIndex = 0;
            state.Level = damLevelMeasurements[damLevelMeasurementsIndex].Level;
            VolumeTable volumeTable = DamCascade.GetVolumeTable(dam);
            state.Volume = volumeTable.VolumeByLevel(state.Level);
            // The first valve record is applied before any stepping, so its position holds from
            // the first measurement onward.
            if (valveRecords.Count > 0)
            {
                _ChangeValvePosition(state, valveRecords[0]);
            }
            // The initial inflow guess equals the outflow through all valves at the starting
            // level, that is, a reservoir in balance.
            double dInflowdTime = state.ValveStates.Sum(valveState => _CalcOutflow(valveState));
            for (; damLevelMeasurementsIndex + 1 < damLevelMeasurements.Count; damLevelMeasurementsIndex++)
            {
				DateTime startDateTime = damLevelMeasurements[damLevelMeasurementsIndex].DateTime;
				DateTime endDateTime = damLevelMeasurements[damLevelMeasurementsIndex + 1].DateTime;
                // First grid column of this interval, kept so the corrected inflow can later be
                // written over the same columns.
                int stepIndex1 = stepIndex;
                DateTime dateTime = startDateTime;
                // Visits grid times up to and including endDateTime, within the matrix width.
                while (stepIndex < outflowMatrixLength &&
                  (stepIndex * TimeStep.TotalSeconds) <= (endDateTime - StartTime).TotalSeconds)
                {
                    DateTime stepDateTime = StartTime + TimeSpan.FromSeconds(stepIndex * TimeStep.TotalSeconds);
                    // Valve records due by this grid time are applied in order. For a record later
                    // than the last simulated moment, the balance is first stepped to the record's
                    // time, so each position takes effect only from its own timestamp.
                    while (valveRecordsIndex < valveRecords.Count && valveRecords[valveRecordsIndex].DateTime <= stepDateTime)
                    {
                        if (valveRecords[valveRecordsIndex].DateTime > dateTime)
                        {
                            DateTime lastDateTime = dateTime;
                            dateTime = valveRecords[valveRecordsIndex].DateTime;
                            _DoStep(damIndex, state, dateTime - lastDateTime, dInflowdTime);
                        }
                        _ChangeValvePosition(state, valveRecords[valveRecordsIndex]);
                        valveRecordsIndex++;
                    }
                    // Steps on to the grid time and records the outflow there, computed with the
                    // estimate in force before this interval's correction.
                    _DoStep(damIndex, state, stepDateTime - dateTime, dInflowdTime);
                    OutflowMatrix[damIndex, stepIndex] = (float)state.Outflow;
                    dateTime = stepDateTime;
                    stepIndex++;
                }
                // Remaining records up to the next measurement are applied the same way, and then
                // the balance is stepped to endDateTime.
                while (valveRecordsIndex < valveRecords.Count && valveRecords[valveRecordsIndex].DateTime <= endDateTime)
                {
                    if (valveRecords[valveRecordsIndex].DateTime > dateTime)
                    {
                        DateTime lastDateTime = dateTime;
                        dateTime = valveRecords[valveRecordsIndex].DateTime;
                        _DoStep(damIndex, state, dateTime - lastDateTime, dInflowdTime);
                    }
                    _ChangeValvePosition(state, valveRecords[valveRecordsIndex]);
                    valveRecordsIndex++;
                }
                _DoStep(damIndex, state, endDateTime - dateTime, dInflowdTime);
                // Simulated volume at the next measurement, saved before the state is reset to the
                // measured level.
                double lastVolume = state.Volume;
                state.Level = damLevelMeasurements[damLevelMeasurementsIndex + 1].Level;
                state.Volume = volumeTable.VolumeByLevel(state.Level);
                // Zero-length intervals are skipped here, which avoids a division by zero; the
                // state is still reset to the measured level.
                if (endDateTime > startDateTime)
                {
                    // The volume gap is spread over the interval: a simulated 1000 against a
                    // measured 1360 over 3600 s adds 0.1 per second to the estimate, which carries
                    // into later intervals.
                    dInflowdTime += (state.Volume - lastVolume) / (endDateTime - startDateTime).TotalSeconds;
                    // Rewinds to the columns visited above and overwrites their inflow with the
                    // corrected value.
                    stepIndex = stepIndex1;
                    while (stepIndex < outflowMatrixLength &&
                      (stepIndex * TimeStep.TotalSeconds) <= (endDateTime - StartTime).TotalSeconds)
                    {
                        InflowMatrix[damIndex, stepIndex] = (float)dInflowdTime;
                        stepIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Advances one dam by timeDelta in a single explicit step: inflow is fixed at the step
        /// start, and outflow uses the level before the volume change.
        /// </summary>
        private void _DoStep(int damIndex, DamState damState, TimeSpan timeDelta, double externalInflow)
        {
            if (timeDelta == TimeSpan.Zero)
            {
                return;
            }
            if (timeDelta < TimeSpan.Zero)
            {
                throw new Exception();
            }
            // The grid column of the step's start time, clamped to the last column, selects which
            // upstream outflows are added.
            int stepIndex = (int)Math.Round((damState.Time - StartTime).TotalHours / TimeStep.TotalHours);
            if (stepIndex >= OutflowMatrix.GetLength(1))
            {
                stepIndex = OutflowMatrix.GetLength(1) - 1;
            }
            int[] damGraphEntry = _DamGraph[damIndex];
            double inflow = externalInflow;
            for (int i = 0; i < damGraphEntry.Length; i++)
            {
                inflow += OutflowMatrix[damGraphEntry[i], stepIndex];
            }
            VolumeTable volumeTable = DamCascade.GetVolumeTable(damState.Object);
            damState.Time += timeDelta;
            damState.Inflow = inflow;
            damState.Outflow = damState.ValveStates.Sum(valveState => _CalcOutflow(valveState));
            damState.Volume += (damState.Inflow - damState.Outflow) * timeDelta.TotalSeconds;
            damState.Level = volumeTable.LevelByVolume(damState.Volume);
        }

        private void _ChangeValvePosition(DamState damState, ValveRecord valveRecord)
        {
            // Single throws unless exactly one of the dam's valve states matches the record's
            // ValveId.
            ValveState valveState = damState.ValveStates.Single(vState => vState.Valve.ValveId == valveRecord.ValveId);
            // A position outside the range from 0 to the valve's MaxPosition stops the whole
            // calculation with an exception.
            if (valveRecord.Position < 0 || valveRecord.Position > valveState.Valve.MaxPosition)
            {
                throw new Exception("В записи об изменении положения задвижки " + valveRecord.ValveId +
                  " водхранилища " + valveRecord.DamId + " положение задвижки" +
                  String.Format(" {0} выходит за допустимые пределы", valveRecord.Position) +
                  String.Format(" от 0 до {0}", valveState.Valve.MaxPosition));
            }
            valveState.Position = valveRecord.Position;
        }

        private DateTime _MaxTime(DateTime first, DateTime second)
        {
            return first > second ? first : second;
        }

        private DateTime _MinTime(DateTime first, DateTime second)
        {
            return first < second ? first : second;
        }

        private double _CalcOutflow(ValveState valveState)
        {
            ValveTable valveTable = DamCascade.GetValveTable(valveState.Valve);
            double levelM = valveState.DamState.Level;
            // Below the valve's MinLevel, no water passes it.
            if (levelM < valveState.Valve.MinLevel)
            {
                return 0;
            }
            // Valves of the ОероГЭС spillway type always use the last entry of Positions, whatever
            // the recorded position.
            if (valveState.Valve.SpillwayType == SpillwayType.ОероГЭС)
            {
                return valveTable.GetOutflow(levelM, valveState.Valve.Positions.Last());
            }
            return valveTable.GetOutflow(levelM, valveState.Position);
        }

 
        /// <summary>
        /// Rounds up to the next grid time counted from midnight of the same day. With 05:30, a 1 h
        /// step gives 06:00 and a 24 h step gives the next midnight; a time already on the grid is
        /// kept.
        /// </summary>
        private DateTime _RoundStartTime(DateTime startDateTime, TimeSpan timeStep)
        {
            DateTime date = startDateTime.Date;
            return date + TimeSpan.FromHours(timeStep.TotalHours * Math.Ceiling((startDateTime - date).TotalHours / timeStep.TotalHours));
        }

        /// <summary>
        /// Строит массив связей между объектами.
        /// </summary>
        private void _PrepareDamGraph()
        {
            // Quadratic scan over all pairs with objects compared by ==; an object with no
            // upstream object gets an empty array.
            int objectCount = HydroObjects.Length;
            _DamGraph = new int[objectCount][];
            var incoming = new List<int>();
            for (int targetIndex = 0; targetIndex < objectCount; targetIndex++)
            {
                incoming.Clear();
                for (var sourceIndex = 0; sourceIndex < objectCount; sourceIndex++)
                {
                    if (HydroObjects[sourceIndex].Next == HydroObjects[targetIndex])
                    {
                        incoming.Add(sourceIndex);
                    }
                }
                _DamGraph[targetIndex] = incoming.ToArray();
            }
        }
    }
}
