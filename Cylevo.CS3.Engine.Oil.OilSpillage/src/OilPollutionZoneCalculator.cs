/*
 * Estimates where a given oil volume spreads over terrain, using a weighted flood fill on a square
 * grid. CalculateOilPollutionZone first resets the shared instance state and picks a working step.
 * It then loads the relief grid and the hydrography mask, and lets _SpreadOil grow the spill from
 * the start cell in order of a cost made of planar distance plus a height penalty. The fill stops
 * when the spreadable area runs out, when the cell limit is hit, or when a water cell is reached.
 * The result is then built from the cover grid alone, or it splits the volume between a ground
 * polygon and a single water contact point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    internal class OilPollutionZoneCalculator
    {
        const int BLOCK_SIZE = 256;
        /// <summary>
        /// Rise per unit of horizontal distance; multiplied by the working step it gives _MaxRaise.
        /// </summary>
        const double CRITICAL_SLOPE = 0.005;
        /// <summary>
        /// Multiplies a neighbour's height difference in the cost, so a rise of 0.1 adds 20 and a
        /// drop of 0.1 subtracts 20.
        /// </summary>
        const float HEIGHT_WEIGHT = 200;
        /// <summary>
        /// Caps how many cells one spread may cover, even if oil remains.
        /// </summary>
        const int CELLS_LIMIT = 10000;
        const double MIN_GRID_STEP = 1;
        const double MAX_GRID_STEP = 100;

        /// <summary>
        /// Requested step; _SelectGridStep may replace it with the relief step and rejects values
        /// outside 1..100.
        /// </summary>
        public double GridStep { get; set; } = 15;

        /// <summary>
        /// Cells whose cost was lowered from infinity, kept so _ClearDistance can reset exactly
        /// those cells before the next spread.
        /// </summary>
        List<Pos> _CalculationArea;
        /// <summary>
        /// Keyed by accumulated cost; a cell is queued again each time its cost drops, and a
        /// dequeued cell already at full cover is skipped.
        /// </summary>
        PriorityQueue<float, Pos> _Queue = new PriorityQueue<float, Pos>();
        /// <summary>
        /// Cells that have been reached as neighbours but not yet processed; _UpdateFront gives
        /// them partial cover ahead of the advancing fill.
        /// </summary>
        HashSet<Pos> _Front = new HashSet<Pos>();

        /// <summary>
        /// Accumulated cost per cell; positive infinity marks a cell not yet reached.
        /// </summary>
        BlockGridF _DistanceGrid;
        /// <summary>
        /// Value 1 marks hydrography cells; the mask is all zero when no geo service is given, so
        /// water is never reached.
        /// </summary>
        BlockGridF _WaterMask;
        /// <summary>
        /// Fraction of each cell covered by oil, from 0 to 1.
        /// </summary>
        BlockGridF _CoverGrid;
        BlockGridF _ReliefGrid;

        double _Step;
        double _Diag;
        /// <summary>
        /// True when heights must be sampled bilinearly because the working step differs from the
        /// relief step.
        /// </summary>
        bool _IsInterpolateRelief;

        /// <summary>
        /// Mean film thickness from the empirical area formula; it converts volume to area and
        /// back.
        /// </summary>
        double _ReducedOilHeight;
        double _MaxRaise;
        
        /// <summary>
        /// Area still to be covered, in whole-cell units.
        /// </summary>
        double _RestArea;
        PointD? _WaterContactPoint;

        /// <summary>
        /// Row and column bounds grow to include every dequeued cell.
        /// </summary>
        int _MinRow;
        int _MinCol;
        int _MaxRow;
        int _MaxCol;

        public bool IsShowDebug;

        public OilPollutionZoneCalculator()
        {
            _CalculationArea = new List<Pos>();
        }

        /// <summary>
        /// Throws for volumes below 1. The three outcomes are: start in water, spill stays on
        /// ground, or spill reaches water.
        /// </summary>
        public OilPollutionCalculationResult CalculateOilPollutionZone(IReliefService relief, IGeoService geoService, PointD startPoint, double oilVolume)
        {
            if (oilVolume < 1)
                throw new ArgumentException("Для расчета необходимо задать объем нефти, не менее 1м3");

            // Clears state left by a previous call on the same instance.
            _WaterContactPoint = null;
            _CalculationArea.Clear();
            _Front.Clear();
            _Queue = new PriorityQueue<float, Pos>();

            _ReducedOilHeight = _CalcReducedOilHeight(oilVolume);

            _ReliefGrid = relief.GetReliefBlockGrid(BLOCK_SIZE);
            _Step = _SelectGridStep(GridStep, relief);
            // A neighbour may be at most this much higher than the current cell and still receive
            // oil. For a working step of 30, that allows 0.15 of rise.
            _MaxRaise = _Step * CRITICAL_SLOPE;
            // An exact comparison, so any difference from the relief step switches on bilinear
            // sampling.
            _IsInterpolateRelief = _Step != relief.GridStep;

            _WaterMask = geoService == null
                ? new BlockGridF(_Step, BLOCK_SIZE)
                : geoService.GetCoveringBlockGridF(GeoLayerType.Hydrography, relief.CoordSystemCode, _Step, BLOCK_SIZE);
            // The default of positive infinity means unreached, which _UpdateDistanceTo and
            // _ClearDistance rely on.
            _DistanceGrid = new BlockGridF(_Step, 32, float.PositiveInfinity);
            _CoverGrid = new BlockGridF(_Step, 32);

            // For a step of 15 this gives about 21.21.
            _Diag = _Step * (float)Math.Sqrt(2);

            var start = _PosFromPointD(startPoint);

            _MinRow = start.I;
            _MinCol = start.J;
            _MaxRow = start.I;
            _MaxCol = start.J;

            // A start inside water sends the whole volume to water at the start point and produces
            // no ground zone.
            if (_WaterMask[start.I, start.J] == 1) //Если точка разлива в воде
                return _GetWaterOnlyResult(startPoint, oilVolume);

            _CalculationArea.Add(start);
            _SpreadOil(start, oilVolume, 0);

            if (!_WaterContactPoint.HasValue)
                return this._GetGroundOnlyResult(oilVolume);


            return this._GetGroundAndWaterResult(oilVolume);
        }

        /// <summary>
        /// The radius gives a circle whose area is the empirical unbounded area. For volume 100:
        /// 53.3 × 100^0.89 ≈ 3212, and sqrt(3212 / π) ≈ 32.
        /// </summary>
        public Primitive CalculateOilPollutionCircle(PointD startPoint, double oilVolume)
        {
            var radius = Math.Sqrt(this._CalcUnboundSpillageArea(oilVolume) / Math.PI);
            return PrimitiveFactory.Circle(startPoint.ToPointF(), (float)radius, GeometryType.Contour);
        }

        /// <summary>
        /// A finer or only slightly coarser relief step wins. With a request of 15, relief steps of
        /// 20 or 5 are used as they are, while a relief step of 30 gives 15.
        /// </summary>
        double _SelectGridStep(double gridStep, IReliefService relief)
        {
            if (gridStep < MIN_GRID_STEP)
                throw new ArgumentException($"Параметр gridStep меньше границы {MIN_GRID_STEP}", nameof(gridStep));

            if (gridStep > MAX_GRID_STEP)
                throw new ArgumentException($"Параметр gridStep больше границы {MAX_GRID_STEP}", nameof(gridStep));

            if (relief.GridStep < gridStep * 1.5)
                return relief.GridStep;
            return gridStep;
        }

        double _CalcUnboundSpillageArea(double volume)
        {
            // Area grows slower than volume (exponent 0.89); volume 1 gives 53.3.
            return 53.3 * Math.Pow(volume, 0.89);
        }

        double _CalcReducedOilHeight(double volume)
        {
            // Thickness falls as volume grows. Volume 100 gives 100 / 3212 ≈ 0.031.
            return volume / _CalcUnboundSpillageArea(volume);
        }

        /// <summary>
        /// Dijkstra-like expansion: each dequeued cell is filled, then it lowers its eight
        /// neighbours' costs, and only neighbours that do not rise too steeply are queued.
        /// </summary>
        void _SpreadOil(Pos startPos, double oilVolume, int iteration)
        {
            _ClearDistance(_CalculationArea);
            _CalculationArea.Clear();

            _DistanceGrid[startPos.I, startPos.J] = 0;
            _Queue.Enqueue(0, startPos);
            _Front.Add(startPos);

            // With volume 100, step 15 and thickness 0.031, this is 100 / (225 × 0.031) ≈ 14.3
            // cells.
            _RestArea = oilVolume / (_Step * _Step * _ReducedOilHeight);

            var prevDistance = -1.0;
            var count = 0;

            while (_Queue.Count > 0 && count < CELLS_LIMIT && _RestArea > 0)
            {
                _Queue.Dequeue(out var qDist, out var pos);

                var dist = (double)qDist;

                if (pos.I < _MinRow) _MinRow = pos.I;
                if (pos.I > _MaxRow) _MaxRow = pos.I;
                if (pos.J < _MinCol) _MinCol = pos.J;
                if (pos.J > _MaxCol) _MaxCol = pos.J;

                // Heights of the 3×3 block around the cell; p22 is the centre.
                double p11, p12, p13, p21, p22, p23, p31, p32, p33;
                if (_IsInterpolateRelief)
                {
                    // Samples heights at the cell's grid point and one working step away, because
                    // the relief grid has a different step.
                    var coord = _CoverGrid.GetPoint(pos.I, pos.J);
                    p11 = _ReliefGrid.GetBilinear(coord.X - _Step, coord.Y - _Step);
                    p12 = _ReliefGrid.GetBilinear(coord.X, coord.Y - _Step);
                    p13 = _ReliefGrid.GetBilinear(coord.X + _Step, coord.Y - _Step);
                    p21 = _ReliefGrid.GetBilinear(coord.X - _Step, coord.Y);
                    p22 = _ReliefGrid.GetBilinear(coord.X, coord.Y); // Вершина, из которой образовалась лужа
                    p23 = _ReliefGrid.GetBilinear(coord.X + _Step, coord.Y);
                    p31 = _ReliefGrid.GetBilinear(coord.X - _Step, coord.Y + _Step);
                    p32 = _ReliefGrid.GetBilinear(coord.X, coord.Y + _Step);
                    p33 = _ReliefGrid.GetBilinear(coord.X + _Step, coord.Y + _Step);
                }
                else
                {
                    p11 = _ReliefGrid[pos.I - 1, pos.J - 1];
                    p12 = _ReliefGrid[pos.I - 1, pos.J + 0];
                    p13 = _ReliefGrid[pos.I - 1, pos.J + 1];
                    p21 = _ReliefGrid[pos.I + 0, pos.J - 1];
                    p22 = _ReliefGrid[pos.I + 0, pos.J + 0]; // Вершина, из которой образовалась лужа
                    p23 = _ReliefGrid[pos.I + 0, pos.J + 1];
                    p31 = _ReliefGrid[pos.I + 1, pos.J - 1];
                    p32 = _ReliefGrid[pos.I + 1, pos.J + 0];
                    p33 = _ReliefGrid[pos.I + 1, pos.J + 1];
                }

                if (_CoverGrid[pos.I, pos.J] != 1)
                {
                    _Front.Remove(pos);

                    double cover = 1 - _CoverGrid[pos.I, pos.J];

                    // The cell takes whichever is smaller, the rest of itself or the remaining
                    // area; in the second case _RestArea drops to zero and the loop ends.
                    if (cover < _RestArea)
                        _CoverGrid[pos.I, pos.J] = 1;
                    else
                    {
                        cover = _RestArea;
                        _CoverGrid[pos.I, pos.J] += (float)cover;
                    }

                    _RestArea -= cover;

                    // The water cell still consumes area. Its centre becomes the contact point,
                    // and the spread stops at once.
                    if (_WaterMask[pos.I, pos.J] == 1)
                    {
                        _WaterContactPoint = new PointD((pos.J + 0.5) * _WaterMask.StepX,
                            (pos.I + 0.5) * _WaterMask.StepY);
                        return;
                    }

                    // Neighbour cost is current cost plus step (or diagonal) plus the weighted
                    // height difference. With step 15, a drop of 0.05 adds only 5, and a drop
                    // above 0.075 makes the cost lower than the current one.
                    var updated1 = _UpdateDistanceTo(pos.I - 1, pos.J, dist + _Step + (p12 - p22) * HEIGHT_WEIGHT);
                    var updated2 = _UpdateDistanceTo(pos.I + 1, pos.J, dist + _Step + (p32 - p22) * HEIGHT_WEIGHT);
                    var updated3 = _UpdateDistanceTo(pos.I, pos.J - 1, dist + _Step + (p21 - p22) * HEIGHT_WEIGHT);
                    var updated4 = _UpdateDistanceTo(pos.I, pos.J + 1, dist + _Step + (p23 - p22) * HEIGHT_WEIGHT);
                    var updated5 = _UpdateDistanceTo(pos.I - 1, pos.J - 1, dist + _Diag + (p11 - p22) * HEIGHT_WEIGHT);
                    var updated6 = _UpdateDistanceTo(pos.I - 1, pos.J + 1, dist + _Diag + (p13 - p22) * HEIGHT_WEIGHT);
                    var updated7 = _UpdateDistanceTo(pos.I + 1, pos.J - 1, dist + _Diag + (p31 - p22) * HEIGHT_WEIGHT);
                    var updated8 = _UpdateDistanceTo(pos.I + 1, pos.J + 1, dist + _Diag + (p33 - p22) * HEIGHT_WEIGHT);

                    // A neighbour rising by _MaxRaise or more still gets a cost and stays on the
                    // front, but is never queued, so it can only receive partial cover through
                    // _UpdateFront.
                    if (updated1 && p12 - p22 < _MaxRaise) _Enqueue(pos.I - 1, pos.J);
                    if (updated2 && p32 - p22 < _MaxRaise) _Enqueue(pos.I + 1, pos.J);
                    if (updated3 && p21 - p22 < _MaxRaise) _Enqueue(pos.I, pos.J - 1);
                    if (updated4 && p23 - p22 < _MaxRaise) _Enqueue(pos.I, pos.J + 1);
                    if (updated5 && p11 - p22 < _MaxRaise) _Enqueue(pos.I - 1, pos.J - 1);
                    if (updated6 && p13 - p22 < _MaxRaise) _Enqueue(pos.I - 1, pos.J + 1);
                    if (updated7 && p31 - p22 < _MaxRaise) _Enqueue(pos.I + 1, pos.J - 1);
                    if (updated8 && p33 - p22 < _MaxRaise) _Enqueue(pos.I + 1, pos.J + 1);

                    count++;

                    // The front is refilled only when the dequeued cost moves past the previous
                    // one, not for equal or lower costs.
                    if (dist > prevDistance)
                        _UpdateFront(dist);

                    prevDistance = dist;
                }
            }
        }

        /// <summary>
        /// Returns true only when the cost is lowered. A cell seen for the first time joins the
        /// front and the list used for the next reset.
        /// </summary>
        bool _UpdateDistanceTo(int nextI, int nextJ, double dist)
        {
            var next = new Pos { I = nextI, J = nextJ };
            var curDist = _DistanceGrid[nextI, nextJ];

            if (double.IsInfinity(curDist))
                _Front.Add(next);

            if (dist < curDist)
            {
                if (curDist == double.PositiveInfinity)
                    _CalculationArea.Add(next);

                _DistanceGrid[nextI, nextJ] = (float) dist;
                return true;
            }

            return false;
        }

        void _Enqueue(int nextI, int nextJ)
        {
            var dist = _DistanceGrid[nextI, nextJ];
            // Uses the stored (just lowered) cost as priority, so float rounding matches
            // _DistanceGrid.
            _Queue.Enqueue((float)dist, new Pos { I = nextI, J = nextJ });
        }

        /// <summary>
        /// Gives each front cell cover 1 − (its cost − distance) / step, capped at 0.99, and only
        /// ever raised. With step 15, cost 20 and distance 14, the cover is 0.6; costs a step or
        /// more beyond distance get nothing.
        /// </summary>
        void _UpdateFront(double distance)
        {
            foreach (var pos in _Front)
            {
                var relCover = 1 - (_DistanceGrid[pos.I, pos.J] - distance) / _Step;

                if (relCover <= _CoverGrid[pos.I, pos.J])
                    continue;

                if (relCover > 0.99)
                    relCover = 0.99;

                double cover = relCover - _CoverGrid[pos.I, pos.J];

                if (cover < _RestArea)
                    _CoverGrid[pos.I, pos.J] = (float) relCover;
                else
                {
                    cover = _RestArea;
                    _CoverGrid[pos.I, pos.J] += (float) cover;
                }

                _RestArea -= cover;
            }
        }

        void _ClearDistance(List<Pos> area)
        {
            float defValue = (float) _DistanceGrid.DefaultValue;

            for (int i = 0; i < area.Count; i++)
            {
                var pos = area[i];
                _DistanceGrid[pos.I, pos.J] = defValue;
            }
        }

        /// <summary>
        /// Maps X to column and Y to row; with step 15, X = 22 gives 22/15 − 0.5 ≈ 0.97, so column
        /// 1.
        /// </summary>
        Pos _PosFromPointD(PointD point)
        {
            return new Pos
            {
                I = (int) Math.Round(point.Y / _Step - 0.5),
                J = (int) Math.Round(point.X / _Step - 0.5)
            };
        }

        /// <summary>
        /// Finds the contour level between 0.01 and 0.99 whose polygon area matches the target,
        /// then builds that polygon.
        /// </summary>
        Primitive _CalcPollutionZone(Grid coverGrid, double area)
        {
            var lvl = _Solve(0.01, 0.99, 0.01, x => PrimitiveOp.GetArea(coverGrid.ToPrimitive(x)) - area);
            return coverGrid.ToPrimitive(lvl);
        }

        /// <summary>
        /// Bisection that keeps a sign change between x and y, then finishes with linear
        /// interpolation. If both ends have the same sign, it returns the end whose value is nearer
        /// zero. Over 0.01..0.99 with eps 0.01, seven halvings are done.
        /// </summary>
        private double _Solve(double s, double e, double eps, Func<double, double> func)
        {
            if (s > e)
                throw new ArgumentException();

            if (eps <= 0)
                throw new ArgumentException();

            var x = s;
            var xVal = func(x);

            var y = e;
            var yVal = func(y);

            if (xVal <= 0 && yVal <= 0)
            {
                if (xVal > yVal)
                    return x;
                return y;
            }

            if (xVal >= 0 && yVal >= 0)
            {
                if (xVal < yVal)
                    return x;
                return y;
            }

            while (y - x > eps)
            {
                var m1 = (x + y) * 0.5;
                var m1Val = func(m1);

                // The direction check works for both decreasing and increasing functions: y moves
                // to the midpoint when the root lies between x and the midpoint.
                if ((m1Val <= 0 && xVal > yVal) || (m1Val > 0 && xVal <= yVal))
                {
                    y = m1;
                    yVal = m1Val;
                }
                else
                {
                    x = m1;
                    xVal = m1Val;
                }
            }

            // Avoids division by zero when both ends hit the target exactly.
            if (xVal == 0 && yVal == 0)
                return (x + y) * 0.5;

            return x - xVal * (y - x) / (yVal - xVal);
        }

        /// <summary>
        /// The ground zone is the cover ≥ 0.5 contour with water cut out. If that zone alone holds
        /// the whole volume, the ground-only result is used. Otherwise the remaining volume goes to
        /// one water point, placed at the point GetDistance reports on the ground zone for the
        /// contact point.
        /// </summary>
        OilPollutionCalculationResult _GetGroundAndWaterResult(double oilVolume)
        {
            // The water mask is cropped to the cover grid's extent so the two contours align.
            var coverWater = _WaterMask.ToGrid(_CoverGrid.Extent).ToPrimitive(0.5);
            var coverGround = _CoverGrid.ToGrid().ToPrimitive(0.5);

            coverGround = PrimitiveOp.Substruction(coverGround, coverWater);
            var area = PrimitiveOp.GetArea(coverGround);
            var groundOil = area * _ReducedOilHeight;

            if (groundOil >= oilVolume)
                return this._GetGroundOnlyResult(oilVolume);

            var contactPoint = _WaterContactPoint.Value;

            PrimitiveOp.GetDistance(out PointF wtPoint, contactPoint.ToPointF(), coverGround);


            return new OilPollutionCalculationResult()
            {
                GroundPollutionZone = coverGround,
                GroundPollutionZoneArea = area,
                OilOnGroundVolume = groundOil,
                WaterPollutionPoints = new[]
                {
                    new WaterPollutionPoint((PointD)wtPoint, oilVolume - groundOil)
                }
            };
        }

        OilPollutionCalculationResult _GetGroundOnlyResult(double oilVolume)
        {
            // Volume / thickness equals the unbounded empirical area. The reported area is this
            // target, not the measured polygon area.
            var area = oilVolume / _ReducedOilHeight;

            return new OilPollutionCalculationResult()
            {
                GroundPollutionZone = _CalcPollutionZone(_CoverGrid.ToGrid(), area),
                GroundPollutionZoneArea = area,
                OilOnGroundVolume = oilVolume,
                WaterPollutionPoints = new WaterPollutionPoint[0]
            };
        }

        OilPollutionCalculationResult _GetWaterOnlyResult(PointD startPoint, double oilVolume)
        {
            return new OilPollutionCalculationResult()
            {
                GroundPollutionZone = null,
                GroundPollutionZoneArea = 0,
                OilOnGroundVolume = 0,
                WaterPollutionPoints = new[]
                {
                    new WaterPollutionPoint(startPoint, oilVolume)
                }
            };
        }

        struct Pos
        {
            public int I;
            public int J;
        }
    }
}
