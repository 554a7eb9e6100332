using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Evacuation
{
    public class EvacueeObject
    {
        public string Name { get; set; }
        /// <summary>
        /// A Primitive rather than a point, so a place can be a whole shape.
        /// </summary>
        public Primitive Geometry { get; set; }
        public int NumEvacuees { get; set; }
        /// <summary>
        /// Точка, из которой эвакуируют (центр объекта)
        /// </summary>
        public PointD Location { get; set; }
    }
}
