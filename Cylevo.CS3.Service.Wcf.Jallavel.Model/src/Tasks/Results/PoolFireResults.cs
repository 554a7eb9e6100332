/*
 * Extends Results with pool fire flame and burnout values. HeatCapacity and Thickness are
 * nullable, so null marks a value that was not set, while the other doubles default to 0.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    public class PoolFireResults : Results
    {
        [DataMember]
        public double AngleOfFlame { get; set; }
        [DataMember]
        public double FlameLength { get; set; }
        [DataMember]
        public double? HeatCapacity { get; set; }
        [DataMember]
        public double? Thickness { get; set; }
        [DataMember]
        public double TimeBurnout { get; set; }
    }
}
