/*
 * One evacuation route from an evacuee object to an evacuation point, with the number of people it
 * carries and its water, road and off-road legs, each given as a distance and a point sequence.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Evacuation
{
    public class EvacuationRoute
    {
        public EvacueeObject Source { get; set; }
        public EvacuationPoint Target { get; set; }
        public int NumPeople { get; set; }
        public double WaterDistance { get; set; }
        public double RoadDistance { get; set; }
        public double OffroadDistance { get; set; }
        public PointD[] WaterPart { get; set; }
        public PointD[] OffroadPart { get; set; }
        public PointD[] RoadPart { get; set; }
    }
}
