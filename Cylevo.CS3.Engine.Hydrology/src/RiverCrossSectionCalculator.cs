/*
 * Declares an empty internal class RiverCrossSectionCalculator with no members.
 */
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
    class RiverCrossSectionCalculator
    {
    }
}
