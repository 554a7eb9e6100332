/*
 * Chooses, for each dam of the cascade in array order, the smallest tested release limit that
 * keeps the reservoir at or below its optimal volume over a fixed horizon, or a capped value if no
 * tested limit passes. Work builds a name-to-index table and one shared DamCascadeSimulation, then
 * calls _CalculateOptimalDamOutflow for each dam. That method raises a trial limit in FlowStep
 * increments and asks _CheckForOverflow to rerun the simulation from CurrentTime, with valve
 * controllers for this dam and for earlier dams whose strategies are already fixed. Earlier
 * strategies feed later searches, so the order of HydroObjects decides which dams constrain which.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.CS3.Engine.Flood.DamControl.ValveControllers;
using Cylevo.CS3.Model.Flood.DamControl;
using HydroObject = Cylevo.CS3.Model.Flood.DamControl.HydroObject;
namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Алгоритм моделирования краткосрочного наполнения каскада водохранилищ.
    /// </summary>
    public class DamCascadeFillOptimizer
    {
        /// <summary>
        /// Это поле нужно для оптимизации, чтобы быстро получить индекс водохранилища во внутренних массивах, по его локальному имени.
        /// </summary>
        private Dictionary<string, int> _DamTable;

        /// <summary>
        /// Информация об ограничении расхода ГЭС, подготовленные этим алгоритмом.
        /// </summary>
        private DamControlStrategy[] _StrategyVector;

        /// <summary>
        /// Объект, управляющий моделированием.
        /// Хранит различные поля, входные и выходные значения, входные параметры функций. Позволяет не передавать как параметры.
        /// </summary>
        private DamCascadeSimulation _DamCascadeSimulation;

        /// <summary>
        /// Водохранилища и ГЭС, для которых производится подготовка.
        /// </summary>
        public DamCascade DamCascade { get; set; }

        /// <summary>
        /// Delegates to DamCascade, so DamCascade must be set before Work or any other member that
        /// reads HydroObjects is used.
        /// </summary>
        public HydroObject[] HydroObjects => DamCascade.HydroObjects;

        /// <summary>
        /// Начальные условия для объектов каскада.
        /// </summary>
        public HydroObjectState[] InitialStates { get; set; }

        /// <summary>
        /// Поступления.
        /// </summary>
        public IInflow Inflow { get; set; }

        /// <summary>
        /// Текущее время.
        /// </summary>
        public DateTime CurrentTime { get; set; }

        /// <summary>
        /// Length of the horizon after CurrentTime over which _CheckForOverflow looks for overflow.
        /// </summary>
        public TimeSpan MaxDuration { get; set; } = TimeSpan.FromDays(40);

        /// <summary>
        /// Interval passed to each valve controller's ControlDamValves on every simulation step;
        /// the simulation itself advances by its own TimeStep.
        /// </summary>
        public TimeSpan TimeStep { get; set; } = TimeSpan.FromHours(24);

        /// <summary>
        /// Increment of the trial release limit; with the default of 1, the limits tried are 0, 1,
        /// 2 and so on.
        /// </summary>
        public double FlowStep { get; set; } = 1;

        /// <summary>
        /// Requires DamCascade, InitialStates and Inflow to be set. Returns one entry per hydro
        /// object; entries for objects that are not dams keep the default value, with a null Dam
        /// and a zero MaxFlow.
        /// </summary>
        public DamControlStrategy[] Work()
        {
            int damCount = HydroObjects.Length;


            // Инициализация
            _DamTable = new Dictionary<string, int>();
            for (int i = 0; i < damCount; i++)
            {
                HydroObject hydroObject = HydroObjects[i];
                // The key is ShortName when present, else Name, matching _GetDamIndex; if two
                // objects share a key, the later index stays in the table.
                _DamTable[hydroObject.ShortName ?? hydroObject.Name] = i;
            }
            // One simulation object serves every check and is reset to CurrentTime at the start of
            // each, so its state objects are reused from run to run.
            _DamCascadeSimulation = new DamCascadeSimulation
            {
                DamCascade = DamCascade,
                InitialStates = InitialStates,
                Inflow = Inflow,
            };
            _StrategyVector = new DamControlStrategy[damCount];


            // Основная часть
            for (int i = 0; i < damCount; i++)
            {
                // Dams are handled in array order, and each search reads the _StrategyVector
                // entries of lower indices, so those entries must be computed first.
                Dam dam = HydroObjects[i] as Dam;
                if (dam != null)
                {
                    // Расчёт оптимального расхода плотины
                    _StrategyVector[i] = _CalculateOptimalDamOutflow(dam);
                }
            }
            return _StrategyVector;
        }

        /// <summary>
        /// Определяет оптимальный расход плотины.
        /// </summary>
        /// <param name="dam">Плотина, для которой производится расчёт.</param>
        /// <returns></returns>
        private DamControlStrategy _CalculateOptimalDamOutflow(Dam dam)
        {
            // Инициализация
            int damIndex = _GetDamIndex(dam);
            // The search starts at zero release. It stops at the first limit that passes both
            // checks, or once the limit exceeds the summed channel-valve capacity plus one
            // FlowStep.
            double maxFlow = 0;
            // Only channel-type valves count toward the search cap.
            double maxOutflow = dam.Valves
              .Where(valve => valve.SpillwayType == SpillwayType.Сhannel)
              .Sum(valve => valve.MaxOutflow);
            var flowConstraints = new List<DamFlowConstraint>();
            DateTime peakTime = CurrentTime;

            // Начальное приближение
            while (maxFlow <= maxOutflow + FlowStep)
            {
                flowConstraints.Clear();
                // Constraints are rebuilt on every trial because _CheckForOverflow writes states
                // and controllers into the list entries.
                for (int i = 0; i < damIndex; i++)
                {
                    Dam indexedDam = HydroObjects[i] as Dam;
                    if (indexedDam == null)
                    {
                        continue;
                    }
                    DamControlStrategy strategy = _StrategyVector[i];
                    // Earlier dams with an unbounded limit or with no channel valve get no
                    // constraint and are not limited in the trial runs.
                    if (strategy.MaxFlow == Double.PositiveInfinity)
                    {
                        continue;
                    }
                    if (!indexedDam.Valves.Any(valve => valve.SpillwayType == SpillwayType.Сhannel))
                    {
                        continue;
                    }
                    flowConstraints.Add(new DamFlowConstraint
                    {
                        Dam = indexedDam,
                        MaxFlow = strategy.MaxFlow,
                        PeakTime = strategy.PeakTime,
                    });
                }
                // Ограничение на водохранилище, для которого оптимизируем стратегию.
                var damFlowConstraint = new DamFlowConstraint
                {
                    Dam = dam,
                    MaxFlow = maxFlow,
                };
                flowConstraints.Add(damFlowConstraint);
                // The first run leaves PeakTime null for this dam; if the volume passes the
                // optimum within the horizon, the limit is raised by FlowStep.
                if (_CheckForOverflow(dam, flowConstraints, CurrentTime + MaxDuration, out peakTime))
                {
                    maxFlow += FlowStep;
                    continue;
                }

                // Уточняем пик стабилизации (т.е. время, к которому стоит готовить другие водохранилища).
                damFlowConstraint.PeakTime = peakTime;
                // DamFlowConstraint is a struct, so the updated copy must be stored back into the
                // list for the second run to see the peak time.
                flowConstraints[flowConstraints.Count - 1] = damFlowConstraint;
                DateTime refinedPeakTime;
                // The second run repeats the check with the controller given the peak time from
                // the first run; the limit is accepted only if this run also stays within the
                // optimal volume.
                if (!_CheckForOverflow(dam, flowConstraints, CurrentTime + MaxDuration, out refinedPeakTime))
                {
                    break;
                }
                maxFlow += FlowStep;
            }
            // Worked case: with FlowStep 1 and a channel capacity of 3, limits 0 to 4 are tried.
            // If all of them overflow, the loop ends at 5, which is then cut to dam.MaxOutflow
            // when that is smaller.
            if (maxFlow > dam.MaxOutflow)
            {
                maxFlow = dam.MaxOutflow;
            }
            // PeakTime comes from the first check of the last trial.
            return new DamControlStrategy
            {
                Dam = dam,
                MaxFlow = maxFlow,
                PeakTime = peakTime,
            };
        }

        /// <summary>
        /// Resets the shared simulation to CurrentTime and runs it step by step up to endTime.
        /// Returns true as soon as the dam's volume exceeds its OptimalVolume, and false if it
        /// never does. peakTime receives the simulation time after the step with the largest volume
        /// seen.
        /// </summary>
        private bool _CheckForOverflow(Dam dam, IList<DamFlowConstraint> flowConstraints, DateTime endTime, out DateTime peakTime)
        {
            int damIndex = _GetDamIndex(dam);
            _DamCascadeSimulation.Reset(CurrentTime);
            for (int i = 0; i < flowConstraints.Count; i++)
            {
                DamFlowConstraint flowConstraint = flowConstraints[i];
                // Each constraint is bound to its dam's state taken from the simulation's States
                // array after the reset; its controller reads that state.
                flowConstraint.DamState = (DamState)_DamCascadeSimulation.States[_GetDamIndex(flowConstraint.Dam)];
                if (flowConstraint.Dam.Valves.Any(valve => valve.SpillwayType == SpillwayType.Сhannel))
                {
                    // Only dams with a channel valve get a controller; the others keep a null
                    // controller, which the step loop skips.
                    flowConstraint.ValveController = new FreshetFlowConstraintValveController
                    {
                        DamCascade = DamCascade,
                        DamState = flowConstraint.DamState,
                        MaxOutflow = flowConstraint.MaxFlow,
                        PeakTime = flowConstraint.PeakTime,
                    };
                }
                // This write-back is needed because the struct was changed as a copy; the caller's
                // list then holds the controllers too.
                flowConstraints[i] = flowConstraint;
            }
            var outflowValues = new List<double>();
            var outflowTimes = new List<double>();
            peakTime = CurrentTime;
            double maxValue = double.NegativeInfinity;
            // The bound is inclusive: a step still runs when the simulation time equals endTime,
            // so the run ends one simulation step past it unless it overflows first.
            while (_DamCascadeSimulation.CurrentTime <= endTime)
            {
                foreach (DamFlowConstraint flowConstraint in flowConstraints)
                {
                    // Controllers act in list order before each step, so the dam being optimised,
                    // added last, acts after the earlier dams.
                    flowConstraint.ValveController?.ControlDamValves(TimeStep);
                }
                DamState damState = (DamState)_DamCascadeSimulation.States[damIndex];
                _DamCascadeSimulation.DoStep();
                outflowTimes.Add((_DamCascadeSimulation.CurrentTime - CurrentTime).TotalHours);
                outflowValues.Add(damState.Volume);


                // The comparison is strict, so on equal volumes the earliest step keeps the peak
                // time.
                if (damState.Volume > maxValue)
                {
                    maxValue = damState.Volume;
                    peakTime = _DamCascadeSimulation.CurrentTime;
                }
                if (damState.Volume > dam.OptimalVolume)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Находит индекс водохранилища.
        /// </summary>
        /// <param name="dam">Водохранилище.</param>
        /// <returns></returns>
        private int _GetDamIndex(Dam dam)
        {
            // Throws KeyNotFoundException for a dam that Work did not register.
            return _DamTable[dam.ShortName ?? dam.Name];
        }

        /// <summary>
        /// Описывает, в каком состоянии водохранилище стабилизируется за заданное время.
        /// </summary>
        public struct DamControlStrategy
        {
            public Dam Dam { get; set; }
            /// <summary>
            /// Release limit found by the search, already cut to dam.MaxOutflow.
            /// </summary>
            public double MaxFlow { get; set; }
            public DateTime PeakTime { get; set; }
        }

        /// <summary>
        /// Per-run limit on one dam. Because it is a struct, changes to an element read from a list
        /// must be stored back.
        /// </summary>
        private struct DamFlowConstraint
        {
            public Dam Dam { get; set; }
            public DamState DamState { get; set; }
            public double MaxFlow { get; set; }
            /// <summary>
            /// Null on the first check of a trial for the dam being optimised.
            /// </summary>
            public DateTime? PeakTime { get; set; }
            public IValveController ValveController { get; set; }
        }
    }
}
