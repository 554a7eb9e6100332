/*
 * Steps the water balance of a cascade forward in fixed time steps. Reset, or the first DoStep,
 * copies InitialStates into States. Each DoStep then gives every object its inflow from Inflow and
 * walks the objects in array order. Dam outflow through the valves sets the new volume and level,
 * other objects pass their inflow straight through, and each outflow is added to the inflow of the
 * Next object. RunSimulation is a Reset followed by DoStep until CurrentTime reaches the end.
 */
using System;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Алгоритм моделирования.
    /// </summary>
    public class DamCascadeSimulation
    {
        /// <summary>
        /// Шаг, с которым выполняется моделирование.
        /// </summary>
        public TimeSpan TimeStep { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// Плотины, водохранилища и ГЭС, для которых выполняется моделирование.
        /// </summary>
        public DamCascade DamCascade { get; set; }

        public HydroObject[] HydroObjects => DamCascade.HydroObjects;

        /// <summary>
        /// Начальные условия для объектов каскада.
        /// </summary>
        public HydroObjectState[] InitialStates { get; set; }

        /// <summary>
        /// Текущие состояния объектов каскада.
        /// </summary>
        public HydroObjectState[] States { get; private set; }

        /// <summary>
        /// Поступления.
        /// </summary>
        public IInflow Inflow { get; set; }

        /// <summary>
        /// Текущее время.
        /// </summary>
        public DateTime CurrentTime { get; private set; }

        /// <summary>
        /// Maps both ShortName and Name of each object to its index; it is built on the first
        /// DoStep and not rebuilt afterwards.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> _DamIndex = new System.Collections.Generic.Dictionary<string, int>();

        /// <summary>
        /// Steps until CurrentTime is at or past endTime, so the run can overshoot: a start of
        /// 00:00, an end of 02:30 and a 1 h step give three steps ending at 03:00. Equal times give
        /// no step.
        /// </summary>
        public void RunSimulation(DateTime startTime, DateTime endTime)
        {
            if (endTime < startTime)
            {
                throw new ArgumentOutOfRangeException("endTime");
            }
            Reset(startTime);
            while (CurrentTime < endTime)
            {
                DoStep();
            }
        }

        public void Reset(DateTime currentTime)
        {
            CurrentTime = currentTime;
            _InitStates();
        }

        public void DoStep()
        {
            if (TimeStep <= TimeSpan.Zero)
            {
                throw new Exception("Параметр TimeStep должен быть положительным");
            }
            int damCount = HydroObjects.Length;
            if (_DamIndex.Count == 0)
            {
                for (int i = 0; i < HydroObjects.Length; i++)
                {
                    HydroObject hydroObject = HydroObjects[i];
                    if (hydroObject.ShortName != null)
                        _DamIndex[hydroObject.ShortName] = i;
                    if (hydroObject.Name != null)
                        _DamIndex[hydroObject.Name] = i;
                }
            }

            // Инициализация
            if (States == null)
            {
                _InitStates();
            }

            // Выдаём поступления объектам каскада.
            for (int i = 0; i < damCount; i++)
            {
                // Inflow is assigned, not added, so any amount added to an object during the
                // previous step is replaced.
                States[i].Inflow = Inflow.GetInflow(CurrentTime, i);
            }

            // Целиком обсчитываем состояния объектов каскада.
            for (int i = 0; i < damCount; i++)
            {
                HydroObject hydroObject = HydroObjects[i];
                HydroObjectState stateState = States[i];
                if (stateState is DamState)
                {
                    // Состояние - дамба
                    var dam = (Dam)hydroObject;
                    var damState = (DamState)stateState;
                    VolumeTable volumeTable = DamCascade.GetVolumeTable(dam);
                    if (damState.ValveStates == null)
                    {
                        stateState.Outflow = 0;
                    }
                    else
                    {
                        stateState.Outflow = damState.ValveStates.Sum(valveState => _CalcOutflow(valveState));
                    }
                    // Outflow comes from the level at the step start; the volume changes by net
                    // flow times the step's seconds, and the level is then read back from the
                    // volume table.
                    damState.Volume += (stateState.Inflow - stateState.Outflow) * TimeStep.TotalSeconds;
                    damState.Level = volumeTable.LevelByVolume(damState.Volume);
                }
                else
                {
                    // Состояние - не дамба
                    stateState.Outflow = stateState.Inflow;
                }
                // The outflow is added after the downstream object's inflow was assigned above. It
                // is used in this step only if the downstream object comes later in the array,
                // since otherwise the next step's assignment replaces it.
                if (hydroObject.Next != null)
                {
                    int nextIndex = _DamIndex[hydroObject.Next.ShortName ?? hydroObject.Next.Name];
                    States[nextIndex].Inflow += stateState.Outflow;
                }
                // The state time marks the start of the step just computed, while CurrentTime
                // moves to its end.
                stateState.Time = CurrentTime;
            }

            // Апдейт
            CurrentTime += TimeStep;
        }

        /// <summary>
        /// The first call clones InitialStates; later calls copy values into the existing objects,
        /// so references taken from States earlier, such as those held by the optimizer's
        /// controllers, stay attached. InitialStates needs at least one entry per object.
        /// </summary>
        private void _InitStates()
        {
            int damCount = HydroObjects.Length;
            if (States == null)
            {
                States = new HydroObjectState[damCount];
                for (int i = 0; i < damCount; i++)
                {
                    States[i] = InitialStates[i].Clone();
                }
            }
            else
            {
                for (int i = 0; i < damCount; i++)
                {
                    States[i].CopyPropertiesFrom(InitialStates[i]);
                }
            }
            for (int i = 0; i < damCount; i++)
            {
                States[i].Time = CurrentTime;
            }
        }

        private double _CalcOutflow(ValveState valveState)
        {
            ValveTable valveTable = DamCascade.GetValveTable(valveState.Valve);
            double levelM = valveState.DamState.Level;
            // For the ОероГЭС spillway type, the last entry of Positions is used regardless of the
            // valve's current position.
            if (valveState.Valve.SpillwayType == SpillwayType.ОероГЭС)
            {
                return valveTable.GetOutflow(levelM, valveState.Valve.Positions.Last());
            }
            return valveTable.GetOutflow(levelM, valveState.Position);
        }
    }
}
