/*
 * Base for the forces results of the task kinds; it has no members of its own. The KnownType list
 * lets a member declared as Forces carry any of the seven listed derived types through
 * serialization.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(FreshetForces))]
    [System.Runtime.Serialization.KnownType(typeof(ForestFireForces))]
    [System.Runtime.Serialization.KnownType(typeof(WaterCurtainForces))]
    [System.Runtime.Serialization.KnownType(typeof(OilSpillageForces))]
    [System.Runtime.Serialization.KnownType(typeof(PoolFireForces))]
    [System.Runtime.Serialization.KnownType(typeof(ExplosiveForces))]
    [System.Runtime.Serialization.KnownType(typeof(AhovRdForces))]
    public class Forces
    {
        public Forces()
        {

        }

       
    }
}
