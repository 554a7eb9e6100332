/*
 * Contract for controllers that set a dam's valve positions for each time step, plus a reset hook.
 */
using System;
using Cylevo.CS3.Engine.Flood.DamControl.ValveControllers;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    public interface IValveController
    {
        DamState DamState { get; set; }

        void Reset();

        void ControlDamValves(TimeSpan timeDelta);
    }
}
