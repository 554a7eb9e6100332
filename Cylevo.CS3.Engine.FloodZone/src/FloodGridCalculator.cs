/*
 * Builds a grid of flood depths from water-level points over a relief model. Points are turned
 * into absolute heights, checked against the ground and sorted by rising level. Each point then
 * grows a flooded region with a distance-keyed queue that enters only cells whose relief is at or
 * below its level, and it stops past a distance limit. Dry cells met on the way are kept as a
 * coast list, so a later, higher level can resume flooding from them. The result is cropped to the
 * touched area, optionally smoothed and filtered for connectivity, and finally turned into depth
 * by subtracting relief.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.FloodZone
{
    public class FloodGridCalculator
    {
        #region Public

        /// <summary>
        /// Upper bound on path length from a flood point, in grid length units; also the starting
        /// value of every distance cell.
        /// </summary>
        public double CalculationDistance { get; set; }

        /// <summary>
        /// Zero or less disables both smoothing and the connectivity filter in CalcFloodGrid.
        /// </summary>
        public double FloodGridSmoothRadius { get; set; } = CommonSettings.Instance.TaskSettings.FreshetTask.FloodGridSmoothRadius;

        public FloodGridCalculator()
        {
            CalculationDistance = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;

            Trace.WriteLine($"Максимальное удаление от точек замера {CalculationDistance} м.");

            CalculationDistance = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;

            if (FloodGridSmoothRadius > 0.0)
            {
                Trace.WriteLine($"Радиус сглаживания матрицы уровня затопления {FloodGridSmoothRadius} м.");
            }
            else
            {
                Trace.WriteLine("Сглаживание матрицы уровня затопления отключено.");
            }
        }

        /// <summary>
        /// Returns null when no level-writing pass dequeued any cell. All working state lives in
        /// instance fields, so one instance must not run two calculations at once.
        /// </summary>
        public Grid CalcFloodGrid(IReliefService relief, FloodPoint[] floodPoints)
        {
            if (floodPoints.Length == 0)
                throw new ArgumentException("floodPoints");

            _ReliefGrid = relief.GetReliefBlockGrid(BLOCK_SIZE, float.PositiveInfinity);
            _GridStep = _ReliefGrid.StepX;
            _FloodLevelGrid = new BlockGridF(_GridStep, BLOCK_SIZE, float.NegativeInfinity);
            // Every distance cell starts at CalculationDistance, and _FloodTo accepts only
            // strictly shorter paths. So no cell is entered by a path of that length or more,
            // whatever maxDistance a point allows.
            _DistanceGrid = new BlockGridF(_GridStep, BLOCK_SIZE, (float) CalculationDistance);

            _Step = (float)_ReliefGrid.StepX;
            // Cost of a diagonal move: a step of 10 gives 14.14.
            _Diag = _Step * (float)Math.Sqrt(2.0);
            // The bounds start inverted so that the first recorded cell sets all four; if no cell
            // is recorded they stay inverted and the method returns null.
            _MinI = int.MaxValue;
            _MaxI = int.MinValue;
            _MinJ = int.MaxValue;
            _MaxJ = int.MinValue;

            _PointsMaxDistance = floodPoints.Select(floodPoint => floodPoint.MaxRadius ?? CalculationDistance).ToArray();

            var points = floodPoints.Select(floodPoint => _CorrectHeightSystem(floodPoint)).ToList();
            _CheckOrRemoveFloodPoints(points);
            // Ascending order lets each higher level start from the shoreline left by the lower
            // ones.
            points = points.OrderBy(floodPoint => floodPoint.FloodLevel).ToList();

            Trace.Write("Начало расчета зоны.");

            Stopwatch sw = Stopwatch.StartNew();

            for (int floodIndex = 0; floodIndex < points.Count; floodIndex++)
            {
                FloodPoint floodPoint = points[floodIndex];
                float water = (float) floodPoint.FloodLevel;

                if (_Coast.Count > 0)
                {
                    // Coast cells now at or below this level are queued again with their stored
                    // distance. Removal swaps in the last element, so i is not advanced after a
                    // removal and the list order is not kept.
                    int i = 0;
                    
                    while (i < _Coast.Count)
                    {
                        Pos2I pos = _Coast[i];

                        if (_ReliefGrid[pos] <= water)
                        {
                            _Queue.Enqueue(_DistanceGrid[pos], pos);
                            _Coast[i] = _Coast[_Coast.Count - 1];
                            _Coast.RemoveAt(_Coast.Count - 1);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // Spreads distances from the reopened shoreline without writing levels, so the
                    // cells it reaches get shorter distances that the next level-writing pass must
                    // beat.
                    _Flood(water, false, CalculationDistance);
                }

                Pos2I start = _PosFromPointD(floodPoint.Point);

                // A point on ground above its level starts from the lowest cell of its 3×3
                // neighbourhood instead, even if that cell is also above the water.
                if (_ReliefGrid[start] > water)
                    start = _FindLowerNear(start, 1);

                _Queue.Enqueue(0.0f, start);
                _DistanceGrid[start] = 0.0f;
                _FloodLevelGrid[start] = water;

                // Writes this level into every cell reached by a strictly shorter path; because
                // levels rise, later points overwrite lower levels in the cells they win.
                _Flood(water, true, floodPoint.MaxRadius ?? CalculationDistance);
            }

            sw.Stop();

            Trace.Write($"Зона рассчитана. Затрачено {sw.Elapsed.TotalMinutes.ToString("0.0")} минут.");

            if (_MinI > _MaxI || _MinJ > _MaxJ)
                return null;

            // Crops to the cells recorded by level-writing passes, starting one row and one column
            // before the smallest recorded indexes.
            Grid grid = _FloodLevelGrid.ToGrid(_MinI - 1, _MinJ - 1, _MaxI - _MinI + 2, _MaxJ - _MinJ + 2);

            _GridStep = _ReliefGrid.StepX;
            _FloodLevelGrid = null;
            _DistanceGrid = null;
            
            if (FloodGridSmoothRadius > 0.0)
            {
                WeightedSmoothFilter smoothFilter = new WeightedSmoothFilter();
                smoothFilter.Smooth(grid, FloodGridSmoothRadius);

                FloodConnectivityFilter floodConnectivityFilter = new FloodConnectivityFilter();
                // Receives the caller's original points, not the corrected and filtered list. The
                // relief grid is still needed by _SubtractRelief, so it is released only after
                // that call.
                floodConnectivityFilter.RomoveIsolatedComponents(grid, _ReliefGrid, floodPoints);
            }

            _SubtractRelief(grid);
            _ReliefGrid = null;

            return grid;
        }

        #endregion //Public

        #region Private

        /// <summary>
        /// No bounds check: any exception from the relief indexer falls back to the centre. On a
        /// tie the first cell scanned wins, and the scan starts at the top-left offset.
        /// </summary>
        private Pos2I _FindLowerNear(Pos2I center, int radius)
        {
            try
            {
                Pos2I found = center;
                double z = double.PositiveInfinity;

                for (int di = -radius; di <= radius; di++)
                {
                    for (int dj = -radius; dj <= radius; dj++)
                    {
                        Pos2I pos = Pos2I.Offset(center, di, dj);
                        double c = _ReliefGrid[pos];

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

        /// <summary>
        /// Runs the shared queue until it is empty or until a dequeued distance exceeds
        /// maxDistance; in that case the remaining entries are discarded rather than carried into
        /// the next call. isChangeLevel chooses whether cells get the water level and widen the
        /// result bounds.
        /// </summary>
        private void _Flood(float waterLevel, bool isChangeLevel, double maxDistance)
        {
            float distance;
            Pos2I pos;

            while (_Queue.Count > 0)
            {
                _Queue.Dequeue(out distance, out pos);
                
                if (distance > maxDistance)
                {
                    _Queue.Clear();
                    return;
                }

                if (isChangeLevel)
                {
                    if (pos.Row < _MinI)
                        _MinI = pos.Row;

                    if (pos.Row > _MaxI)
                        _MaxI = pos.Row;

                    if (pos.Col < _MinJ)
                        _MinJ = pos.Col;

                    if (pos.Col > _MaxJ)
                        _MaxJ = pos.Col;
                }

                bool left = _FloodTo(pos.Row, pos.Col - 1, distance + _Step, waterLevel, isChangeLevel);
                bool right = _FloodTo(pos.Row, pos.Col + 1, distance + _Step, waterLevel, isChangeLevel);
                bool top = _FloodTo(pos.Row - 1, pos.Col, distance + _Step, waterLevel, isChangeLevel);
                bool bottom = _FloodTo(pos.Row + 1, pos.Col, distance + _Step, waterLevel, isChangeLevel);

                // A diagonal is tried only when both adjoining orthogonal moves succeeded, so
                // water cannot pass between two dry cells that touch at a corner. An orthogonal
                // neighbour already reached by a shorter path blocks the diagonal too.
                if (left && top)
                    _FloodTo(pos.Row - 1, pos.Col - 1, distance + _Diag, waterLevel, isChangeLevel);

                if (right && top)
                    _FloodTo(pos.Row - 1, pos.Col + 1, distance + _Diag, waterLevel, isChangeLevel);

                if (left && bottom)
                    _FloodTo(pos.Row + 1, pos.Col - 1, distance + _Diag, waterLevel, isChangeLevel);

                if (right && bottom)
                    _FloodTo(pos.Row + 1, pos.Col + 1, distance + _Diag, waterLevel, isChangeLevel);
            }
        }

        /// <summary>
        /// Returns true only when the cell got a strictly shorter distance and is wet. The distance
        /// is stored even for dry cells, and a dry cell is added to the coast each time a shorter
        /// path reaches it, so it can appear more than once.
        /// </summary>
        private bool _FloodTo(int i, int j, double distance, double waterLevel, bool isChangeLevel)
        {
            Pos2I pos = new Pos2I(i, j);

            if (_DistanceGrid[pos] <= (float)distance)
                return false;

            _DistanceGrid[pos] = (float)distance;

            if (_ReliefGrid[pos] <= waterLevel)
            {
                if (isChangeLevel)
                    _FloodLevelGrid[i, j] = (float)waterLevel;

                _Queue.Enqueue((float) distance, pos);

                return true;
            }

            _Coast.Add(pos);
            return false;
        }

        /// <summary>
        /// Row comes from Y and column from X. With step 10, Y = 27 gives round(2.2) = 2, the cell
        /// spanning 20 to 30. Exact boundaries round half to even, so Y = 30 gives 2 but Y = 40
        /// gives 4.
        /// </summary>
        private Pos2I _PosFromPointD(PointD point)
        {
            return new Pos2I { Row = (int)Math.Round(point.Y / _Step - 0.5), Col = (int)Math.Round(point.X / _Step - 0.5) };
        }

        private void _SubtractRelief(Grid floodGrid)
        {
            // Start indexes come from the cropped grid's origin: StartPoint.Y = 250 with step 10
            // gives relief row 25.
            int rowStart = (int)Math.Round(floodGrid.StartPoint.Y / _Step);
            int colStart = (int)Math.Round(floodGrid.StartPoint.X / _Step);

            for (int i = 0; i < floodGrid.Height; i++)
            {
                for (int j = 0; j < floodGrid.Width; j++)
                {
                    double floodLevel = floodGrid[i, j];

                    // Dry cells keep negative infinity; every other cell becomes depth, water
                    // level minus ground.
                    if (floodLevel == double.NegativeInfinity)
                        floodGrid[i, j] = double.NegativeInfinity;
                    else
                        floodGrid[i, j] = floodLevel - _ReliefGrid[rowStart + i, colStart + j];
                }
            }
        }

        /// <summary>
        /// A None point passes through as the same object. A Relative level becomes absolute by
        /// adding the relief at the point, so 2 over ground at 150 gives 152.
        /// </summary>
        private FloodPoint _CorrectHeightSystem(FloodPoint floodPoint)
        {
            if (floodPoint.HeightSystem == HeightSystem.None)
                return floodPoint;

            if (floodPoint.HeightSystem == HeightSystem.Relative)
            {
                Pos2I pos = _PosFromPointD(floodPoint.Point);
                double reliefLevel = _ReliefGrid[pos];
                return new FloodPoint(floodPoint.Point.X, floodPoint.Point.Y, reliefLevel + floodPoint.FloodLevel, HeightSystem.Baltic,floodPoint.MaxRadius);
            }

            throw new Exception();
        }

        /// <summary>
        /// Works in place on the list. A point at or above ground is kept, one up to
        /// MAX_LEVEL_SHIFT_METERS below ground is raised to ground level, and one further below is
        /// removed. With ground at 102, a level of 99 becomes 102 and a level of 96 is dropped.
        /// </summary>
        private void _CheckOrRemoveFloodPoints(IList<FloodPoint> floodPoints)
        {
            int i = 0;
            while (i < floodPoints.Count)
            {
                FloodPoint floodPoint = floodPoints[i];

                Pos2I pos = _PosFromPointD(floodPoint.Point);
                double reliefLevel = _ReliefGrid[pos];

                if (floodPoint.FloodLevel - reliefLevel >= 0.0)
                {
                    i++;
                }
                else if (floodPoint.FloodLevel >= reliefLevel - MAX_LEVEL_SHIFT_METERS)
                {
                    // i is not advanced, so the next pass re-checks this point, which now passes.
                    // The write goes to the FloodPoint itself, which for points returned unchanged
                    // is the caller's object.
                    floodPoint.FloodLevel = reliefLevel;
                    Trace.TraceWarning(
                        "В точке с координатами {0} уровень рельефа равен '{1}', что выше заданного уровня затопления '{2}'. Уровень затопления в указанной точке буден приравнен к уровню рельефа.",
                        floodPoint.Point, reliefLevel, floodPoint.FloodLevel);
                }
                else
                {
                    Trace.TraceWarning(
                        "В точке с координатами {0} уровень рельефа равен '{1}', что существенно выше заданного уровня затопления '{2}'. Точка исключена из расчёта.",
                        floodPoint.Point, reliefLevel, floodPoint.FloodLevel);

                    // Not advancing i after RemoveAt means the next element is checked at the same
                    // index.
                    floodPoints.RemoveAt(i);
                }
            }
        }

        #endregion //Private

        #region Static

        /// <summary>
        /// Passed as the block size to every block grid created here.
        /// </summary>
        private const int BLOCK_SIZE = 64;

        private const double MAX_LEVEL_SHIFT_METERS = 5.0;

        #endregion //Static

        #region Attributes

        private BlockGridF _DistanceGrid;
        private BlockGridF _FloodLevelGrid;
        private BlockGridF _ReliefGrid;


        private double _Step;
        private double _Diag;
        private int _MinI;
        private int _MaxI;
        private int _MinJ;
        private int _MaxJ;
        private double _GridStep;

        /// <summary>
        /// Keyed by path distance and shared by _Flood and _FloodTo.
        /// </summary>
        private PriorityQueue<float, Pos2I> _Queue = new PriorityQueue<float, Pos2I>();
        /// <summary>
        /// Dry cells next to flooded ones, kept between flood points so a higher level can resume
        /// from them.
        /// </summary>
        private List<Pos2I> _Coast = new List<Pos2I>();
        private double[] _PointsMaxDistance;

        #endregion //Attributes
    }
}
