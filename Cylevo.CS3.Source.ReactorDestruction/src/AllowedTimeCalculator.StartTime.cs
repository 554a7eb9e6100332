using System;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	public partial class AllowedTimeCalculator
	{
		#region Private methods

		/// <summary>
		/// Время начала работ, при котором работы, закончившиеся в момент <paramref name="endTime"/>,
		/// укладываются в заданную дозу: ищется tн, для которого tн + T(eta, tн) = endTime
		/// </summary>
		/// <param name="endTime">Время окончания работ, ч</param>
		/// <param name="dose">Допустимая доза</param>
		/// <param name="P24">Мощность дозы через 24 ч после аварии</param>
		/// <param name="inputData">Исходные данные задачи</param>
		/// <returns>Время начала работ, ч</returns>
		private double _CalculateStartTimeByEndTime(double endTime, double dose, double P24, AllowedTimeInPointInputData inputData)
		{
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			double eta = CalcEta(dose, K0, P24);
			Func<double, double> function = tn => tn + GetMaxDurationByEta(eta, tn) - endTime;

			// Если работы можно начать сразу после аварии, раньше начинать некуда
			if (function(0) >= 0)
			{
				return 0;
			}
			ZeroCrossingSolver solver = new ZeroCrossingSolver();
			return solver.FindZeroCross(0, endTime, PRECISION, function);
		}

		#endregion
	}
}
