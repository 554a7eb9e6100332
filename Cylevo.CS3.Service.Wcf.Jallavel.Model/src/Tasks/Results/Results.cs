using Cylevo.CS3.Model.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
    public class Results
    {        
        /// <summary>
        /// These defaults hold only for objects built in code; DataContractSerializer does not run
        /// constructors, so a deserialized instance can carry a null Zones list.
        /// </summary>
        public Results()
        {
            this.Zones = new List<Zone>();
            // A new result counts as an emergency unless the calculation clears the flag.
            this.IsEmergencySituation = true;
        }

        /// <summary>
        /// Being virtual, this lets subclasses narrow or replace the forces member.
        /// </summary>
        [DataMember]
        public virtual Forces Forces { get; set; }              
        [DataMember]
        public string CSScale { get; set; }
        [DataMember]
        public double DamageZoneArea { get; set; }
        [DataMember]
        public double DamageZonePerimeter { get; set; }
        [DataMember]
        public bool IsEmergencySituation { get; set; }
        /// <summary>
        /// The constructor leaves this null, so callers must handle both null and a zero-length
        /// array.
        /// </summary>
        [DataMember]
        /// <summary>
        /// Массив, где каждый элемент - процент поражения определенной категории населения. И массив нулевой длины, если не посчитанно
        /// </summary>
        /// <remarks>Вроде, могла бы быть свойством объекта зоны поражения, но совершенно неочевидный последовательный порядок [0, 100] или [100, 0], а могут быть продефолтные [0, 0]</remarks>
        public AccidentZonePopulation[] PopulationLoss { get; set; }
        [DataMember]
        public WarningZone WarningZone { get; set; }
        [DataMember]
        public List<Zone> Zones { get; set; } 
    }
}
