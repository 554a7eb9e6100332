/*
 * Sets each regular-spillway valve of DamState to the position that the base controller's
 * ValvePositionByLevelAndFlow gives for the current level and an equal share of a target outflow,
 * leaving valves of other spillway types untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{

    namespace ValveControllers
    {
        /// <summary>
        /// Контроллер, определяющий позиции затворов таким образом, чтобы уровни верхних бъефов и потоки, покидающие плотину
        /// оставались в пределах заданных ограничений.
        /// </summary>
        public class FreshetFlowConstraintValveController : ValveController
        {
            public bool IsUseBottomSpillways { get; set; }
            public double MaxOutflow { get; set; }
            public DateTime? PeakTime { get; set; }

            public override void ControlDamValves(TimeSpan timeDelta)
            {
                double level = DamState.Level;
                List<ValveState> valveStates = DamState.ValveStates
                    .Where(valveState => valveState.Valve.SpillwayType == SpillwayType.Regular)
                    .ToList();
                // With no regular valves the loop body never runs, so the division by the valve
                // count is never reached with zero.
                foreach (ValveState valveState in valveStates)
                {
                    double maxOutflow;
                    // The share is the inflow split evenly when the level is below the valve's
                    // MinLevel, or when PeakTime has passed and inflow is already below
                    // MaxOutflow; otherwise MaxOutflow is split, e.g. 900 over 3 regular valves
                    // gives 300 each.
                    if (level < valveState.Valve.MinLevel)
                    {
                        maxOutflow = valveState.DamState.Inflow / valveStates.Count;
                    }
                    else if (PeakTime != null && valveState.Time >= PeakTime && valveState.DamState.Inflow < MaxOutflow)
                    {
                        maxOutflow = valveState.DamState.Inflow / valveStates.Count;
                    }
                    else
                    {
                        maxOutflow = MaxOutflow / valveStates.Count;
                    }

                    valveState.Position = ValvePositionByLevelAndFlow(valveState, level, maxOutflow);
                }
            }
        }
    }
}
