/*
 * Dam states computed for one moment, with the time elapsed since the last measurement.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class MomentaryDamStateResult
    {
        [DataMember]
        public DateTime DateTime { get; set; }

        [DataMember]
        public TimeSpan TimeFromLastMeasurement { get; set; }

        [DataMember]
        public DamState[] DamStates { get; set; }
    }
}
