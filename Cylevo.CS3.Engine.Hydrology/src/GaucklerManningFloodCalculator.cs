/*
 * Turns flows at river cross sections into flood water levels and depths using
 * GaucklerManningFlowCalculator. Both overloads clone each section and fill in its missing
 * geometry. They then solve a water level for each section's flow, shift the section's low-water
 * depths by the rise above its Level, and recompute the flow at that level. The first overload
 * returns new states; the second writes into the states it is given.
 */
using Cylevo.CS3.Model.Hydrology;
using System.Linq;

namespace Cylevo.CS3.Engine.Hydrology
{
    /// <summary>
    /// Class for flood level calculation
    /// </summary>
    public class GaucklerManningFloodCalculator
    {
        /// <summary>
        /// Calculates flood level
        /// </summary>
        /// <param name="riverCrossSections">River cros sections with known flows (maximums or lower bounds)</param>
        /// <param name="endLevel">Optional final level (for single cross section in array only)</param>
        /// <returns>Flood level calculated</returns>
        public RiverCrossSectionState[] CalculateFlood(RiverCrossSection[] riverCrossSections, double startFlow, double? endLevel = null, double[] additionalInflow = null)
        {
            int lN = riverCrossSections.Length;

            //Расчет перетоков между створами
            double _flow = startFlow;

            double[] _riverCrossSectionFlows = new double[lN];

            // Flows accumulate downstream: with startFlow 10 and additionalInflow {2, 3}, the two
            // sections get 12 and 15. A non-null additionalInflow needs at least one entry per
            // section.
            for (int i = 0; i < lN; i++)
            {
                if (additionalInflow != null)
                    _flow += additionalInflow[i];

                _riverCrossSectionFlows[i] = _flow;
            }

            var _flowCalculator = new GaucklerManningFlowCalculator();

            for (int i = 0; i < lN; i++)
            {
                var _crossSection = riverCrossSections[i].Clone();
                // Throws InvalidOperationException when width or roughness is missing or out of
                // range, or when MaxDepth is absent and Flow is not positive; otherwise a missing
                // MaxDepth is derived from Flow.
                _flowCalculator.ComplementRiverCrossSectionCharacteristics(_crossSection);
                // The completed clone overwrites the caller's array element, so the input array is
                // modified.
                riverCrossSections[i] = _crossSection;
            }

            double[] _levels = new double[lN];

            for (int i = 0; i < lN; i++)
            {
                // Solved numerically between the bed (Level minus MaxDepth) and 10 above Level.
                _levels[i] = _flowCalculator.LevelByFlow(riverCrossSections[i], _riverCrossSectionFlows[i]);
            }

            RiverCrossSectionState[] lflopaths = riverCrossSections.
                Select(crossSection => new RiverCrossSectionState { RiverCrossSection = crossSection }).
                ToArray();

            for (int i = 0; i < lN; i++)
            {
                var _crossSection = riverCrossSections[i];
                var _state = lflopaths[i];

                double _level = _levels[i];
                // Example: Level 100, MaxDepth 2 and a solved level of 101.5 give a rise of 1.5
                // and a state MaxDepth of 3.5.
                double _relativeLevel = _level - _crossSection.Level;

                _state.Level = _level;
                _state.MaxDepth = _crossSection.MaxDepth + _relativeLevel;
                _state.AverageDepth = _crossSection.AverageDepth + _relativeLevel;
                // Recomputed from the solved level, so it can differ from the requested flow by
                // the solver's tolerance.
                _state.Flow = _flowCalculator.FlowByLevel(_crossSection, _level);
            }
            return lflopaths;
        }

        public void CalculateFlood(RiverCrossSectionState[] riverCrossSectionNetStates)
        {
            var _crossSections = riverCrossSectionNetStates.
                Select(state => state.RiverCrossSection).
                ToArray();

            // A state without a flow is treated as zero flow.
            var _flows = riverCrossSectionNetStates.
                Select(state => state.Flow.GetValueOrDefault()).
                ToArray();

            int lN = _crossSections.Length;

            double[] _riverCrossSectionFlows = _flows;

            var _flowCalculator = new GaucklerManningFlowCalculator();

            for (int i = 0; i < lN; i++)
            {
                var _crossSection = _crossSections[i].Clone();
                _flowCalculator.ComplementRiverCrossSectionCharacteristics(_crossSection);
                // Only the local array gets the clone; each state keeps its own RiverCrossSection
                // object while its depths come from the completed clone.
                _crossSections[i] = _crossSection;
            }

            double[] _levels = new double[lN];

            for (int i = 0; i < lN; i++)
            {
                _levels[i] = _flowCalculator.LevelByFlow(_crossSections[i], _riverCrossSectionFlows[i]);
            }

            for (int i = 0; i < lN; i++)
            {
                var _crossSection = _crossSections[i];
                var _state = riverCrossSectionNetStates[i];

                double _level = _levels[i];
                double _relativeLevel = _level - _crossSection.Level;

                _state.Level = _level;
                _state.MaxDepth = _crossSection.MaxDepth + _relativeLevel;
                _state.AverageDepth = _crossSection.AverageDepth + _relativeLevel;
                _state.Flow = _flowCalculator.FlowByLevel(_crossSection, _level);
            }
        }
    }
}
