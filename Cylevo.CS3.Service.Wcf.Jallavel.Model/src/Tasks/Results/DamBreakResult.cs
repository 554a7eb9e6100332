/*
 * Result of a dam break calculation: an array of affected objects and a list of per-gauge result
 * items. FloodingZoneBuilding is registered so the serializer can handle it inside this result.
 */
using System.Collections.Generic;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamBreak;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(FloodingZoneBuilding))]
    public class DamBreakResult:Results
    {
      
        [System.Runtime.Serialization.DataMemberAttribute]
        public AffectedObject[] AffectedObjects
        {
            get;
            set;
        }

       
        [System.Runtime.Serialization.DataMemberAttribute]
        public List<WaterGaugeResultItem> WaterGaugeResults
        {
            get;
            set;
        }
    }
}
