namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    /// <summary>
    /// Repeats the Forces KnownType list, so sibling subclasses can also be resolved where
    /// PoolFireForces is declared.
    /// </summary>
    [System.Runtime.Serialization.KnownType(typeof(FreshetForces))]
    [System.Runtime.Serialization.KnownType(typeof(ForestFireForces))]
    [System.Runtime.Serialization.KnownType(typeof(WaterCurtainForces))]
    [System.Runtime.Serialization.KnownType(typeof(OilSpillageForces))]
    [System.Runtime.Serialization.KnownType(typeof(PoolFireForces))]
    [System.Runtime.Serialization.KnownType(typeof(ExplosiveForces))]
    [System.Runtime.Serialization.KnownType(typeof(AhovRdForces))]
    public partial class PoolFireForces : Forces
    {
        
    }

   
}
