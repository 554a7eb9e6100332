using System;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	public partial class AllowedTimeCalculator : ReactorDestructionCalculator
	{
		#region Private constants
		
		private const double MAX_START_TIME = 1000;
		private const double MIN_DURATION = 0.1;
		private const double MAX_DURATION = 100;
		private const double PRECISION = 0.001;

		#endregion

		#region Public methods
		
		/// <summary>
		/// Exactly one of StartTime, EndTime or Duration may be given, or none. With none, work
		/// starts at the cloud arrival time at X and the longest allowed duration is found from
		/// there. An infinite start time means the point is never reached and yields a zero-length
		/// result.
		/// </summary>
		public AllowedTimeInPointResult CalculateAllowedTimeInPoint(AllowedTimeInPointInputData inputData)
		{
			// Проверяем корректность входных данных
			if (inputData.Dose <= 0)
			{
				throw new ArgumentException("inputData", "Значение параметра Dose должно быть положительным");
			}
			if (_GetNumberOfSpecifiedTimeParameters(inputData) > 1)
			{
				throw new ArgumentException("inputData", "В условиях задачи задано значение более одного временного параметра");
			}
			if (inputData.X < 0)
			{
				throw new ArgumentException("inputData", "Значение параметра X не может быть отрицательным");
			}
			// MeasurementTime and MeasuredDoseRate must be given together or not at all; one
			// without the other throws.
			if (inputData.MeasurementTime.HasValue != inputData.MeasuredDoseRate.HasValue)
			{
				throw new ArgumentException("Значение свойства MeasurementTime должно быть задано в том и только том случае, если задано значение MeasuredDoseRate");
			}
			
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			// The allowed dose is scaled by the shelter coefficient K0 before solving for times,
			// so stronger shelter allows longer work.
			double P1 = inputData.Dose*K0;
			double T0 = GetDoseRateOnFirstHour(inputData);
			double P24 = CalcDoseRateOnTime(inputData, 24);
			
			double startTime;
			double duration;
			
			// Вычисляем время начала выполнения работ и их длительность
			if (inputData.StartTime.HasValue)
			{
				// Первый случай: известно только время начала выполнения работ, которое следует отсчитывать
				// от момента аварии. Следует найти длительность пребывания на загрязнённой территории,
				// при котором работы будут выполнены. Ситуация является типовой (не встречавшейся при решении предыдущих задач).
				startTime = inputData.StartTime.Value.TotalHours;
				if (startTime < 0)
				{
					throw new ArgumentException("inputData", "Значение параметра StartTime не должно быть отрицательным");
				}
				if (startTime > MAX_START_TIME)
				{
					throw new ArgumentException("inputData", "Значение параметра StartTime выходит за допустимые Методикой пределы");
				}
				duration = _CalculateMaxDuration(startTime, P1, P24, inputData);
			}
			else if (inputData.EndTime.HasValue)
			{
				// Второй случай: известно только заданное время окончания работ.
				// Следует найти длительность пребывания на загрязненной территории
				// и время начала работ, обеспечивающие выдерживание заданной величины остаточной дозы.
				// Ситуация является типовой.
				double endTime = inputData.EndTime.Value.TotalHours;
				if (endTime < 0)
				{
					throw new ArgumentException("inputData", "Значение параметра EndTime не должно быть отрицательным");
				}
				if (endTime > MAX_START_TIME)
				{
					throw new ArgumentException("inputData", "Значение параметра EndTime выходит за допустимые Методикой пределы");
				}
				startTime = _CalculateStartTimeByEndTime(endTime, P1, P24, inputData);
				duration = endTime - startTime;
			}
			else if (inputData.Duration.HasValue)
			{
				// Третий случай: известно только заданное время пребывания на загрязнённой территории.
				// Следует найти время, когда могут быть выполнены работы, при выдерживании заданной осевой дозы.
				// Ситуация является типовой (не встречавшейся при решении предыдущих задач).
				duration = inputData.Duration.Value.TotalHours;
				if (duration < MIN_DURATION || duration > MAX_DURATION)
				{
					throw new ArgumentException("inputData", "Значение параметра Duration выходит за допустимые Методикой пределы");
				}
				startTime = _CalculateStartTimeByDuration(duration, P1, P24, inputData);
			}
			else
			{
				// Рассмотрение первых трёх случаев аналогично рассмотрению задач определения допустимого
				// срока пребывания персонала в зданиях по условиям дозы в течение работы.
				startTime = _CalculateRadioactiveCloudArrivalTime(inputData.X, inputData.Y, inputData);
				duration = _CalculateMaxDuration(startTime, P1, P24, inputData);
			}
			
			AllowedTimeInPointResult result = new AllowedTimeInPointResult();
			
			// TimeSpan.FromHours throws on infinity, so this case is mapped to TimeSpan.MaxValue
			// with zero duration and dose.
			if (double.IsPositiveInfinity(startTime))
			{
				result.Duration = TimeSpan.Zero;
				result.StartTime = TimeSpan.MaxValue;
				result.EndTime = TimeSpan.MaxValue;
				result.Dose = 0;
			}
			else
			{
				result.Duration = TimeSpan.FromHours(duration);
				result.StartTime = TimeSpan.FromHours(startTime);
				result.EndTime = result.StartTime + result.Duration;
				// The dose is computed from the first-hour rate T0 over the chosen interval, so it
				// may be below the allowed Dose when a table clamps.
				result.Dose = _CalculateDose(T0, startTime, startTime + duration);
			}
			result.AttenuationCoefficient = K0;
			return result;
		}
		
		#endregion

		#region Private methods
		
		private double _CalculateMaxDuration(double startTime, double dose, double P24, AllowedTimeInPointInputData inputData)
		{
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			double tn = startTime;
			double eta = CalcEta(dose, K0, P24);
			return GetMaxDurationByEta(eta, tn);
		}

		private double _CalculateStartTimeByDuration(double duration, double dose, double P24, AllowedTimeInPointInputData inputData)
		{
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			double T = duration;
			double eta = CalcEta(dose, K0, P24);
			return GetStartTimeByEta(eta, T);
		}

		private double _CalculateRadioactiveCloudArrivalTime(double x, double y, AllowedTimeInPointInputData inputData)
		{
			return RadioactiveCloudArrivalTimeCalculator.Instance.CalculateRadioactiveCloudArrivalTime(inputData, x);
		}
		
		/// <summary>
		/// Start times below MIN_DURATION are raised to it before use. Intervals ending before hour
		/// 1 use a constant rate, for example 0.2 to 0.7 h gives P1*0.5. Later intervals take the
		/// coefficient from the accumulation table.
		/// </summary>
		private double _CalculateDose(double P1, double startTime, double endTime)
		{
			if (startTime < 0)
			{
				throw new ArgumentException("startTime");
			}
			if (endTime < startTime)
			{
				throw new ArgumentException("endTime");
			}
			if (startTime < MIN_DURATION)
			{
				startTime = MIN_DURATION;
			}
			if (endTime < 1)
			{
				double dT = endTime - startTime;
				return P1*dT;
			}
			else
			{
				// Считаем дозу в данной точке на временном интервале [startTime; endTime]
				double Kd = GetAccumulationCoefficient(startTime, endTime);
				return P1*Kd;
			}
		}
		
		/// <summary>
		/// Counts how many of the three exclusive time inputs are set, from 0 to 3.
		/// </summary>
		private int _GetNumberOfSpecifiedTimeParameters(AllowedTimeInPointInputData inputData)
		{
			int num = 0;
			if (inputData.StartTime.HasValue)
			{
				num++;
			}
			if (inputData.EndTime.HasValue)
			{
				num++;
			}
			if (inputData.Duration.HasValue)
			{
				num++;
			}
			return num;
		}
		
		#endregion
	}
}
