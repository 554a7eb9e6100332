/*
 * Input for an oil spill calculation: the location and volume are required, and an optional result
 * holds lists of contact points and river pollution points.
 */
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class OilSpillageTask:Task
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Latitude
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Longitude
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public OilSpillageResults Result
        {
            get;
            set;
        }

        /// <summary>
        /// Required, but there is no range check, so zero or negative volumes pass.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public double Volume
        {
            get;
            set;
        }

        
    }
}
