namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    /// <summary>
    /// Has a DataContract attribute, so the DataMember attributes on its members decide
    /// what is serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class AhovRdForces : Forces
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public int GasMaskQuantity { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string MarkGasMask { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public Cylevo.CS3.Model.AhovRd90.NeutralizationOperation Neutralization { get; set; }

        /// <summary>
        /// A nested set of forces. This is one reason WaterCurtainForces must be a known type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public WaterCurtainForces WaterCurtain { get; set; }
    }
}
