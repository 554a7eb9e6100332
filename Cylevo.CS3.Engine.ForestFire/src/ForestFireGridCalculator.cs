using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// "Вычеслитель" матрицы распространения фронта пожара
    /// Поштучный аналог "Астара"...
    /// </summary>
    public class ForestFireGridCalculator
    {
        /// <summary>
        /// Состояние инициализации направлений распространения фронта пожара.
        /// ВАЖНО: все направления с этим и ниже индексом используются для поиска распространения при любых "направлениях ветра",
        /// направления с выше индексом используются при "перекрестном ветре" (когда ветер перпендикулярене лучам поиска).
        /// </summary>
        private const int NUM_COMMON_DIRECTIONS = 32;

        /// <summary>
        /// Направление распространения фронта пожара.
        /// </summary>
        private class FireMoveDirection
        {
            /// <summary>
            /// Индекс направления для кеширования.
            /// Должен быть уникальным для своей матрицы.
            /// </summary>
            public int Index;

            /// <summary>
            /// Угол направления.
            /// </summary>
            public double Angle;

            /// <summary>
            /// Длина вектора направления
            /// </summary>
            public double Length;

            /// <summary>
            /// Смещение вдоль оси Y
            /// </summary>
            public int DeltaI;

            /// <summary>
            /// Смещение вдоль оси X
            /// </summary>
            public int DeltaJ;

            /// <summary>
            /// Если не null определяет срединные позиции при движении по длинному (более 1) вектору. Только одна из частей может быть заполнена.
            /// </summary>
            public Pos2I[] IntermediatePositions;
        }

        /// <summary>
        /// Направления движения фронта пожара.
        /// </summary>
        private readonly List<FireMoveDirection> _moveDirections = new List<FireMoveDirection>();

        /// <summary>
        /// Необходимо ли ограничивать дистанцию очага пожара для расчета (true - дистанция очага пожара по Hausdorf + CalculationDistance,
        /// false - экстент очага пожара + экстент вычисляемой матрицы не может быть больше CalculationDistance).
        /// На основе данного параметра расчет перемещения фронта пожара может проводиться до точки далекой от очага пожара,
        /// но если  IsLimitByReliefExtent =true - выход за экстент матрицы рельефа считается запрещенным.
        /// По умолчанию: true.
        /// </summary>
        public bool IsLimitByReliefExtent { get; set; } = true;

        /// <summary>
        /// Ограничение дистанции по оси: очаг +/- CalculationDistance.
        /// </summary>
        public double CalculationDistance { get; set; } = 100000;

        /// <summary>
        /// Прогноз лесного пожара.
        /// </summary>
        private ForestFireInputData _inputData;

        /// <summary>
        /// Для доступа к матрицам рельефа и леса
        /// </summary>
        private IGeoService _geoService;

        /// <summary>
        /// Сетка расчета модели.
        /// </summary>
        private double _step;

        /// <summary>
        /// Сетка рельефа.
        /// </summary>
        private Grid _relief;

        /// <summary>
        /// Очередь для Дейкстры.
        /// </summary>
        private PriorityQueue<double, Pos2I> _queue;

        /// <summary>
        /// Для вычисления скорости фронта пожара с кэшированием.
        /// </summary>
        private ForestFireSpeedInterpolator _coniferousFireSpeedCalculator;

        /// <summary>
        /// Для вычисления скорости фронта пожара с кэшированием.
        /// </summary>
        private ForestFireSpeedInterpolator _deciduousFireSpeedCalculator;
        
        /// <summary>
        /// Для кэширования временных скоростей... dim[NumWeather][MoveDirections.Count]
        /// </summary>
        private float[][] _deciduousSpeedCache;

        /// <summary>
        /// Для кэширования временных скоростей... dim[NumWeather][MoveDirections.Count]
        /// </summary>
        private float[][] _coniferousSpeedCache;

        /// <summary>
        /// Текущий индекс погоды.
        /// </summary>
        private int _curWeatherIndex;

        /// <summary>
        /// Created from the configured forest provider only when UseForestGrid is set; otherwise it
        /// stays null and the forest grid comes from _geoService.
        /// </summary>
        private IReliefService _forestService;

        /// <summary>
        /// Матрица лесов.
        /// </summary>
        public Grid ForestGrid { get; private set; }

        /// <summary>
        /// Матрица распространения пожара.
        /// </summary>
        public Grid FireGrid { get; private set; }

        /// <summary>
        /// Время (в часах), до которого вычисляется распространение фронта пожара.
        /// </summary>
        public double EndTime { get; private set; }

        /// <summary>
        /// Система координат в которой производим вычисления(используется при вычислениеи матрицы распространения фронта пожара).
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Вычеслитель матрицы распространения фронта пожара.
        /// </summary>
        public ForestFireGridCalculator()
        {
            // The 32 base directions are built once per instance; SetWeather later appends and
            // removes only the directions past NUM_COMMON_DIRECTIONS.
            InitBaseDirections();
        }

        /// <summary>
        /// Расчитывает матрицу распространения фронта пожара.
        /// </summary>
        /// <param name="inputData">Параметры прогноза лесного пожара.</param>
        /// <returns>Матрица распространения фронта пожара.</returns>
        public Grid Calculate(ForestFireInputData inputData, IReliefService reliefService, IGeoService geoService)
        {
            // A zero or negative distance would collapse the clamp extent built from the fire
            // zone, so it is rejected before any state is set.
            if (CalculationDistance <= 0)
            {
                throw new Exception("Параметр CalculationDistance должен быть положительным");
            }
            // CleanUp in finally drops per-run inputs and caches even when the calculation throws.
            try
            {
                _inputData = inputData;
                _geoService = geoService;

                if (CommonSettings.Instance.TaskSettings.ForestFireTask.UseForestGrid)
                {
                    Trace.WriteLine($"Используется матрица лесов ({CommonSettings.Instance.Providers.ForestProvider.InitString})");
                    _forestService = (IReliefService)Activator.CreateInstance(CommonSettings.Instance.Providers.ForestProvider.Type,
                            CommonSettings.Instance.Providers.ForestProvider.InitString, CommonSettings.Instance.Providers.ForestProvider.CoordSystemCode);
                    // With a forest provider the model grid step follows that provider's grid, so
                    // cells line up with the forest matrix.
                    _step = _forestService.GridStep;
                }
                else
                {
                    _step = _inputData.StepX;
                }

                // Zero means "not set": the relief service's system is taken then; an explicit
                // value set by the caller is kept.
                if (CoordinateSystemCode == 0 && reliefService != null)
                {
                    CoordinateSystemCode = reliefService.CoordSystemCode;
                }
                // EndTime must be known before the grid run; cells reached later than it are not
                // expanded.
                EndTime = GetEndTime(_inputData);
                // Must come after CoordinateSystemCode is resolved, because the zone is
                // transformed into that system.
                var initialFireZone = GetInitialFireZone(_inputData.FirePlaceWkt);

                // Вычисление видимой области карты
                var calc = new ForestFireExtentCalculator();
                ExtentD extent = calc.Calculate(inputData, initialFireZone);

                // Five extra cells around the estimate leave room at the edges of the grid.
                extent.Inflate(5 * (float)_step);

                // проверка расчетной области карты по CalculationDistance
                var extentMap = ExtentD.Inflate((ExtentD)initialFireZone.Extent, CalculationDistance);
                // The estimate is clipped to the fire zone's extent widened by CalculationDistance
                // on each side.
                extent = ExtentD.Intersection(extent, extentMap);
                
                // проверка расчетной области карты по области матрицы рельефов
                if (IsLimitByReliefExtent && reliefService != null && !extent.IsEmpty)
                {
                    // Clipping to the relief extent can leave an empty area; this is only logged
                    // and the run still continues.
                    extent = ExtentD.Intersection(extent, reliefService.GetExtent());
                    if (extent.IsEmpty)
                    {
                        Trace.TraceWarning("Очаг пожара не пересекается с матрицей рельефа");
                    }
                }

                // The forest grid must exist before CalculateFireGrid, which sizes FireGrid from
                // it.
                PrepareForestGridAndRelief(extent, reliefService);
                if (ForestGrid == null)
                {
                    FireGrid = null;
                    return FireGrid;
                }
                // Speed interpolators start from Weathers[0], so the input must contain at least
                // one weather period.
                PrepareForestFireSpeedCalculators();

                // основноя расчет.
                CalculateFireGrid(initialFireZone);
                return FireGrid;
            }
            finally
            {
                CleanUp();
            }
        }

        private void InitBaseDirections()
        {
            // The index of each entry must equal its list position and stay below
            // NUM_COMMON_DIRECTIONS, since it also addresses the speed caches.
            _moveDirections.AddRange(new[]
            {
                // Базовые 8 направлений перемещений.
                new FireMoveDirection { Index = 0, DeltaI = 0, DeltaJ = 1 },
                new FireMoveDirection { Index = 1, DeltaI = 1, DeltaJ = 1 },
                new FireMoveDirection { Index = 2, DeltaI = 1, DeltaJ = 0 },
                new FireMoveDirection { Index = 3, DeltaI = 1, DeltaJ = -1 },
                new FireMoveDirection { Index = 4, DeltaI = 0, DeltaJ = -1 },
                new FireMoveDirection { Index = 5, DeltaI = -1, DeltaJ = -1 },
                new FireMoveDirection { Index = 6, DeltaI = -1, DeltaJ = 0 },
                new FireMoveDirection { Index = 7, DeltaI = -1, DeltaJ = 1 },
                new FireMoveDirection { Index = 8, DeltaI = 1, DeltaJ = 2 },
                new FireMoveDirection { Index = 9, DeltaI = -1, DeltaJ = 2 },
                new FireMoveDirection { Index = 10, DeltaI = 2, DeltaJ = 1 },
                new FireMoveDirection { Index = 11, DeltaI = 2, DeltaJ = -1 },
                new FireMoveDirection { Index = 12, DeltaI = 1, DeltaJ = -2 },
                new FireMoveDirection { Index = 13, DeltaI = -1, DeltaJ = -2 },
                new FireMoveDirection { Index = 14, DeltaI = -2, DeltaJ = -1 },
                new FireMoveDirection { Index = 15, DeltaI = -2, DeltaJ = 1 },
                new FireMoveDirection { Index = 16, DeltaI = 3, DeltaJ = 1 },
                new FireMoveDirection { Index = 17, DeltaI = 3, DeltaJ = 2 },
                new FireMoveDirection { Index = 18, DeltaI = 3, DeltaJ = -1 },
                new FireMoveDirection { Index = 19, DeltaI = 3, DeltaJ = -2 },
                new FireMoveDirection { Index = 20, DeltaI = -3, DeltaJ = 1 },
                new FireMoveDirection { Index = 21, DeltaI = -3, DeltaJ = 2 },
                new FireMoveDirection { Index = 22, DeltaI = -3, DeltaJ = -1 },
                new FireMoveDirection { Index = 23, DeltaI = -3, DeltaJ = -2 },
                new FireMoveDirection { Index = 24, DeltaI = 1, DeltaJ = 3 },
                new FireMoveDirection { Index = 25, DeltaI = 2, DeltaJ = 3 },
                new FireMoveDirection { Index = 26, DeltaI = -1, DeltaJ = 3 },
                new FireMoveDirection { Index = 27, DeltaI = -2, DeltaJ = 3 },
                new FireMoveDirection { Index = 28, DeltaI = 1, DeltaJ = -3 },
                new FireMoveDirection { Index = 29, DeltaI = 2, DeltaJ = -3 },
                new FireMoveDirection { Index = 30, DeltaI = -1, DeltaJ = -3 },
                new FireMoveDirection { Index = 31, DeltaI = -2, DeltaJ = -3}
            });
            // Fills Length, Angle and IntermediatePositions for the 32 base directions.
            PrepareMoveDirections(0, NUM_COMMON_DIRECTIONS);
        }

        /// <summary>
        /// Подготавливает сдвиги вдоль перемещений фронта пожара.
        /// </summary>
        /// <param name="start">Начальный индекс.</param>
        /// <param name="size">Размер.</param>
        private void PrepareMoveDirections(int start, int size)
        {
            var arrList = new List<Pos2I>();
            // Handles only the slice [start, start+size), so the extra wind directions can be
            // rebuilt without touching the base ones.
            for (var i = start; i < start + size; i++)
            {
                var direction = _moveDirections[i];
                var dy = direction.DeltaJ;
                var dx = direction.DeltaI;
                // Example: DeltaI = 3, DeltaJ = 2 gives Length = sqrt(13), about 3.61.
                direction.Length = Math.Sqrt(dy * dy + dx * dx);
                // Angle takes the row offset as the first (y) argument and the column offset as x,
                // so angles are measured from the column axis.
                direction.Angle = Angle(dx, dy);

                // вычисляем срединные пути только для длинных (>= 2 клеток) перемещений, краткие всегда считаем рабочими.
                if (direction.Length >= 2)
                {
                    // The a range spans from 0 to DeltaI inclusive whatever its sign. Example:
                    // DeltaI = -2 gives a from -2 to 0.
                    int a1, a2;
                    if (direction.DeltaI > 0)
                    {
                        a1 = 0;
                        a2 = direction.DeltaI + 1;
                    }
                    else
                    {
                        a1 = direction.DeltaI;
                        a2 = 1;
                    }

                    int b1, b2;
                    if (direction.DeltaJ > 0)
                    {
                        b1 = 0;
                        b2 = direction.DeltaJ + 1;
                    }
                    else
                    {
                        b1 = direction.DeltaJ;
                        b2 = 1;
                    }
                    arrList.Clear();
                    for (var a = a1; a < a2; a++)
                    {
                        for (var b = b1; b < b2; b++)
                        {
                            // Skips the source cell itself.
                            if (a != 0 || b != 0) //центральную ячейку создания пожара не считаем
                            {
                                // Skips the target cell, which TryMoveFire checks separately.
                                if (a != direction.DeltaI || b != direction.DeltaJ) //начальную и конечную ячейку пожара не считаем, их сожгли другие, более короткие векторы списка
                                {
                                    // Keeps only the cells the straight segment from the source
                                    // centre to the target centre actually passes through.
                                    if (IsLineCrossingCell(0, 0, direction.DeltaI, direction.DeltaJ, a, b))
                                    {
                                        arrList.Add(new Pos2I(a, b));
                                    }
                                }
                            }
                        }
                    }
                    // Each direction gets its own array copy because arrList is cleared and reused
                    // for the next one.
                    direction.IntermediatePositions = arrList.ToArray();
                }
            }
        }

        /// <summary>
        /// Вычисляет время, до которого необходимо вычислять фронт пожара.
        /// Т.е. до начала первого периода погоды с первым классом пожарной опасности, но не дольше времени прогноза.
        /// </summary>
        private double GetEndTime(ForestFireInputData inputData)
        {
            // Starts at the forecast length, so without a first-class period the whole forecast is
            // computed.
            var minTime = inputData.Time.TotalHours;
            for (var i = 0; i < inputData.Weathers.Count; ++i)
            {
                var w = inputData.Weathers[i];
                // Only the first first-class period is considered; the loop ends at it either way.
                if (w.FireHazard == Weather.FireHazardClass.FirstClass)
                {
                    double curTime = 0;
                    var timeSpan = w.DateTime.Subtract(inputData.DetectionDateTime);
                    var seconds = timeSpan.TotalHours;
                    // A first-class period that starts before detection gives time 0, so nothing
                    // spreads past the initial zone.
                    if (seconds > 0)
                    {
                        curTime = seconds;
                    }
                    if (curTime >= minTime)
                    {
                        break;
                    }
                    minTime = curTime;
                    break;
                }
            }

            return minTime;
        }

        /// <summary>
        /// Строит полигон очага пожара.
        /// </summary>
        private Primitive GetInitialFireZone(string firePlaceWkt)
        {
            // Полигон очага пожара
            var initialFireZone = PrimitiveHelper.ToPrimitiveFromWkt(firePlaceWkt);
            // The WKT is given in the input coordinate system and is moved into the calculation
            // system.
            initialFireZone = _geoService.Transform(initialFireZone, _inputData.InputCoordSystemCode, CoordinateSystemCode);
            return initialFireZone;
        }

        /// <summary>
        /// Подготавливает объекты матриц леса и рельефа (определяет тип - по умолчанию, расчетная, из файла).
        /// </summary>
        private void PrepareForestGridAndRelief(ExtentD extent, IReliefService reliefService)
        {
            // Cell counts are truncated, so the grid may fall short of the extent by less than one
            // step on each axis.
            var props = new SpatialMatrixProperties(extent, (int)(extent.Width / _step), (int)(extent.Height / _step)) { CoordSystemCode = CoordinateSystemCode };

            if (!CommonSettings.Instance.TaskSettings.ForestFireTask.UseForestGrid)
            {
                var grid = _geoService.Covering(GeoLayerType.ForestLayer, props);
                ForestGrid = grid.Result;
            }
            else
            {
                // With no forest matrix for the area the method returns early, leaving _relief
                // unset and ForestGrid null.
                ForestGrid = _forestService.ReliefMatrixAsync(props).Result;
                if (ForestGrid == null)
                {
                    Trace.TraceWarning(
                        "На указанную территорию нет матрицы с лесом. Проверьте доступность матрицы или координаты очага пожара.");
                    return;
                }
            }

            // Relief is optional: with no relief service the slope factor is always 1.
            _relief = reliefService?.ReliefMatrixAsync(props).Result;
            var forestCoverGrid = _geoService.Covering(GeoLayerType.ForestCoverGridGenerated, props).Result;

            var morphOps = new MorphologicalOperations();
            // Closing with radius 1 fills small gaps in the cover layer before it is used as a
            // mask.
            morphOps.ApplyClosing(forestCoverGrid, 1);
            // Cells where the cover layer is positive are set to 0 in the forest grid; the bounds
            // check protects against the cover grid being smaller.
            for (var i = ForestGrid.StartRow; i < ForestGrid.EndRow; ++i)
            {
                for (var j = ForestGrid.StartCol; j < ForestGrid.EndCol; ++j)
                {
                    if (forestCoverGrid.EndRow > i && forestCoverGrid.EndCol > j && forestCoverGrid[i, j] > 0)
                        ForestGrid[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Вычисляет матрицу распространения фронта пожара.
        /// </summary>
        /// <param name="initialFireZone">Очаг лесного пожара.</param>
        private void CalculateFireGrid(Primitive initialFireZone)
        {
            // Every cell starts at +infinity, meaning "not reached"; values only decrease as
            // shorter arrival times are found.
            FireGrid = new Grid(ForestGrid.Size, ForestGrid.StartPoint, ForestGrid.EndPoint, 0);
            for (var i = 0; i < FireGrid.EndRow; i++)
            {
                for (var j = 0; j < FireGrid.EndCol; j++)
                {
                    FireGrid[i, j] = double.PositiveInfinity;
                }
            }

            // Вычисляем размер массивов для кеширования промежуточных скоростей для разного направления ветра.
            _queue = new PriorityQueue<double, Pos2I>();
            // One cache slot per weather period; the arrays are allocated lazily by SetWeather and
            // GetSpeed.
            _deciduousSpeedCache = new float[_inputData.Weathers.Count][];
            _coniferousSpeedCache = new float[_inputData.Weathers.Count][];
            // Weather must be set before enqueueing the zone, since SetWeather also builds the
            // extra directions and cache arrays.
            SetWeather(0);
            // Выставляем очаг пожара в матрице построения и ставим его в очередь. 
            EnqueInitialFireZone(initialFireZone);
            // основной цикл Дейкстры
            Pos2I posRemoved = default(Pos2I);
            // Dijkstra order: cells come out by increasing arrival time, so each cell's first
            // expansion uses its final time.
            double timeRemoved = 0;
            while (_queue.Count > 0)
            {
                _queue.Dequeue(out timeRemoved, out posRemoved);
                // A cell can be queued several times; only the entry that matches its stored,
                // smallest time is expanded.
                if (timeRemoved > FireGrid[posRemoved])
                {
                    // ячейка уже достигнута пожаром за меньшее время
                    continue;
                }
                // Queue times are non-decreasing, so once one passes EndTime no later entry can be
                // within it.
                if (timeRemoved > EndTime)
                {
                    break;
                }

                // Moves the weather forward to the period containing timeRemoved; this only works
                // because dequeued times never decrease.
                for (;;)
                {
                    if (_curWeatherIndex + 1 >= _inputData.Weathers.Count)
                    {
                        break;
                    }

                    var nextTimeSpan = _inputData.Weathers[_curWeatherIndex + 1].DateTime - _inputData.DetectionDateTime;
                    if (timeRemoved < nextTimeSpan.TotalHours)  //если не достигли времени, на котором сменяется погода
                    {
                        break;
                    }
                    // Switching weather also rebuilds the extra wind-dependent directions, so
                    // their count can change between periods.
                    SetWeather(_curWeatherIndex + 1);

                }

                var curForestType = GetForestType(posRemoved.Row, posRemoved.Col);
                var curFireSpeedCalculator = GetFireSpeedCalculator(curForestType);
                // Cells with no forest can still be reached, but fire never spreads out of them.
                if (curFireSpeedCalculator == null)
                {
                    continue;
                }

                for (var i = 0; i < _moveDirections.Count; ++i)
                {
                    TryMoveFire(posRemoved.Row, posRemoved.Col, timeRemoved, _moveDirections[i], curForestType, curFireSpeedCalculator);
                }
            }
        }

        /// <summary>
        /// Подготавливает к использованию объекты расчета скорости перемещения фронта пожара.
        /// </summary>
        private void PrepareForestFireSpeedCalculators()
        {
            _coniferousFireSpeedCalculator = new ForestFireSpeedInterpolator
            {
                Weather = _inputData.Weathers[0],
                FireType = _inputData.FireType,
                ForestType = ForestType.Coniferous
            };

            _deciduousFireSpeedCalculator = new ForestFireSpeedInterpolator
            {
                Weather = _inputData.Weathers[0],
                FireType = _inputData.FireType,
                ForestType = ForestType.Deciduous
            };
        }

        /// <summary>
        /// Добавляет в очередь ячейки, соответствующие очагу пожара.
        /// На этом расчет матрицы распространения фронта пожара действительно начинается.
        /// </summary>
        private void EnqueInitialFireZone(Primitive initialFireZone)
        {
            // Only cells near the fire zone's extent are checked, widened by one cell before and
            // two after to catch cells partly inside.
            var extent = ExtentD.Intersection((ExtentD)initialFireZone.Extent, FireGrid.Extent);
            var startIndexRow = FireGrid.GetRowIndex(new PointD(extent.XMin, extent.YMin)) - 1;
            var startIndexCol = FireGrid.GetColIndex(new PointD(extent.XMin, extent.YMin)) - 1;
            var endIndexRow = FireGrid.GetRowIndex(new PointD(extent.XMax, extent.YMax)) + 2;
            var endIndexCol = FireGrid.GetColIndex(new PointD(extent.XMax, extent.YMax)) + 2;
            var cellSize = FireGrid.StepX;

            if (startIndexRow < FireGrid.StartRow)
            {
                startIndexRow = FireGrid.StartRow;
            }

            if (startIndexCol < FireGrid.StartCol)
            {
                startIndexCol = FireGrid.StartCol;
            }

            if (endIndexRow > FireGrid.EndRow)
            {
                endIndexRow = FireGrid.EndRow;
            }

            if (endIndexCol > FireGrid.EndCol)
            {
                endIndexCol = FireGrid.EndCol;
            }

            for (var curRow = startIndexRow; curRow < endIndexRow; ++curRow)
            {
                for (var curCol = startIndexCol; curCol < endIndexCol; ++curCol)
                {
                    var pos = FireGrid.GetPoint(curRow, curCol);

                    PointF nearestPt;
                    var dist = PrimitiveOp.GetDistance(out nearestPt, (PointF)pos, initialFireZone);

                    // Cells inside or on the zone burn at time 0.
                    if (dist == 0)
                    {
                        _queue.Enqueue(0, new Pos2I(curRow, curCol));
                        FireGrid[curRow, curCol] = 0;
                    }
                    else if (dist < cellSize)
                    {
                        var forestType = GetForestType(curRow, curCol);
                        var curFireSpeedCalculator = GetFireSpeedCalculator(forestType);
                        if (curFireSpeedCalculator == null)
                        {
                            continue;
                        }

                        // Angle from the nearest zone point to the cell centre, in degrees, as the
                        // interpolator expects.
                        var angle = 180 / Math.PI * Math.Atan2(pos.Y - nearestPt.Y, pos.X - nearestPt.X);
                        var fireSpeed = curFireSpeedCalculator.CalculateFireSpeed(angle);
                        var time = dist / fireSpeed;

                        _queue.Enqueue(time, new Pos2I(curRow, curCol));
                        FireGrid[curRow, curCol] = time;
                    }
                }
            }
        }

        /// <summary>
        /// Проверяет и если есть возможность двигает фронт пожара по направлению.
        /// </summary>
        /// <param name="curI">Текущий индекс по Y.</param>
        /// <param name="curJ">Текущий индекс по X.</param>
        /// <param name="curTime">Текущее время.</param>
        /// <param name="moveDirection">Направление движения фронта пожара.</param>
        /// <param name="forestType">Тип леса.</param>
        /// <param name="speedCalculator">Вычислитель скорости пожара.</param>
        private void TryMoveFire(int curI, int curJ, double curTime, FireMoveDirection moveDirection, ForestType forestType, ForestFireSpeedInterpolator speedCalculator)
        {
            var newI = curI + moveDirection.DeltaI;
            var newJ = curJ + moveDirection.DeltaJ;

            // Moves that leave the grid are dropped; intermediate cells need no separate bounds
            // check since they lie between source and target.
            if (newI < FireGrid.StartRow || newJ < FireGrid.StartCol || newI >= FireGrid.EndRow || newJ >= FireGrid.EndCol)
            {
                return;
            }

            //проверка на случай сдвига по ячейке в исключительной ситуации когда Делаем рывки по 1, 2 и 3 ячейки.
            if (moveDirection.Length > 1 && GetForestType(newI, newJ) == ForestType.NoForest)
            {
                return;
            }

            //проверка на случай сдвига по длинному вектору при пересечении границ типов леса в пределах одной ячейки - для случая когда тип срединных ячеек разный (например 2 и 3 по дейкстре клетки: из сухостоля в лиственный лес)
            if (moveDirection.IntermediatePositions != null)
            {
                for (var i = 0; i < moveDirection.IntermediatePositions.Length; i++)
                {
                    var posIJ = moveDirection.IntermediatePositions[i];
                    if (GetForestType(curI + posIJ.Row, curJ + posIJ.Col) != forestType)
                    {
                        return;//срединные ячейки представляют здесь разные типы леса.
                    }
                }
            }

            // Distance in metres: direction length in cells times the grid step.
            var moveDistance = moveDirection.Length * _step;
            var resultTime = curTime;
            double fireMoveDistance = 0;

            //задачи для ветра
            var indexWeather = _curWeatherIndex;

            //задачи для рельефа
            double reliefFactor;
            if (_relief == null)
            {
                reliefFactor = 1.0;
            }
            else
            {
                reliefFactor = CalculateReliefFactor(curI, curJ, newI, newJ);
            }

            for (; ; )
            {
                // The speed is cached per weather period and direction index.
                var speed = GetSpeed(speedCalculator, moveDirection, indexWeather);  //ВАЖНО СКОРОСТЬ УЖЕ ВКЛЮЧАЕТ В СЕБЯ ВЕТЕР(КАК ПОПУТНЫЙ ТАК И ПЕРПЕНДИКУЛЯРНЫЙ). ПОПУТНЫЙ =0 ЕСЛИ ПЕРПЕНДИКУЛЯР.
                speed *= reliefFactor; //ВАЖНО СКОРОСТЬ У ЖЕ спомощью относительного рельефа изменяем (уменьшаем или увеличиваем на очень небольшой процент).

                if (speed == 0)
                {
                    // For a long vector with zero speed, the previous period's speed is tried once
                    // before the move is given up.
                    if (moveDirection.IntermediatePositions != null && indexWeather > 0)
                    {
                        //пробуем использовать данные в прошлом периоде где огонь когда то горел - это позволяет сгладить углы около пог.условий= {0.0,0.000000001,0,0}
                        speed = GetSpeed(speedCalculator, moveDirection, indexWeather - 1);
                        speed *= reliefFactor;
                        if (speed == 0)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Time to cover the rest of the distance at the current speed.
                var speedFullTime = (moveDistance - fireMoveDistance) / speed;//за столько времени пробежит пожар, при этой скорости. и в этом случае выучет всю дистанцию.
                // The 0 used for the last period is never read, because the check below also
                // requires a next period.
                var tempDateTime = indexWeather + 1 < _inputData.Weathers.Count ? (_inputData.Weathers[indexWeather + 1].DateTime - _inputData.DetectionDateTime).TotalHours : 0;

                // If the move would outlast the current period, distance is accumulated up to the
                // boundary and the next period's speed is used for the rest.
                if (indexWeather + 1 < _inputData.Weathers.Count && resultTime + speedFullTime > tempDateTime) //cмотрим не кончается ли цикл погоды если вычислям с полной дистанцией результат
                {
                    // Extra wind directions, index NUM_COMMON_DIRECTIONS and up, may not cross a
                    // weather boundary, because they are rebuilt for each period.
                    if (moveDirection.Index >= NUM_COMMON_DIRECTIONS)
                    {
                        return;//обоснованно: при перпендикулярном ветре проходить границу погодного окна запрещается. Огонь может не пойти по ячейке только если дует в одной из сторон, но этионтересует очень длинное направление, которое имеет смысл прогонять зарание.
                    }

                    var dt = tempDateTime - resultTime;
                    // Example: speed 100 per hour, 0.5 hours left in the period gives 50 metres
                    // covered, the rest done under the next weather.
                    fireMoveDistance += speed * dt;
                    resultTime = tempDateTime;
                    indexWeather++;
                }
                else
                {
                    fireMoveDistance = moveDistance;  //пройдена вся дистанция
                    resultTime += speedFullTime;  //время, за которое пожар прошел все это пространство
                    break;
                }
            }

            // Only a strictly earlier arrival time is stored and queued again.
            if (FireGrid[newI, newJ] <= resultTime)
            {
                return;
            }

            FireGrid[newI, newJ] = resultTime;
            _queue.Enqueue(resultTime, new Pos2I(newI, newJ));
        }

        /// <summary>
        /// Вернет тип леса в ячейке (если в орографии - то из нее, если надо, то корректирует при помощи прогноза и т.д.).
        /// </summary>
        private ForestType GetForestType(int i, int j)
        {
            // The grid value is cast to the enum, so the stored value must be one of its codes.
            var forestType = (ForestType)(int)ForestGrid[i, j];

            if (forestType == ForestType.NoForest)
            {
                return ForestType.NoForest;
            }
            // Map forest types are used only if requested or a forest matrix is in use; otherwise
            // any forest cell takes the single type from the input.
            if (_inputData.IsUseMapForestType || CommonSettings.Instance.TaskSettings.ForestFireTask.UseForestGrid)
            {
                return forestType;
            }
            return _inputData.ForestType;
        }

        /// <summary>
        /// По типу лесов выбрает интерполятор для расчета скорости фронта пожара.
        /// </summary>
        /// <param name="forestType">Тип леса.</param>
        private ForestFireSpeedInterpolator GetFireSpeedCalculator(ForestType forestType)
        {
            if (forestType == ForestType.NoForest)
            {
                return null;
            }
            if (forestType == ForestType.Coniferous)
            {
                return _coniferousFireSpeedCalculator;
            }
            if (forestType == ForestType.Deciduous)
            {
                return _deciduousFireSpeedCalculator;
            }
            // Any type other than none, coniferous or deciduous is an error.
            throw new Exception();
        }

        /// <summary>
        /// Получает скорость линии пожара.
        /// </summary>
        private double GetSpeed(ForestFireSpeedInterpolator speedCalculator, FireMoveDirection moveDirection, int weatherIndex)
        {
            float[][] dim;
            if (speedCalculator.ForestType == ForestType.Coniferous)
            {
                dim = _coniferousSpeedCache;
            }
            else if (speedCalculator.ForestType == ForestType.Deciduous)
            {
                dim = _deciduousSpeedCache;
            }
            else
            {
                throw new Exception();
            }
            // Arrays created here hold only the base directions; SetWeather's arrays for the
            // current period also cover the extra ones.
            if (dim[weatherIndex] == null)
            {
                dim[weatherIndex] = new float[NUM_COMMON_DIRECTIONS];
            }
            double speed = dim[weatherIndex][moveDirection.Index];
            // 0 means "not computed yet", so a real zero speed is computed again on each call.
            if (speed == 0)
            {
                // Fire does not spread in a first-class period; this is returned before the
                // interpolator is used.
                if (_inputData.Weathers[weatherIndex].FireHazard == Weather.FireHazardClass.FirstClass)
                {
                    return 0;
                }
                // The shared interpolator's Weather is switched to the requested period.
                speedCalculator.Weather = _inputData.Weathers[weatherIndex];
                speed = speedCalculator.CalculateFireSpeed(moveDirection.Angle);
                dim[weatherIndex][moveDirection.Index] = (float)speed;
            }
            return speed;
        }

        /// <summary>
        /// Подготовливает примерный коэфициент рельефа для ячейки.
        /// </summary>
        /// <param name="si">Текущий индекс по Row в мартице отслеживания прогрессивного пожара Дейкстры.</param>
        /// <param name="sj">Текущий индекс по Col в мартице отслеживания прогрессивного пожара Дейкстры.</param>
        /// <param name="ei">Новый индекс по Row в мартице отслеживания прогрессивного пожара Дейкстры.</param>
        /// <param name="ej">Новый индекс по Col в мартице отслеживания прогрессивного пожара Дейкстры.</param>
        private double CalculateReliefFactor(int si, int sj, int ei, int ej)
        {
            // Example: a (3,2) move gives ds of about 3.61, so 4 height samples are taken.
            var ds = Math.Sqrt((ei - si) * (ei - si) + (ej - sj) * (ej - sj)); //длина вектора траектроии в ячейках
            var dsInt = (int)Math.Round(ds);
            // dsInt samples are spread over ds*_step metres, so incr is 1 over the metres between
            // two samples.
            var incr = dsInt / (ds * _step); // 1/dx - на сдку равно 1 на длинау векторас в клетках нормированна на длину траектории*шаг
            var reliefIncrX = (ej - sj) * _step / dsInt;
            var reliefIncrY = (ei - si) * _step / dsInt;
            var startPoint = ForestGrid.GetPoint(si, sj);
            var endPoint = new PointD(startPoint.X + reliefIncrX * dsInt, startPoint.Y + reliefIncrY * dsInt);
            // If either end is outside the relief grid, the factor is 1.
            if (!_relief.Contains(startPoint) || !_relief.Contains(endPoint))
            {
                return 1; //если вне пределов мартцы орографии то скорость не меняем, рельефный = 1.0
            }
            var h1 = _relief.GetBilinear(startPoint);
            var sum = 0.0;
            for (var i = 1; i <= dsInt; ++i)
            {
                var curX = startPoint.X + reliefIncrX * i;
                var curY = startPoint.Y + reliefIncrY * i;
                var h2 = h1;
                h1 = _relief.GetBilinear(curX, curY);
                // Slope of each sub-segment, vertical change per horizontal metre, is turned into
                // degrees for the factor formula.
                var slope = (h1 - h2) * incr;
                var curFactor = ForestFireReliefFactorCalculator.GetReliefFactor(SlopeToDegreeFast(slope)); //формула именно в градусах...
                sum += curFactor;
            }

            // The average of the per-sample factors is used as the speed multiplier.
            return sum / dsInt;
        }

        /// <summary>
        /// Устанавливает параметры погоды для метода вычисления макс. скоростей в различных направлениях.
        /// </summary>
        /// <param name="weatherIndex">Индекс периода.</param>
        private void SetWeather(int weatherIndex)
        {
            _curWeatherIndex = weatherIndex;
            // Extra wind directions from the previous period are removed first so that their
            // indices can be reused from NUM_COMMON_DIRECTIONS.
            if (_moveDirections.Count > NUM_COMMON_DIRECTIONS)
            {
                _moveDirections.RemoveRange(NUM_COMMON_DIRECTIONS, _moveDirections.Count - NUM_COMMON_DIRECTIONS);
            }

            var curWeather = _inputData.Weathers[_curWeatherIndex];

            // A period without wind counts as calm, and a missing hazard class counts as the third
            // class.
            var windSpeed = curWeather.Wind?.Speed ?? 0;
            var coniferousFrontSpeed = ForestFireSpeedCalculator.CalcFrontSpeed(curWeather.FireHazard ?? Weather.FireHazardClass.ThirdClass, _inputData.FireType, ForestType.Coniferous, windSpeed);
            var coniferousFlankSpeed = ForestFireSpeedCalculator.CalcFlankSpeed(curWeather.FireHazard ?? Weather.FireHazardClass.ThirdClass, _inputData.FireType, ForestType.Coniferous, windSpeed);

            // Extra long vectors are added only when the front speed is more than twice the flank
            // speed, giving a finer angular step for elongated spread.
            if (coniferousFrontSpeed > coniferousFlankSpeed * 2)
            {
                // Example: front 300, flank 50 gives range = ceil(1.5*6) = 9, so offsets from -9
                // to 9 are tried.
                var range = (int)Math.Ceiling(1.5 * coniferousFrontSpeed / coniferousFlankSpeed);
                var index = NUM_COMMON_DIRECTIONS;

                for (var i = -range; i <= range; i++)
                {
                    for (var j = -range; j <= range; j++)
                    {
                        // Vectors with squared length 13 or less are covered by the base set; a
                        // gcd other than 1 means a shorter vector in the same direction already
                        // exists.
                        if (i * i + j * j <= 13
                            || GCD(Math.Abs(i), Math.Abs(j)) != 1) //оставляем по 1 вектору с одинаоквым направлением но разной длинной до max.
                        {
                            continue;
                        }

                        var angle = Angle(i, j);
                        var length = Math.Sqrt(i * i + j * j);
                        _coniferousFireSpeedCalculator.Weather = curWeather;
                        var fireSpeed = _coniferousFireSpeedCalculator.CalculateFireSpeed(angle);
                        // Keeps a vector only if length*range does not exceed three times the
                        // speed in that direction, so long vectors appear only along fast
                        // directions.
                        if (length * range <= fireSpeed * 3) //отбрасываем вектор, если он слишком длинный для скорости пожара в этом направлении
                        {
                            _moveDirections.Add(new FireMoveDirection
                            {
                                DeltaI = i,
                                DeltaJ = j,
                                Index = index
                            });
                            ++index;
                        }
                    }
                }

                // Intermediate cells are built for the new vectors, which are all longer than 2
                // and so all get a list.
                PrepareMoveDirections(NUM_COMMON_DIRECTIONS, _moveDirections.Count - NUM_COMMON_DIRECTIONS);
            }

            /*allocate memory for arrays of caches speed*/
            var arrCache = _coniferousSpeedCache[_curWeatherIndex];
            // Each period's cache arrays must match the current direction count, since indices go
            // up to _moveDirections.Count - 1.
            if (arrCache == null)
            {
                arrCache = new float[_moveDirections.Count];
            }
            else if (arrCache.Length != _moveDirections.Count)
            {
                // Resizing keeps cached values for indices that remain; values at reused extra
                // indices may come from a different vector.
                Array.Resize(ref arrCache, _moveDirections.Count);
            }
            _coniferousSpeedCache[_curWeatherIndex] = arrCache;

            arrCache = _deciduousSpeedCache[_curWeatherIndex];
            if (arrCache == null)
            {
                arrCache = new float[_moveDirections.Count];
            }
            else if (arrCache.Length != _moveDirections.Count)
            {
                Array.Resize(ref arrCache, _moveDirections.Count);
            }
            _deciduousSpeedCache[_curWeatherIndex] = arrCache;
        }

        private void CleanUp()
        {
            _relief = null;
            _inputData = null;
            _geoService = null;
            _coniferousSpeedCache = null;
            _deciduousSpeedCache = null;
        }

        /// <summary>
        /// Функция корректного задания вектора, который касается угла ячейки
        /// </summary>
        private bool IsLineCrossingCell(int si, int sj, int ei, int ej, int ci, int cj)
        {
            // Signs of the cross product for the four corners of cell (ci, cj) relative to the
            // segment's line.
            var dir1 = Det2(ei - si, ej - sj, ci - 0.5 - si, cj - 0.5 - sj);
            var dir2 = Det2(ei - si, ej - sj, ci - 0.5 - si, cj + 0.5 - sj);
            var dir3 = Det2(ei - si, ej - sj, ci + 0.5 - si, cj - 0.5 - sj);
            var dir4 = Det2(ei - si, ej - sj, ci + 0.5 - si, cj + 0.5 - sj);

            //если проекция вектора меньше середины ячейки, то дальше не проверяем.
            var scalarDir = (ei - si) * (ci - si) + (ej - sj) * (cj - sj);
            // Cells lying behind the start of the segment are excluded.
            if (scalarDir < 0)
            {
                return false;
            }

            // All corners on one side of the line means the line misses the cell; a zero only
            // touches a corner and also counts as a miss.
            if (dir1 >= 0 && dir2 >= 0 && dir3 >= 0 && dir4 >= 0)
            {
                return false;
            }

            if (dir1 <= 0 && dir2 <= 0 && dir3 <= 0 && dir4 <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// возвращает угол(dy) в градусах... какое r=dy/dx
        /// </summary>
        private double Angle(double dy, double dx)
        {
            // The result is in degrees, in the range -180 to 180.
            return Math.Atan2(dy, dx) * 180 / Math.PI;
        }

        /// <summary>
        /// Определитель матрицы 2x2.
        /// </summary>
        private double Det2(double m11, double m12, double m21, double m22)
        {
            return m11 * m22 - m12 * m21;
        }

        /// <summary>
        /// Наибольший общий делитель.
        /// </summary>
        private int GCD(int n, int m)
        {
            // Euclid's algorithm; GCD(0, m) is m, so (0, 1) and (1, 0) pass the filter while (0,
            // 2) does not.
            if (n == 0)
            {
                return m;
            }

            if (m == 0)
            {
                return n;
            }

            if (n < m)
            {
                return GCD(n, m % n);
            }

            if (n > m)
            {
                return GCD(n % m, m);
            }

            return n;
        }

        /// <summary>
        /// приблизительное преобразование slipe (в м по вертикали на м по горизонтали) в градусы 0-90
        /// </summary>
        private double SlopeToDegreeFast(double slope)
        {
            // The first two terms of the arctan series, turned into degrees; accurate only for
            // small slopes, and it falls back for large ones. Example: slope 0.1 gives about 5.71
            // degrees.
            var slope3 = slope * slope * slope; // slope^3
            return (slope - slope3 / 3) * 180 / Math.PI; // 180 / Math.PI ~= 57.3   ~60
        }
    }
}
