/*
 * Input bundle for a dam control run: an optional timestamp, the expected freshet volume and peak
 * time, valve position records, level measurements and optional pre-flooding levels.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{

    [DataContract]
    public class DamControlInputData
    {
        [DataMember]
        public DateTime? DateTime { get; set; } = null;

        /// <summary>
        /// IsRequired makes data-contract deserialization fail when this element is absent,
        /// although the value it carries may still be null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public double? ExpectedFreshetVolume { get; set; }
        [DataMember]
        public DateTime? ExpectedFreshetPeakDateTime { get; set; }

        [DataMember(IsRequired = true)]
        public ValveRecord[] ValveRecords { get; set; }
        [DataMember(IsRequired = true)]        
        public DamLevelMeasurement[] DamLevelMeasurements { get; set; }

        [DataMember(IsRequired = false)]
        public DamLevelMeasurement[] PreFloodingDamLevels { get; set; }
    }

}
