/*
 * Input for an explosion calculation: the location, the explosive agent and its mass, the rescue
 * operation start and duration, and a results slot. BleveTask and SolidExplosiveTask extend it,
 * and Task registers all three as known types.
 */
using System;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class BlastTask:Task
    {
        /// <summary>
        /// Время начала работы спасательных службы
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public DateTime? BeginningRescueOperation
        {
            get;
            set;
        }


        /// <summary>
        /// Продолжительность работы РСЧС, мин.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int DurationRescueOperation
        {
            get;
            set;
        }

        /// <summary>
        /// Required only as an element; an empty string still deserializes.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ExplosiveAgent
        {
            get;
            set;
        }



        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Latitude {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Longitude {
            get;
            set;
        }

        /// <summary>
        /// No range check here, so a zero or negative mass passes through to the calculation.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double MassOfAgent
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as the base Results type, so a derived result object serializes only if the
        /// serializer knows that type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Results.Results Result
        {
            get;
            set;
        }

       
    }
}
