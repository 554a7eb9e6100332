/*
 * Input for a water pollution calculation: the chemical name, concentration, emission duration,
 * frost and purity flags, the source location, the volume, the water temperature, an optional
 * start time and a result slot. Unlike the other tasks with a prediction time, PredictionDateTime
 * here is nullable and optional, and no constructor sets it. IsFrost is left out of the output
 * when it is false, and readers then get false as the default.
 */
using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class WaterPollutionTask : Task
    {
        /// <summary>
        /// Время начала действия источника
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public DateTime? PredictionDateTime { get; set; }
        /// <summary>
        /// Required as an element; the string may still be empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ChemicalAgentName { get; set; }

        /// <summary>
        /// Концентрация вещества
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Concentration { get; set; }

        /// <summary>
        ///Продолжительность поступления вещества в водный объект
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public TimeSpan EmissionsDuration { get; set; }

        /// <summary>
        /// признак ледостава
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false)]
        public bool IsFrost { get; set; }

        /// <summary>
        /// Является ли вещество химически чистым
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsPureSubstance { get; set; }


        /// <summary>
        /// LatLon marks this as a latitude for validation; that check runs only when data
        /// annotations are validated, not during deserialization.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        [Cylevo.CS3.Model.Common.DataAnnotation.LatLon(Cylevo.CS3.Model.Common.DataAnnotation.LatLon.CoordType.LATITUDE)]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        [Cylevo.CS3.Model.Common.DataAnnotation.LatLon(Cylevo.CS3.Model.Common.DataAnnotation.LatLon.CoordType.LONGITUDE)]
        public double Longitude { get; set; }

        /// <summary>
        /// Required, but there is no range check, so zero or negative volumes pass.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Volume { get; set; }

        /// <summary>
        /// Температура воды
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double WaterTemperature { get; set; }

        /// <summary>
        /// Optional result, and null when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Results.WaterPollutionResult Result { get; set; }
    }
}
