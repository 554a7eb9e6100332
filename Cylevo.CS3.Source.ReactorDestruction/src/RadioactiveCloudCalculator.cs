using System;
using Cylevo.CS3.Model.ReactorDestruction;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    /// <summary>
    /// Подход радиоактивного облака к точке: время подхода и доза гамма-излучения за первый час
    /// после подхода (нулевая доза - в точку радиоактивные вещества не выпадают).
    /// </summary>
    public class RadioactiveCloudCalculator : ReactorDestructionCalculator
    {
        public RadioactiveCloudInPointResult CalculateRadioactiveCloudInPoint(RadioactiveCloudInPointInputData inputData)
        {
            double arrivalTime = RadioactiveCloudArrivalTimeCalculator.Instance.CalculateRadioactiveCloudArrivalTime(inputData, inputData.X);
            double doseRateOnFirstHour = GetDoseRateOnFirstHour(inputData);
            double k0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
            double kd = GetAccumulationCoefficient(arrivalTime, arrivalTime + 1);

            return new RadioactiveCloudInPointResult
            {
                X = inputData.X,
                Y = inputData.Y,
                TimeOfArrival = TimeSpan.FromHours(arrivalTime),
                Dose = CalcGammaIrradiationDose(doseRateOnFirstHour, kd, k0)
            };
        }
    }
}
