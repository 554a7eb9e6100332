/*
 * Pairs dam control input with its result and an IsResult flag.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class DamControlTask
    {
        /// <summary>
        /// The initializer gives a task built in code a non-null InputData. Data-contract
        /// deserialization skips initializers.
        /// </summary>
        [DataMember]
        public DamControlInputData InputData { get; set; } = new DamControlInputData();

        [DataMember]
        public DamControlResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }
    }
}
