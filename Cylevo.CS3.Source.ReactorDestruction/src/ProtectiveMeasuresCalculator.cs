/*
 * Turns dose decision criteria for protective measures into elliptical zones and into per-point
 * recommendations after a reactor destruction. CalculateProtectiveMeasuresZones validates the dose
 * times, then for every early-phase and middle-phase measure asks the shared
 * ProtectiveMeasuresDecisionCriteria.Instance for gamma and iodine thresholds. It converts each
 * threshold into a zone depth through the inherited depth, width and area helpers, and keeps the
 * larger of the gamma and iodine zones for level A and for level B.
 * CalculateProtectiveMeasuresInPoint instead computes the actual gamma and iodine doses at one
 * point and compares them with the same thresholds to list suitable and necessary measures.
 */
using Cylevo.CS3.Model.ReactorDestruction;
using PeopleCategory = Cylevo.CS3.Model.ReactorDestruction.PeopleCategory;
using Cylevo.CS3.Source.ReactorDestruction.Utils;
using System;
using Cylevo.CS3.Model.Common;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    public class ProtectiveMeasuresCalculator : ReactorDestructionCalculator
    {
        /// <summary>
        /// Gamma dose accumulation always starts at 0.1 h, and 1 and 8640 are the inclusive bounds,
        /// in hours, accepted for both phase dose times. For example, a 30-minute
        /// EarlyPhaseDoseTime gives 0.5 and is rejected.
        /// </summary>
        private const double MIN_START_TIME = 0.1;
        private const double MIN_END_TIME = 1;
        private const double MAX_END_TIME = 8640;

        /// <summary>
        /// Threshold pair used for an irradiation type that is not being calculated; no finite dose
        /// compared against either of its limits reaches it.
        /// </summary>
        private static readonly Range POSITIVE_INFINITY_RANGE = new Range(double.PositiveInfinity, double.PositiveInfinity);

        /// <summary>
        /// Builds zones for the early phase with the early dose time and for the middle phase with
        /// the middle dose time, and copies the wind direction into every ellipse as its azimuth.
        /// Only the IrradiationTypes values Gamma, Iodine and GammaAndIodine pass validation, so
        /// None or any other value throws before any zone is computed.
        /// </summary>
        public ProtectiveMeasuresResult CalculateProtectiveMeasuresZones(ProtectiveMeasuresZonesInputData inputData)
        {
            var result = new ProtectiveMeasuresResult();

            var weatherDirection = inputData.Weather.Wind.Direction.Value;
            var t1 = inputData.EarlyPhaseDoseTime.TotalHours;
            var t2 = inputData.MiddlePhaseDoseTime.TotalHours;

            if (inputData.IrradiationTypes != IrradiationTypes.Gamma && inputData.IrradiationTypes != IrradiationTypes.Iodine
                && inputData.IrradiationTypes != IrradiationTypes.GammaAndIodine)
            {
                throw new ArgumentException("inputData", "Значение параметра IrradiationTypes принимает недопустимое значение");
            }

            if (t1 < MIN_END_TIME || t1 > MAX_END_TIME)
            {
                throw new ArgumentException("inputData", "Значение параметра EarlyPhaseDoseTime выходит за допустимые пределы");
            }
            if (t2 < MIN_END_TIME || t2 > MAX_END_TIME)
            {
                throw new ArgumentException("inputData", "Значение параметра MiddlePhaseDoseTime выходит за допустимые пределы");
            }

            // Each measure is added at most once, because the early and middle arrays share no
            // member, so the keys put into result.Zones never repeat.
            foreach (var protectiveMeasure in ProtectiveMeasuresDecisionCriteria.EarlyPhaseProtectiveMeasures)
            {
                var zoneParameters = _CalculateProtectiveMeasureZone(protectiveMeasure, t1, weatherDirection, inputData, inputData.IrradiationTypes, AccidentPhases.EarlyPhase);
                // A measure whose level A and level B ellipses both report IsEmpty is left out of
                // the result.
                if (!zoneParameters.A.IsEmpty || !zoneParameters.B.IsEmpty)
                {
                    result.Zones.Add(protectiveMeasure, zoneParameters);
                }
            }

            foreach (var protectiveMeasure in ProtectiveMeasuresDecisionCriteria.MiddlePhaseProtectiveMeasures)
            {
                var zoneParameters = _CalculateProtectiveMeasureZone(protectiveMeasure, t2, weatherDirection, inputData, inputData.IrradiationTypes, AccidentPhases.MiddlePhase);
                if (!zoneParameters.A.IsEmpty || !zoneParameters.B.IsEmpty)
                {
                    result.Zones.Add(protectiveMeasure, zoneParameters);
                }
            }

            return result;
        }

        /// <summary>
        /// Рассчитать зону выполнения защитного мероприятия
        /// </summary>
        /// <param name="protectiveMeasure">Защитное мероприятие</param>
        /// <param name="gammaDoseTime">Расчетное время формирования дозы от внешнего гамма-излучения (ч)</param>
        /// <param name="azimuth">Азимут для центра эллипса</param>
        /// <param name="inputData">Исходные данные</param>
        /// <param name="irradiationTypes">Расчитываемые типы излучения</param>
        /// <param name="phase">Фаза аварии</param>
        private ProtectiveMeasureZone _CalculateProtectiveMeasureZone(ProtectiveMeasures protectiveMeasure, double gammaDoseTime, double azimuth,
            ReactorDestructionInputData inputData, IrradiationTypes irradiationTypes, AccidentPhases phase)
        {
            // Works in four steps: pick the gamma and iodine thresholds, turn the lower limits
            // into level A depths and the upper limits into level B depths, keep the deeper type
            // for each level, then derive width and area from that depth.
            var result = new ProtectiveMeasureZone();

            // Определяем критерии принятия решения для мероприятия для типа облучения "внешнее гамма-излучение"
            Range q1;
            // The type is tested by bit, so any value holding the Gamma bit takes the measure's
            // gamma thresholds; without that bit the infinite pair is used.
            if ((irradiationTypes & IrradiationTypes.Gamma) != IrradiationTypes.None)
            {
                q1 = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Gamma);
            }
            else
            {
                q1 = POSITIVE_INFINITY_RANGE;
            }
            // Определяем критерии принятия решения для мероприятия для типа облучения "йод 131"
            Range q2;
            if ((irradiationTypes & IrradiationTypes.Iodine) != IrradiationTypes.None)
            {
                q2 = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Iodine);
            }
            else
            {
                q2 = POSITIVE_INFINITY_RANGE;
            }

            // Определяем категорию населения для расчета доз при облучении йодом для мероприятия
            var peopleCategory = ProtectiveMeasuresDecisionCriteria.Instance.GetPeopleCategoryForProtectiveMeasure(protectiveMeasure);

            // A.1 Определяем поперечный размер зоны укрытия А (км) для доз от гамма-излучения
            var gammaDepthA = GetGammaIrradiationZoneDepth(q1.LowerLimit, gammaDoseTime, inputData.ReactorType,
                inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            // A.2 Определяем поперечный размер зоны укрытия Б (км) для доз от гамма-излучения
            var gammaDepthB = GetGammaIrradiationZoneDepth(q1.UpperLimit, gammaDoseTime, inputData.ReactorType,
                inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            // Б.1 Определяем поперечный размер зоны укрытия А (км) для доз от йода 131
            var iodineDepthA = GetIodineIrradiationZoneDepth(q2.LowerLimit, inputData.ReactorType, peopleCategory, 
                inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            // Б.2 Определяем поперечный размер зоны укрытия Б (км) для доз от йода
            var iodineDepthB = GetIodineIrradiationZoneDepth(q2.UpperLimit, inputData.ReactorType, peopleCategory, 
                inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);

            // В.1 Определяем наибольший из размеров пары зон
            // for "для просчёта доз ниже уровня А"
            double depthA;
            // On equal depths gamma wins. The chosen type also supplies the recorded threshold, so
            // DoseA and IrradiationTypeA always describe the deeper of the two zones. For
            // Evacuation with both types, level A compares the gamma depth for a dose of 5 with
            // the iodine depth for 50.
            if (gammaDepthA >= iodineDepthA)
            {
                depthA = gammaDepthA;
                result.DoseA = q1.LowerLimit;
                result.IrradiationTypeA = IrradiationTypes.Gamma;
            }
            else
            {
                depthA = iodineDepthA;
                result.DoseA = q2.LowerLimit;
                result.IrradiationTypeA = IrradiationTypes.Iodine;
            }

            // B.2 Определяем наибольший из размеров пары зон
            // for "для просчёта доз выше уровня А"
            double depthB;
            // Level B repeats the comparison with the upper limits, so it can pick a different
            // irradiation type than level A.
            if (gammaDepthB >= iodineDepthB)
            {
                depthB = gammaDepthB;
                result.DoseB = q1.UpperLimit;
                result.IrradiationTypeB = IrradiationTypes.Gamma;
            }
            else
            {
                depthB = iodineDepthB;
                result.DoseB = q2.UpperLimit;
                result.IrradiationTypeB = IrradiationTypes.Iodine;
            }

            // Г.1 Определяем ширину зоны А
            var widthA = CalculateZoneWidth(depthA, inputData.Weather.AtmosphereState.Value);
            // Г.2 Определяем ширину зоны Б
            var widthB = CalculateZoneWidth(depthB, inputData.Weather.AtmosphereState.Value);

            // Д.1 Рассчитываем площадь зоны Б
            var areaB = CalculateZoneArea(depthB, widthB);
            // Д.2 Рассчитываем площадь зоны A
            var areaA = CalculateZoneArea(depthA, widthA);

            // Depths under 3 km are reported as 0, but only after width and area were computed
            // from the unrounded depth. A 2.5 km zone therefore keeps its nonzero width and area
            // while showing a depth of 0.
            if (depthA < 3)
            {
                depthA = 0;
            }
            // Both ellipses share the phase's wind azimuth, and their titles differ only in the
            // level suffix.
            result.A = new EllipseZoneParameters();
            result.A.Depth = depthA;
            result.A.Width = widthA;
            result.A.Area = areaA;
            result.A.Azimuth = azimuth;
            result.A.Title = _FormatZoneTitle(protectiveMeasure, false);

            if (depthB < 3)
            {
                depthB = 0;
            }
            result.B = new EllipseZoneParameters();
            result.B.Depth = depthB;
            result.B.Width = widthB;
            result.B.Area = areaB;
            result.B.Azimuth = azimuth;
            result.B.Title = _FormatZoneTitle(protectiveMeasure, true);

            result.ProtectiveMeasure = protectiveMeasure;
            result.Phase = phase;

            return result;
        }

        /// <summary>
        /// A measure is suitable once either dose reaches the lower limit of its threshold pair.
        /// The iodine dose is chosen by the measure's people category, taking the larger of the
        /// adult and child doses for AdultAndChildren. With an infinite limit the comparison is
        /// false for finite doses, so TemporaryHiding never becomes suitable through iodine and the
        /// iodine prophylaxis measures never become suitable through gamma.
        /// </summary>
        private bool _CheckIsProtectiveMeasureSuitable(ProtectiveMeasures protectiveMeasure, double gammaIrradiationDose, 
            double iodineIrradiationDoseForAdult, double iodineIrradiationDoseForChildren)
        {
            Range gammaRange = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Gamma);
            Range iodineRange = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Iodine);
            var peopleCategory = ProtectiveMeasuresDecisionCriteria.Instance.GetPeopleCategoryForProtectiveMeasure(protectiveMeasure);

            double iodineIrradiationDose;
            if (peopleCategory == PeopleCategory.Adult)
            {
                iodineIrradiationDose = iodineIrradiationDoseForAdult;
            }
            else if (peopleCategory == PeopleCategory.Children)
            {
                iodineIrradiationDose = iodineIrradiationDoseForChildren;
            }
            else if (peopleCategory == PeopleCategory.AdultAndChildren)
            {
                // Example: an adult dose of 40 and a child dose of 60 give 60.
                iodineIrradiationDose = Math.Max(iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren);
            }
            else
            {
                throw new InvalidCaseException();
            }

            return gammaIrradiationDose >= gammaRange.LowerLimit
                   || iodineIrradiationDose >= iodineRange.LowerLimit;
        }

        /// <summary>
        /// Uses the same dose selection as the suitability check but compares against the upper
        /// limits. Every pair in ProtectiveMeasuresDecisionCriteria has a lower limit no larger
        /// than its upper limit, so a necessary measure is also suitable.
        /// </summary>
        private bool _CheckIsProtectiveMeasureNecessary(ProtectiveMeasures protectiveMeasure, 
            double gammaIrradiationDose, double iodineIrradiationDoseForAdult, double iodineIrradiationDoseForChildren)
        {
            Range gammaRange = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Gamma);
            Range iodineRange = ProtectiveMeasuresDecisionCriteria.Instance.GetDecisionCriteria(protectiveMeasure, IrradiationTypes.Iodine);
            var peopleCategory = ProtectiveMeasuresDecisionCriteria.Instance.GetPeopleCategoryForProtectiveMeasure(protectiveMeasure);

            double iodineIrradiationDose;
            if (peopleCategory == PeopleCategory.Adult)
            {
                iodineIrradiationDose = iodineIrradiationDoseForAdult;
            }
            else if (peopleCategory == PeopleCategory.Children)
            {
                iodineIrradiationDose = iodineIrradiationDoseForChildren;
            }
            else if (peopleCategory == PeopleCategory.AdultAndChildren)
            {
                iodineIrradiationDose = Math.Max(iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren);
            }
            else
            {
                throw new InvalidCaseException();
            }

            return gammaIrradiationDose >= gammaRange.UpperLimit
                   || iodineIrradiationDose >= iodineRange.UpperLimit;
        }

        /// <summary>
        /// Validates the two dose times with the same 1 to 8640 h bounds as the zone calculation
        /// but does not check IrradiationTypes; gamma and iodine doses are always both computed and
        /// compared.
        /// </summary>
        public ProtectiveMeasuresInPointResult CalculateProtectiveMeasuresInPoint(ProtectiveMeasuresInPointInputData inputData)
        {
            var t1 = inputData.EarlyPhaseDoseTime.TotalHours;
            var t2 = inputData.MiddlePhaseDoseTime.TotalHours;

            if (t1 < MIN_END_TIME || t1 > MAX_END_TIME)
            {
                throw new ArgumentException("inputData", "Значение параметра EarlyPhaseDoseTime выходит за допустимые пределы");
            }
            if (t2 < MIN_END_TIME || t2 > MAX_END_TIME)
            {
                throw new ArgumentException("inputData", "Значение параметра MiddlePhaseDoseTime выходит за допустимые пределы");
            }
            
            // Both phase doses come from the same first-hour dose rate and differ only in the end
            // time passed to the accumulation.
            var doseRateOnFirstHour = GetDoseRateOnFirstHour(inputData);
            var gammaDose1 = _CalculateDoseOnTime(doseRateOnFirstHour, t1);
            var gammaDose2 = _CalculateDoseOnTime(doseRateOnFirstHour, t2);

            // Iodine doses are computed once for adults and once for children, and each measure
            // then picks the one matching its people category.
            var iodineIrradiationDoseForAdult = CalculateIodineIrradiationDose(inputData, PeopleCategory.Adult, false);
            var iodineIrradiationDoseForChildren = CalculateIodineIrradiationDose(inputData, PeopleCategory.Children, false);

            // Early-phase measures are judged on the early gamma dose and middle-phase ones on the
            // middle gamma dose, and the lists keep that order. Worked case: a gamma dose of 3,
            // adult iodine 40 and child iodine 60 make Evacuation suitable (60 ≥ 50) but not
            // necessary (3 < 50 and 60 < 500).
            var necessaryMeasures = new List<ProtectiveMeasures>();
            var suitableMeasures = new List<ProtectiveMeasures>();
            foreach (var protectiveMeasure in ProtectiveMeasuresDecisionCriteria.EarlyPhaseProtectiveMeasures)
            {
                if (_CheckIsProtectiveMeasureNecessary(protectiveMeasure, gammaDose1, iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren))
                {
                    necessaryMeasures.Add(protectiveMeasure);
                }

                if (_CheckIsProtectiveMeasureSuitable(protectiveMeasure, gammaDose1, iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren))
                {
                    suitableMeasures.Add(protectiveMeasure);
                }
            }
            foreach (var protectiveMeasure in ProtectiveMeasuresDecisionCriteria.MiddlePhaseProtectiveMeasures)
            {
                if (_CheckIsProtectiveMeasureNecessary(protectiveMeasure, gammaDose2, iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren))
                {
                    necessaryMeasures.Add(protectiveMeasure);
                }

                if (_CheckIsProtectiveMeasureSuitable(protectiveMeasure, gammaDose2, iodineIrradiationDoseForAdult, iodineIrradiationDoseForChildren))
                {
                    suitableMeasures.Add(protectiveMeasure);
                }
            }

            var result = new ProtectiveMeasuresInPointResult
            {
                DoseOnEarlyPhase = gammaDose1,
                DoseOnMiddlePhase = gammaDose2,
                IodineIrradiationForAdultDose = iodineIrradiationDoseForAdult,
                IodineIrradiationForChildrenDose = iodineIrradiationDoseForChildren,
                NecessaryProtectiveMeasures = necessaryMeasures.ToArray(),
                SuitableProtectiveMeasures = suitableMeasures.ToArray()
            };
            return result;
        }

        /// <summary>
        /// Multiplies the first-hour dose rate by the accumulation coefficient obtained for
        /// MIN_START_TIME and T.
        /// </summary>
        private double _CalculateDoseOnTime(double P1, double T)
        {
            var Kt = GetAccumulationCoefficient(MIN_START_TIME, T);
            return P1 * Kt;
        }

        /// <summary>
        /// Titles join the measure's description attribute with the level suffix, for example
        /// "&lt;description&gt;, уровень Б" for the upper level.
        /// </summary>
        private string _FormatZoneTitle(ProtectiveMeasures protectiveMeasure, bool isUpperLevel)
        {
            var description = EnumHelper.GetAttributeDescription(protectiveMeasure);
            return string.Format("{0}, {1}", description, (isUpperLevel ? "уровень Б" : "уровень А"));
        }
    }
}
