/*
 * Models water pools on a height grid read through IGridF. FindPoolSeedPoint walks downhill to a
 * local minimum. FloodPoolByLevel, HasCapacity and DoOnPoolCells spread from a seed node through
 * the 8-connected nodes lying below a fixed level, while FloodPoolByVolume spreads by rising water
 * and solves for the level that holds a given volume. Each spreading method pops nodes from the
 * shared _Queue and, for each grid square touching reached nodes, gets the water volume from
 * CalculateFloodedCellVolume, which splits the square into triangular and trapezoidal wet or dry
 * parts. FloodPoolByLevel, HasCapacity and DoOnPoolCells mark visited nodes in the shared
 * _FloodDepthGrid, created at the start of the call and set to null in its finally block. Because
 * _Queue and _FloodDepthGrid are instance fields, calls on one instance must not overlap.
 */
using Cylevo.CS3.Engine.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class FloodPoolCalculator
    {
        /// <summary>
        /// One grid square recorded by FloodPoolByVolume, named by its top-left node Pos. Its
        /// corner heights are Z11 = (row, col), Z12 = (row, col+1), Z21 = (row+1, col) and Z22 =
        /// (row+1, col+1). Level is the flood level that was popped when the rising water first
        /// reached one of its corners.
        /// </summary>
        private struct Cell
        {
            public Pos2I Pos { get; set; }
            public float Level { get; set; }
            public float Z11 { get; set; }
            public float Z12 { get; set; }
            public float Z21 { get; set; }
            public float Z22 { get; set; }
        }
        /// <summary>
        /// Default value of the depth grids and the mark of a node not yet seen. Wet nodes get
        /// depth level - z ≥ 0, so a wet node never compares equal to it.
        /// </summary>
        private const float NOT_FLOODED = -1.0f;
        /// <summary>
        /// Block edge passed to every BlockGridF created here.
        /// </summary>
        private const int BLOCK_SIZE = 32;
        /// <summary>
        /// 1/√2 ≈ 0.7071; a diagonal neighbour lies √2 steps away, so FindPoolSeedPoint multiplies
        /// its height difference by this to compare drop per unit of distance.
        /// </summary>
        private static readonly float
            DIAGONAL_DIST_FACTOR = (float)(1d / Math.Sqrt(2d));

        /// <summary>
        /// Depth (level minus node height) of each node seen by a spreading method; any value other
        /// than NOT_FLOODED means the node has already been handled. Replaced at the start of each
        /// call and set to null in the finally block.
        /// </summary>
        private BlockGridF _FloodDepthGrid;
        /// <summary>
        /// Frontier keyed by node height or flood level, used by all spreading methods and by
        /// _FloodTo. HasCapacity and DoOnPoolCells clear it first; FloodPoolByLevel and
        /// FloodPoolByVolume expect it to be empty when they start.
        /// </summary>
        private PriorityQueue<Single, Pos2I> _Queue = new PriorityQueue<Single, Pos2I>();

        /// <summary>
        /// When false, FloodPoolByLevel and FloodPoolByVolume skip building the level line, and
        /// Zone and Area are left unset.
        /// </summary>
        public bool IsCalculateZonesAndAreas { get; set; } = true;

        /// <summary>
        /// Спуск по направлению наиболее крутого уклона до локального
        /// минимума рельефа. Найденная точка служит начальной точкой
        /// для заполнения запруды.
        /// </summary>
        /// <param name="relief">Рельеф</param>
        /// <param name="point">Точка на рельефе, с которой начинается спуск</param>
        /// <returns>Положение точки.</returns>
        public PointD FindPoolSeedPoint(
            IGridF relief, PointD point)
        {
            // Starts at the grid node nearest to point. Every step moves to a strictly lower node,
            // so the heights visited strictly decrease and the walk ends.
            Pos2I currentPos = relief.GetNearestPosition(point);
            while (true)
            {
                /*            z11     z12
                 *               \   /
                 *                \ /
                 *          z21 -- z22 -- z23
                 *                / \
                 *               /   \
                 *            z31     z32*/
                Pos2I lowestNeighbourPos = currentPos;
                // minDelta starts at 0, so only neighbours strictly lower than the current node
                // can be chosen. Equal neighbours give delta 0 and don't count, so the walk also
                // stops on a flat area.
                float currentLevel = relief[currentPos],
                    minDelta = 0;
                // The eight neighbours are checked in row-major order, and _LowestNeighbour
                // replaces the candidate only when strictly better, so on a tie the first one
                // checked wins. Example: from height 10, a diagonal neighbour at 8 gives (8 - 10)
                // * 0.7071 ≈ -1.41 and beats an edge neighbour at 8.7, which gives -1.3.
                _LowestNeighbour(
                    currentPos.Row - 1, currentPos.Col - 1,
                    currentLevel, DIAGONAL_DIST_FACTOR, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row - 1, currentPos.Col,
                    currentLevel, 1, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row - 1, currentPos.Col + 1,
                    currentLevel, DIAGONAL_DIST_FACTOR, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row, currentPos.Col - 1,
                    currentLevel, 1, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row, currentPos.Col + 1,
                    currentLevel, 1, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row + 1, currentPos.Col - 1,
                    currentLevel, DIAGONAL_DIST_FACTOR, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row + 1, currentPos.Col,
                    currentLevel, 1, relief,
                    ref lowestNeighbourPos, ref minDelta);
                _LowestNeighbour(
                    currentPos.Row + 1, currentPos.Col + 1,
                    currentLevel, DIAGONAL_DIST_FACTOR, relief,
                    ref lowestNeighbourPos, ref minDelta);
                // No neighbour was lower, so the position was left unchanged and this node is a
                // local minimum.
                if ((currentPos.Row == lowestNeighbourPos.Row)
                    && (currentPos.Col == lowestNeighbourPos.Col))
                {
                    break;
                }
                currentPos = lowestNeighbourPos;
            }
            // Returns the coordinates of the grid node reached, not the original point.
            return relief.GetPoint(currentPos);
        }

        /// <summary>
        /// Алгоритм на основе Дейкстры, находящий модель участка флюидной 
        /// поверхности, который не выходит за заданный уровень. Флюидная
        /// поверхность идентифицируется по точке, от которой нужно начать 
        /// распространение флюидной поверхности. 
        /// </summary>
        /// <param name="relief">Рельеф.</param>
        /// <param name="point">Точка, от которой начинается заполнение.
        /// </param>
        /// <param name="level">Уровень отсечки для модели участка флюидной
        /// поверхности.
        /// </param>
        /// <returns></returns>
        public FloodPool FloodPoolByLevel(
            IGridF relief, PointD point, double level)
        {
            try
            {
                Pos2I pos = relief.GetNearestPosition(point);
                // Only StepX is read, so it serves as the cell size in both directions.
                double cellSize = relief.StepX, sumVolume = 0d;
                // Fresh depth grid for this call, aligned with the relief; every node reads
                // NOT_FLOODED until written.
                _FloodDepthGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };
                float z = relief[pos];
                // A seed above the level can hold no water, so null is returned before anything is
                // queued.
                if (z > level) return null;
                // The queue key is the node height. The set of nodes reached is the 8-connected
                // wet region around the seed whatever the pop order; only the order of traversal
                // depends on the key.
                _Queue.Enqueue(z, pos);
                _FloodDepthGrid[pos] = (float)(level - z);
                float z11, z12, z13, z21, z22, z23, z31, z32, z33;
                // Each pass reads the 3x3 neighbourhood of one wet node, adds the volume of the
                // grid squares this node is responsible for, and queues wet neighbours not yet
                // seen.
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue(out z, out pos);
                    // Neighbours outside the grid are given level + 1, so they count as dry. They
                    // are never queued, and the squares beside them are handled as if bounded by
                    // dry ground.
                    if ((pos.Row - 1) >= relief.StartRow)
                    {
                        z11 = pos.Col - 1 < relief.StartCol
                            ? (float)level + 1 : relief[pos.Row - 1, pos.Col - 1];
                        // The middle column needs no check because pos itself is always inside the
                        // grid: only in-grid nodes can be at or below the level and get queued.
                        z12 = relief[pos.Row - 1, pos.Col];
                        z13 = pos.Col + 1 >= relief.EndCol
                            ? (float)level + 1 : relief[pos.Row - 1, pos.Col + 1];
                    }
                    else
                    {
                        // Above the top row, all three upper neighbours get level + 1.
                        z11 = (float)level + 1; z12 = (float)level + 1; z13 = (float)level + 1;
                    }
                    z21 = pos.Col - 1 < relief.StartCol
                        ? (float)level + 1 : relief[pos.Row, pos.Col - 1];
                    // The key stored with the popped node is its own grid height.
                    z22 = z;
                    z23 = pos.Col + 1 >= relief.EndCol
                        ? (float)level + 1 : relief[pos.Row, pos.Col + 1];
                    if ((pos.Row + 1) < relief.EndRow)
                    {
                        z31 = pos.Col - 1 < relief.StartCol
                            ? (float)level + 1 : relief[pos.Row + 1, pos.Col - 1];
                        z32 = relief[pos.Row + 1, pos.Col];
                        z33 = pos.Col + 1 >= relief.EndCol
                            ? (float)level + 1 : relief[pos.Row + 1, pos.Col + 1];
                    }
                    else
                    {
                        z31 = (float)level + 1; z32 = (float)level + 1; z33 = (float)level + 1;
                    }
                    // Ячейка, соединяющая правый нижний квадрат
                    sumVolume += CalculateFloodedCellVolume(
                        level, z, z23, z32, z33, cellSize);
                    // Ячейка, соединяющая левый нижний квадрат
                    if (z21 > level)
                    {
                        // Each square around a wet node is counted by exactly one wet corner, the
                        // first one in the order top-left, top-right, bottom-left, bottom-right;
                        // the square to the lower right, where this node is top-left, is therefore
                        // always counted above. In the square to the left and below, this node is
                        // the top-right corner, so it is counted here only when that square's
                        // top-left corner z21 is dry. Otherwise the node at z21 counts it as its
                        // own lower-right square.
                        sumVolume += CalculateFloodedCellVolume(
                            level, z21, z, z31, z32, cellSize);
                    }
                    // Ячейка, соединяющая правый верхний квадрат
                    if ((z12 > level) && (z13 > level))
                    {
                        // This node is the bottom-left corner here, so both upper corners z12 and
                        // z13 must be dry. If either is wet, that node reaches the square earlier
                        // in the order and counts it.
                        sumVolume += CalculateFloodedCellVolume(
                            level, z12, z13, z, z23, cellSize);
                    }
                    // Ячейка, соединяющая левый верхний квадрат
                    if ((z11 > level) && (z12 > level) && (z21 > level))
                    {
                        // This node is the bottom-right corner, the last in the order, so it
                        // counts the square only when all three other corners are dry.
                        sumVolume += CalculateFloodedCellVolume(
                            level, z11, z12, z21, z, cellSize);
                    }
                    // Only wet neighbours still reading NOT_FLOODED are queued. The depth write
                    // that follows marks them, so each wet node enters the queue once. Dry
                    // neighbours also get their negative depth, which puts them outside the zone
                    // traced at depth 0.
                    if ((z11 <= level) && (_FloodDepthGrid[pos.Row - 1, pos.Col - 1]
                       == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z11, new Pos2I(pos.Row - 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col - 1] = (float)(level - z11);
                    if ((z12 <= level) && (_FloodDepthGrid[pos.Row - 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z12, new Pos2I(pos.Row - 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col] = (float)(level - z12);
                    if ((z13 <= level) && (_FloodDepthGrid[pos.Row - 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z13, new Pos2I(pos.Row - 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col + 1] = (float)(level - z13);
                    if ((z21 <= level) && (_FloodDepthGrid[pos.Row, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z21, new Pos2I(pos.Row, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col - 1] = (float)(level - z21);
                    if ((z23 <= level) && (_FloodDepthGrid[pos.Row, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z23, new Pos2I(pos.Row, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col + 1] = (float)(level - z23);
                    if ((z31 <= level) && (_FloodDepthGrid[pos.Row + 1, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z31, new Pos2I(pos.Row + 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col - 1] = (float)(level - z31);
                    if ((z32 <= level) && (_FloodDepthGrid[pos.Row + 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z32, new Pos2I(pos.Row + 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col] = (float)(level - z32);
                    if ((z33 <= level) && (_FloodDepthGrid[pos.Row + 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z33, new Pos2I(pos.Row + 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col + 1] = (float)(level - z33);
                }
                // Volume is the sum of the per-square volumes counted during the spread.
                FloodPool floodPool = new FloodPool()
                {
                    Level = level,
                    Volume = sumVolume
                };
                if (IsCalculateZonesAndAreas)
                {
                    // The zone is the level line at depth 0 on the depth grid, the boundary
                    // between positive (wet) and negative (dry) depths.
                    floodPool.Zone = LevelLineBuilder.BuildLevelLine(
                        _FloodDepthGrid.ToGridF(), 0, LevelLineMode.Maximum, 0.25);
                    floodPool.Area = floodPool.Zone.GetArea();
                }
                return floodPool;
            }
            finally
            {
                // The finally block releases the grid on every exit: after a normal return, after
                // the null return, or when an exception escapes.
                _FloodDepthGrid = null;
            }
        }

        /// <summary>
        /// Алгоритм, который находит запруженный пруд на рельефе,
        /// имеющий объем воды volume.
        /// Расчет не учитывает сжатие объема воды под собственным
        /// весом, т. е. объем условный. Тем не менее, это метод анализа
        /// рельефа и он может быть полезен для проектирования
        /// гидротехнических сооружений.
        /// </summary>
        /// <param name="relief">Рельеф</param>
        /// <param name="point">Точка, от которой начинается заполнение.
        /// </param>
        /// <param name="volume">Объем воды</param>
        /// <returns></returns>
        public FloodPool FloodPoolByVolume(IGridF relief,
            PointD point, double volume)
        {
            if (volume < 0)
            {
                throw new ArgumentOutOfRangeException("volume",
                    "Параметр volume должен быть неотрицательным");
            }
            // A zero volume returns a pool at the interpolated relief height under point, with an
            // empty polygon and no spreading.
            if (volume == 0)
            {
                return new FloodPool
                {
                    Area = 0,
                    Level = relief.GetBilinear(point),
                    Volume = 0,
                    Zone = PrimitiveFactory.EmptyPolygon(relief.CoordinateSystemCode),
                };
            }

            try
            {
                double cellSize = relief.StepX;

                // Squares are collected in the order the rising water reaches them. When the queue
                // pops the lowest key first, their Level values are nondecreasing, and the solver
                // bounds below rely on this.
                List<Cell> cells = new List<Cell>();
                // Holds the top-left node of each square already in cells, so each square is
                // recorded once.
                HashSet<Pos2I> markedPositions = new HashSet<Pos2I>();
                // Lowest known water level at which each node is reached from the seed; +∞ marks a
                // node that has not been reached yet.
                BlockGridF minFloodLevelGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, float.PositiveInfinity)
                {
                    StartPoint = relief.StartPoint
                };
                int startRow = relief.StartRow, startCol = relief.StartCol,
                    endRow = relief.EndRow, endCol = relief.EndCol;

                Pos2I pos = relief.GetNearestPosition(point);
                float initialLevel = relief[pos];
                _Queue.Enqueue(initialLevel, pos);
                // The seed is reached at its own height: water starts filling from there.
                minFloodLevelGrid[pos] = initialLevel;

                // Starts at +∞, so on the first pass floodLevel > prevLevel is false and no rise
                // volume is added.
                float floodLevel = float.PositiveInfinity;
                double sumArea = 0, sumVolume = 0;
                while (_Queue.Count > 0)
                {
                    float prevLevel = floodLevel;
                    // floodLevel is the level the water must reach to cover pos: the lowest
                    // possible value of the highest ground on a path from the seed, as built up by
                    // _FloodTo.
                    _Queue.Dequeue(out floodLevel, out pos);
                    // The four squares that have pos as a corner are named by their top-left nodes
                    // (r-1, c-1), (r-1, c), (r, c-1) and (r, c). Each is added only when all four
                    // of its corners lie inside the grid, which is why square (r-1, c) needs c+1 <
                    // EndCol and square (r, c-1) needs r+1 < EndRow.
                    if (((pos.Row - 1) >= relief.StartRow))
                    {
                        if (pos.Col - 1 >= relief.StartCol)
                        {
                            _AddCellIfNotAddedAndMarkPosition(
                                pos.Row - 1, pos.Col - 1,
                                floodLevel, cells, markedPositions,
                                relief, ref sumArea, ref sumVolume);
                        }
                        if (pos.Col + 1 < relief.EndCol)
                        {
                            _AddCellIfNotAddedAndMarkPosition(
                                pos.Row - 1, pos.Col,
                                floodLevel, cells, markedPositions,
                                relief, ref sumArea, ref sumVolume);
                        }
                    }
                    if ((pos.Row + 1 < relief.EndRow))
                    {
                        if (pos.Col - 1 >= relief.StartCol)
                        {
                            _AddCellIfNotAddedAndMarkPosition(
                                pos.Row, pos.Col - 1,
                                floodLevel, cells, markedPositions,
                                relief, ref sumArea, ref sumVolume);
                        }
                        if (pos.Col + 1 < relief.EndCol)
                        {
                            _AddCellIfNotAddedAndMarkPosition(
                                pos.Row, pos.Col,
                                floodLevel, cells, markedPositions,
                                relief, ref sumArea, ref sumVolume);
                        }
                    }
                    // Stops once the running estimate exceeds the target; the squares collected so
                    // far are then used for the exact solve below.
                    if (sumVolume > volume) break;
                    if (floodLevel > prevLevel)
                    {
                        // Rising from prevLevel to floodLevel adds the rise times the area of all
                        // collected squares. Example: 100 m² collected and a rise of 0.5 adds 50.
                        sumVolume += (floodLevel - prevLevel) * sumArea;
                    }

                    // Spreads to the 8 neighbours. _FloodTo gives each one max(floodLevel, its
                    // height) and queues it only if that lowers its recorded level. The
                    // middle-column neighbours need no column check because pos is inside the
                    // grid.
                    if (((pos.Row - 1) >= startRow))
                    {
                        if (pos.Col - 1 >= startCol)
                        {
                            _FloodTo(pos.Row - 1, pos.Col - 1, floodLevel,
                                relief, minFloodLevelGrid);
                        }
                        _FloodTo(pos.Row - 1, pos.Col, floodLevel,
                            relief, minFloodLevelGrid);
                        if (pos.Col + 1 < endCol)
                        {
                            _FloodTo(pos.Row - 1, pos.Col + 1, floodLevel,
                                relief, minFloodLevelGrid);
                        }
                    }
                    if (pos.Col - 1 >= startCol)
                    {
                        _FloodTo(pos.Row, pos.Col - 1, floodLevel,
                            relief, minFloodLevelGrid);
                    }
                    if (pos.Col + 1 < endCol)
                    {
                        _FloodTo(pos.Row, pos.Col + 1, floodLevel,
                            relief, minFloodLevelGrid);
                    }
                    if ((pos.Row + 1 < endRow))
                    {
                        if (pos.Col - 1 >= startCol)
                        {
                            _FloodTo(pos.Row + 1, pos.Col - 1, floodLevel,
                                relief, minFloodLevelGrid);
                        }
                        _FloodTo(pos.Row + 1, pos.Col, floodLevel,
                                relief, minFloodLevelGrid);
                        if (pos.Col + 1 < endCol)
                        {
                            _FloodTo(pos.Row + 1, pos.Col + 1, floodLevel,
                                relief, minFloodLevelGrid);
                        }
                    }
                }

                // eps is both the solver tolerance and the width of the window searched for exact
                // joining levels below.
                double eps = 0.0001;
                // The solver gets the range from the first to the last recorded Level, the volume
                // function and the target volume. cells.First() throws on an empty list, which
                // happens when no square around the reached nodes fits inside the grid.
                double level = DichotomySolver.Solve(
                    cells.First().Level, cells.Last().Level,
                    (double lev) => _VolumeByLevel((float)lev,
                        cells, cellSize, out double volumeDelta),
                    volume, eps);
                // Distinct recorded levels in [level, level + eps): levels at which squares join
                // the pool at, or just above, the solved level.
                float[] levels = cells.Where(cell => cell.Level >= level
                    && (cell.Level < level + eps))
                    .Select(cell => cell.Level)
                    .Distinct().ToArray();
                FloodPool floodPool = null;
                // Takes the first level in this window whose jump contains the target.
                foreach (float lev in levels)
                {
                    double levelVolume = _VolumeByLevel(lev, cells,
                        cellSize, out double volumeDelta);
                    // volumeDelta is the volume of the squares that join exactly at lev. If the
                    // target lies strictly inside the jump those squares cause, the pool is fixed
                    // at lev, and its volume is the part before the jump. Example: 1100 at lev
                    // with a delta of 150 and a target of 1000 gives Level lev and Volume 950.
                    if ((volume > (levelVolume - volumeDelta))
                        && (volume < levelVolume))
                    {
                        floodPool = new FloodPool()
                        {
                            Level = lev,
                            Volume = (levelVolume - volumeDelta)
                        };
                        // Overflow points come from the squares whose Level equals lev.
                        floodPool.OverflowPoints = _GetOverflowPoints(
                            lev, cells, relief);
                        break;
                    }
                }
                // No jump contains the target, so the solved level is used and the requested
                // volume is reported as given.
                if (floodPool == null)
                {
                    floodPool = new FloodPool()
                    {
                        Level = level, Volume = volume
                    };
                }
                if (IsCalculateZonesAndAreas)
                {
                    // The zone is built only from squares whose Level is below the pool level.
                    floodPool.Zone = _GetFloodPoolZone((float)floodPool.Level,
                        cells, relief);
                    floodPool.Area = GeoOp.Area(floodPool.Zone);
                }
                return floodPool;
            }
            finally
            {
                // The loop can stop early with nodes still queued, so the shared queue is emptied
                // here.
                _Queue.Clear();
            }
        }

        /// <summary>
        /// Алгоритм, определяющий, обеспечивает ли рельеф необходимую
        /// емкость для затопления данного объёма воды при заданном уровне
        /// Используется алгоритм Дейкстры (аналогичный тому, что описан
        /// в статье https://basegroup.ru/community/articles/dijkstra),
        /// а также обработка ячейки на основе её деления на 4 квадранта.
        /// Каждый квадрант представляет собой плоскую поверхность, 
        /// рассматриваются все варианты соотношения высотных отметок
        /// ячейки высотным отметкам квадранта (или 6 вариантов 
        /// в зависимости способа рассуждений).
        /// </summary>
        /// <param name="relief"></param>
        /// <param name="point"></param>
        /// <param name="volume"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public bool HasCapacity(IGridF relief,
            PointD point, double volume, double level)
        {
            // A zero volume always fits and returns before the sign check.
            if (volume == 0)
            {
                return true;
            }
            if (volume < 0)
            {
                throw new ArgumentOutOfRangeException("volume",
                    "Объём должен быть неотрицательным");
            }

            try
            {
                Pos2I pos = relief.GetNearestPosition(point);
                double cellSize = relief.StepX, sumVolume = 0d;
                float levelf = (float)level;

                // Unlike FloodPoolByLevel, this method clears the shared queue before use.
                _Queue.Clear();
                _FloodDepthGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };

                float z = relief[pos];
                // A seed above the level holds no water.
                if (z > level) return false;
                _Queue.Enqueue(z, pos);
                _FloodDepthGrid[pos] = (float)(level - z);

                float z11, z12, z13, z21, z22, z23, z31, z32, z33;
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue(out z, out pos);

                    // A null from TryGet is replaced by level + 1, so that neighbour acts as dry
                    // ground and is never queued.
                    z11 = relief.TryGet(pos.Row - 1, pos.Col - 1) ?? (levelf + 1);
                    z12 = relief.TryGet(pos.Row - 1, pos.Col) ?? (levelf + 1);
                    z13 = relief.TryGet(pos.Row - 1, pos.Col + 1) ?? (levelf + 1);
                    z21 = relief.TryGet(pos.Row, pos.Col - 1) ?? (levelf + 1);
                    z22 = z;
                    z23 = relief.TryGet(pos.Row, pos.Col + 1) ?? (levelf + 1);
                    z31 = relief.TryGet(pos.Row + 1, pos.Col - 1) ?? (levelf + 1);
                    z32 = relief.TryGet(pos.Row + 1, pos.Col) ?? (levelf + 1);
                    z33 = relief.TryGet(pos.Row + 1, pos.Col + 1) ?? (levelf + 1);

                    // Ячейка, соединяющая правый нижний квадрат
                    sumVolume += CalculateFloodedCellVolume(
                        level, z, z23, z32, z33, cellSize);
                    // Ячейка, соединяющая левый нижний квадрат
                    if (z21 > level)
                    {
                        // The same once-per-square rule as in FloodPoolByLevel applies: a square
                        // is counted by its first wet corner in top-left, top-right, bottom-left,
                        // bottom-right order.
                        sumVolume += CalculateFloodedCellVolume(level,
                            z21, z, z31, z32, cellSize);
                    }
                    // Ячейка, соединяющая правый верхний квадрат
                    if ((z12 > level) && (z13 > level))
                    {
                        sumVolume += CalculateFloodedCellVolume(
                            level, z12, z13, z, z23, cellSize);
                    }
                    // Ячейка, соединяющая левый верхний квадрат
                    if ((z11 > level) && (z12 > level) && (z21 > level))
                    {
                        sumVolume += CalculateFloodedCellVolume(
                            level, z11, z12, z21, z, cellSize);
                    }
                    // Returns as soon as the accumulated volume reaches the target, without
                    // visiting the rest of the pool.
                    if (sumVolume >= volume) return true;
                    #region Маркирование позиций квадрантов
                    // Here a node is queued only when it is strictly below the level. The depth
                    // write after each check marks the node, so it is queued at most once.
                    if ((z11 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col - 1]
                       == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z11, new Pos2I(pos.Row - 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col - 1] = levelf - z11;
                    if ((z12 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z12, new Pos2I(pos.Row - 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col] = levelf - z12;
                    if ((z13 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z13, new Pos2I(pos.Row - 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col + 1] = levelf - z13;
                    if ((z21 < level) && (_FloodDepthGrid[pos.Row, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z21, new Pos2I(pos.Row, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col - 1] = levelf - z21;
                    if ((z23 < level) && (_FloodDepthGrid[pos.Row, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z23, new Pos2I(pos.Row, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col + 1] = levelf - z23;
                    if ((z31 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z31, new Pos2I(pos.Row + 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col - 1] = levelf - z31;
                    if ((z32 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z32, new Pos2I(pos.Row + 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col] = levelf - z32;
                    if ((z33 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z33, new Pos2I(pos.Row + 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col + 1] = levelf - z33;
                    #endregion
                }
                // The whole connected region below the level was visited, and its volume is less
                // than the target.
                return false;
            }
            finally
            {
                // Both fields are reset on every exit, including the early true and false returns.
                _FloodDepthGrid = null;
                _Queue.Clear();
            }
        }

        /// <summary>
        /// Spreads like HasCapacity but computes no volume. It calls procedure once for each grid
        /// square touching the pool, passing the square's top-left node, using the once-per-square
        /// rule with 'dry' meaning at or above the level, which matches the strict &lt; used for
        /// queueing. At the grid edge the position passed can describe a square lying partly or
        /// wholly outside the grid. A seed above the level makes no call.
        /// </summary>
        public void DoOnPoolCells(IGridF relief,
            PointD point, double level, Action<Pos2I> procedure)
        {
            float levelf = (float)level;
            try
            {
                Pos2I pos = relief.GetNearestPosition(point);
                double cellSize = relief.StepX;
                _Queue.Clear();
                _FloodDepthGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };

                float z = relief[pos];
                // Returns without calling procedure; the finally block still resets the fields.
                if (z > level) return;
                _Queue.Enqueue(z, pos);
                _FloodDepthGrid[pos] = (float)(level - z);

                float z11, z12, z13, z21, z23, z31, z32, z33;
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue(out z, out pos);

                    // Neighbours outside the grid become level + 1, so they count as dry and shift
                    // responsibility for the squares beside them to this node.
                    z11 = relief.TryGet(pos.Row - 1, pos.Col - 1) ?? (levelf + 1);
                    z12 = relief.TryGet(pos.Row - 1, pos.Col) ?? (levelf + 1);
                    z13 = relief.TryGet(pos.Row - 1, pos.Col + 1) ?? (levelf + 1);
                    z21 = relief.TryGet(pos.Row, pos.Col - 1) ?? (levelf + 1);
                    z23 = relief.TryGet(pos.Row, pos.Col + 1) ?? (levelf + 1);
                    z31 = relief.TryGet(pos.Row + 1, pos.Col - 1) ?? (levelf + 1);
                    z32 = relief.TryGet(pos.Row + 1, pos.Col) ?? (levelf + 1);
                    z33 = relief.TryGet(pos.Row + 1, pos.Col + 1) ?? (levelf + 1);

                    // Ячейка, соединяющая правый нижний квадрат
                    procedure(pos);
                    // Ячейка, соединяющая левый нижний квадрат
                    if (z21 >= level)
                    {
                        procedure(new Pos2I(pos.Row, pos.Col - 1));
                    }
                    // Ячейка, соединяющая правый верхний квадрат
                    if ((z12 >= level) && (z13 >= level))
                    {
                        procedure(new Pos2I(pos.Row - 1, pos.Col));
                    }
                    // Ячейка, соединяющая левый верхний квадрат
                    if ((z11 >= level) && (z12 >= level) && (z21 >= level))
                    {
                        procedure(new Pos2I(pos.Row - 1, pos.Col - 1));
                    }
                    #region Маркирование позиций квадрантов
                    if ((z11 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col - 1]
                       == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z11, new Pos2I(pos.Row - 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col - 1] = levelf - z11;
                    if ((z12 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z12, new Pos2I(pos.Row - 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col] = levelf - z12;
                    if ((z13 < level) && (_FloodDepthGrid[pos.Row - 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z13, new Pos2I(pos.Row - 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row - 1, pos.Col + 1] = levelf - z13;
                    if ((z21 < level) && (_FloodDepthGrid[pos.Row, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z21, new Pos2I(pos.Row, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col - 1] = levelf - z21;
                    if ((z23 < level) && (_FloodDepthGrid[pos.Row, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z23, new Pos2I(pos.Row, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row, pos.Col + 1] = levelf - z23;
                    if ((z31 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col - 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z31, new Pos2I(pos.Row + 1, pos.Col - 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col - 1] = levelf - z31;
                    if ((z32 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z32, new Pos2I(pos.Row + 1, pos.Col));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col] = levelf - z32;
                    if ((z33 < level) && (_FloodDepthGrid[pos.Row + 1, pos.Col + 1]
                        == NOT_FLOODED))
                    {
                        _Queue.Enqueue(z33, new Pos2I(pos.Row + 1, pos.Col + 1));
                    }
                    _FloodDepthGrid[pos.Row + 1, pos.Col + 1] = levelf - z33;
                    #endregion
                }
            }
            finally
            {
                _FloodDepthGrid = null;
                _Queue.Clear();
            }
        }

        #region Публичные методы калькулятора
        /// <summary>
        /// Метод, вычисляющий объем ячейки земной поверхности, затопленной
        /// до определенного уровня.
        /// </summary>
        /// <param name="level">Уровень заполненнности</param>
        /// <param name="z11">Левая нижняя вершина ячейки земной поверхности</param>
        /// <param name="z12">Правая нижняя вершина ячейки земной поверхности</param>
        /// <param name="z21">Левая верхняя вершина ячейки земной поверхности</param>
        /// <param name="z22">Правая верхняя вершина ячейки земной поверхности</param>
        /// <param name="cellSize">Размер ячейки</param>
        /// <returns></returns>
        public double CalculateFloodedCellVolume(double level,
            double z11, double z12, double z21, double z22,
            double cellSize = 1.0d)
        {
            // Объем призмы, основание которой - параллелограмм с вершинами
            // z11, z12, z21, z22.
            double cellVolume = level - (z11 + z12 + z21 + z22) / 4;
            // The branches below depend on which corners are below the level, and each wet or dry
            // corner region is cut off by the water line. Results are per unit square and are
            // scaled by cellSize² at the end.
            double floodedVolume;
            // Все вершины ниже  уровня заполненности
            // Затапливается вся призма, основание которой -
            // параллелограмм с вершинами z11, z12, z21, z22.
            if ((level >= z11) && (level >= z12)
                && (level >= z21) && (level >= z22))
            {
                // All corners are at or below the level, so the volume is the depth above the mean
                // corner height. Example: level 3 with corners 1, 2, 2, 3 gives 3 - 2 = 1 per unit
                // square.
                floodedVolume = cellVolume;
            }
            else
            if ((level > z11) && (level <= z12) && (level <= z21))
            {
                // Затапливается призма с треугольным основанием, высота которой - level - z11.
                // На основании z11, z12, z21.
                floodedVolume = _TriangleVolume(level - z11, level - z12,
                    level - z21);
                // The opposite corner z22 is also below the level while z12 and z21 stay at or
                // above it, so the wedge at z22 is added as well.
                if (level > z22)
                {
                    // Затапливается призма с треугольным основанием, высота которой - level - z22.
                    // На основании z22, z12, z21.
                    floodedVolume += _TriangleVolume(level - z22, level - z12,
                        level - z21);
                }
            }
            else
            if ((level > z22) && (level <= z12) && (level <= z21))
            {
                floodedVolume = _TriangleVolume(level - z22, level - z12,
                    level - z21);
            }
            else
            if ((level > z12) && (level <= z11) && (level <= z22))
            {
                floodedVolume = _TriangleVolume(level - z12, level - z11,
                    level - z22);
                if (level > z21)
                {
                    floodedVolume += _TriangleVolume(level - z21, level - z11,
                        level - z22);
                }
            }
            else
            if ((level > z21) && (level <= z11) && (level <= z22))
            {
                floodedVolume = _TriangleVolume(level - z21, level - z11,
                    level - z22);
            }
            else
            if ((level < z11) && (level >= z12) && (level >= z21))
            {
                // Corner z11 is above the level: the wedge computed by _TriangleVolume from the
                // heights above water is subtracted from cellVolume. A second corner z22 above the
                // level subtracts a second wedge.
                floodedVolume = cellVolume
                    - _TriangleVolume(z11 - level, z12 - level, z21 - level);
                if (level < z22)
                {
                    floodedVolume -= _TriangleVolume(z22 - level, z12 - level,
                        z21 - level);
                }
            }
            else
            if ((level < z22) && (level >= z12) && (level >= z21))
            {
                floodedVolume = cellVolume
                    - _TriangleVolume(z22 - level, z12 - level, z21 - level);
            }
            else
            if ((level < z12) && (level >= z11) && (level >= z22))
            {
                floodedVolume = cellVolume
                    - _TriangleVolume(z12 - level, z11 - level, z22 - level);
                if (level < z21)
                {
                    floodedVolume -= _TriangleVolume(z21 - level, z11 - level,
                        z22 - level);
                }
            }
            else
            if ((level < z21) && (level >= z11) && (level >= z22))
            {
                floodedVolume = cellVolume
                    - _TriangleVolume(z21 - level, z11 - level, z22 - level);
            }
            else
            if ((level > z11) && (level > z12) && (level <= z21) && (level <= z22))
            {
                // Two adjacent corners are below the level and the other two are at or above it.
                // The wet part is the strip along the wet edge, passed to _TrapezoidVolume with
                // the wet-edge depths first.
                floodedVolume = _TrapezoidVolume(level - z11, level - z12,
                    level - z21, level - z22);
            }
            else
            if ((level > z21) && (level > z22) && (level <= z11) && (level <= z12))
            {
                floodedVolume = _TrapezoidVolume(level - z21, level - z22,
                    level - z11, level - z12);
            }
            else
            if ((level > z11) && (level > z21) && (level <= z12) && (level <= z22))
            {
                floodedVolume = _TrapezoidVolume(level - z11, level - z21,
                    level - z12, level - z22);
            }
            else
            if ((level > z12) && (level > z22) && (level <= z11) && (level <= z21))
            {
                floodedVolume = _TrapezoidVolume(level - z12, level - z22,
                    level - z11, level - z21);
            }
            else
            {
                // Reached, for example, when no corner is below the level; such a square adds no
                // volume.
                floodedVolume = 0;
            }
            // Negative results from the subtractive branches are clamped to zero.
            if (floodedVolume < 0) floodedVolume = 0;
            // Converts from a unit square to real size. Example: 0.5 with cellSize 2 gives 0.5 * 4
            // = 2.
            return floodedVolume * cellSize * cellSize;
        }
        #endregion

        #region Вспомогательные (частные) методы калькулятора
        /// <summary>
        /// Keeps the neighbour with the most negative distance-scaled height difference in
        /// lowestNeighbourPos and minDelta. Neighbours outside the grid are ignored.
        /// </summary>
        private void _LowestNeighbour(
            int neighbourRow, int neighbourCol,
            float level, float distFactor,
            IGridF relief, ref Pos2I lowestNeighbourPos, ref float minDelta)
        {
            if ((neighbourRow < relief.StartRow)
                || (neighbourRow >= relief.EndRow)
                || (neighbourCol < relief.StartCol)
                || (neighbourCol >= relief.EndCol)) return;
            float delta = (relief[neighbourRow, neighbourCol] - level)
                * distFactor;
            if (delta < minDelta)
            {
                minDelta = delta;
                lowestNeighbourPos = new Pos2I(neighbourRow, neighbourCol);
            }
        }

        /// <summary>
        /// Возвращает точки перелива пруда.
        /// </summary>
        /// <param name="level">Уровень, соответствующий запруженному пруду.</param>
        /// <param name="cells">Ячейки, для которых нужно найти точки перелива.</param>
        /// <param name="relief">Рельеф.</param>
        /// <returns>Точки перелива.</returns>
        private PointD[] _GetOverflowPoints(
            float level, List<Cell> cells, IGridF relief)
        {
            double cellSize = relief.StepX;
            List<PointD> overflowPoints = new List<PointD>();
            // Сетка объёмов воды в ячейках
            BlockGridF cellVolumeGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };
            // Заполняем сетку объемами воды на уровне level.
            foreach (Cell cell in cells)
            {
                // Only squares that join exactly at the given level get a volume; all other nodes
                // keep NOT_FLOODED.
                if (cell.Level == level)
                {
                    double volume = CalculateFloodedCellVolume(
                        level, cell.Z11, cell.Z12, cell.Z21, cell.Z22, cellSize);
                    cellVolumeGrid[cell.Pos] = (float)volume;
                }
            }
            // Breadth-first grouping of 8-connected squares that join at this level.
            var queue = new Queue<Pos2I>();
            foreach (Cell cell in cells)
            {
                // Squares already taken into an earlier group were reset to NOT_FLOODED, and
                // zero-volume squares fail the test too. Each group is therefore started once,
                // from its first square in list order with positive volume.
                if ((cell.Level == level) && !(cellVolumeGrid[cell.Pos] <= 0))
                {
                    // Starts from the starting square's volume, and _OverflowMark adds every
                    // square it takes from the grid. Only the sign of the total is used below.
                    double areaAccumulator = cellVolumeGrid[cell.Pos];
                    queue.Enqueue(cell.Pos);
                    while (queue.Count > 0)
                    {
                        Pos2I pos = queue.Dequeue();
                        _OverflowMark(
                            pos.Row - 1, pos.Col - 1, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row - 1, pos.Col, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row - 1, pos.Col + 1, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row, pos.Col - 1, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row, pos.Col + 1, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row + 1, pos.Col - 1, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row + 1, pos.Col, queue, cellVolumeGrid, ref areaAccumulator);
                        _OverflowMark(
                            pos.Row + 1, pos.Col + 1, queue, cellVolumeGrid, ref areaAccumulator);
                    }
                    // Each group with positive total volume yields one point, at the grid point of
                    // its starting square.
                    if (areaAccumulator > 0)
                    {
                        overflowPoints.Add(
                            cellVolumeGrid.GetPoint(cell.Pos));
                    }
                }
            }
            return overflowPoints.ToArray();
        }

        /// <summary>
        /// Takes one square into the current group. A position holding NOT_FLOODED is skipped.
        /// Otherwise its stored volume is added, the position is reset to NOT_FLOODED so it is
        /// taken only once, and it is queued to spread further.
        /// </summary>
        private void _OverflowMark(
            int row, int col, Queue<Pos2I> queue, IGridF maskGrid,
            ref double sumVolume)
        {
            Pos2I pos = new Pos2I(row, col);
            if (maskGrid[pos] == NOT_FLOODED) return;
            sumVolume += maskGrid[pos];
            maskGrid[pos] = NOT_FLOODED;
            queue.Enqueue(pos);
        }

        // Метод, получающий зону флюидной поверхности пруда для
        // заданного уровня.
        private Primitive _GetFloodPoolZone(
            float level, List<Cell> cells, IGridF relief)
        {
            double cellSize = relief.StepX;
            // Создание сетки глубин, на основе которой
            // происходит построение зоны
            BlockGridF minFloodGrid = new BlockGridF(cellSize,
                    BLOCK_SIZE, NOT_FLOODED)
                {
                    StartPoint = relief.StartPoint
                };
            foreach (Cell cell in cells)
            {
                // Squares whose recorded Level is below the pool level lie inside the pool.
                // Neighbouring squares share corners, and a shared corner gets the same value
                // level - z from each of them.
                if (cell.Level < level)
                {
                    minFloodGrid[cell.Pos.Row, cell.Pos.Col]
                        = level - cell.Z11;
                    minFloodGrid[cell.Pos.Row, cell.Pos.Col + 1]
                        = level - cell.Z12;
                    minFloodGrid[cell.Pos.Row + 1, cell.Pos.Col]
                        = level - cell.Z21;
                    minFloodGrid[cell.Pos.Row + 1, cell.Pos.Col + 1]
                        = level - cell.Z22;
                }
            }
            // Traces the contour at depth 0; nodes never written keep NOT_FLOODED (-1) and fall
            // outside.
            return LevelLineBuilder.BuildLevelLine(minFloodGrid.ToGridF(),
                0, LevelLineMode.Maximum, 0.25);
        }

        /// <summary>
        /// Вычисляет полный объём воды необходимый для затопления 
        /// ячеек до заданного уровня.
        /// </summary>
        /// <param name="level">Уровень в м. абс. в.</param>
        /// <param name="cells">Набор ячеек, каждая из которых содержит 
        /// 4 отметки высот z11, z12, z21, z22.</param>
        /// <param name="cellSize">Размер сетки в метрах.</param>
        /// <param name="volumeDelta">Объём ячеек, уровень затопления 
        /// которых равен заданному.</param>
        /// <returns>Объём воды.</returns>
        private double _VolumeByLevel(float level, IList<Cell> cells,
            double cellSize, out double volumeDelta)
        {
            double sumVolume = 0;
            double sumVolumeDelta = 0;
            int count = cells.Count;
            // Sums in parallel over squares with Level ≤ level. The additions happen in varying
            // order, so results can differ in the last bits between calls.
            Parallel.For(0, count, (int i) =>
            {
                Cell cell = cells[i];
                if (cell.Level <= level)
                {
                    double cellVolume = CalculateFloodedCellVolume(
                        level, cell.Z11, cell.Z12, cell.Z21, cell.Z22, cellSize);
                    _AddDoubleInterlocked(ref sumVolume, cellVolume);
                    // Squares joining exactly at this level are also summed into volumeDelta.
                    if (cell.Level == level)
                    {
                        _AddDoubleInterlocked(ref sumVolumeDelta, cellVolume);
                    }
                }
            }
            );
            volumeDelta = sumVolumeDelta;
            return sumVolume;
        }

        /// <summary>
        /// Adds value to location1 atomically with a compare-and-swap loop and returns the sum it
        /// stored.
        /// </summary>
        private double _AddDoubleInterlocked(ref double location1, double value)
        {
            double currentValue = location1;
            double newValue;
            double computedValue;
            // The NaN test in the loop condition ends the loop when the stored value is NaN, since
            // NaN never compares equal to itself.
            do
            {
                newValue = currentValue;
                computedValue = newValue + value;
                // The swap succeeds only if location1 still holds newValue. Otherwise the value
                // returned becomes the base of the next try.
                currentValue = System.Threading.Interlocked.CompareExchange(
                    ref location1, computedValue, newValue);
            } while (currentValue != newValue && !(double.IsNaN(currentValue) && double.IsNaN(newValue)));
            return computedValue;
        }

        /// <summary>
        /// Добавляет к набору определение ячейки, если ячейки с позицией
        /// row, col нет в наборе, и наращивает суммарную площадь и объём.
        /// </summary>
        /// <param name="row">Индекс строки сетки (рельефа).</param>
        /// <param name="col">Индекс столбца.</param>
        /// <param name="level">Уровень 'заполненности' модели флюидной 
        /// поверхности.</param>
        /// <param name="cells">Набор определений для всех ячеек.</param>
        /// <param name="markedPositions">Набор уже добавленных позиций
        /// (во избежание повторного добавления).</param>
        /// <param name="relief">Рельеф, то есть сетка высот.</param>
        /// <param name="sumArea">Суммарная площадь добавленных ячеек.</param>
        /// <param name="sumVolume">Промежуточная сумма.</param>
        private void _AddCellIfNotAddedAndMarkPosition(
            int row, int col, float level, List<Cell> cells,
            HashSet<Pos2I> markedPositions, IGridF relief,
            ref double sumArea, ref double sumVolume)
        {
            Pos2I pos = new Pos2I(row, col);
            // HashSet.Add returns false for a square already recorded, and nothing is added again.
            if (!markedPositions.Add(pos)) return;
            double cellSize = relief.StepX;
            // The whole square's area is counted, wet or not, for the rise estimate in
            // FloodPoolByVolume.
            sumArea += cellSize * cellSize;
            float z11 = relief[row, col], z12 = relief[row, col + 1],
                  z21 = relief[row + 1, col], z22 = relief[row + 1, col + 1];
            // The top of the square: its highest corner, or the level if the level is higher.
            double maxZ = _Max(z11, z12, z21, z22, level);
            double workVolume = CalculateFloodedCellVolume(
                level, z11, z12, z21, z22, cellSize);
            double cellVolume = CalculateFloodedCellVolume(
                maxZ, z11, z12, z21, z22, cellSize);
            // Adds the wet volume minus the capacity still empty up to maxZ. Example with cellSize
            // 1, corners 0, 0, 2, 2 and level 1: wet 0.25, full to height 2 is 1, so 0.25 - 0.75 =
            // -0.5 is added.
            sumVolume += (workVolume - ((cellVolume - workVolume)));
            cells.Add(new Cell()
            {
                Pos = pos,
                Level = level,
                Z11 = z11,
                Z12 = z12,
                Z21 = z21,
                Z22 = z22,
            });
        }

        // Метод, заполняющий ячейку (задаёт её затопление) в специально
        // предназначенной для этого сетке минимального уровня затопления.
        private void _FloodTo(
            int row, int col, float minLevel, IGridF relief,
            BlockGridF minFloodLevelGrid)
        {
            Pos2I pos = new Pos2I(row, col);
            // Water reaching pos must rise to at least minLevel and can't stand below the ground.
            // Example: minLevel 5 gives 5 on ground at 3 and 7 on ground at 7.
            float level = Math.Max(minLevel, relief[pos]);
            // A node is queued again only when a lower level is found, so it can have several
            // queue entries; the later ones carry higher, stale levels.
            if (level < minFloodLevelGrid[pos])
            {
                minFloodLevelGrid[pos] = level;
                _Queue.Enqueue(level, pos);
            }
        }

        // Объём призмы, основанием которой является треугольник
        private double _TriangleVolume(double a11, double a12, double a21)
        {
            // Computes h³ / (6 (h - a)(h - b)), where h is the value at the lone corner and a, b
            // are the values at the other two, of opposite sign. The cut-off triangle has legs
            // h/(h - a) and h/(h - b) of the unit side, and the wedge over it has one third of
            // that area times h. Example: h = 1 and a = b = -1 gives 1/24.
            return (a11 * a11 * a11) / (
                (a11 - a12) * (a11 - a21) * 6);
        }

        // Объём призмы, основанием которой является трапеция
        private double _TrapezoidVolume(double a11, double a12, double a21, double a22)
        {
            // a11 and a12 are the depths on the wet edge. k21 and k22 are the fractions of the two
            // side edges, from a11 toward a21 and from a12 toward a22, at which the water line
            // crosses.
            double k11 = a11, k12 = a12,
                   k21 = a11 / (a11 - a21),
                   k22 = a12 / (a12 - a22);
            // Example: a11 = a12 = 1 and a21 = a22 = -1 give k21 = k22 = 0.5 and a result of 0.25.
            // That is half the square, with the depth falling linearly from 1 to 0.
            return (
                (k11 * k21 * 0.5)
                + ((k21 * (k12 - k11) + k11 * (k22 - k21)) * 0.25)
                + (k12 - k11) * (k22 - k21) * 0.16666666666666666
                );
        }

        /// <summary>
        /// Largest of five values; used to find the top of a square, with the current level
        /// included.
        /// </summary>
        private double _Max(
            double a1, double a2, double a3, double a4, double a5)
        {
            double result = a1;
            if (a2 > result) result = a2;
            if (a3 > result) result = a3;
            if (a4 > result) result = a4;
            if (a5 > result) result = a5;
            return result;
        }
        #endregion
    }
}
