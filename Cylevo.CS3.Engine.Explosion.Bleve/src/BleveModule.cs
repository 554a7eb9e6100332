using System;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Explosion;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Explosion.Bleve;

namespace Cylevo.CS3.Engine.Explosion.Bleve
{
    /// <summary>
    /// Методика ШСКД.00005.02 "Расчет последствий взрыва паровых пузырей, образующихся при вскипании пролива сжиженного газа"
    /// </summary>
    public static class BleveModule
    {
        // Удельная теплота сгорания ТНТ (4,52 МДж/кг) постоянна, в список входных данных ее включать не обязательно
        private const double Q0 = 4.52e6;

        /// <summary>
        /// Constant factor applied to the superheat energy in the TNT-equivalent conversion.
        /// </summary>
        private const double Cэфф = 500;

        private static WaveValue calculateWaveValue(double distance, dynamic context)
        {
            var result = new WaveValue { IsEmpty = false, Distance = distance };
            // Overpressure scales with atmospheric pressure, so that value sets the units of the
            // result.
            result.Overpressure = context.Task.InputData.AtmosphericPressure * (0.8 * Math.Pow(context.mпр, 0.33) / distance + 3 * Math.Pow(context.mпр, 0.66) / Math.Pow(distance, 2) + 5 * context.mпр / Math.Pow(distance, 3));
            result.WaveImpulse = 123 * Math.Pow(context.mпр, 0.66) / distance;

            return result;
        }

        public static void Calculate(this BleveTask task, IGeoService geoService, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            License.ValidateComponent("ШСКД.00005.02-01");

            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (task.InputData == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            var chemicalAgent = chemicalAgentProvider.GetObject(task.InputData.ChemicalAgentName);

            if (chemicalAgent == null)
            {
                throw new ArgumentOutOfRangeException(nameof(task.InputData.ChemicalAgentName), $"Неизвестное вещество '{task.InputData.ChemicalAgentName}'.");
            }

            if (task.InputData.IsSafetyValve)
            {
                // Inverts the Antoine equation to get the boiling temperature at the valve set
                // pressure, converted to kelvin. The pressure is divided by 1000 before the
                // logarithm.
                var T = chemicalAgent.AntoineFactorB / (chemicalAgent.AntoineFactorA - Math.Log10(task.InputData.SafetyValvePresure / 1000.0)) - chemicalAgent.AntoineFactorCa + 273.15;

                // The superheat ratio Cp*ΔT/L must be at least 0.35 for the method to apply; below
                // that the case is refused with NotSupportedException.
                if (chemicalAgent.HeatCapacity * (T - chemicalAgent.BoilingTemperature - 273.15) / chemicalAgent.EvaporationHeat < 0.35)
                {
                    throw new NotSupportedException();
                }
            }

            // Converts the gas mass to a TNT-equivalent mass: Cэфф times the mass times the
            // superheat above the boiling point (the temperature is in kelvin, the boiling point in
            // degrees Celsius), divided by Q0. For example, 1000 kg superheated by 45.2 degrees
            // gives 500*1000*45.2/4.52e6 = 5 kg.
            var mэкв = Cэфф * task.InputData.Mass * (task.InputData.Temperature - chemicalAgent.BoilingTemperature - 273.15) / Q0;

            task.Result = ExplosionCalculator.CreateResult(calculateWaveValue, new { Task = task, mпр = mэкв }, task.InputData, geoService);

            task.IsResult = true;
        }
    }
}
