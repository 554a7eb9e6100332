using System;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Радиационная обстановка в точке: координаты в системе следа (X — по оси следа от
    /// реактора, Y — поперёк, км) и, если есть, измеренная мощность дозы.
    /// </summary>
    [Serializable]
    public class RadiationSituationInPointInputData : ReactorDestructionInputData
    {
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Измеренная мощность дозы, мГр/ч
        /// </summary>
        public double? MeasuredDoseRate { get; set; }

        /// <summary>
        /// Время измерения от момента аварии
        /// </summary>
        public TimeSpan? MeasurementTime { get; set; }

        public override void CopyPropertiesFrom(ReactorDestructionInputData source)
        {
            base.CopyPropertiesFrom(source);
            if (source is RadiationSituationInPointInputData inPoint)
            {
                X = inPoint.X;
                Y = inPoint.Y;
                MeasuredDoseRate = inPoint.MeasuredDoseRate;
                MeasurementTime = inPoint.MeasurementTime;
            }
        }
    }

    /// <summary>
    /// Исходные данные расчёта в точке
    /// </summary>
    [Serializable]
    public class ReactorDestructionInPointInputData : RadiationSituationInPointInputData
    {
    }

    /// <summary>
    /// Доза и мощность дозы гамма-излучения в точке за интервал StartTime...EndTime
    /// </summary>
    [Serializable]
    public class GammaIrradiationInPointInputData : ReactorDestructionInPointInputData
    {
        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public RadiationShieldType RadiationShieldType { get; set; }

        /// <summary>
        /// Не учитывать время подхода радиоактивного облака
        /// </summary>
        public bool IsIgnoreRadioactiveCloudArrivalTime { get; set; }

        public override void CopyPropertiesFrom(ReactorDestructionInputData source)
        {
            base.CopyPropertiesFrom(source);
            if (source is GammaIrradiationInPointInputData gamma)
            {
                StartTime = gamma.StartTime;
                EndTime = gamma.EndTime;
                RadiationShieldType = gamma.RadiationShieldType;
                IsIgnoreRadioactiveCloudArrivalTime = gamma.IsIgnoreRadioactiveCloudArrivalTime;
            }
        }
    }

    /// <summary>
    /// Дозы облучения щитовидной железы в точке
    /// </summary>
    [Serializable]
    public class IodineIrradiationInPointInputData : ReactorDestructionInPointInputData
    {
        public bool IsIodineProphylaxisDone { get; set; }
    }

    /// <summary>
    /// Необходимые и целесообразные защитные мероприятия в точке
    /// </summary>
    [Serializable]
    public class ProtectiveMeasuresInPointInputData : ReactorDestructionInPointInputData
    {
        public TimeSpan EarlyPhaseDoseTime { get; set; }

        public TimeSpan MiddlePhaseDoseTime { get; set; }
    }

    /// <summary>
    /// Допустимое время пребывания в точке при заданной дозе (задаётся не более одного из
    /// StartTime, EndTime, Duration)
    /// </summary>
    [Serializable]
    public class AllowedTimeInPointInputData : ReactorDestructionInPointInputData
    {
        public double Dose { get; set; }

        public TimeSpan? StartTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        public TimeSpan? Duration { get; set; }

        public RadiationShieldType RadiationShieldType { get; set; }
    }

    /// <summary>
    /// Подход радиоактивного облака в точку
    /// </summary>
    [Serializable]
    public class RadioactiveCloudInPointInputData : ReactorDestructionInPointInputData
    {
        public RadiationShieldType RadiationShieldType { get; set; }
    }
}
