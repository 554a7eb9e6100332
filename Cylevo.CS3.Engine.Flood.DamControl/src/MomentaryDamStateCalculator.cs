/*
 * Builds one snapshot of every dam's state at a single moment from level measurements, valve
 * records and an inflow estimate. The moment is the requested time or, if none is given, the
 * latest measurement. Each dam takes its level from the measurement nearest that moment, its
 * volume from the volume table, its outflow from valve tables at the governing valve positions,
 * and its inflow from the estimator's matrix column for that moment. Pre-flooding levels are
 * written onto the Dam objects before the states are filled. Values that cannot be derived are
 * left as NaN instead of failing the whole snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Счетчик состояний режима плотин на момент времени, при условии известных пездо измерений.
    /// Является версией решателя задачи режимов работы плотин для счета состояния на одно время
    /// исходные данные представлены объектом DamControlInputData
    /// </summary>
    internal class MomentaryDamStateCalculator
    {
        /// <summary>
        /// Расчет состояния режима плотин для одного результирующего момента времени 
        /// </summary>
        /// <param name="damCascade">Каскад водохранилищ <see cref="DamCascade"/>, для которых необходимо произвести расчет</param>
        /// <param name="inputData">Набор входных данных, в данном случае определен именно для расчета одного момента</param>
        /// <returns>Состояние режима плотин для одного результирующего момента времени 
        /// с перечнем состояний режима каждой плотины в каскаде</returns>
        public MomentaryDamStateResult CalculateMomentaryDamState(DamCascade damCascade, DamControlInputData inputData)
        {
            DateTime currentTime = inputData.DateTime
                ?? inputData.DamLevelMeasurements.Max(measurement => measurement.DateTime);
            // Nearest measurement across all dams, used for TimeFromLastMeasurement; it may lie
            // after currentTime when an explicit DateTime is given.
            DateTime timeOfLastMeasurement = _GetNearestMeasurement(inputData.DamLevelMeasurements, currentTime).DateTime;
            
            DamCascadeInflowEstimator inflowEstimator = new DamCascadeInflowEstimator() { DamCascade = damCascade };
            // Any failure of the inflow estimation is swallowed, and a null estimator later makes
            // every dam's Inflow NaN.
            try
            {
                inflowEstimator.Calculate(inputData.DamLevelMeasurements,  inputData.ValveRecords);
            }
            catch
            {
                inflowEstimator = null;
            }

            HydroObjectState[] damStates = damCascade.HydroObjects
                .Select(dam => dam.CreateState())
                .ToArray();

            int numDams = damCascade.HydroObjects.Length;

            int inflowItemIndex;
            if (inflowEstimator != null)
            {
                int datasetLength = inflowEstimator.InflowMatrix.GetLength(1);
                double diff = (currentTime - inflowEstimator.StartTime).TotalHours;
                // The column is the whole number of estimator steps since its start, clamped to
                // the matrix range, e.g. start 00:00, a 1 h step and current time 05:30 give
                // column 5; earlier times use column 0 and later times use the last column.
                inflowItemIndex = (int) Math.Floor(diff / inflowEstimator.TimeStep.TotalHours);
                if (inflowItemIndex < 0)
                {
                    inflowItemIndex = 0;
                }
                else if (inflowItemIndex >= datasetLength)
                {
                    inflowItemIndex = datasetLength - 1;
                }
            }
            else
            {
                inflowItemIndex = 0;
            }

            for (int damIndex = 0; damIndex < numDams; damIndex++)
            {
                var dam = damStates[damIndex].Object as Dam;
                if (dam != null)
                {
                    // A dam without a pre-flooding measurement gets a null level, and its
                    // PreFloodingVolume is left unchanged.
                    dam.PreFloodingLevel = inputData.PreFloodingDamLevels.FirstOrDefault(measurement => measurement.DamId == dam.Id)?.Level;
                    if (dam.PreFloodingLevel != null)
                    {
                        dam.PreFloodingVolume = damCascade.GetVolumeTable(dam).VolumeByLevel(dam.PreFloodingLevel.Value);
                    }
                }
            }

            for (int damIndex = 0; damIndex < numDams; damIndex++)
            {
                var damState = damStates[damIndex] as DamState;
                if (damState != null)
                {
                    DamLevelMeasurement nearestMeasurement = _GetNearestMeasurement(
                        inputData.DamLevelMeasurements.Where(measurement => measurement.DamId == damState.Object.Id), currentTime
                    );
                    // A dam with no level measurement keeps the state CreateState produced and is
                    // still included in the result.
                    if (nearestMeasurement != null)
                    {
                        damState.Time = currentTime;
                        damState.Level = nearestMeasurement.Level;
                        damState.Volume = damCascade.GetVolumeTable(damState.Object).VolumeByLevel(damState.Level);
                        damState.Outflow = _CalculateOutflow(damCascade, damState.Object, inputData.ValveRecords, damState.Level, currentTime) 
                            ?? double.NaN;
                        if (inflowEstimator == null)
                        {
                            damState.Inflow = double.NaN;
                        }
                        else
                        {
                            // Matrix rows are indexed by position in damCascade.HydroObjects, the
                            // same order that was used to build damStates.
                            damState.Inflow = inflowEstimator.InflowMatrix[damIndex, inflowItemIndex];
                        }
                    }
                }
            }

            return new MomentaryDamStateResult()
            {
                DateTime = currentTime,
                TimeFromLastMeasurement = currentTime - timeOfLastMeasurement,
                DamStates = damStates.OfType<DamState>().ToArray()
            };
        }

        /// <summary>
        /// Sums the table outflow of every valve at the given level and the position from its
        /// governing record; one valve without any record makes the whole result null, and a dam
        /// with no valves yields 0.
        /// </summary>
        private double? _CalculateOutflow(DamCascade damCascade, Dam dam, IList<ValveRecord> valveRecords, double level, DateTime time)
        {
            double total = 0;
            foreach (Valve valve in dam.Valves)
            {
                ValveRecord valveRecord = _GetLastValveRecord(
                    valveRecords.Where(record => record.DamId == dam.Id && record.ValveId == valve.ValveId),
                    time
                );
                if (valveRecord == null)
                {
                    return null;
                }

                ValveTable valveTable = damCascade.GetValveTable(valve);
                total += valveTable.GetOutflow(level, valveRecord.Position);
            }

            return total;
        }

        /// <summary>
        /// Picks the measurement with the smallest absolute time distance in either direction; on a
        /// tie the one met first wins, and an empty sequence gives null.
        /// </summary>
        private DamLevelMeasurement _GetNearestMeasurement(IEnumerable<DamLevelMeasurement> measurements, DateTime time)
        {
            DamLevelMeasurement nearestMeasurement = null;
            double minDivergence = double.PositiveInfinity;
            foreach (DamLevelMeasurement measurement in measurements)
            {
                double divergence = Math.Abs((time - measurement.DateTime).TotalHours);
                if (divergence < minDivergence)
                {
                    minDivergence = divergence;
                    nearestMeasurement = measurement;
                }
            }

            return nearestMeasurement;
        }

        /// <summary>
        /// Prefers the latest record at or before time, and takes the earliest record after time
        /// only when no earlier one exists; e.g. records at 08:00, 10:00 and 13:00 with time 12:00
        /// give 10:00, while records only at 13:00 and 15:00 give 13:00.
        /// </summary>
        private static ValveRecord _GetLastValveRecord(IEnumerable<ValveRecord> valveRecords, DateTime time)
        {
            ValveRecord lastRecord = null;
            // Starting from the most negative TimeSpan lets the first record of either kind be
            // taken; once a non-negative difference is held, later-dated records cannot replace
            // it, because their negative difference is below it.
            TimeSpan minTimeDiff = TimeSpan.MinValue;
            foreach (ValveRecord record in valveRecords)
            {
                TimeSpan timeDiff = time - record.DateTime;
                if (timeDiff >= TimeSpan.Zero)
                {
                    if (timeDiff < minTimeDiff || minTimeDiff < TimeSpan.Zero)
                    {
                        minTimeDiff = timeDiff;
                        lastRecord = record;
                    }
                }
                else if (timeDiff < TimeSpan.Zero)
                {
                    if (timeDiff > minTimeDiff)
                    {
                        minTimeDiff = timeDiff;
                        lastRecord = record;
                    }
                }
            }

            return lastRecord;
        }
    }
}
