using System;
using System.Linq;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	//Методические_указания_по_вычислению_параметров_радиационной_обстановки_CS-3.pdf
	//Рассчитать мощность экспозиционной дозы гамма - излучения, дозу гамма - излучения
	//в зоне радиоактивного загрязнения
	public abstract class ReactorDestructionCalculator
	{
		/// <summary>
		/// Depths outside the range bounded by MinReliableDepth and MaxReliableDepth, in the same
		/// units as the zone depth tables, are treated as unreliable by callers of these constants.
		/// </summary>
		public const double MinReliableDepth = 3;
		public const double MaxReliableDepth = 200;

		protected double GetGammaIrradiationZoneDepth(double dose, double time, ReactorType reactorType, AtmosphereState atmosphereState, double windSpeed)
		{
			// An infinite dose threshold can never be reached, so the zone has zero depth and no
			// table is loaded.
			if (double.IsPositiveInfinity(dose))
				return 0;
			else
			{
				var table = ZoneDepthTable.GetTable(reactorType, windSpeed, atmosphereState);
				return table.Interpolate(dose, time);
			}
		}

		/// <summary>
		/// A measured dose rate, when present, overrides the table model and is scaled back from
		/// the measurement time to hour 1; MeasurementTime must then have a value, or .Value
		/// throws.
		/// </summary>
		protected double GetDoseRateOnFirstHour(RadiationSituationInPointInputData inputData)
		{
			double result;
			if (inputData.MeasuredDoseRate.HasValue)
			{
				var measuredDoseRate = inputData.MeasuredDoseRate.Value;
				var measurementTime = inputData.MeasurementTime.Value.TotalHours;
				result = GetDoseRateByMeasurement(measuredDoseRate, measurementTime);
			}
			else
			{
				result = CalculateDoseRateOnFirstHour(inputData.X, inputData.Y, inputData);
			}
			return result;
		}

		/// <summary>
		/// Same branching as GetDoseRateOnFirstHour, but the decay is carried to the requested time
		/// instead of hour 1.
		/// </summary>
		protected double CalcDoseRateOnTime(RadiationSituationInPointInputData inputData, double time)
		{
			double result;

			if (inputData.MeasuredDoseRate.HasValue)
			{
				var measuredDoseRate = inputData.MeasuredDoseRate.Value;
				var measurementTime = inputData.MeasurementTime.Value.TotalHours;
				result = GetDoseRateByMeasurement(measuredDoseRate, measurementTime, time);
			}
			else
			{
				var doseRateOnFirstHour = CalculateDoseRateOnFirstHour(inputData.X, inputData.Y, inputData);
				var timeAttenuationFactor = GetTimeAttenuationFactor(1, time);
				result = doseRateOnFirstHour * timeAttenuationFactor;
			}

			return result;
		}

		/// <summary>
		/// A null shield means open air, so the coefficient is 1 and divisions by K0 leave the dose
		/// unchanged.
		/// </summary>
		protected double GetShelterAttenuationCoefficient(RadiationShieldType radiationShieldType)
		{
			if (radiationShieldType == null)
				return 1;

			if (!radiationShieldType.AttenuationCoefficient.HasValue)
				throw new ArgumentException(nameof(radiationShieldType), "В типе здания, сооружения или транспортного средства не задан коэффициент ослабления");

			return radiationShieldType.AttenuationCoefficient.Value;
		}

		protected double CalcDoseRateInPoint(double x, double y, double time, double shelterAttenuationCoefficient,
			ReactorDestructionInputData inputData)
		{
			// Formula 1 chain: on-axis rate at hour 1, times time decay, times off-axis
			// attenuation, divided by shelter attenuation.
			var doseRateOnAxis = this.GetDoseRateOnAxis(x, inputData);
			var timeAttenuationCoeff = this.GetTimeAttenuationFactor(fromTime: 1, toTime: time);
			var axleTrackCoeff = this.CalcAxleTrackCoefficient(x, y, inputData.Weather.AtmosphereState.Value);
			return this.CalcDoseRate(doseRateOnAxis, timeAttenuationCoeff, axleTrackCoeff, K0: shelterAttenuationCoefficient);
		}

		protected double CalculateDoseRateOnFirstHour(double x, double y, RadiationSituationInPointInputData inputData)
		{
			// Points behind the source (negative x) get no fallout.
			if (x < 0)
				return 0;

			var doseRateOnAxis = this.GetDoseRateOnAxis(x, inputData);
			var axleTrackCoeff = this.CalcAxleTrackCoefficient(x, y, inputData.Weather.AtmosphereState.Value);
			return axleTrackCoeff * doseRateOnAxis;
		}

		/// <summary>
		/// With the default toTime of 1, a measurement is extrapolated back to hour 1; this is the
		/// form used by GetDoseRateOnFirstHour.
		/// </summary>
		protected double GetDoseRateByMeasurement(double measuredDoseRate, double measurementTime, double toTime = 1)
		{
			var timeAttenuationFactor = GetTimeAttenuationFactor(measurementTime, toTime);
			return measuredDoseRate * timeAttenuationFactor;
		}

		protected double GetDoseRateOnAxis(double x, ReactorDestructionInputData inputData)
		{
			if (x < 0)
				return 0;

			var table = GammaRadiationTable.GetTable(inputData.ReactorType);
			return table.Interpolate(x, inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
		}

		/// <summary>
		/// Example: P1 = 10, Kt = 0.5, Ky = 0.8, K0 = 2 gives 10 * 0.5 * 0.8 / 2 = 2.
		/// </summary>
		protected double CalcDoseRate(double P1, double Kt, double Ky, double K0 = 1)
		{
			//Формула 1
			return P1 * Kt * Ky / K0;
		}

		protected double CalcGammaIrradiationDose(double P1, double Kd, double K0)
		{
			//Формула 4
			return P1 * Kd / K0;
		}

		/// <summary>
		/// Коэффициент кратности дозы К_д для РАЗРУШЕННОГО РЕАКТОРА
		/// </summary>
		/// <param name="startTime">начало (экстраполяция назад по времени - это меньшее значение)</param>
		/// <param name="endTime">конец</param>
		/// <returns></returns>
		protected double GetAccumulationCoefficient(double startTime, double endTime)
		{
			var table = GammaDoseAccumulationTable.GetTable();
			return table.Interpolate(startTime, endTime);
		}

		/// <summary>
		/// Коэффициент ослабления за счет спада активности (интенсивности) гамма-излучения
		/// </summary>
		/// <param name="fromTime">от времени</param>
		/// <param name="toTime">до времени</param>
		/// <returns></returns>
		protected double GetTimeAttenuationFactor(double fromTime, double toTime)
		{
			//Коэфф-т ослабл-я действ-я радиации за счет спада акт-ти во времени К_t
			var table = GammaTimeAttenuationTable.GetTable();
			return (table.Interpolate(fromTime, toTime));
		}

		/// <summary>
		/// Расчет зависимости ДОЗЫ облучения (0-300) от СТОЙКОСТИ К ЗАГРЯЗНЕНИЯМ (eta)
		/// </summary>
		/// <param name="dose"></param>
		/// <param name="K0">коэффициент ослабления (air 1--10 metal_concrete_старше1968_or_earth_0.5m 1000-4000)</param>
		/// <param name="P24">доза за 24 часа</param>
		/// <returns></returns>
		protected double CalcEta(double dose, double K0, double P24)
		{
			//формула 22 CS3
			return dose * K0 / P24;
		}

		/// <summary>
		/// Returns positive infinity when no start time exists: eta below the table minimum, or a
		/// requested duration T beyond the curve's maximum for this eta. Eta above the maximum is
		/// clamped to the maximum.
		/// </summary>
		protected double GetStartTimeByEta(double eta, double T)
		{
			var table = EtaCurvesTable.GetTable();
			if (eta < table.GetMinEta())
				return double.PositiveInfinity;
			var etaMax = table.GetMaxEta();
			if (eta > etaMax)
				return GetStartTimeByEta(etaMax, T);
			var Tmax = table.GetMaxDuration(eta);

			if (T > Tmax)
				return double.PositiveInfinity; //мы не укроемся за нужное время (искомое)

			return table.InterpolateStartTime(eta, T);
		}

		/// <summary>
		/// Returns 0 when no shelter duration is possible. A start time before the table's earliest
		/// start is moved up to that earliest start. A start before the earliest point of this
		/// eta's curve also gives 0.
		/// </summary>
		protected double GetMaxDurationByEta(double eta, double tn)
		{
			var table = EtaCurvesTable.GetTable();
			//для этого коэффициента стойкости к заражению нет решения (ВООБЩЕ НЕТ)
			var etaMinAbsolute = table.GetMinEta();

			if (eta < etaMinAbsolute)
				return 0;

			var etaMax = table.GetMaxEta();
			if (eta > etaMax)
				return GetMaxDurationByEta(etaMax, tn);

			var tminAbsolute = table.GetMinStartTime();
			var tminFromCurve = table.GetMinStartTime(eta); //определится интерполяцией

			if (tn < tminAbsolute)
			{
				//начало укрытия не достигнуто
				return GetMaxDurationByEta(eta, tminAbsolute);
			}
			if (tn < tminFromCurve)
				return 0;

			return table.InterpolateDuration(eta, tn);
		}

		#region IodineFormulasAliases

		/// <summary>
		/// Рассчитать дозу йодного облучения
		/// </summary>
		/// <param name="inputData"></param>
		/// <param name="peopleCategory"></param>
		/// <param name="isIodineProphylaxisDone"></param>
		/// <returns></returns>
		protected double CalculateIodineIrradiationDose(ReactorDestructionInPointInputData inputData,
			PeopleCategory peopleCategory, bool isIodineProphylaxisDone = false)
		{
			// Formula 9 applies the same on-axis dose, off-axis attenuation and prophylaxis factor
			// for both categories; only the age coefficient B differs.
			double x = inputData.X,
				   y = inputData.Y;
			var iodineIrradiationDoseOnAxis = _CalcIodineIrradiationDoseOnAxis(x, inputData); //D0x
			var axleTrackCoefficient = this.CalcAxleTrackCoefficient(x, y, inputData.Weather.AtmosphereState.Value); //Ky
			var iodineProphylaxisCoefficient = this.GetIodineProphylaxisCoefficient(isIodineProphylaxisDone); //Kip
			if (peopleCategory == PeopleCategory.Adults)
			{
				var iodineIrradiationAgeCoefficient = this.GetIodineIrradiationAgeCoefficient(PeopleCategory.Adults);
				//формула 9
				return this.CalculateIodineIrradiationDose(iodineIrradiationDoseOnAxis, axleTrackCoefficient, iodineProphylaxisCoefficient, iodineIrradiationAgeCoefficient);
			}
			else if (peopleCategory == PeopleCategory.Children)
			{
				var iodineIrradiationAgeCoefficient = this.GetIodineIrradiationAgeCoefficient(PeopleCategory.Children);
				//формула 9
				return this.CalculateIodineIrradiationDose(iodineIrradiationDoseOnAxis, axleTrackCoefficient, iodineProphylaxisCoefficient, iodineIrradiationAgeCoefficient);
			}
			else
				throw new ArgumentException(nameof(peopleCategory), "Недопустимое значение параметра peopleCategory");
		}
		/// <summary>
		/// Формула 9. Расчет дозы йодного облучения
		/// </summary>
		/// <param name="D0x"></param>
		/// <param name="Ky"></param>
		/// <param name="Kip"></param>
		/// <param name="B"></param>
		/// <returns></returns>
		protected double CalculateIodineIrradiationDose(double D0x, double Ky, double Kip, double B)
		{
			// Example: D0x = 50, Ky = 0.4, Kip = 100, B = 2.7 gives 2.7 * 0.4 * 50 / 100 = 0.54.
			return B * Ky * D0x / Kip;
		}

		/// <summary>
		/// Расчет глубины и ширины зоны дозы йодного облучения
		/// </summary>
		/// <param name="dose"></param>
		/// <param name="reactorType"></param>
		/// <param name="peopleCategory"></param>
		/// <param name="atmosphereState"></param>
		/// <param name="windSpeed"></param>
		/// <returns></returns>
		protected double GetIodineIrradiationZoneDepth(double dose, ReactorType reactorType, PeopleCategory peopleCategory, AtmosphereState atmosphereState, double windSpeed)
		{
			// An unreachable (infinite) dose threshold gives a zone of zero depth.
			if (double.IsPositiveInfinity(dose))
				return 0;
			// Для взрослых и детей вместе зона - большая из двух
			else if (peopleCategory == PeopleCategory.AdultAndChildren)
				return Math.Max(GetIodineIrradiationZoneDepth(dose, reactorType, PeopleCategory.Adult, atmosphereState, windSpeed),
					GetIodineIrradiationZoneDepth(dose, reactorType, PeopleCategory.Children, atmosphereState, windSpeed));
			else
			{
				var table = IodineDepthTable.GetTable(reactorType);
				return table.Interpolate(dose, peopleCategory, atmosphereState, windSpeed);
			}
		}

		protected double GetIodineProphylaxisCoefficient(bool isIodineProphylaxisDone)
		{
			// Таблица 5 - Кратность снижения дозы йодного облучения (Кип)
			return isIodineProphylaxisDone ? 100 : 1;
		}

		protected double GetIodineIrradiationAgeCoefficient(PeopleCategory peopleCategory)
		{
			// Таблица 29 — Значения коэффициента относительной опасности В
			// B=1 для взрослых, B=2.7 для детей
			if (peopleCategory == PeopleCategory.Adults)
			{
				return 1; //AdultsIodineIrradiationAgeCoefficient // 1
			}
			else if (peopleCategory == PeopleCategory.Children)
			{
				return 2.7; //ChildrenIodineIrradiationAgeCoefficient //2,7
			}

			throw new ArgumentException(nameof(peopleCategory));
		}

		/// <summary>
		/// Расчет коэффициента, учитывающего ослабление уровней за счет удаления от оси следа
		/// </summary>
		///<remarks>
		/// A_x(y)
		/// </remarks>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="atmosphereState"></param>
		/// <returns></returns>
		protected double CalcAxleTrackCoefficient(double x, double y, AtmosphereState atmosphereState)
		{
			var table = AttenuationWithDistanceFromAxisTable.GetTable(atmosphereState);
			// Attenuation is symmetric about the trace axis, so only the distance |y| matters.
			return table.Interpolate(x, Math.Abs(y));
		}

		/// <summary>
		/// Расчет ШИРИНЫ зоны радиоактивного загрязнения
		/// </summary>
		/// <param name="zoneDepth">Глубина</param>
		/// <param name="atmosphereState"></param>
		/// <returns></returns>
		protected double CalculateZoneWidth(double zoneDepth, AtmosphereState atmosphereState)
		{
			// Width is the depth times the tangent of the zone half-angle for the atmosphere
			// state; example: depth 100 under inversion gives 100 * 0.2 = 20.
			double tg_a;
			if (atmosphereState == AtmosphereState.Inversion)
			{
				tg_a = 0.2;
			}
			else if (atmosphereState == AtmosphereState.Convection)
			{
				tg_a = 0.06;
			}
			else if (atmosphereState == AtmosphereState.Isothermy)
			{
				tg_a = 0.03;
			}
			else
				throw new InvalidCaseException();

			//from NormativeDocRefs\Cylevo CS3\Методические_указания_по_вычислению_параметров_радиационной_обстановки_CS-3.pdf
			return zoneDepth * tg_a;
		}

		/// <summary>
		/// Расчет площади зоны радиоактивного загрязнения
		/// </summary>
		/// <param name="depth">Глубина загрязнения</param>
		/// <param name="width">Ширина загрязнения</param>
		/// <returns></returns>
		protected double CalculateZoneArea(double depth, double width)
		{
			//ПР.Фактическая = б * г * 0,8
			return depth * width * 0.8;
		}

		private double _CalcIodineIrradiationDoseOnAxis(double x, ReactorDestructionInputData inputData)
		{
			if (x < 0)
				return 0;

			var iodineDoseTable = IodineDoseTable.GetTable(inputData.ReactorType);
			var result = iodineDoseTable.Interpolate(x, inputData.Weather.AtmosphereState.Value,
				inputData.Weather.Wind.Speed.Value);

			return result;
		}

		#endregion

	}
}
