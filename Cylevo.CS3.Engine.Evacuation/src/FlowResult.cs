/*
 * Carries a flow amount and its total cost as settable values.
 */
namespace Cylevo.CS3.Engine.Evacuation
{
    public class FlowResult
    {
        public int Flow { get; set; }
        public int FlowCost { get; set; }

        public FlowResult() { }
    }
}
