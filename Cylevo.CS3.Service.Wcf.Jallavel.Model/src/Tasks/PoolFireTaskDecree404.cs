/*
 * PoolFireTask adding ambient air density and an optional open-space population density that is
 * null when not given.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    public class PoolFireTaskDecree404 : PoolFireTask
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double AmbientAirDensity { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double? OpenSpacePopulationDensity { get; set; }
    }
}
