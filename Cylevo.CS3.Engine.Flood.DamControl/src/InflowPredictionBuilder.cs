/*
 * Builds a freshet inflow forecast from an inflow matrix whose rows are dams and whose columns are
 * successive time steps. Calculate splits the total among dams by their share of positive inflow
 * and measures how much inflow above low water has already arrived. It then searches for the
 * freshet duration whose shape best matches the expected total volume, and finds how far into that
 * shape the observed volume places the present moment. The result is a CosHatFreshetInflow whose
 * start is shifted back by that phase. HydroObjects must be set before Calculate, because its
 * length sets how many matrix rows are read.
 */
using System;
using System.Linq;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Строитель притока воды в водохранилища согласно введенным параметрам. Предназначен для 
    /// получения приточности входящих водохранилищ по эмпирической матрице притоков в водохранилища.
    /// </summary>
    public class InflowPredictionBuilder
    {
        public HydroObject[] HydroObjects { get; set; }
        public TimeSpan TimeStep { get; set; } = TimeSpan.FromHours(1);
        public DateTime StartTime { get; private set; }

        public IInflow Calculate(float[,] inflowMatrix, double expectedSumFreshetVolume, double lowWaterInflow, double highWaterInflow, DateTime currentTime, out DateTime endTime)
        {
            double[] distribution = _CalculateInflowDistribution(inflowMatrix);
            double currentFreshetVolume = _CalculateCurrentFreshetVolume(inflowMatrix, lowWaterInflow);
            TimeSpan duration = _CalculateExpectedFreshetDuration(expectedSumFreshetVolume, lowWaterInflow, highWaterInflow);
            TimeSpan phase = _CalculateFreshetPhase(currentFreshetVolume, lowWaterInflow, highWaterInflow, duration);
            // The freshet is placed so that currentTime lies phase into it, and endTime adds one
            // extra day after the freshet ends.
            DateTime startTime = currentTime - phase;
            endTime = startTime + duration + TimeSpan.FromDays(1);

            return new CosHatFreshetInflow()
            {
                LowWaterInflow = lowWaterInflow,
                HighWaterInflow = highWaterInflow,
                Distribution = distribution,
                FreshetDuration = duration,
                FreshetStartTime = startTime
            };
        }

        /// <summary>
        /// Each dam's weight is its sum of positive matrix values divided by the sum over all dams,
        /// e.g. sums 30 and 10 give 0.75 and 0.25; negative values are ignored, and if every sum is
        /// zero the weights all stay zero.
        /// </summary>
        private double[] _CalculateInflowDistribution(float[,] inflowMatrix)
        {
            int numDams = HydroObjects.Length;
            int datasetLength = inflowMatrix.GetLength(1);
            var distribution = new double[numDams];
            for (int dam = 0; dam < numDams; dam++)
            {
                double sum = 0;
                for (int itemIndex = 0; itemIndex < datasetLength; itemIndex++)
                {
                    double inflow = inflowMatrix[dam, itemIndex];
                    if (inflow > 0)
                    {
                        sum += inflow;
                    }
                }
                distribution[dam] = sum;
            }

            double total = distribution.Sum();
            if (total > 0)
            {
                for (int dam = 0; dam < numDams; dam++)
                {
                    distribution[dam] /= total;
                }
            }

            return distribution;
        }

        /// <summary>
        /// Adds up, step by step, the cascade-wide inflow above baseSumInflow multiplied by
        /// TimeStep in seconds, and steps at or below the base add nothing; e.g. with a 1 h step,
        /// totals of 250 and 150 against a base of 200 add 50 × 3600 = 180000.
        /// </summary>
        private double _CalculateCurrentFreshetVolume(float[,] inflowMatrix, double baseSumInflow)
        {
            int numDams = HydroObjects.Length;
            int datasetLength = inflowMatrix.GetLength(1);

            double sum = 0;
            for (int itemIndex = 0; itemIndex < datasetLength; itemIndex++)
            {
                double sumInflow = 0;
                for (int damIndex = 0; damIndex < numDams; damIndex++)
                {
                    sumInflow += inflowMatrix[damIndex, itemIndex];
                }
                if (sumInflow > baseSumInflow)
                {
                    sum += (sumInflow - baseSumInflow) * TimeStep.TotalSeconds;
                }
            }

            return sum;
        }

        /// <summary>
        /// Tries durations from 1 to 40 days in 1 h increments (937 candidates) and keeps the one
        /// whose hourly-summed inflow is closest to expectedSumFreshetVolume; the strict comparison
        /// keeps the shortest duration on ties.
        /// </summary>
        private TimeSpan _CalculateExpectedFreshetDuration(double expectedSumFreshetVolume, double lowWaterInflow, double highWaterInflow)
        {
            TimeSpan timeStep = TimeSpan.FromHours(1);
            TimeSpan stepDurationStep = TimeSpan.FromDays(1);
            TimeSpan maxDuration = TimeSpan.FromDays(40);

            var startTime = DateTime.Today;
            double minDivergenceVolume = double.MaxValue;
            TimeSpan bestDuration = TimeSpan.Zero;
            for (TimeSpan stepDuration = stepDurationStep; stepDuration <= maxDuration; stepDuration += timeStep)
            {
                var hat = new CosHatFreshetInflow()
                {
                    LowWaterInflow = lowWaterInflow,
                    HighWaterInflow = highWaterInflow,
                    FreshetDuration = stepDuration,
                    FreshetStartTime = startTime
                };
                double candidateVolume = 0;
                // Summation starts one day after the reference start and adds the full inflow, not
                // just its part above low water.
                for (DateTime time = startTime + stepDurationStep; time <= startTime + stepDuration; time += timeStep)
                {
                    double inflow = hat.GetInflow(time);
                    candidateVolume += inflow * timeStep.TotalSeconds;
                }
                double volumeDivergence = Math.Abs(candidateVolume - expectedSumFreshetVolume);
                if (volumeDivergence < minDivergenceVolume)
                {
                    minDivergenceVolume = volumeDivergence;
                    bestDuration = stepDuration;
                }
            }

            return bestDuration;
        }

        /// <summary>
        /// Walks the freshet shape hourly, accumulating inflow above low water, and returns the
        /// offset from the start at which the accumulated volume is closest to the observed volume;
        /// zero is returned if the first step is already closest.
        /// </summary>
        private TimeSpan _CalculateFreshetPhase(double volume, double lowWaterInflow, double highWaterInflow, TimeSpan freshetDuration)
        {
            var startTime = DateTime.Today;
            var hat = new CosHatFreshetInflow()
            {
                LowWaterInflow = lowWaterInflow,
                HighWaterInflow = highWaterInflow,
                FreshetDuration = freshetDuration,
                FreshetStartTime = startTime
            };
            double minDivergence = double.MaxValue;

            TimeSpan bestPhaseOffset = TimeSpan.Zero;
            var timeStep = TimeSpan.FromHours(1);

            double currentVolume = 0;
            for (DateTime time = startTime; time <= startTime + freshetDuration; time += timeStep)
            {
                double inflow = hat.GetInflow(time);
                currentVolume += (inflow - lowWaterInflow) * timeStep.TotalSeconds;
                double divergence = Math.Abs(currentVolume - volume);
                if (divergence < minDivergence)
                {
                    minDivergence = divergence;
                    bestPhaseOffset = time - startTime;
                }
            }

            return bestPhaseOffset;
        }
    }
}
