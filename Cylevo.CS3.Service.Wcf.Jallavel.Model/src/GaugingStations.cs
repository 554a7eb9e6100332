/*
 * List of GaugingStation, serialized as a GaugingStationList element with GaugingStation items.
 */
using System.Collections.Generic;


namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name = "GaugingStationList", ItemName = "GaugingStation")]
    public class GaugingStations : List<GaugingStation>
    {

      
    }
}
