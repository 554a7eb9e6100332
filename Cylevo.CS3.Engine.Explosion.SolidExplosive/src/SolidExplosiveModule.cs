/*
 * Computes a blast-wave result for a solid-explosive task and stores it on the task. Calculate
 * checks the component licence and the input, looks up the agent to get its equivalence
 * coefficient, and derives the effective charge. It then passes calculateWaveValue and that charge
 * to ExplosionCalculator.CreateResult, which uses them as a per-distance callback.
 */
namespace Cylevo.CS3.Engine.Explosion.SolidExplosive
{
    using System;
    using Cylevo.CS3.Engine.Common.Services;
    using Cylevo.CS3.Model.Common;
    using Cylevo.CS3.Model.Explosion.SolidExplosive;
    using static System.Math;

    public static class SolidExplosiveModule
    {
        private const double REDUCED_RADIUS_MIN = 1.2;

        /// <summary>
        /// Converts a distance to a reduced distance. Inside the formulas' range it fills in the
        /// overpressure (dPf times 1000) and the t_plus value. Outside that range it marks the
        /// value empty, so the calculator's exceptions are never reached.
        /// </summary>
        private static WaveValue calculateWaveValue(double distance, dynamic context)
        {
            dynamic qef = SolidExplosiveCalculator.R_(distance, context.qeff);

            var result = new WaveValue {Distance = distance};

            if (SolidExplosiveCalculator.CheckR_(qef))
            {
                result.Overpressure = SolidExplosiveCalculator.dPf(qef)*1000;

                result.WaveImpulse = SolidExplosiveCalculator.t_plus(qef, context.qeff);

                result.IsEmpty = false;
            }
            else
            {
                result.IsEmpty = true;
            }

            return result;
        }

        public static void Calculate(this SolidExplosiveTask task, IGeoService geoService, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            License.ValidateComponent("ШСКД.00008.02-01");

            if (task == null) throw new ArgumentNullException(nameof(task));
            if (task.InputData == null) throw new ArgumentNullException(nameof(task));

            var chemicalAgent = chemicalAgentProvider.GetObject(task.InputData.ChemicalAgentName);
            if (chemicalAgent == null)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(task.InputData.ChemicalAgentName), $"Неизвестное вещество '{task.InputData.ChemicalAgentName}'.");
            }

            double qef = SolidExplosiveCalculator.Qef(task.InputData.Epsilon, chemicalAgent.Equivalence, task.InputData.Mass);
            // This is the distance at which the reduced distance equals 1.2, that is 1.2 *
            // qef^(1/3). For example, qef = 8 gives 2.4.
            double wayReducedRadiusMin = REDUCED_RADIUS_MIN / Pow(qef, -1.0 / 3.0);

            task.Result = ExplosionCalculator.CreateResult(calculateWaveValue, new { qeff = qef }, task.InputData, geoService, wayReducedRadiusMin);

            task.IsResult = true;
        }
    }
}
