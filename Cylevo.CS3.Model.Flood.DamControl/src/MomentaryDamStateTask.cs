/*
 * Pairs dam control input with a momentary state result. InputData starts as a fresh instance when
 * the task is built in code.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class MomentaryDamStateTask
    {
        [DataMember]
        public DamControlInputData InputData { get; set; } = new DamControlInputData();

        [DataMember]
        public MomentaryDamStateResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }
    }
}
