/*
 * Input for a pool fire calculation: the fire area, the combustible substance, the location, a
 * required Value with an optional UnitName, and a result slot. PoolFireTaskDecree404 extends it
 * with extra inputs.
 */
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class PoolFireTask:Task
    {
        /// <summary>
        /// Required, but there is no range check here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double AreaOfFire
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CombustibleSubstanceName
        {
            get;
            set;
        }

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
        public PoolFireResults Result
        {
            get;
            set;
        }

        /// <summary>
        /// Optional, unlike Value; null when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string UnitName
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Value
        {
            get;
            set;
        }

    }
}
