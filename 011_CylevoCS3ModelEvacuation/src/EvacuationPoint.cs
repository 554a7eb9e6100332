using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Evacuation
{
    public class EvacuationPoint
    {
        public string Name { get; set; }
        public PointD Point { get; set; }
        /// <summary>
        /// Null means no capacity was given, which is distinct from a capacity of zero.
        /// </summary>
        public int? Capacity { get; set; }
    }
}
