/*
 * Clears flood-level cells that cannot be reached from any flood point through wet ground. Each
 * flood point becomes a seed, moved to the lowest relief cell in its 3×3 neighbourhood. A
 * breadth-first flood over eight neighbours then marks every reachable cell in a mask grid, and
 * unmarked cells are set to NoWaterLevel. The relief and flood grids are indexed differently, so a
 * row/column offset computed once per call turns flood indexes into relief indexes. The grid
 * references sit in fields only while RomoveIsolatedComponents runs and are nulled in its finally
 * block, so the private helpers work only during that call.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.FloodZone
{
    internal class FloodConnectivityFilter
    {


        /// <summary>
        /// Value written into disconnected cells; negative infinity matches the empty value of the
        /// flood level grid built in FloodGridCalculator.
        /// </summary>
        public float NoWaterLevel { get; set; } = float.NegativeInfinity;

        public void RomoveIsolatedComponents(IGridF floodLevelGrid, IGridF reliefGrid,
            IEnumerable<FloodPoint> floodPoints)
        {
            try
            {
                _ReliefGrid = reliefGrid;
                _FloodLevelGrid = floodLevelGrid;
                _MaskGrid = BlockGridF.ConstructCompatible(floodLevelGrid);
                _Queue = new Queue<Pos2I>();
                // Must run after both grid fields are assigned, because _FindLowerNear and _Flood
                // read the offsets it sets.
                _CalculateReliefOffset();

                foreach (FloodPoint floodPoint in floodPoints)
                {
                    Pos2I posInFlood = _FloodLevelGrid.GetNearestPosition(floodPoint.Point);
                    // If no neighbour lies inside the relief, or the lookup throws, the original
                    // cell is kept.
                    posInFlood = _FindLowerNear(posInFlood, 1);
                    if (_FloodLevelGrid.Contains(posInFlood))
                    {
                        _Queue.Enqueue(posInFlood);
                        // Seeds are marked when queued, like every other cell, so _FloodTo never
                        // queues them again.
                        _MaskGrid[posInFlood] = _FullValue;
                    }
                }

                _Flood();
                foreach (Pos2I posInFlood in _FloodLevelGrid.GetCellPositions())
                {
                    // Every cell reached by the flood holds _FullValue, so only cells whose mask
                    // still equals _EmptyValue are cleared.
                    if (_MaskGrid[posInFlood] == _EmptyValue)
                        _FloodLevelGrid[posInFlood] = NoWaterLevel;
                }
            }
            finally
            {
                _ReliefGrid = null;
                _FloodLevelGrid = null;
                _MaskGrid = null;
            }
        }

        /// <summary>
        /// Finds the relief cell nearest to flood cell (0,0); adding this offset to any flood index
        /// gives the relief index. For example, if the flood origin falls in relief cell (120, 45),
        /// flood cell (3, 7) reads relief (123, 52).
        /// </summary>
        private void _CalculateReliefOffset()
        {
            var floodPoint = _FloodLevelGrid.GetPoint(0, 0);
            var pos = _ReliefGrid.GetNearestPosition(floodPoint);

            _ReliefRowOffset = pos.Row;
            _ReliefColOffset = pos.Col;

        }

        private Pos2I _FindLowerNear(Pos2I center, int radius)
        {
            try
            {
                var found = center;
                double z = double.PositiveInfinity;

                for (int di = -radius; di <= radius; di++)
                {
                    for (int dj = -radius; dj <= radius; dj++)
                    {
                        Pos2I pos = Pos2I.Offset(center, di, dj);
                        if (!_ReliefGrid.Contains(pos.Row + _ReliefRowOffset, pos.Col + _ReliefColOffset))
                            continue;
                        double c = _ReliefGrid[pos.Row + _ReliefRowOffset, pos.Col + _ReliefColOffset];

                        if (c < z)
                        {
                            z = c;
                            found = pos;
                        }
                    }
                }

                return found;
            }
            catch (Exception)
            {
                return center;
            }
        }

        private void _Flood()
        {
            while (_Queue.Count > 0)
            {
                var pos = _Queue.Dequeue();

                if (!_ReliefGrid.Contains(pos.Row + _ReliefRowOffset, pos.Col + _ReliefColOffset))
                    continue;

                float reliefLevel = _ReliefGrid[pos.Row + _ReliefRowOffset, pos.Col + _ReliefColOffset];
                // A dry cell stays marked and so keeps its level, but it does not spread to its
                // neighbours. A cell is dry here when its flood level is below the relief, which
                // includes negative infinity, or when its relief is NaN.
                if (_FloodLevelGrid[pos] < reliefLevel || float.IsNaN(reliefLevel))
                   continue;

                _FloodTo(pos.Row - 1, pos.Col);
                _FloodTo(pos.Row + 1, pos.Col);
                _FloodTo(pos.Row, pos.Col - 1);
                _FloodTo(pos.Row, pos.Col + 1);

                _FloodTo(pos.Row - 1, pos.Col - 1);
                _FloodTo(pos.Row - 1, pos.Col + 1);
                _FloodTo(pos.Row + 1, pos.Col - 1);
                _FloodTo(pos.Row + 1, pos.Col + 1);
            }
        }

        /// <summary>
        /// Marking happens on enqueue, so a cell is queued at most once per call.
        /// </summary>
        private void _FloodTo(int row, int col)
        {
            Pos2I pos = new Pos2I(row, col);

            if (!_FloodLevelGrid.Contains(pos))
                return;

            if (_MaskGrid[pos] == _FullValue)
                return;

            _MaskGrid[pos] = _FullValue;
            _Queue.Enqueue(pos);
        }

        private const float _EmptyValue = 0.0f;
        private const float _FullValue = 1.0f;
        private int _ReliefRowOffset;
        private int _ReliefColOffset;

        private IGridF _ReliefGrid;
        private IGridF _FloodLevelGrid;
        private BlockGridF _MaskGrid;
        private Queue<Pos2I> _Queue;
    }
}
