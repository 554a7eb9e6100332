/*
 * Moves the reservoir level toward a target by setting each main-spillway valve so that total
 * outflow equals inflow minus the volume change per second needed to reach the target volume over
 * Period.
 */
using System;
using System.Linq;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl.ValveControllers
{
    public class KeepLevelValveController : ValveController
    {
        public TimeSpan Period { get; set; } = TimeSpan.FromDays(3);

        public double? TargetLevel { get; set; }

        public override void ControlDamValves(TimeSpan timeDelta)
        {
            var volumeTable = GetVolumeTable();
            var dam = DamState.Object;
            double targetLevel;

            // * compute target outflow ------
            targetLevel = TargetLevel ?? dam.OptimalLevel;

            // This is positive when below the target, so outflow drops under inflow; for example,
            // 259200 more volume units over the default 3 days gives 1 per second.
            double volumeDelta = (volumeTable.VolumeByLevel(targetLevel) - DamState.Volume) / Period.TotalSeconds;

            var mainTargetOutflow = DamState.Inflow - volumeDelta;

            var currentLevel = DamState.Level;

            var valveStates = DamState
                              .ValveStates
                              .Where(valveState =>
                                         valveState.Valve.SpillwayType == SpillwayType.Main)
                              .ToList();

            foreach (var valveState in valveStates)
            {
                double targetOutflow;

                // Flow is split evenly across the main valves; a valve whose MinLevel is above the
                // current level is set for its share of inflow instead.
                if (currentLevel < valveState.Valve.MinLevel)
                    targetOutflow = valveState.DamState.Inflow / valveStates.Count;
                else
                    targetOutflow = mainTargetOutflow / valveStates.Count;

                valveState.Position = ValvePositionByLevelAndFlow(valveState, currentLevel, targetOutflow);
            }
        }
    }
}
