using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Пораженные люди
    /// </summary>
    [DataContract]
    public class AffectedPeopleBrief
    {
        /// <summary>
        /// Casualties starts non-null here. DataContractSerializer does not run constructors, so it
        /// can still be null after deserialization or assignment.
        /// </summary>
        public AffectedPeopleBrief()
        {
            Casualties = new DetailedCasualties();
        }

        /// <summary>
        /// Получает или задает дату и время наступления события
        /// </summary>
        [DataMember]
        public DateTime? DateTime { get; set; }

        /// <summary>
        /// Получает или задает количество пострадавшего, условно-здорового населения
        /// </summary>
        [DataMember]
        public int? AffectedPeople { get; set; }

        /// <summary>
        /// Получает или задает детализированную информацию о потерях
        /// </summary>
        [DataMember]
        public DetailedCasualties Casualties { get; set; }

        /// <summary>
        /// Получает агрегированное количество потерь и пораженных людей
        /// </summary>
        public int All
        {
            get
            {
                // Null fields count as zero. Killed 1, Injured 2 and AffectedPeople 10 give 13.
                int result = Casualties.All;
                if (AffectedPeople != null)
                {
                    result += AffectedPeople.Value;
                }
                return result;
            }
        }
    }
}
