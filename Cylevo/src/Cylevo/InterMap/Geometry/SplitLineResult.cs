/*
 * Logic-free property holder for a line split: point, index, ratio and distance, plus Head and
 * Tail primitives with their lengths.
 */
namespace Cylevo.InterMap.Geometry
{
    public class SplitLineResult
    {
        public double Distance { get; set; }
        public double HeadLength { get; set; }
        public double TailLength { get; set; }
        public PointD SplitPoint { get; set; }
        public int SplitIndex { get; set; }
        public double SplitRatio { get; set; }
        public Primitive Head { get; set; }
        public Primitive Tail { get; set; }
    }
}
