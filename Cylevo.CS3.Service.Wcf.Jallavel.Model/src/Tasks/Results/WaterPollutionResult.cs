using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{    
    /// <summary>
    /// Результаты при загрязнений воды
    /// </summary>
    [DataContract]
    [Serializable]
    public class WaterPollutionResult : Results
    {
        /// <summary>
        /// Путь прохождения (wkt наименование)
        /// </summary>
        [DataMember]
        public string TraversingPathWkt { get; set; }
        /// <summary>
        /// Результаты по манометрам
        /// </summary>
        [DataMember]
        public List<WaterGaugeResult> WaterGauges { get; set; }
    }
}
