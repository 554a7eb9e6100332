/*
 * Input for a flood evacuation calculation: evacuee objects, evacuation points, roads and the
 * flood zone. The three lists start empty, while FloodZone starts null.
 */
using Cylevo.InterMap.Geometry;
using System.Collections.Generic;

namespace Cylevo.CS3.Model.Evacuation
{
    public class FreshetEvacuationInputData
    {
        public IList<EvacueeObject> EvacueeObjects { get; set; } = new List<EvacueeObject>();
        public IList<EvacuationPoint> EvacuationPoints { get; set; } = new List<EvacuationPoint>();
        public IList<Primitive> Roads { get; set; } = new List<Primitive>();
        public Primitive FloodZone { get; set; }
    }
}
