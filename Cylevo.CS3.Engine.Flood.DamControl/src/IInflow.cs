/*
 * Gives the inflow for a time and a dam index, defaulting to 0.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    public interface IInflow
    {
        double GetInflow(DateTime time, int damIndex = 0);
    }
}
