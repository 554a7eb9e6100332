namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// A point obstacle with an optional Tolerance; null leaves it unset.
    /// </summary>
    public class PointObstacle : RoadObstaсle
    {
        public double? Tolerance { get; set; }
    }
}
