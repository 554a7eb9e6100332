/*
 * Plain mutable data holder with no logic or validation; every property can be set publicly.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class FloodPool
    {
        public double Volume { get; set; }
        public double Level { get; set; }
        /// <summary>
        /// Nullable, unlike Volume and Level, so Area can stay unset.
        /// </summary>
        public double? Area { get; set; }
        public Primitive Zone { get; set; }
        public PointD[] OverflowPoints { get; set; }
    }
}
