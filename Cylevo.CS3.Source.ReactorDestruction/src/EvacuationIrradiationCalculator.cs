/*
 * Computes the dose and timing for travelling along an evacuation route given as points. Each
 * point either carries a measured dose rate with its measurement time or is evaluated from the
 * model at its X and Y. When a dose limit is given, a start time is derived from it through the
 * inherited eta-based lookup, using the route's average dose rate at hour 24 and the travel time.
 * Otherwise the start time is taken from the input, defaulting to zero, and dose rates are summed
 * along the route by the trapezoid rule. Travel time is total route length divided by speed.
 */
using System;
using Cylevo.CS3.Model.ReactorDestruction;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	public class EvacuationIrradiationCalculator : ReactorDestructionCalculator
	{
		#region Private constants
		
		private const double MIN_TIME = 0;
		private const double MAX_TIME = 8640;
		private const double PRECISION = 0.001;

		#endregion

		#region Public methods

		public EvacuationRouteResult CalculateEvacuationIrradiation(EvacuationRouteInputData inputData)
		{
			// Проверка условий задачи
			if (inputData.Speed <= 0)
			{
				throw new ArgumentException("inputData", "Параметр Speed должен быть положительным");
			}
			// Validates the route points before any dose rate is read from them.
			_CheckRoutePoints(inputData.EvacuationRoute);
			
			// Вычисление входных ограничений на дозу
			double startTime;
			double maxDose;
			// Dose and StartTime are mutually exclusive. A given dose is treated as the limit and
			// a start time is solved for it; otherwise the dose is computed for the chosen start
			// time.
			if (inputData.Dose.HasValue)
			{
				if (inputData.StartTime.HasValue)
				{
					throw new ArgumentException("inputData", "Одновременно заданы параметры Dose и StartTime");
				}
				maxDose = inputData.Dose.Value;
				startTime = _CalculateStartTimeByDose(maxDose, inputData);
			}
			else
			{
				if (inputData.StartTime.HasValue)
				{
					startTime = inputData.StartTime.Value.TotalHours;
				}
				else
				{
					startTime = 0;
				}
				maxDose = _CalculateSumDose(startTime, inputData);
			}
			
			// Вычисление выходных значений
			double sumLength = _CalcSumLength(inputData.EvacuationRoute);
			// This check runs after the dose step, so a zero-length route still passes through the
			// dose calculations before it throws here.
			if (sumLength <= 0)
			{
				throw new ArgumentException("inputData", "Суммарная длина маршрута эвакуации должна быть положительной");
			}
			
			EvacuationRouteResult result = new EvacuationRouteResult();
			result.Dose = maxDose;
			result.Length = sumLength;
			result.Speed = inputData.Speed;
			// For example, a route length of 30 at speed 15 gives a duration of 2 hours.
			result.Duration = TimeSpan.FromHours(sumLength / inputData.Speed);
			// An infinite start time means no admissible start was found. It is mapped to
			// TimeSpan.MaxValue because TimeSpan.FromHours cannot represent infinity.
			if (double.IsPositiveInfinity(startTime))
			{
				result.StartTime = TimeSpan.MaxValue;
				result.EndTime = TimeSpan.MaxValue;
			}
			else
			{
				result.StartTime = TimeSpan.FromHours(startTime);
				result.EndTime = result.StartTime + result.Duration;
			}
			result.AttenuationCoefficient = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			
			return result;
		}

		#endregion
		
		#region Private methods
		
		/// <summary>
		/// Requires at least two points and no negative rate, measurement time or length. DoseRate
		/// and MeasurementTime must also be both present or both absent, which _GetDoseRate depends
		/// on.
		/// </summary>
		private void _CheckRoutePoints(EvacuationRouteInputData.RoutePoint[] routePoints)
		{
			if (routePoints.Length < 2)
			{
				throw new ArgumentException("Маршрут эвакуации должен содержать как минимум две точки");
			}
			for (int i = 0; i < routePoints.Length; i++)
			{
				EvacuationRouteInputData.RoutePoint rp = routePoints[i];
				if (rp.DoseRate.HasValue)
				{
					if (rp.DoseRate.Value < 0)
					{
						throw new ArgumentException("Значение свойства DoseRate в точке маршрута не должно быть отрицательным");
					}
				}
				if (rp.MeasurementTime.HasValue)
				{
					if (rp.MeasurementTime.Value < TimeSpan.Zero)
					{
						throw new ArgumentException("Значение свойства MeasurementTime в точке маршрута не должно быть отрицательным");
					}
				}
				if (rp.Length.HasValue)
				{
					if (rp.Length.Value < 0)
					{
						throw new ArgumentException("Значение свойства Length в точке маршрута не должно быть отрицательным");
					}
				}
				if (rp.MeasurementTime.HasValue != rp.DoseRate.HasValue)
				{
					throw new ArgumentException("Значение свойства MeasurementTime должно быть задано для тех и только тех точек маршрута, в которых задано значение DoseRate");
				}
			}
		}

		/// <summary>
		/// Dose equals the length-weighted rate sum divided by 2·V·K0, see _CalcSumDoseRateOnRoute
		/// and _CalcSumDoseOnRoute.
		/// </summary>
		private double _CalculateSumDose(double startTime, EvacuationRouteInputData inputData)
		{
			var route = inputData.EvacuationRoute;
			double V = inputData.Speed;
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			double sumLength = _CalcSumLength(route);
			double sumDoseRate = _CalcSumDoseRateOnRoute(route, startTime, inputData);
			return _CalcSumDoseOnRoute(sumDoseRate, V, K0);
		}

		private double _CalculateStartTimeByDose(double maxDose, EvacuationRouteInputData inputData)
		{
			var route = inputData.EvacuationRoute;
			// Вычисления однотипны с вычислением startTime в CalculateAllowedTimeInPoint
			double K0 = GetShelterAttenuationCoefficient(inputData.RadiationShieldType);
			double T = _CalcSumLength(route) / inputData.Speed;
			double P24 = _CalcAvgDoseRateOnRoute(route, 24, inputData);
			double eta = CalcEta(maxDose, K0, P24);
			return GetStartTimeByEta(eta, T);
		}

		/// <summary>
		/// Each point's rate is weighted by the lengths of the segments touching it: one segment
		/// for the end points, two for interior points. The result is twice the trapezoid integral.
		/// For rates 4, 6, 2 over segments of length 1 and 3, the sum is 4·1 + 6·4 + 2·3 = 34, and
		/// the integral is 17.
		/// </summary>
		private double _CalcSumDoseRateOnRoute(EvacuationRouteInputData.RoutePoint[] route, double time, EvacuationRouteInputData inputData)
		{
			// Формула трапеций для vectorIntegrate(f, route.X[i], route.Y[i], x, route.X[i + 1], route.Y[i + 1])
			int numPts = route.Length;
			double sumP1 = 0;
			sumP1 += _GetDoseRate(route[0], time, inputData)*_GetSegmentLength(route, 0);
			for (int i = 1; i < numPts - 1; i++)
			{
				double segmentDose = _GetDoseRate(route[i], time, inputData);
				double prevSegmentLength = _GetSegmentLength(route, i - 1);
				double nextSegmentLength = _GetSegmentLength(route, i);
				sumP1 += segmentDose*(prevSegmentLength + nextSegmentLength);
			}
			sumP1 += _GetDoseRate(route[numPts - 1], time, inputData)*_GetSegmentLength(route, numPts - 2);
			return sumP1;
		}

		/// <summary>
		/// Вычисление среднего значения равномерной мощности дозы P24 вдоль пути <paramref name="route"/> для момента времени <paramref name="time"/>
		/// </summary>
		/// <param name="route">Путь, вдоль которого вычисляется значение мощности дозы</param>
		/// <param name="time">Момент времени, для которого вычисляется значение мощности дозы</param>
		/// <param name="inputData">Входные данные задачи</param>
		/// <returns>P24</returns>
		private double _CalcAvgDoseRateOnRoute(EvacuationRouteInputData.RoutePoint[] route, double time, EvacuationRouteInputData inputData)
		{
			// Формула трапеций для vectorIntegrate(f, route.X[i], route.Y[i], x, route.X[i + 1], route.Y[i + 1])
			int numSegments = route.Length - 1;
			// Unlike the dose sum, segments are not weighted by length: every segment counts
			// equally. For rates 4, 6, 2 this gives (4/2 + 6 + 2/2) / 2 = 4.5.
			double sumP24 = 0;
			sumP24 += _GetDoseRate(route[0], time, inputData)/2;
			for (int i = 1; i < numSegments; i++)
			{
				sumP24 += _GetDoseRate(route[i], time, inputData);
			}
			sumP24 += _GetDoseRate(route[numSegments], time, inputData)/2;
			return sumP24/numSegments;
		}
		
		/// <summary>
		/// A point with a measured rate is scaled from its own measurement time to the requested
		/// time. Any other point is evaluated from the model at its coordinates.
		/// </summary>
		private double _GetDoseRate(EvacuationRouteInputData.RoutePoint routePoint, double time, ReactorDestructionInputData inputData)
		{
			if (routePoint.DoseRate.HasValue)
			{
				double doseRateValue = routePoint.DoseRate.Value;
				// Reading .Value here relies on _CheckRoutePoints having paired MeasurementTime
				// with every DoseRate.
				double measurementTime = routePoint.MeasurementTime.Value.TotalHours;
				return GetDoseRateByMeasurement(doseRateValue, measurementTime, time);
			}
			return CalcDoseRateInPoint(routePoint.X, routePoint.Y, time, 1, inputData);
		}

		private double _CalcSumLength(EvacuationRouteInputData.RoutePoint[] route)
		{
			double sumLength = 0;
			for (int i = 0; i < route.Length - 1; i++)
			{
				sumLength += _GetSegmentLength(route, i);
			}
			return sumLength;
		}
		
		/// <summary>
		/// Segment i runs from point i to point i + 1. An explicit Length on point i overrides the
		/// straight-line distance, which for (0,0) to (3,4) would be 5.
		/// </summary>
		private double _GetSegmentLength(EvacuationRouteInputData.RoutePoint[] route, int segmentIndex)
		{
			var routePoint = route[segmentIndex];
			if (routePoint.Length.HasValue)
			{
				return routePoint.Length.Value;
			}
			var nextRoutePoint = route[segmentIndex + 1];
			double dx = nextRoutePoint.X - routePoint.X;
			double dy = nextRoutePoint.Y - routePoint.Y;
			return Math.Sqrt((dx*dx) + (dy*dy));
		}
		
		private double _CalcSumDoseOnRouteAtMoment(double P1, double Te, double K0, double T0)
		{
			double Kod = GetTimeAttenuationFactor(1, T0);
			// Вычисление по формуле: P1*Kod*Te/K0
			return P1*Kod*Te/K0;
		}

		/// <summary>
		/// Divides by 2 to undo the doubled weights of the trapezoid sum, and by speed to turn
		/// distance into time. For example, 34 / (2·5·2) = 1.7 with V = 5 and K0 = 2.
		/// </summary>
		private double _CalcSumDoseOnRoute(double sumDoseRate, double V, double K0)
		{
			return sumDoseRate/(2*V*K0);
		}
		
		#endregion
	}
}
