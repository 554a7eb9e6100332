/*
 * Pairs a river pollution run's input with its result; IsResult is stored, not derived from
 * Result.
 */
namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    public class RiverOilPollutionTask
    {
        public RiverOilPollutionInputData InputData { get; set; }
        public RiverOilPollutionResult Result { get; set; }

        public bool IsResult { get; set; }
    }
}
