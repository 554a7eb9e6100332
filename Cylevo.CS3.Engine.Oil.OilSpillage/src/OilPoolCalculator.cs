/*
 * Computes oil pools on a relief grid from a start point. FloodPoolByVolume grows a priority flood
 * outward from the node nearest the point and records each grid cell with the fill level at which
 * it was first reached. It then searches for the level whose volume over those cells matches the
 * requested one and can also build the pool outline and area. HasCapacity and DoOnPoolCells run a
 * second flood below a fixed level: one sums cell volumes until a target is met, the other passes
 * each pool cell to a callback. All three public methods use the instance-wide queue and clear it
 * in finally, so calls on one instance must not overlap.
 */
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Hydrology;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public class OilPoolCalculator
    {
        /// <summary>
        /// One grid cell collected by FloodPoolByVolume. Pos is the node at its (row,col) corner,
        /// and its four corners are (row,col), (row,col+1), (row+1,col) and (row+1,col+1), matching
        /// the reads in _AddCellIfNotAddedAndMarkPosition.
        /// </summary>
        private struct Cell
        {
            public Pos2I Pos { get; set; }
            /// <summary>
            /// Fill level at which the cell was first touched. Every queued level is at least the
            /// level just taken, so with lowest-first dequeuing cells enter the list in
            /// non-decreasing Level order, and FloodPoolByVolume uses the first and last Level as
            /// its search range.
            /// </summary>
            public float Level { get; set; }
            /// <summary>
            /// Relief heights: Z11 at (row,col), Z12 at (row,col+1), Z21 at (row+1,col), Z22 at
            /// (row+1,col+1).
            /// </summary>
            public float Z11 { get; set; }
            public float Z12 { get; set; }
            public float Z21 { get; set; }
            public float Z22 { get; set; }
            /// <summary>
            /// oilGrid values at the same four corners, in the same order as Z11..Z22.
            /// </summary>
            public float Old11 { get; set; }
            public float Old12 { get; set; }
            public float Old21 { get; set; }
            public float Old22 { get; set; }
        }


        /// <summary>
        /// Sentinel for unset nodes in the block grids. Depths are stored as level minus height, so
        /// a dry node exactly one unit above the level also stores -1 and reads as unset; such a
        /// node is never queued, because its height is not below the level.
        /// </summary>
        private const float NOT_FLOODED = -1f;

        /// <summary>
        /// Block size passed to every BlockGridF this class creates.
        /// </summary>
        private const int BLOCK_SIZE = 32;
        /// <summary>
        /// Equals 1/√2 ≈ 0.7071; used as distFactor in _LowestNeighbour it would scale a drop of 2
        /// units to a delta of about -1.414.
        /// </summary>
        private static readonly float DIAGONAL_DIST_FACTOR = (float)(1 / Math.Sqrt(2));


        /// <summary>
        /// Every volume in this class comes from its CalculateFloodedCellVolume, given a level,
        /// four corner heights and the cell size.
        /// </summary>
        private FloodPoolCalculator _FloodPoolCalculator = new FloodPoolCalculator();
        /// <summary>
        /// HasCapacity and DoOnPoolCells also clear it on entry, while FloodPoolByVolume relies on
        /// the previous call's finally having emptied it.
        /// </summary>
        private PriorityQueue<float, Pos2I> _Queue = new PriorityQueue<float, Pos2I>();


        /// <summary>
        /// Per-call visited/depth grid for HasCapacity and DoOnPoolCells, null outside those calls.
        /// Every node looked at gets level minus its relief, so a node still at NOT_FLOODED has not
        /// been seen yet.
        /// </summary>
        private BlockGridF _FloodDepthGrid;

        /// <summary>
        /// When false, FloodPoolByVolume leaves Zone and Area unset and skips the contour step; a
        /// zero volume still returns an empty zone and zero area.
        /// </summary>
        public bool IsCalculateZonesAndAreas { get; set; } = true;


        /// <summary>
        /// relief and oilGrid are indexed with the same rows and columns. Cells are collected only
        /// until the running estimate passes volume, and the exact level is then solved over those
        /// collected cells alone.
        /// </summary>
        public FloodPool FloodPoolByVolume(IGridF relief, IGridF oilGrid, PointD point, double volume)
        {
            if (volume < 0)
                throw new ArgumentOutOfRangeException("volume", "Параметр volume должен быть неотрицательным");
            // A zero volume needs no flood: the pool is an empty polygon at the relief height
            // interpolated at the point. Here the negative check runs first, unlike in
            // HasCapacity.
            if (volume == 0)
                return new FloodPool()
                {
                    Area = 0,
                    Level = relief.GetBilinear(point),
                    Volume = 0,
                    Zone = PrimitiveFactory.EmptyPolygon(relief.CoordinateSystemCode)
                };
            try
            {
                var cellSize = relief.StepX; // sell x и sell y одинаковы по размерам
                var cells = new List<Cell>();
                var markedPositions = new HashSet<Pos2I>();

                // Per node, the lowest level at which flooding has reached it. +∞ means unreached,
                // so the first _FloodTo to any node always succeeds.
                var bigSpillageGrid =
                    new BlockGridF(cellSize, BLOCK_SIZE, float.PositiveInfinity)
                    {
                        StartPoint = relief.StartPoint
                    };

                var beginRow = relief.StartRow;
                var beginCol = relief.StartCol;
                var endRow = relief.EndRow;
                var endCol = relief.EndCol;

                var firstPoint = relief.GetNearestPosition(point);
                var firstLevel = relief[firstPoint];

                _Queue.Enqueue(firstLevel, firstPoint);
                bigSpillageGrid[firstPoint] = firstLevel;


                // Starting at +∞ stops the first pass from adding a rise term, because the first
                // dequeued level is then below prevMinLevel.
                var minLevel = float.PositiveInfinity;
                var area = 0d;
                var sumVolume = 0d;
                var pos = default(Pos2I);
                // Each pass takes a queued node with its flood level, registers the four cells
                // that share it as a corner, updates the volume estimate, then offers that level
                // to the node's eight neighbours.
                while (_Queue.Count > 0)
                {
                    var prevMinLevel = minLevel;
                    _Queue.Dequeue(out minLevel, out pos);

                    // The four cells around pos have top-left corners (r-1,c-1), (r-1,c), (r,c-1)
                    // and (r,c). Each test keeps all four corners of that cell inside the relief's
                    // row and column range, and a cell touched again from another node keeps the
                    // level of its first touch.
                    if (pos.Row - 1 >= relief.StartRow && pos.Col - 1 >= relief.StartCol)
                        _AddCellIfNotAddedAndMarkPosition(pos.Row - 1, pos.Col - 1, minLevel, cells, markedPositions, relief, oilGrid, ref area, ref sumVolume);
                    if (pos.Row - 1 >= relief.StartRow && pos.Col + 1 < relief.EndCol)
                        _AddCellIfNotAddedAndMarkPosition(pos.Row - 1, pos.Col, minLevel, cells, markedPositions, relief, oilGrid, ref area, ref sumVolume);
                    if (pos.Row + 1 < relief.EndRow && pos.Col - 1 >= relief.StartCol)
                        _AddCellIfNotAddedAndMarkPosition(pos.Row, pos.Col - 1, minLevel, cells, markedPositions, relief, oilGrid, ref area, ref sumVolume);
                    if (pos.Row + 1 < relief.EndRow && pos.Col + 1 < relief.EndCol)
                        _AddCellIfNotAddedAndMarkPosition(pos.Row, pos.Col, minLevel, cells, markedPositions, relief, oilGrid, ref area, ref sumVolume);


                    // sumVolume is only an estimate that decides when enough cells are collected;
                    // the level comes from the solver below. Breaking here keeps the last node's
                    // cells but queues none of its neighbours and adds no rise term.
                    if (sumVolume > volume)
                        break;

                    // Raising the surface lifts every cell collected so far. With 3 cells of 2 m
                    // side (area 12 m²) and a rise from 10.0 to 10.5, 0.5 × 12 = 6 m³ is added;
                    // nothing is added while the level stays the same.
                    if (minLevel > prevMinLevel)
                        sumVolume += (minLevel - prevMinLevel) * area;

                    // Eight-neighbour expansion. The middle column needs no column check because
                    // pos itself is in range, and _FloodTo queues a neighbour only when this
                    // lowers its stored level.
                    if (pos.Row - 1 >= beginRow)
                    {
                        if (pos.Col - 1 >= beginCol)
                            _FloodTo(pos.Row - 1, pos.Col - 1, minLevel, relief, bigSpillageGrid);

                        _FloodTo(pos.Row - 1, pos.Col, minLevel, relief, bigSpillageGrid);

                        if (pos.Col + 1 < endCol)
                            _FloodTo(pos.Row - 1, pos.Col + 1, minLevel, relief, bigSpillageGrid);
                    }

                    if (pos.Col - 1 >= beginCol)
                        _FloodTo(pos.Row, pos.Col - 1, minLevel, relief, bigSpillageGrid);

                    if (pos.Col + 1 < endCol)
                        _FloodTo(pos.Row, pos.Col + 1, minLevel, relief, bigSpillageGrid);

                    if (pos.Row + 1 < endRow)
                    {
                        if (pos.Col - 1 >= beginCol)
                            _FloodTo(pos.Row + 1, pos.Col - 1, minLevel, relief, bigSpillageGrid);

                        _FloodTo(pos.Row + 1, pos.Col, minLevel, relief, bigSpillageGrid);

                        if (pos.Col + 1 < endCol)
                            _FloodTo(pos.Row + 1, pos.Col + 1, minLevel, relief, bigSpillageGrid);
                    }
                }

                // Tolerance for the level solver and also the width of the band searched for
                // plateau levels below.
                var eps = 0.0001;

                // Searches between the lowest and highest collected Level for the level at which
                // _VolumeByLevel equals volume. cells must not be empty: First on an empty list
                // throws InvalidOperationException, as when no whole cell around the start node
                // lies inside the grid.
                var level = DichotomySolver.Solve(cells.First().Level, cells.Last().Level,
                    lev => _VolumeByLevel((float)lev, cells, cellSize, out _), volume, eps);

                // Distinct recorded cell levels in [level, level + eps). Many cells sharing one
                // Level make the volume jump at that level, so the solver can land just under it.
                var levels = cells.Where(cell => cell.Level >= level && cell.Level < level + eps).Select(cell => cell.Level).Distinct().ToArray();

                FloodPool result = null;

                foreach (var cellLevel in levels)
                {
                    var vol = _VolumeByLevel(cellLevel, cells, cellSize, out var volumeDelta);

                    // vol counts cells with Level ≤ cellLevel and volumeDelta only those with
                    // Level == cellLevel, so vol − volumeDelta is the volume just before that
                    // group joins. If the target falls inside that jump, the pool is reported at
                    // cellLevel with the lower volume. Example: vol 120, delta 20, volume 110
                    // gives 100 < 110 < 120, so Volume is 100.
                    if (volume > vol - volumeDelta && volume < vol)
                    {
                        result = new FloodPool
                        {
                            Level = cellLevel,
                            Volume = vol - volumeDelta,
                            OverflowPoints = _GetOverflowPoints(cellLevel, cells, relief)
                        };
                        break;
                    }
                }

                // No jump straddles the target, so the solved level and the requested volume are
                // kept, with no overflow points.
                if (result == null)
                {
                    result = new FloodPool
                    {
                        Level = level,
                        Volume = volume,
                    };
                }


                // The zone is built only from cells reached below the final level.
                if (IsCalculateZonesAndAreas)
                {
                    result.Zone = _GetFloodPoolZone((float)result.Level, cells, relief);
                    result.Area = GeoOp.Area(result.Zone);
                }
                return result;
            }
            finally
            {
                // Runs on return and on exceptions, so the shared queue starts empty for the next
                // call.
                _Queue.Clear();
            }
        }

        /// <summary>
        /// Tells whether the basin reachable from point below level holds at least volume. Only
        /// nodes strictly below level are queued, and the oil-adjusted cell volumes are summed
        /// until they reach volume (true) or the basin is used up (false).
        /// </summary>
        public bool HasCapacity(IGridF relief, IGridF oilGrid, PointD point, double volume, double level)
        {
            // Zero is answered before the negative check, so it is true even when the start point
            // lies above level.
            if (volume == 0)
                return true;
            if (volume < 0)
                throw new ArgumentOutOfRangeException("volume", "Объём должен быть неотрицательным");
            try
            {
                var firstPoint = relief.GetNearestPosition(point);

                var cellSize = relief.StepX;

                var _level = (float)level;
                var cellsVolume = 0d;

                _Queue.Clear();
                _FloodDepthGrid = new BlockGridF(cellSize, BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };

                var firstLevel = relief[firstPoint];

                // A start node above level cannot hold anything.
                if (firstLevel > level)
                    return false;

                _Queue.Enqueue(firstLevel, firstPoint);
                // The seed's depth is zero or positive, so it is never mistaken for an unseen node
                // and queued again.
                _FloodDepthGrid[firstPoint] = (float)(level - firstLevel);


                var h22 = 0f;
                var pos = default(Pos2I);
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue(out h22, out pos);

                    // Neighbours outside the relief read as level + 1, above the surface, so they
                    // count as dry and are never queued. h22 is the dequeued priority, which
                    // equals the relief at pos because every node is queued with its own height.
                    var h11 = relief.TryGet(pos.Row - 1, pos.Col - 1) ?? _level + 1;
                    var h12 = relief.TryGet(pos.Row - 1, pos.Col) ?? _level + 1;
                    var h13 = relief.TryGet(pos.Row - 1, pos.Col + 1) ?? _level + 1;
                    var h21 = relief.TryGet(pos.Row, pos.Col - 1) ?? _level + 1;
                    var h23 = relief.TryGet(pos.Row, pos.Col + 1) ?? _level + 1;
                    var h31 = relief.TryGet(pos.Row + 1, pos.Col - 1) ?? _level + 1;
                    var h32 = relief.TryGet(pos.Row + 1, pos.Col) ?? _level + 1;
                    var h33 = relief.TryGet(pos.Row + 1, pos.Col + 1) ?? _level + 1;

                    // Missing oil values fall back to level + 1, except o11, which falls back to
                    // one unit below h11.
                    var o11 = oilGrid.TryGet(pos.Row - 1, pos.Col - 1) ?? h11 - 1;
                    var o12 = oilGrid.TryGet(pos.Row - 1, pos.Col) ?? _level + 1;
                    var o13 = oilGrid.TryGet(pos.Row - 1, pos.Col + 1) ?? _level + 1;
                    var o21 = oilGrid.TryGet(pos.Row, pos.Col - 1) ?? _level + 1;
                    var o22 = oilGrid.TryGet(pos.Row, pos.Col) ?? _level + 1;
                    var o23 = oilGrid.TryGet(pos.Row, pos.Col + 1) ?? _level + 1;
                    var o31 = oilGrid.TryGet(pos.Row + 1, pos.Col - 1) ?? _level + 1;
                    var o32 = oilGrid.TryGet(pos.Row + 1, pos.Col) ?? _level + 1;
                    var o33 = oilGrid.TryGet(pos.Row + 1, pos.Col + 1) ?? _level + 1;


                    // Each cell is counted by exactly one flooded corner, chosen in the order
                    // top-left, top-right, bottom-left, bottom-right. The cell below-right of pos
                    // has pos as its top-left corner, so it is always counted.
                    cellsVolume += CalculateFloodedCellVolume(level, h22, h23, h32, h33, o22, o23, o32, o33, cellSize);

                    // Left cell: pos is its top-right corner, so it is counted only when its
                    // top-left h21 is dry. Up cell: pos is its bottom-left corner, so h12 and h13
                    // must be dry. Up-left cell: pos is its bottom-right corner, so h11, h12 and
                    // h21 must all be dry.
                    if (h21 > level)
                        cellsVolume += CalculateFloodedCellVolume(level, h21, h22, h31, h32, o21, o22, o31, o32, cellSize);
                    if (h12 > level && h13 > level)
                        cellsVolume += CalculateFloodedCellVolume(level, h12, h13, h22, h23, o12, o13, o22, o23, cellSize);
                    if (h11 > level && h12 > level && h21 > level)
                        cellsVolume += CalculateFloodedCellVolume(level, h11, h12, h21, h22, o11, o12, o21, o22, cellSize);

                    // Checked after each node, so the basin is explored only as far as needed.
                    if (cellsVolume >= volume)
                        return true;

                    // A neighbour below level is queued only the first time it is seen. Its depth
                    // is written whether or not it is queued, so dry neighbours are marked too.
                    if (h11 < level && _FloodDepthGrid[pos.Row - 1, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h11, new Pos2I(pos.Row - 1, pos.Col - 1));
                    _FloodDepthGrid[pos.Row - 1, pos.Col - 1] = _level - h11;

                    if (h12 < level && _FloodDepthGrid[pos.Row - 1, pos.Col] == NOT_FLOODED)
                        _Queue.Enqueue(h12, new Pos2I(pos.Row - 1, pos.Col));
                    _FloodDepthGrid[pos.Row - 1, pos.Col] = _level - h12;

                    if (h13 < level && _FloodDepthGrid[pos.Row - 1, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h13, new Pos2I(pos.Row - 1, pos.Col + 1));
                    _FloodDepthGrid[pos.Row - 1, pos.Col + 1] = _level - h13;

                    if (h21 < level && _FloodDepthGrid[pos.Row, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h21, new Pos2I(pos.Row, pos.Col - 1));
                    _FloodDepthGrid[pos.Row, pos.Col - 1] = _level - h21;

                    if (h23 < level && _FloodDepthGrid[pos.Row, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h23, new Pos2I(pos.Row, pos.Col + 1));
                    _FloodDepthGrid[pos.Row, pos.Col + 1] = _level - h23;

                    if (h31 < level && _FloodDepthGrid[pos.Row + 1, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h31, new Pos2I(pos.Row + 1, pos.Col - 1));
                    _FloodDepthGrid[pos.Row + 1, pos.Col - 1] = _level - h31;

                    if (h32 < level && _FloodDepthGrid[pos.Row + 1, pos.Col] == NOT_FLOODED)
                        _Queue.Enqueue(h32, new Pos2I(pos.Row + 1, pos.Col));
                    _FloodDepthGrid[pos.Row + 1, pos.Col] = _level - h32;

                    if (h33 < level && _FloodDepthGrid[pos.Row + 1, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h33, new Pos2I(pos.Row + 1, pos.Col + 1));
                    _FloodDepthGrid[pos.Row + 1, pos.Col + 1] = _level - h33;
                }

                // The whole basin below level was visited without reaching volume.
                return false;
            }
            finally
            {
                _FloodDepthGrid = null;
                _Queue.Clear();
            }
        }


        /// <summary>
        /// Calls procedure once for each pool cell below level reachable from point, giving the
        /// cell's top-left node. It uses HasCapacity's traversal and one-corner rule, with dryness
        /// tested as ≥ level, and never calls procedure if the start node is above level.
        /// </summary>
        public void DoOnPoolCells(IGridF relief, PointD point, double level, Action<Pos2I> procedure)
        {
            var _level = (float)level;
            try
            {
                var firstPoint = relief.GetNearestPosition(point);

                var cellSize = relief.StepX;

                _Queue.Clear();
                _FloodDepthGrid = new BlockGridF(cellSize, BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };

                var firstLevel = relief[firstPoint];

                if (firstLevel > level)
                    return;


                _Queue.Enqueue(firstLevel, firstPoint);
                _FloodDepthGrid[firstPoint] = (float)(level - firstLevel);


                var dequeuedLevel = 0f;
                var pos = default(Pos2I);
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue(out dequeuedLevel, out pos);

                    // Here h22 is the right neighbour (row, col+1), not pos itself; the dequeued
                    // level is not used.
                    var h11 = relief.TryGet(pos.Row - 1, pos.Col - 1) ?? _level + 1;
                    var h12 = relief.TryGet(pos.Row - 1, pos.Col) ?? _level + 1;
                    var h13 = relief.TryGet(pos.Row - 1, pos.Col + 1) ?? _level + 1;
                    var h21 = relief.TryGet(pos.Row, pos.Col - 1) ?? _level + 1;
                    var h22 = relief.TryGet(pos.Row, pos.Col + 1) ?? _level + 1;
                    var h31 = relief.TryGet(pos.Row + 1, pos.Col - 1) ?? _level + 1;
                    var h32 = relief.TryGet(pos.Row + 1, pos.Col) ?? _level + 1;
                    var h33 = relief.TryGet(pos.Row + 1, pos.Col + 1) ?? _level + 1;

                    // The cell with pos as its top-left corner is always reported. The other three
                    // cells touching pos are reported only when the corners that would report them
                    // first are not below level.
                    procedure.Invoke(pos);

                    if (h21 >= level)
                        procedure.Invoke(new Pos2I(pos.Row, pos.Col - 1));
                    if (h12 >= level && h13 >= level)
                        procedure.Invoke(new Pos2I(pos.Row - 1, pos.Col));
                    if (h11 >= level && h12 >= level && h21 >= level)
                        procedure.Invoke(new Pos2I(pos.Row - 1, pos.Col - 1));

                    if (h11 < level && _FloodDepthGrid[pos.Row - 1, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h11, new Pos2I(pos.Row - 1, pos.Col - 1));
                    _FloodDepthGrid[pos.Row - 1, pos.Col - 1] = _level - h11;

                    if (h12 < level && _FloodDepthGrid[pos.Row - 1, pos.Col] == NOT_FLOODED)
                        _Queue.Enqueue(h12, new Pos2I(pos.Row - 1, pos.Col));
                    _FloodDepthGrid[pos.Row - 1, pos.Col] = _level - h12;

                    if (h13 < level && _FloodDepthGrid[pos.Row - 1, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h13, new Pos2I(pos.Row - 1, pos.Col + 1));
                    _FloodDepthGrid[pos.Row - 1, pos.Col + 1] = _level - h13;

                    if (h21 < level && _FloodDepthGrid[pos.Row, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h21, new Pos2I(pos.Row, pos.Col - 1));
                    _FloodDepthGrid[pos.Row, pos.Col - 1] = _level - h21;

                    if (h22 < level && _FloodDepthGrid[pos.Row, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h22, new Pos2I(pos.Row, pos.Col + 1));
                    _FloodDepthGrid[pos.Row, pos.Col + 1] = _level - h22;

                    if (h31 < level && _FloodDepthGrid[pos.Row + 1, pos.Col - 1] == NOT_FLOODED)
                        _Queue.Enqueue(h31, new Pos2I(pos.Row + 1, pos.Col - 1));
                    _FloodDepthGrid[pos.Row + 1, pos.Col - 1] = _level - h31;

                    if (h32 < level && _FloodDepthGrid[pos.Row + 1, pos.Col] == NOT_FLOODED)
                        _Queue.Enqueue(h32, new Pos2I(pos.Row + 1, pos.Col));
                    _FloodDepthGrid[pos.Row + 1, pos.Col] = _level - h32;

                    if (h33 < level && _FloodDepthGrid[pos.Row + 1, pos.Col + 1] == NOT_FLOODED)
                        _Queue.Enqueue(h33, new Pos2I(pos.Row + 1, pos.Col + 1));
                    _FloodDepthGrid[pos.Row + 1, pos.Col + 1] = _level - h33;
                }
            }
            finally
            {
                _FloodDepthGrid = null;
                _Queue.Clear();
            }
        }

        /// <summary>
        /// Offers one neighbour as the lowest candidate. Positions outside the relief are ignored;
        /// otherwise the height difference to level, scaled by distFactor, replaces minDelta and
        /// lowestNeighbourPos when it is smaller.
        /// </summary>
        private void _LowestNeighbour(int neighbourRow, int neighbourCol, float level, float distFactor, IGridF relief,
            ref Pos2I lowestNeighbourPos, ref float minDelta)
        {
            if (
                neighbourRow < relief.StartRow || neighbourRow >= relief.EndRow ||
                neighbourCol < relief.StartCol || neighbourCol >= relief.EndCol)
                return;


            // A negative delta means the neighbour is below level; a factor below 1 shrinks the
            // drop, e.g. -2 × 0.7071 ≈ -1.414.
            var delta = (relief[neighbourRow, neighbourCol] - level) * distFactor;
            if (delta < minDelta)
            {
                minDelta = delta;
                lowestNeighbourPos = new Pos2I(neighbourRow, neighbourCol);
            }
        }

        /// <summary>
        /// Volume of one cell up to level from its four relief corners. If any oil corner lies
        /// above its relief corner, the volume computed at level 0 over the differences relief
        /// minus oil is subtracted; these differences are negative where oil is higher.
        /// </summary>
        private double CalculateFloodedCellVolume(
            double level,
            double z11, double z12,
            double z21, double z22,
            double oil11, double oil12,
            double oil21, double oil22,
            double step)
        {
            var volume1 = _FloodPoolCalculator.CalculateFloodedCellVolume(level, z11, z12, z21, z22, step);

            if (oil11 > z11 || oil12 > z12 || oil21 > z21 || oil22 > z22)
            {
                var volume2 = _FloodPoolCalculator.CalculateFloodedCellVolume(0, z11 - oil11, z12 - oil12, z21 - oil21, z22 - oil22, step);

                return volume1 - volume2;
            }

            return volume1;
        }

        /// <summary>
        /// Groups the cells whose recorded Level equals level into 8-connected sets and returns the
        /// grid point of each group's first cell in list order, when the group's summed flooded
        /// volume is positive.
        /// </summary>
        private PointD[] _GetOverflowPoints(float level, List<Cell> cells, IGridF relief)
        {
            var cellSize = relief.StepX;


            var result = new List<PointD>();

            var markGridByLevel = new BlockGridF(cellSize, BLOCK_SIZE, NOT_FLOODED)
            {
                StartPoint = relief.StartPoint,
            };

            // Only cells on the exact level are marked, each with its flooded volume; every other
            // position stays NOT_FLOODED and ends the group search there.
            foreach (var cell in cells)
                if (cell.Level == level)
                {
                    var volume = _FloodPoolCalculator.CalculateFloodedCellVolume(level, cell.Z11, cell.Z12, cell.Z21, cell.Z22, cellSize);

                    markGridByLevel[cell.Pos] = (float)volume;
                }


            // Breadth-first walk over marked positions. Visited positions are reset to
            // NOT_FLOODED, so later cells of a walked group fail the > 0 test and each group
            // yields at most one point.
            var markedByLevelCells = new Queue<Pos2I>();
            foreach (var cell in cells)
            {
                if (cell.Level == level && markGridByLevel[cell.Pos] > 0)
                {
                    var sumVolume = (double)markGridByLevel[cell.Pos];

                    markedByLevelCells.Enqueue(cell.Pos);

                    while (markedByLevelCells.Count > 0)
                    {
                        var pos = markedByLevelCells.Dequeue();
                        _OverflowMark(pos.Row - 1, pos.Col - 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row - 1, pos.Col, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row - 1, pos.Col + 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row, pos.Col - 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row, pos.Col + 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row + 1, pos.Col - 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row + 1, pos.Col, markedByLevelCells, markGridByLevel, ref sumVolume);
                        _OverflowMark(pos.Row + 1, pos.Col + 1, markedByLevelCells, markGridByLevel, ref sumVolume);
                    }

                    // GetPoint converts the seed node to coordinates on a grid sharing the
                    // relief's StartPoint and step.
                    if (sumVolume > 0)
                        result.Add(markGridByLevel.GetPoint(cell.Pos));
                }
            }

            return result.ToArray();
        }


        /// <summary>
        /// Adds the value at pos to sumVolume, resets it to NOT_FLOODED so it is not taken twice,
        /// and queues it for expansion; positions already NOT_FLOODED are skipped.
        /// </summary>
        private void _OverflowMark(int row, int col, Queue<Pos2I> queue, IGridF maskGrid, ref double sumVolume)
        {
            var pos = new Pos2I(row, col);
            if (maskGrid[pos] == NOT_FLOODED)
                return;

            sumVolume += maskGrid[pos];
            maskGrid[pos] = NOT_FLOODED;
            queue.Enqueue(pos);
        }



        /// <summary>
        /// Every cell reached below level writes level minus relief at its four corners, and unset
        /// nodes stay at -1. Shared corners get the same value from each cell, because the depth
        /// depends only on the relief at that node, so the order of cells does not matter.
        /// </summary>
        private Primitive _GetFloodPoolZone(float level, List<Cell> cells, IGridF relief)
        {
            var cellSize = relief.StepX;
            var depthGrid
                = new BlockGridF(cellSize, BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint,
                };
            foreach (var cell in cells)
            {
                if (cell.Level >= level)
                    continue;
                depthGrid[cell.Pos.Row, cell.Pos.Col] = level - cell.Z11;
                depthGrid[cell.Pos.Row, cell.Pos.Col + 1] = level - cell.Z12;
                depthGrid[cell.Pos.Row + 1, cell.Pos.Col] = level - cell.Z21;
                depthGrid[cell.Pos.Row + 1, cell.Pos.Col + 1] = level - cell.Z22;
            }

            // Traces the zero-depth contour as a polygon; 0.25 is passed to LevelLineBuilder as
            // given.
            return LevelLineBuilder.BuildLevelLine(depthGrid.ToGridF(), 0, LevelLineMode.Polygon, 0.25);
        }


        /// <summary>
        /// Returns the flooded volume at level over cells whose recorded Level is at most level;
        /// volumeDelta holds the part from cells whose Level equals level exactly. Example: with
        /// Levels 5, 6, 6, 7 and level 6, the first three are summed and the two at 6 also go into
        /// volumeDelta.
        /// </summary>
        private double _VolumeByLevel(float level, IList<Cell> cells, double cellSize, out double volumeDelta)
        {
            var _sumVolume = 0d;
            var _sumVolumeDelta = 0d;

            var cellCount = cells.Count;
            // Cells are summed in parallel through _AddDoubleInterlocked, because Interlocked has
            // no add for double. The summation order varies, so the last bits of the total may
            // differ between runs.
            Parallel.For(0, cellCount,
                i =>
                {
                    var cell = cells[i];
                    if (cell.Level > level)
                        return;

                    var cellVolume
                        = CalculateFloodedCellVolume(
                            level,
                            cell.Z11, cell.Z12,
                            cell.Z21, cell.Z22,
                            cell.Old11, cell.Old12,
                            cell.Old21, cell.Old22,
                            cellSize);

                    _AddDoubleInterlocked(ref _sumVolume, cellVolume);

                    if (cell.Level == level)
                        _AddDoubleInterlocked(ref _sumVolumeDelta, cellVolume);
                });

            volumeDelta = _sumVolumeDelta;

            return _sumVolume;
        }





        /// <summary>
        /// Atomic add for a double by compare-and-swap. It takes a snapshot, tries to store
        /// snapshot + value, and retries with the value it actually found until no other thread
        /// wrote in between; it returns the value written.
        /// </summary>
        private double _AddDoubleInterlocked(ref double location1, double value)
        {
            double result;
            double newValue;
            double snapshot = location1;

            // The NaN test in the loop condition is needed because NaN never equals itself;
            // without it, a location holding NaN would loop forever.
            do
            {
                result = snapshot;
                newValue = result + value;
                snapshot = System.Threading.Interlocked.CompareExchange(ref location1, newValue, result);

            } while (snapshot != result && !(double.IsNaN(snapshot) && double.IsNaN(result)));

            return newValue;
        }




        /// <summary>
        /// Registers the cell with top-left node (row,col) once, at the level of its first touch; a
        /// duplicate position returns at once and changes nothing. It adds the cell's area and a
        /// volume term to the running totals and stores its corners for _VolumeByLevel.
        /// </summary>
        private void _AddCellIfNotAddedAndMarkPosition(
            int row, int col,
            float level,
            List<Cell> cells,
            HashSet<Pos2I> markedPositions,
            IGridF relief, IGridF oilGrid,
            ref double sumArea, ref double sumVolume)
        {
            var pos = new Pos2I(row, col);
            if (!markedPositions.Add(pos))
                return;

            var cellSize = relief.StepX;
            sumArea += cellSize * cellSize;



            float z11 = relief[row, col], z12 = relief[row, col + 1], z21 = relief[row + 1, col], z22 = relief[row + 1, col + 1];
            float oldZ11 = oilGrid[row, col], oldZ12 = oilGrid[row, col + 1], oldZ21 = oilGrid[row + 1, col], oldZ22 = oilGrid[row + 1, col + 1];


            // The level that reaches the cell's highest corner, or level itself if that is higher.
            var maxZ = _Max(z11, z12, z21, z22, level);

            var volumeDelta = _FloodPoolCalculator.CalculateFloodedCellVolume(0, z11 - oldZ11, z12 - oldZ12, z21 - oldZ21, z22 - oldZ22, cellSize);

            var volumeAbs = _FloodPoolCalculator.CalculateFloodedCellVolume(level, z11, z12, z21, z22, cellSize);

            var volumeRel = _FloodPoolCalculator.CalculateFloodedCellVolume(maxZ, z11, z12, z21, z22, cellSize);

            // The added term is volumeAbs − (volumeRel − volumeAbs) − volumeDelta: volumeAbs at
            // the touch level, volumeRel at maxZ, and volumeDelta at level 0 over relief minus
            // oil.
            sumVolume += (volumeAbs - (volumeRel - volumeAbs) - volumeDelta);

            cells.Add(new Cell
            {
                Pos = pos,
                Level = level,
                Z11 = z11, Z12 = z12, Z21 = z21, Z22 = z22,
                Old11 = oldZ11, Old12 = oldZ12, Old21 = oldZ21, Old22 = oldZ22
            });
        }

        /// <summary>
        /// Proposes a flood level for one neighbour: the higher of the current level and the
        /// neighbour's relief. It is stored and queued only when lower than the level the node
        /// already holds, which limits how often a node is queued.
        /// </summary>
        private void _FloodTo(int row, int col, float minLevel, IGridF relief, BlockGridF minFloodLevelGrid )
        {
            var pos = new Pos2I(row, col);
            var lvl = Math.Max(minLevel, relief[pos]);
            if (lvl >= minFloodLevelGrid[pos])
                return;
            minFloodLevelGrid[pos] = lvl;
            _Queue.Enqueue(lvl, pos);
        }

        /// <summary>
        /// Largest of five values by plain comparisons; a NaN after the first position never wins a
        /// comparison and is ignored.
        /// </summary>
        private double _Max(double a1, double a2, double a3, double a4, double a5)
        {
            var result = a1;
            if (a2 > result) result = a2;
            if (a3 > result) result = a3;
            if (a4 > result) result = a4;
            if (a5 > result) result = a5;
            return result;
        }

    }
}
