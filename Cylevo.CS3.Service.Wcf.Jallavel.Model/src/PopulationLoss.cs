/*
 * Obsolete holder for a name, a loss count and a loss percentage, with child entries that can form
 * a tree.
 */
using System;
using System.Collections.Generic;


namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Obsolete("Заменить на класс Cylevo.CS3.Model.Common.AccidentZonePopulation")]
    [System.Runtime.Serialization.DataContractAttribute]
    public class PopulationLoss
    {
        public PopulationLoss()
        {
            ChildObjects = new List<PopulationLoss>();
        }

        /// <summary>
        /// Has no DataMember attribute, so the children are not serialized; since constructors are
        /// skipped on deserialization, this is null there rather than empty.
        /// </summary>
        public IList<PopulationLoss> ChildObjects { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int Loss { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double LossInPercent { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Name { get; set; }
    }
}
