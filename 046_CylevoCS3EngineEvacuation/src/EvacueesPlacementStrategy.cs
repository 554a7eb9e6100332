namespace Cylevo.CS3.Engine.Evacuation
{
    using Cylevo.CS3.Model.Evacuation;
    using Cylevo.InterMap.Geometry;
    using Cylevo.InterMap.Routing;

    /// <summary>
    /// How evacuees are assigned to evacuation objects: minimizing total distance, or filling
    /// objects in their listed order.
    /// </summary>
    public enum EvacueesPlacementStrategy
    {
        SumDistanceMinimization,
        ByEvacuationObjectOrder
    }
}
