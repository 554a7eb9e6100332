namespace Cylevo.CS3.Engine.Evacuation
{
    using Cylevo.CS3.Model.Evacuation;
    using Cylevo.InterMap.Geometry;
    using Cylevo.InterMap.Routing;

    /// <summary>
    /// How evacuees are assigned to evacuation objects: minimizing total distance, or filling
    /// objects in their listed order, or sending each object to its nearest point with room and
    /// placing the rest again over the points left.
    /// </summary>
    public enum EvacueesPlacementStrategy
    {
        SumDistanceMinimization,
        ByEvacuationObjectOrder,
        RepeatByRest
    }
}
