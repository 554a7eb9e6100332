/*
 * Base for valve controllers. Subclasses compute a target outflow and call
 * ValvePositionByLevelAndFlow, which inverts a valve's table of outflow by level row and position
 * column to find the position giving that flow. DamCascade and DamState must be set before use,
 * since tables are fetched from DamCascade for the dam of DamState.
 */
using System;
using Cylevo.CS3.Engine.Flood.DamControl.Utils;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Engine.Flood.DamControl.ValveControllers
{
    public abstract class ValveController : IValveController
    {
        /// <summary>
        /// Column of the valve table data that holds levels; outflow columns for positions start at
        /// FirstPositionCol.
        /// </summary>
        protected const int LevelCol = 0;

        protected ValveController()
        {
        }

        public DamCascade DamCascade { get; set; }

        public DamState DamState { get; set; }

        public Dam Dam => DamState?.Object;

        public abstract void ControlDamValves(TimeSpan timeDelta);

        /// <summary>
        /// Interpolates each position's outflow between the two level rows bracketing level, then
        /// returns within the first position range whose upper outflow exceeds targetOutflow; for
        /// positions [0, 0.5, 1] with outflows 0, 40 and 90 and a target of 60, the factor is
        /// (60-40)/(90-40)=0.4, giving position 0.7.
        /// </summary>
        protected double ValvePositionByLevelAndFlow(ValveState valveState, double level, double targetOutflow)
        {
            var valve = valveState.Valve;
            var valveTable = GetValveTable(valve);

            int levelIndex = InterpolationUtils.Search(valveTable.Data, LevelCol, level);

            double levelLerpFactor = InterpolationUtils.GetClampedLerpFactor(valveTable.Data[levelIndex, LevelCol],
                                                                             valveTable.Data[levelIndex + 1, LevelCol],
                                                                             level);

            int i = 0;

            for (; i + 1 < valve.Positions.Length; i++)
            {
                double outflow1 = valveTable[levelIndex, valveTable.FirstPositionCol + i + 1];
                double outflow2 = valveTable[levelIndex + 1, valveTable.FirstPositionCol + i + 1];

                // A NaN in either row means that position has no data there, so the search
                // continues on the lower-index row without level interpolation.
                if (double.IsNaN(outflow1) || double.IsNaN(outflow2))
                {
                    return ValvePositionByFlow(valveState, levelIndex, i, targetOutflow);
                }

                double interpolatedOutflow = InterpolationUtils.Lerp(outflow1, outflow2, levelLerpFactor);

                if (interpolatedOutflow > targetOutflow)
                {
                    // Discrete valves take the lower position of the range instead of
                    // interpolating.
                    if (valve.IsDiscrete)
                        return valve.Positions[i];

                    double outflow11 = valveTable[levelIndex, valveTable.FirstPositionCol + i];
                    double outflow21 = valveTable[levelIndex + 1, valveTable.FirstPositionCol + i];

                    double prevInterpolatedOutflow = InterpolationUtils.Lerp(outflow11,
                                                                             outflow21,
                                                                             levelLerpFactor);

                    double flowLerpFactor = InterpolationUtils.GetClampedLerpFactor(prevInterpolatedOutflow,
                                                                                    interpolatedOutflow,
                                                                                    targetOutflow);

                    return InterpolationUtils.Lerp(valve.Positions[i], valve.Positions[i+1], flowLerpFactor);
                }
            }

            // No position exceeds the target, so i is now the last index and the last position is
            // returned.
            return valve.Positions[i];
        }

        /// <summary>
        /// Reads a single row i without level interpolation, starting from position j. When the
        /// next position's outflow is NaN in the current row, it moves to the next row with the
        /// same j, and it returns Positions[j] if the rows run out.
        /// </summary>
        protected double ValvePositionByFlow(ValveState valveState, int i, int j, double targetOutflow)
        {
            var valve = valveState.Valve;
            var valveTable = GetValveTable(valve);

            while (j + 1 < valve.Positions.Length)
            {
                double outflow = valveTable[i, valveTable.FirstPositionCol + j + 1];

                if (double.IsNaN(outflow))
                {
                    i++;

                    if (i >= valveTable.Data.GetLength(0))
                        break;

                    continue;
                }

                if (outflow > targetOutflow)
                {
                    if (valve.IsDiscrete)
                        return valve.Positions[j];

                    double lerpFactor = InterpolationUtils.GetClampedLerpFactor(valveTable[i, valveTable.FirstPositionCol + j],
                                                                                outflow,
                                                                                targetOutflow);

                    return InterpolationUtils.Lerp(valve.Positions[j], valve.Positions[j + 1], lerpFactor);
                }

                j++;
            }

            return valve.Positions[j];
        }

        /// <summary>
        /// Cached on the first request for the current Dam; Reset here does not clear it, so it
        /// stays tied to that first dam.
        /// </summary>
        private VolumeTable _VolumeTable;

        protected VolumeTable GetVolumeTable() =>
            _VolumeTable ?? (_VolumeTable = DamCascade.GetVolumeTable(Dam));

        /// <summary>
        /// Valve tables are fetched from DamCascade on every call, not cached.
        /// </summary>
        protected ValveTable GetValveTable(Valve valve) =>
            DamCascade.GetValveTable(valve);

        /// <summary>
        /// The default has nothing to reset; subclasses may override it.
        /// </summary>
        public virtual void Reset() { }
    }
}
