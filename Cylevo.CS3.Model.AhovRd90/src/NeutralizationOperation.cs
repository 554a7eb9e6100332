/*
 * DataContract record of a neutralization plan; only [DataMember] properties are serialized, so
 * VehicleCharacteristics is left out and comes back null after a round trip.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.AhovRd90
{
    [DataContract]
    public class NeutralizationOperation
    {
        [DataMember]
        public string NeutralizerName { get; set; }
        [DataMember]
        public double NeutralizerVolume { get; set; }
        [DataMember]
        public string NeutralizerUnit { get; set; }
        [DataMember]
        public int CisternRoutQuantity { get; set; }
        [DataMember]
        public double TimeOfCisternWorkCycle { get; set; }
        [DataMember]
        public int CisternQuantity { get; set; }
        public VehicleCharacteristics VehicleCharacteristics { get; set; }
    }
}
