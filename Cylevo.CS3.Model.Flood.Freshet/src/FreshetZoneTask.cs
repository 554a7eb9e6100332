using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Задача построения зоны затопления по уровням воды в точках измерения. InputData создаётся
    /// вместе с задачей.
    /// </summary>
    [DataContract]
    public class FreshetZoneTask
    {
        [DataMember]
        public FreshetZoneInputData InputData { get; set; } = new FreshetZoneInputData();

        [DataMember]
        public FreshetZoneResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }
    }

    [DataContract]
    public class FreshetZoneInputData
    {
        [DataMember]
        public int CoordSystemCode { get; set; }

        [DataMember]
        public DateTime AccidentDateTime { get; set; }

        [DataMember]
        public List<FreshetMeasuringPoint> MeasuringPoints { get; set; } = new List<FreshetMeasuringPoint>();
    }

    /// <summary>
    /// Точка измерения (прогноза) уровня воды
    /// </summary>
    [DataContract]
    public class FreshetMeasuringPoint
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Отметка уровня воды, м
        /// </summary>
        [DataMember]
        public double WaterLevel { get; set; }
    }

    [DataContract]
    public class FreshetZoneResult
    {
        /// <summary>
        /// Зоны с глубиной затопления не менее Value, м
        /// </summary>
        [DataMember]
        public List<ProbabilityZone> FloodZones { get; set; } = new List<ProbabilityZone>();

        [DataMember]
        public string FloodZoneWkt { get; set; }

        [DataMember]
        public string EmergencyZoneWkt { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        [DataMember]
        public double MaxDepth { get; set; }

        /// <summary>
        /// Площадь затопления, км2
        /// </summary>
        [DataMember]
        public double TotalFloodingArea { get; set; }

        /// <summary>
        /// Периметр зоны затопления, км
        /// </summary>
        [DataMember]
        public double TotalFloodingPerimeter { get; set; }

        [DataMember]
        public AccidentZonePopulation[] AccidentZonePopulations { get; set; }
    }
}
