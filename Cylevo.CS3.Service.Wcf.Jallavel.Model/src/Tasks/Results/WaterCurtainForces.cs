/*
 * Water curtain figures for machines, neutralizer flow rate and amount, and curtain time. Unlike
 * the other force classes here, it does not derive from Forces, so it cannot be assigned to
 * Results.Forces.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    public class WaterCurtainForces
    {
        [DataMember]
        public int MachinesQuantityInShift { get; set; }
        [DataMember]
        public int MachinesTotalQuantity { get; set; }
        [DataMember]
        public double NeutralizerFlowRate { get; set; }
        [DataMember]
        public double NeutralizerQuantity { get; set; }
        [DataMember]
        public int TimeOfCurtain { get; set; }
    }
}
