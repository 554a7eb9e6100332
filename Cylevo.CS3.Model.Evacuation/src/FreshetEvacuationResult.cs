/*
 * Holds evacuation routes in a list that starts empty and can be filled but not replaced.
 */
using System.Collections.Generic;

namespace Cylevo.CS3.Model.Evacuation
{
    public class FreshetEvacuationResult
    {
        public List<EvacuationRoute> Routes { get; } = new List<EvacuationRoute>();
    }
}
