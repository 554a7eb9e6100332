namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    /// <summary>
    /// Counts of forces for a freshet. Each value is an int and defaults to 0 when the sender omits
    /// it.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class FreshetForces : Forces
    {
        /// <summary>
        /// Войска(силы) для принятия мер по защите населения в условиях ЧС
        /// 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int AerialReconnaissanceForces { get; set; }

        /// <summary>
        /// Has no summary, but like its siblings it is a count.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int MedicalAid { get; set; }

        /// <summary>
        /// (пожарная техника – авто и мото);
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int NCars { get; set; }

        /// <summary>
        /// (плавсредства):
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int NFloatingCrafts { get; set; }

        /// <summary>
        /// Сводная команда МЧС России для проведения
        /// спасательных работ
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int PowerOfSalvation { get; set; }

        /// <summary>
        /// пункты охраны общественного порядка в зонах ЧС;
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int PublicOrderForces { get; set; }

        /// <summary>
        /// Separate from ResearchOnWaterForcesForRiver, which holds the groups on patrol boats.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int ResearchOnWaterForces { get; set; }

        /// <summary>
        /// Группы разведки на судах-дозорах
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public int ResearchOnWaterForcesForRiver { get; set; }
    }

   
}
