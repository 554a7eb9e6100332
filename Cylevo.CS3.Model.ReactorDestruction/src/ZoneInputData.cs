using System;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Зона, в которой доза гамма-излучения за StartTime...EndTime достигает Dose
    /// </summary>
    [Serializable]
    public class GammaIrradiationZoneInputData : ReactorDestructionInputData
    {
        public double Dose { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public RadiationShieldType RadiationShieldType { get; set; }
    }

    /// <summary>
    /// Зона, в которой мощность дозы на момент Time достигает DoseRate
    /// </summary>
    [Serializable]
    public class GammaDoseRateZoneInputData : ReactorDestructionInputData
    {
        public double DoseRate { get; set; }

        public TimeSpan Time { get; set; }

        public RadiationShieldType RadiationShieldType { get; set; }
    }

    /// <summary>
    /// Зона, в которой доза облучения щитовидной железы достигает Dose
    /// </summary>
    [Serializable]
    public class IodineIrradiationZoneInputData : ReactorDestructionInputData
    {
        public double Dose { get; set; }

        public PeopleCategory PeopleCategory { get; set; }

        public bool IsIodineProphylaxisDone { get; set; }
    }

    /// <summary>
    /// Зоны защитных мероприятий ранней и средней фаз
    /// </summary>
    [Serializable]
    public class ProtectiveMeasuresZonesInputData : ReactorDestructionInputData
    {
        public TimeSpan EarlyPhaseDoseTime { get; set; }

        public TimeSpan MiddlePhaseDoseTime { get; set; }

        public IrradiationTypes IrradiationTypes { get; set; }
    }

    /// <summary>
    /// Облучение на маршруте эвакуации: маршрут в системе следа (км), скорость (км/ч) и либо
    /// допустимая доза, либо время начала движения
    /// </summary>
    [Serializable]
    public class EvacuationRouteInputData : ReactorDestructionInputData
    {
        /// <summary>
        /// Точка маршрута; мощность дозы и время её измерения задаются вместе или не задаются
        /// </summary>
        [Serializable]
        public struct RoutePoint
        {
            public RoutePoint(double x, double y)
            {
                X = x;
                Y = y;
            }

            public double X { get; set; }

            public double Y { get; set; }

            /// <summary>
            /// Длина участка маршрута от предыдущей точки, км (если не задана — по координатам)
            /// </summary>
            public double? Length { get; set; }

            public double? DoseRate { get; set; }

            public TimeSpan? MeasurementTime { get; set; }
        }

        public RoutePoint[] EvacuationRoute { get; set; }

        public double? Dose { get; set; }

        public double Speed { get; set; }

        public TimeSpan? StartTime { get; set; }

        public RadiationShieldType RadiationShieldType { get; set; }
    }
}
