/*
 * Difference between two dam states, computed as end minus start for level, volume and time. Dam
 * comes from StartState, and both states must be set.
 */
using System;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    public class DamVolumeDelta
    {
        public DamState StartState { get; set; }
        public DamState EndState { get; set; }

        public Dam Dam => StartState.Object;

        public double LevelDelta => EndState.Level - StartState.Level;
        public double VolumeDelta => EndState.Volume - StartState.Volume;
        public TimeSpan TimeDelta => EndState.Time - StartState.Time;
    }
}
