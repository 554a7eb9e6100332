/*
 * Input for a flood forecast from gauging station readings: the station list, the prediction date
 * and a result slot.
 */
using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class FreshetTask : Task
    {
        public FreshetTask()
        {
            // Only tasks built in code get this empty list; deserialized tasks take it from the
            // required member.
            GaugingStationCollection = new GaugingStations();
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public GaugingStations GaugingStationCollection { get; set; }

        /// <summary>
        /// Прогнозируемая дата потопа
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public DateTime PredictionDateTime { get; set; }

        
        /// <summary>
        /// Optional, and null when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public FreshetResults Result { get; set; }
    }
}
