using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.WaterSourcePollution
{
    /// <summary>
    /// Задача расчёта загрязнения водоисточника (реки) при сбросе вещества
    /// </summary>
    [DataContract]
    public class WaterSourcePollutionTask
    {
        [DataMember]
        public WaterSourcePollutionInputData InputData { get; set; }

        [DataMember]
        public WaterSourcePollutionResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }
    }

    /// <summary>
    /// Исходные данные расчёта загрязнения водоисточника
    /// </summary>
    [DataContract]
    public class WaterSourcePollutionInputData
    {
        /// <summary>
        /// Дата и время сброса
        /// </summary>
        [DataMember]
        public DateTime AccidentDateTime { get; set; }

        /// <summary>
        /// Время, до которого ведётся расчёт (null — всё время прохождения загрязнения)
        /// </summary>
        [DataMember]
        public DateTime? PredictionDateTime { get; set; }

        [DataMember]
        public string ChemicalAgentName { get; set; }

        /// <summary>
        /// Концентрация вещества в сбросе, мг/л
        /// </summary>
        [DataMember]
        public double Concentration { get; set; }

        /// <summary>
        /// Продолжительность сброса
        /// </summary>
        [DataMember]
        public TimeSpan EmissionsDuration { get; set; }

        /// <summary>
        /// Река покрыта льдом
        /// </summary>
        [DataMember]
        public bool IsFrost { get; set; }

        /// <summary>
        /// Сбрасывается чистое вещество
        /// </summary>
        [DataMember]
        public bool IsPureSubstance { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Шероховатость русла (имя из справочника)
        /// </summary>
        [DataMember]
        public string RoughnessFactorName { get; set; }

        /// <summary>
        /// Температура воды, °С
        /// </summary>
        [DataMember]
        public double Temperature { get; set; }

        /// <summary>
        /// Объём сброса, м3
        /// </summary>
        [DataMember]
        public double Volume { get; set; }

        /// <summary>
        /// Известные створы (дополняют найденные на карте)
        /// </summary>
        [DataMember]
        public ICollection<WaterGauge> WaterGauges { get; set; }
    }

    /// <summary>
    /// Результат расчёта загрязнения водоисточника
    /// </summary>
    [DataContract]
    public class WaterSourcePollutionResult
    {
        [DataMember]
        public List<WaterGaugeResult> WaterGauges { get; set; } = new List<WaterGaugeResult>();

        /// <summary>
        /// Участок реки, пройденный загрязнением (WKT)
        /// </summary>
        [DataMember]
        public string TraversingPathWkt { get; set; }

        [DataMember]
        public string EmergencyZoneWkt { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        [DataMember]
        public AffectedObject[] AffectedObjects { get; set; }
    }

    /// <summary>
    /// Загрязнение в створе
    /// </summary>
    [DataContract]
    public class WaterGaugeResult
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Расстояние по реке от места сброса
        /// </summary>
        [DataMember]
        public double Distance { get; set; }

        /// <summary>
        /// Наибольшая концентрация, мг/л
        /// </summary>
        [DataMember]
        public double MaximumConcentration { get; set; }

        /// <summary>
        /// Время добегания наибольшей концентрации
        /// </summary>
        [DataMember]
        public TimeSpan PollutionReachTime { get; set; }

        /// <summary>
        /// Продолжительность прохождения концентрации выше ПДК
        /// </summary>
        [DataMember]
        public TimeSpan HighConcentrationPassingDuration { get; set; }

        /// <summary>
        /// Продолжительность прохождения концентрации выше 100 ПДК
        /// </summary>
        [DataMember]
        public TimeSpan ExtremelyHighConcentrationPassingDuration { get; set; }
    }
}
