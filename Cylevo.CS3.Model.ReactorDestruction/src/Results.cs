/*
 * Holds the outputs of the reactor-accident calculations as plain serializable property bags, one
 * type per kind of result. Point results carry doses, dose rates, times and attenuation
 * coefficients for a single location. Zone results wrap an EllipseZoneParameters, which describes
 * the ellipse by its depth, width, area and azimuth. Only one member computes anything:
 * EllipseZoneParameters.IsEmpty, which derives emptiness from Depth. ProtectiveMeasuresResult
 * groups one zone per protective measure in a dictionary.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Параметры эллиптической зоны: глубина (вдоль оси следа) и ширина, км; площадь, км2
    /// </summary>
    [Serializable]
    public class EllipseZoneParameters
    {
        public string Title { get; set; }

        public double Depth { get; set; }

        public double Width { get; set; }

        public double Area { get; set; }

        /// <summary>
        /// Азимут оси эллипса (направление ветра), град.
        /// </summary>
        public double Azimuth { get; set; }

        /// <summary>
        /// Зоны нет: расчёт дал нулевую глубину
        /// </summary>
        public bool IsEmpty
        {
            // Only Depth is checked, so Width and Area do not matter here. For example, Depth 0 or
            // -1 gives true, while Depth 0.5 gives false even when Width is 0. A NaN depth
            // compares false against 0, so it is reported as not empty.
            get { return Depth <= 0; }
        }
    }

    [Serializable]
    public class GammaIrradiationInPointResult
    {
        public double Dose { get; set; }

        public double DoseRate { get; set; }

        public TimeSpan Time { get; set; }

        public double AttenuationCoefficient { get; set; }

        public bool IsMeasuredDoseRateUsed { get; set; }

        public TimeSpan RadioactiveCloudArrivalTime { get; set; }
    }

    [Serializable]
    public class GammaIrradiationZoneResult
    {
        /// <summary>
        /// This has no initializer, so it stays null until the calculation assigns it. Code that
        /// reads it should check IsEmpty only after confirming it is not null.
        /// </summary>
        public EllipseZoneParameters Zone { get; set; }

        public double Dose { get; set; }

        public TimeSpan Time { get; set; }

        public double AttenuationCoefficient { get; set; }
    }

    [Serializable]
    public class GammaDoseRateZoneResult
    {
        public EllipseZoneParameters Zone { get; set; }

        public double DoseRate { get; set; }

        public TimeSpan Time { get; set; }

        public double AttenuationCoefficient { get; set; }
    }

    [Serializable]
    public class IodineIrradiationInPointResult
    {
        public double AdultDose { get; set; }

        public double ChildrenDose { get; set; }
    }

    [Serializable]
    public class IodineIrradiationZoneResult
    {
        public EllipseZoneParameters Zone { get; set; }

        public double Dose { get; set; }

        public PeopleCategory PeolpeCategory { get; set; }

        public bool IsIodineProphylaxisDone { get; set; }
    }

    /// <summary>
    /// Зона защитного мероприятия: эллипсы уровней А и Б и дозы, по которым они построены
    /// </summary>
    [Serializable]
    public class ProtectiveMeasureZone
    {
        public ProtectiveMeasures ProtectiveMeasure { get; set; }

        public AccidentPhases Phase { get; set; }

        public EllipseZoneParameters A { get; set; }

        public EllipseZoneParameters B { get; set; }

        public double DoseA { get; set; }

        public double DoseB { get; set; }

        public IrradiationTypes IrradiationTypeA { get; set; }

        public IrradiationTypes IrradiationTypeB { get; set; }
    }

    [Serializable]
    public class ProtectiveMeasuresResult
    {
        /// <summary>
        /// The property is get-only and created with the object, so callers fill this dictionary
        /// rather than replacing it. Each ProtectiveMeasures key holds at most one zone. Calling
        /// Add with a key already present throws, while the indexer overwrites the existing zone.
        /// </summary>
        public Dictionary<ProtectiveMeasures, ProtectiveMeasureZone> Zones { get; } = new Dictionary<ProtectiveMeasures, ProtectiveMeasureZone>();
    }

    [Serializable]
    public class ProtectiveMeasuresInPointResult
    {
        public double DoseOnEarlyPhase { get; set; }

        public double DoseOnMiddlePhase { get; set; }

        public double IodineIrradiationForAdultDose { get; set; }

        public double IodineIrradiationForChildrenDose { get; set; }

        /// <summary>
        /// Both measure arrays have no initializer and are null until set, so null must be told
        /// apart from an empty array when reading them.
        /// </summary>
        public ProtectiveMeasures[] NecessaryProtectiveMeasures { get; set; }

        public ProtectiveMeasures[] SuitableProtectiveMeasures { get; set; }
    }

    [Serializable]
    public class AllowedTimeInPointResult
    {
        public double Dose { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public TimeSpan Duration { get; set; }

        public double AttenuationCoefficient { get; set; }
    }

    [Serializable]
    public class EvacuationRouteResult
    {
        public double Dose { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Длина маршрута, км
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Скорость движения, км/ч
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// This is kept separately from Dose so the shielding factor used for the route can be read
        /// back alongside the result.
        /// </summary>
        public double AttenuationCoefficient { get; set; }
    }

    /// <summary>
    /// Подход радиоактивного облака в точку: время подхода, доза и точка (км, в системе следа)
    /// </summary>
    [Serializable]
    public class RadioactiveCloudInPointResult
    {
        public double X { get; set; }

        public double Y { get; set; }

        public TimeSpan TimeOfArrival { get; set; }

        public double Dose { get; set; }
    }

    /// <summary>
    /// Дозы в точке: гамма-излучения и облучения щитовидной железы взрослых и детей
    /// </summary>
    [Serializable]
    public class ReactorDestructionDosesInPoint
    {
        public double Dose { get; set; }

        public double AdultDose { get; set; }

        public double ChildrenDose { get; set; }

        public TimeSpan TimeOfArrival { get; set; }
    }

    /// <summary>
    /// Измерение мощности дозы в точке
    /// </summary>
    [Serializable]
    public class MeasurementDataPoint
    {
        /// <summary>
        /// This is an absolute date and time, unlike the TimeSpan offsets that the other result
        /// types hold.
        /// </summary>
        public DateTime DateTime { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Value is the measured dose rate at this point. It is taken together with Latitude and
        /// Longitude rather than in the X and Y coordinates of the trace system.
        /// </summary>
        public double Value { get; set; }
    }
}
