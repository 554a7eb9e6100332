/*
 * Inflow model with a step shape: a constant high-water inflow inside the freshet window and a
 * constant low-water inflow outside it, optionally scaled per dam by a weight from Distribution.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    public class DiscreteInfow : IInflow
    {
        public double LowWaterInflow { get; set; }

        public double HighWaterInflow { get; set; }

        public DateTime FreshetStartTime { get; set; }

        public TimeSpan FreshetDuration { get; set; }

        public double[] Distribution { get; set; } 

        public double GetInflow(DateTime time, int damIndex = 0)
        {
            double value;
            // Both window ends are inclusive: with start 10:00 and duration 6 h, both 10:00 and
            // 16:00 give HighWaterInflow.
            if (time >= FreshetStartTime && time <= FreshetStartTime + FreshetDuration)
            {
                value = HighWaterInflow;
            }
            else
            {
                value = LowWaterInflow;
            }

            if (Distribution == null)
            {
                return value;
            }

            double weight = Distribution[damIndex];
            if (weight < 0 || weight > 1)
            {
                throw new Exception();
            }

            return value * weight;
        }
    }
}
