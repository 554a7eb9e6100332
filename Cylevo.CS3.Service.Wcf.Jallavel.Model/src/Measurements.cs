/*
 * List of WaterLevel readings, serialized as a collection data contract.
 */
using System.Collections.Generic;


namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.CollectionDataContractAttribute]
    public class Measurements: List<WaterLevel>
    {
       
    }
}
