/*
 * Forest fire forces expressed as three Range values, for machines, people and water.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    public class ForestFireForces : Forces
    {                
        public ForestFireForces()
            : base()
        {
            // The constructor gives new objects non-null ranges, but data-contract deserialization
            // skips constructors, so a Range missing from an incoming message stays null.
            this.WaterQuantity = new Range();
            this.MachinesQuantity = new Range();
            this.PeopleQuantity = new Range();            
        }
        [DataMember]
        public Range MachinesQuantity { get; set; }
        [DataMember]
        public Range PeopleQuantity { get; set; }
        [DataMember]
        public Range WaterQuantity { get; set; }
    }
}
