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
        /// <summary>
        /// Идентификатор ПВР
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Широта и долгота (WGS 84) точки
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
