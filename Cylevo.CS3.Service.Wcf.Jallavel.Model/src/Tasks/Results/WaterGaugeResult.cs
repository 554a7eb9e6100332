/*
 * One entry of WaterPollutionResult.WaterGauges, holding a position, distance, peak concentration
 * and three durations as TimeSpan values.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    [Serializable]
    public class WaterGaugeResult
    {
        [DataMember]
        public double Distance { get; set; }
        [DataMember]
        public TimeSpan ExtremelyHighConcentrationPassingDuration { get; set; }
        [DataMember]
        public TimeSpan HighConcentrationPassingDuration { get; set; }
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }
        [DataMember]
        public double MaximumConcentration { get; set; }
        [DataMember]
        public TimeSpan PollutionReachTime { get; set; }
    }
 
}
