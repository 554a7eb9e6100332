/*
 * Holds integer counts of brigades, personnel and equipment for an explosion as a Forces subtype,
 * serialized through data-contract attributes. It computes nothing itself.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [DataContract]
    public class ExplosiveForces : Forces
    {
        /// <summary>
        /// Data-member wire names equal property names, such as "BrigadesFirstMedicalAid", so
        /// renaming a property changes the message field that clients read.
        /// </summary>
        [DataMember]
        public int BrigadesFirstMedicalAid { get; set; }
        [DataMember]
        public int BrigadesForOpeningProtectiveConstruction { get; set; }
        [DataMember]
        public int BulldozerQuantity { get; set; }
        [DataMember]
        public int Doctors { get; set; }
        [DataMember]
        public int EngineeringEquipments { get; set; }
        [DataMember]
        public int FireBrigades { get; set; }
        [DataMember]
        public int LinkOfPublicOrderProtection { get; set; }
        [DataMember]
        public int ManualDeblockingGroups { get; set; }
        [DataMember]
        public int MemberOfMedicalAidBrigade { get; set; }
        [DataMember]
        public int MemberOfPublicOrderProtection { get; set; }
        [DataMember]
        public int MembersOfClearingDriveways { get; set; }
        [DataMember]
        public int MembersOfEmergencyTechnicalTeam { get; set; }
        [DataMember]
        public int NumberOfFirefighters { get; set; }
        [DataMember]
        public int ParamedicalPersonnel { get; set; }
        [DataMember]
        public int PublicOrderProtection { get; set; }
        [DataMember]
        public int ReconnaissanceMemberForDeblock { get; set; }
        public int RescuersMechanizedGroup { get; set; }
        [DataMember]
        public int RescuersOfManualDeblockingGroup { get; set; }
    }
}
