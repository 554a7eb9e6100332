/*
 * Freshet result with a maximum depth; FloodedCityArea has no DataMember attribute, so it is not
 * serialized.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class FreshetResults : Results
    {
        public double? FloodedCityArea { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double MaxDepth { get; set; }
    }
}
