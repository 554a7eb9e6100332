/*
 * Carries integer counts of personnel, vehicles, formations and equipment for a pool fire task
 * result as a WCF data contract, extending the shared Forces type. Only properties marked with
 * DataMember travel on the wire.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    public partial class PoolFireForces : Forces
    {        
        /// <summary>
        /// DataContractSerializer does not run this constructor when it reads incoming data, so any
        /// setup added here would be skipped on the receiving side.
        /// </summary>
        public PoolFireForces() : base() { }
        /// <summary>
        /// With no Name given, the property name itself is the contract member name, so renaming a
        /// property breaks compatibility with existing clients.
        /// </summary>
        [DataMember]
        public int AmbulanceCarQuantity { get; set; }
        [DataMember]
        public int ASLNK { get; set; }
        [DataMember]
        public int ASM { get; set; }
        [DataMember]
        public int Atke { get; set; }
        [DataMember]
        public int ATKG { get; set; }
        [DataMember]
        public int ATKT { get; set; }
        [DataMember]
        public int ATKVK { get; set; }
        [DataMember]
        public int Beds { get; set; }
        [DataMember]
        public int FireTruckQuantity { get; set; }
        [DataMember]
        public int MeansOfSalvationPeopleFromUpperFloors { get; set; }
        [DataMember]
        public int MemberOfMedicalAidBrigade { get; set; }
        [DataMember]
        public int MemberOfSpecialisedMedicalAidBrigade { get; set; }
        [DataMember]
        public int NumberOfFirefighters { get; set; }
        [DataMember]
        public int Oopf { get; set; }
        [DataMember]
        public int PowerStationQuantity { get; set; }
        [DataMember]
        public int PumpingWaterMeans { get; set; }
        [DataMember]
        public int ReconnaissanceFormations { get; set; }
        [DataMember]
        public int SearchAndRescueFormations { get; set; }
        [DataMember]
        public int SNLKFormations { get; set; }
        [DataMember]
        public int SpecialEquipmentQuantity { get; set; }
        /// <summary>
        /// An unset count is sent as 0, so a receiver cannot tell zero from absent.
        /// </summary>
        [DataMember]
        public int SpecialisedAmbulanceCarQuantity { get; set; }
    }
}
