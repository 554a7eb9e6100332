/*
 * Plans evacuation from a flood. Road polylines outside the flood zone become a road graph. A
 * raster with 30-unit cells then spreads a cost outward from the road cells, first over dry land
 * and then over water, and each evacuee object is traced back across it to its nearest road. Road
 * distances from those road entry points to every evacuation point give a weighted cost for each
 * object and point. A min-cost flow then assigns people to points within their capacities.
 * Calculate runs the steps in a fixed order, because each one reads fields (Extent, _Graph,
 * MaskGrid, CostGrid, PrevGrid, _Routes, _Arcs) that the step before it sets.
 */
using Cylevo.CS3.Engine.Evacuation;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;
using Cylevo.InterMap.Rasterization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class FreshetEvacuationCalculatorEx
    {
        /// <summary>
        /// Vertex layout used by _AddFlow: vertex 0 is the source and vertex 1 the sink. Evacuee
        /// objects start at index 2 and are followed by the evacuation points.
        /// </summary>
        const int START_VERTEX = 0;
        const int END_VERTEX = 1;
        const int FROM_VERTICES_OFFSET = 2;
        /// <summary>
        /// Sentinel capacity for object-to-point arcs, so only the source arcs (people left) and
        /// sink arcs (room left) bound the flow.
        /// </summary>
        const int INFINITE_CAPACITY = 1000000000;
        /// <summary>
        /// Weights are floats but flow costs are ints, so weights are multiplied by 100 and
        /// truncated. A weight of 113.243 becomes cost 11324, so two weights closer than 0.01 can
        /// tie.
        /// </summary>
        const int WEIGHT_SCALE = 100;
        /// <summary>
        /// Length factor of a diagonal step between grid cells, used both when spreading costs and
        /// when measuring traced routes.
        /// </summary>
        const double SQRT2 = 1.41421356237309504880;
        /// <summary>
        /// Cost multipliers per unit of distance over water, over dry land off road, and along
        /// roads. The raster spread and the final weight both use them. With the defaults, 100
        /// units cost 10 over water, 20 over dry land and about 1.67 on road.
        /// </summary>
        public double WaterWeight { get; set; } = 0.1;
        public double OffroadWeight { get; set; } = 0.2;
        public double RoadWeight { get; set; } = 1.0 / 60.0;
        /// <summary>
        /// Handed to the road graph as its MaxOffroadDistance just before road distances are
        /// computed.
        /// </summary>
        public double MaxDistanceFromEvacuationPointToRoad { get; set; } = 500.0;
        /// <summary>
        /// Стратегия распределения эвакуируемых по пунктам эвакуации
        /// </summary>
        public EvacueesPlacementStrategy EvacueesPlacementStrategy { get; set; } = EvacueesPlacementStrategy.SumDistanceMinimization;

        /// <summary>
        /// Bounding box of all evacuee objects, grown by a buffer on every side; all three grids
        /// are built over it.
        /// </summary>
        public ExtentD Extent { get; private set; }
        /// <summary>
        /// One traced route for each evacuee object that reached a road on the cost grid; Source
        /// ties it back to its object.
        /// </summary>
        List<EvacuationRoute> _Routes = new List<EvacuationRoute>();
        internal Primitive _Roads;
        SimpleRoadGraph _Graph;
        /// <summary>
        /// Entry [i, j] holds the traced route of object i whenever point j is reachable by road
        /// from the route's end, and stays null otherwise.
        /// </summary>
        EvacuationRoute[,] _Arcs;
        /// <summary>
        /// Cell codes: -1 flooded, 1 road belonging to a kept road component, 0 everything else.
        /// </summary>
        internal GridF MaskGrid { get; set; }
        /// <summary>
        /// Direction code 1 to 8 of the step that last lowered each cell's cost, read back by
        /// _TraceBack to walk toward the road.
        /// </summary>
        internal GridF PrevGrid { get; set; }
        /// <summary>
        /// Lowest weighted cost from each cell to a road cell, or infinity where no road can be
        /// reached.
        /// </summary>
        internal GridF CostGrid { get; set; }

        /// <summary>
        /// Needs at least one evacuee object, because _CalculateExtent calls First. Returns one
        /// route for each object and point pair that receives people. An object that cannot reach a
        /// road, or whose road leads to no point, gets no route.
        /// </summary>
        public FreshetEvacuationResult Calculate(FreshetEvacuationInputData inputData)
        {
            // Вычисление экстента объектов и буфера вокруг него
            _CalculateExtent(inputData);

            // Количество объектов эвакуации
            int numEvacueeObjects = inputData.EvacueeObjects.Count;
            // Количество точек эвакуации
            int numEvacuationPoints = inputData.EvacuationPoints.Count;
            // Матрица расстояний по воде от эвакуируемых объектов до точек эвакуации
            float[,] waterDistanceMatrix = new float[numEvacueeObjects, numEvacuationPoints];
            // Матрица дорожных расстояний объектов до точек эвакуации
            float[,] roadDistanceMatrix = new float[numEvacueeObjects, numEvacuationPoints];
            // Матрица пеших расстояний эвакуируемых объектов до точек эвакуации
            float[,] offroadDistanceMatrix = new float[numEvacueeObjects, numEvacuationPoints];
            // Матрица времени объектов до точек эвакуации
            float[,] weightMatrix = new float[numEvacueeObjects, numEvacuationPoints];

            // Создание графа дорог
            _CalculateRoadsGraph(inputData);

            // Найти компоненты связанности
            int[] components = _Graph.Graph.GetComponentsIndex();
            // Выборка точек эвакуации, относнящихся к компонентам связности
            HashSet<int> selection = new HashSet<int>();
            // Only road components containing the nearest edge of some evacuation point are
            // rasterized, so evacuees are drawn only toward roads joined to at least one point. A
            // point with no nearest edge adds no component.
            for (int i = 0; i < numEvacuationPoints; i++)
            {
                var evacuationPoint = inputData.EvacuationPoints[i];
                var nearestEdge = _Graph.FindNearestEdge(evacuationPoint.Point.ToPointF());
                if (nearestEdge != null)
                {
                    int start = nearestEdge.Value.Start;
                    selection.Add(components[start]);
                }
            }

            // Построение грида объектов
            _BuildGrids(inputData,
                from edge in _Graph.Edges
                where selection.Contains(components[edge.Start])
                select edge.Road);
            // Построение грида дистанции
            _CalculateDistanceGrids();

            // Найти для каждого объекта 
            foreach (var evacueeObject in inputData.EvacueeObjects)
            {
                // An object outside the grid, or on a cell of infinite cost (no road reachable),
                // gets no route and so can never be assigned.
                var point = _GetPoint(evacueeObject.Geometry);
                if (CostGrid.Extent.Contains(point) != false)
                {
                    if (CostGrid.GetNearest(point) < double.PositiveInfinity)
                    {
                        var route = _TraceBack(new Pos() { I = CostGrid.GetRowIndex(point), J = CostGrid.GetColIndex(point) });
                        route.Source = evacueeObject;
                        _Routes.Add(route);
                    }
                }
            }
            // Every pair starts unreachable; _CalculateDistanceMatrices overwrites only the pairs
            // with a finite road distance.
            for (int y = 0; y < numEvacueeObjects; y++)
            {
                for (int x = 0; x < numEvacuationPoints; x++)
                {
                    waterDistanceMatrix[y, x] = float.PositiveInfinity;
                    roadDistanceMatrix[y, x] = float.PositiveInfinity;
                    offroadDistanceMatrix[y, x] = float.PositiveInfinity;
                    weightMatrix[y, x] = float.PositiveInfinity;
                }
            }
            // Must be allocated before _CalculateDistanceMatrices, which fills it.
            _Arcs = new EvacuationRoute[numEvacueeObjects, numEvacuationPoints];
            _CalculateDistanceMatrices(_Routes, inputData.EvacuationPoints, inputData.EvacueeObjects,
                waterDistanceMatrix, roadDistanceMatrix, offroadDistanceMatrix, weightMatrix);

            // Распределение эвакуируемых по пунктам эвакуации согласно стратегии
            int[,] flowMatrix = _PlaceEvacuees(inputData, weightMatrix);

            FreshetEvacuationResult result = new FreshetEvacuationResult();
            for (int i = 0; i < numEvacueeObjects; i++)
            {
                EvacueeObject evacueeObject = inputData.EvacueeObjects[i];
                var evacPoint = _GetPoint(evacueeObject.Geometry);
                for (int j = 0; j < numEvacuationPoints; j++)
                {
                    PointD evaucuationPointDestination = inputData.EvacuationPoints[j].Point;
                    // Flow only goes through arcs with a finite weight, and a finite weight is
                    // written together with _Arcs[i, j], so route is set here.
                    if (flowMatrix[i, j] > 0)
                    {
                        var route = _Arcs[i, j];

                        PointF[] path;
                        // The road leg runs from the cell where the offroad part meets the road to
                        // the evacuation point. The point itself is appended after the path.
                        _Graph.FindPath(out path, route.OffroadPart.Last().ToPointF(), evaucuationPointDestination.ToPointF());

                        var roadParts = path.ToList();
                        roadParts.Add(evaucuationPointDestination.ToPointF());

                        // The first road vertex is appended to the offroad part so the two parts
                        // join end to start.
                        var offroadParts = route.OffroadPart.ToList();
                        offroadParts.Add((PointD)roadParts.First());

                        result.Routes.Add(new EvacuationRoute()
                        {
                            Source = inputData.EvacueeObjects[i],
                            Target = inputData.EvacuationPoints[j],
                            NumPeople = flowMatrix[i, j],
                            WaterDistance = waterDistanceMatrix[i, j],
                            OffroadDistance = offroadDistanceMatrix[i, j],
                            RoadDistance = roadDistanceMatrix[i, j],
                            WaterPart = route.WaterPart,
                            OffroadPart = offroadParts.ToArray(),
                            RoadPart = roadParts.ToArray().ToArrayOfPointD()
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Распределяет эвакуируемых по пунктам эвакуации: возвращает число людей от каждого
        /// объекта к каждому пункту.
        /// </summary>
        private int[,] _PlaceEvacuees(FreshetEvacuationInputData inputData, float[,] weightMatrix)
        {
            int numEvacueeObjects = inputData.EvacueeObjects.Count;
            int numEvacuationPoints = inputData.EvacuationPoints.Count;
            int[,] flowMatrix = new int[numEvacueeObjects, numEvacuationPoints];
            // Остаток людей в объектах и свободные места в пунктах (без вместимости - без ограничения)
            int[] rest = inputData.EvacueeObjects.Select(o => o.NumEvacuees).ToArray();
            // rest and room are shared by every _AddFlow call below, and each call subtracts what
            // it placed, so later calls see only what is left.
            int[] room = inputData.EvacuationPoints.Select(p => p.Capacity ?? INFINITE_CAPACITY).ToArray();
            var objects = Enumerable.Range(0, numEvacueeObjects);
            switch (EvacueesPlacementStrategy)
            {
                // One flow for everything; when room runs short, people of one object can be split
                // between several points if that lowers the total.
                case EvacueesPlacementStrategy.SumDistanceMinimization:
                    // Все объекты сразу: минимум суммарной стоимости маршрутов
                    _AddFlow(flowMatrix, rest, room, weightMatrix, objects, (i, j) => true);
                    break;
                // Later objects only get the room earlier ones left, so under tight capacity the
                // list order decides who goes where.
                case EvacueesPlacementStrategy.ByEvacuationObjectOrder:
                    // Объекты по порядку: каждый занимает ближайшие пункты, где остались места
                    foreach (int i in objects)
                    {
                        _AddFlow(flowMatrix, rest, room, weightMatrix, new[] { i }, (k, j) => true);
                    }
                    break;
                case EvacueesPlacementStrategy.RepeatByRest:
                    // Каждый объект направляется в ближайший пункт, где есть места; не поместившиеся
                    // распределяются снова по оставшимся пунктам, пока есть кого и куда размещать
                    while (true)
                    {
                        // For each object: -1 if nobody is left in it, otherwise the cheapest
                        // reachable point that still has room, or -1 if there is none.
                        int[] nearest = objects.Select(i => rest[i] == 0 ? -1 : Enumerable.Range(0, numEvacuationPoints)
                                                            .Where(j => room[j] > 0 && weightMatrix[i, j] < float.PositiveInfinity)
                                                            .OrderBy(j => weightMatrix[i, j])
                                                            .DefaultIfEmpty(-1)
                                                            .First())
                                               .ToArray();
                        if (nearest.All(j => j == -1))
                            break;
                        // Each object may use only its chosen point. The max flow then either
                        // fills each chosen point or empties every object that chose it, so every
                        // round removes a point or an object and the loop ends. Example: objects
                        // of 50 and 30 people choose a point with room 60. Then 60 people are
                        // placed, the point is full, and the 20 left over are re-targeted in the
                        // next round.
                        _AddFlow(flowMatrix, rest, room, weightMatrix, objects.Where(i => nearest[i] != -1), (i, j) => j == nearest[i]);
                    }
                    break;
            }
            return flowMatrix;
        }

        /// <summary>
        /// Поток минимальной стоимости от выбранных объектов к разрешенным для них пунктам
        /// эвакуации с учетом остатков людей и мест; добавляет его к матрице потоков.
        /// </summary>
        private void _AddFlow(int[,] flowMatrix, int[] rest, int[] room, float[,] weightMatrix, IEnumerable<int> objects, Func<int, int, bool> isAllowed)
        {
            int numEvacueeObjects = rest.Length;
            int numEvacuationPoints = room.Length;
            // Построение входных данных для алгоритма потоков (для использования существующей библиотеки, реализовано максимальное паросочетание на геометрии
            // фактически, решение данной задачи не отличается от паросочетания.
            int csFirstIndex = FROM_VERTICES_OFFSET;
            // Object i is vertex 2 + i and point j is vertex 2 + n + j. For example, with 3
            // objects, point 0 is vertex 5.
            int esFirstIndex = csFirstIndex + numEvacueeObjects;

            // Built anew on each call. Only the objects passed in get a source arc, so no other
            // object can carry flow in this call.
            FlowGraph graph = new FlowGraph(FROM_VERTICES_OFFSET + numEvacueeObjects + numEvacuationPoints);
            FlowGraphEdge[,] edgeMatrix = new FlowGraphEdge[numEvacueeObjects, numEvacuationPoints];

            // Соединенное истока с объектами эвакуации
            foreach (int i in objects)
            {
                // Source arc capacity is the number of people left in the object, so flow through
                // an object never exceeds its population.
                graph.AddEdge(START_VERTEX, csFirstIndex + i, rest[i], 0);
            }

            // Соединение объектов эвакуации с пунктами эвакуации
            foreach (int i in objects)
            {
                // Only finite-weight, allowed pairs get an arc. edgeMatrix stays null elsewhere,
                // which the read-back below relies on.
                for (int j = 0; j < numEvacuationPoints; j++)
                {
                    if (weightMatrix[i, j] < float.PositiveInfinity && isAllowed(i, j))
                    {
                        edgeMatrix[i, j] = graph.AddEdge(csFirstIndex + i, esFirstIndex + j, INFINITE_CAPACITY, (int)(weightMatrix[i, j] * WEIGHT_SCALE));
                    }
                }
            }

            // Соединение мощности стоков с пунктами эвакуации
            for (int j = 0; j < numEvacuationPoints; j++)
            {
                // A point with no Capacity is treated as unlimited (room starts at INFINITE_CAPACITY).
                graph.AddEdge(esFirstIndex + j, END_VERTEX, room[j], 0);
            }

            // Вычисление максимального потока в графе
            MinCostMaxFlow mcmf = new MinCostMaxFlow();
            // Afterwards the arcs hold a maximum flow of least total cost. Only the arc flows are
            // read; the returned totals are ignored.
            mcmf.FindMinCostMaxFlow(graph, START_VERTEX, END_VERTEX);

            // Each object-to-point flow is added to the running matrix and taken from rest and
            // room, so the next call starts from what is left.
            for (int i = 0; i < numEvacueeObjects; i++)
            {
                for (int j = 0; j < numEvacuationPoints; j++)
                {
                    if (edgeMatrix[i, j] != null && edgeMatrix[i, j].Flow > 0)
                    {
                        flowMatrix[i, j] += edgeMatrix[i, j].Flow;
                        rest[i] -= edgeMatrix[i, j].Flow;
                        room[j] -= edgeMatrix[i, j].Flow;
                    }
                }
            }
        }

        /// <summary>
        /// Throws if there are no evacuee objects, since First needs one element. The buffer is
        /// wider without roads (25000 instead of 5000 per side). For example, objects spanning 2000
        /// × 1000 with roads present give a 12000 × 11000 extent.
        /// </summary>
        private void _CalculateExtent(FreshetEvacuationInputData inputData)
        {
            ExtentD extent = (ExtentD)inputData.EvacueeObjects.First().Geometry.Extent;
            foreach (var e in inputData.EvacueeObjects)
            {
                extent = ExtentD.Union(extent, (ExtentD)e.Geometry.Extent);
            }
            double buffer;
            if (inputData.Roads == null || inputData.Roads.Count == 0)
            {
                buffer = 25000;
            }
            else
            {
                buffer = 5000;
            }
            extent.XMin -= buffer;
            extent.YMin -= buffer;
            extent.XMax += buffer;
            extent.YMax += buffer;
            
            Extent = extent;
        }

        /// <summary>
        /// All road parts are copied into one polyline and the flood zone is subtracted from it.
        /// Each remaining part with at least two vertices is then added as a separate road to the
        /// builder, between Begin and End; End yields the graph.
        /// </summary>
        private void _CalculateRoadsGraph(FreshetEvacuationInputData inputData)
        {
            // Запись после обработки
            _Roads = new Primitive(GeometryType.Polyline);

            // Выпил дорог из затопления
            if (inputData.Roads != null)
            foreach (var road in inputData.Roads)
            {
                foreach (var part in road)
                {
                    _Roads.AddPart(part.Clone());
                }
            }

            // Заменяем обрезанными дорогами (необходимо для учета только части трассы)
            var sw = Stopwatch.StartNew();

            // The result replaces _Roads, so the graph below is built only from what this
            // subtraction returns.
            _Roads = PrimitiveOp.Substruction(_Roads, inputData.FloodZone);

            sw.Stop();
            
            // Разделение дорог на сегменты, пересекающихся в одной точке
            var builder = new SimpleRoadGraphBuilder();
            builder.Begin();
            foreach (var part in _Roads)
            {
                Primitive prim = new Primitive(GeometryType.Polyline);
                // A part with fewer than two vertices forms no segment and is skipped.
                if (part.Count < 2) continue; 
                prim.AddPart(part.Clone());
                builder.AddRoad(prim);
            }
            _Graph = builder.End();
        }

        /// <summary>
        /// Route i starts its road leg at the last cell of its offroad part, and dists[i, j] is the
        /// road distance from there to point j. Routes exist only for some objects, so each route
        /// is mapped back to its object's row with IndexOf on Source.
        /// </summary>
        private void _CalculateDistanceMatrices(IList<EvacuationRoute> routes, IList<EvacuationPoint> evacuationPoints, IList<EvacueeObject> evacueeObjects,
            float[,] waterDistanceMatrix, float[,] roadDistanceMatrix, float[,] offroadDistanceMatrix, float[,] weightMatrix)
        {
            PointF[] points1 = routes.Select(route => route.OffroadPart.Last().ToPointF()).ToArray();
            PointF[] points2 = evacuationPoints.Select(evacuationPoint => evacuationPoint.Point.ToPointF()).ToArray();

            _Graph.MaxOffroadDistance = this.MaxDistanceFromEvacuationPointToRoad;
            var dists = _Graph.CalcPathDistanceMatrix(points1, points2);

            for (int i = 0; i < routes.Count; i++)
            {
                var route = routes[i];
                int d = evacueeObjects.IndexOf(route.Source);
                for (int j = 0; j < evacuationPoints.Count; j++)
                {
                    var roadDist = dists[i, j];
                    if (roadDist < double.PositiveInfinity)
                    {
                        // Example with default weights: water 72.43, offroad 30 and road 6000 give
                        // 7.243 + 6 + 100 = 113.243.
                        double weight = route.WaterDistance * WaterWeight + route.OffroadDistance * OffroadWeight + roadDist * RoadWeight;
                        waterDistanceMatrix[d, j] = (float)route.WaterDistance;
                        roadDistanceMatrix[d, j] = (float)roadDist;
                        offroadDistanceMatrix[d, j] = (float)route.OffroadDistance;
                        weightMatrix[d, j] = (float)weight;
                        _Arcs[d, j] = route;
                    }
                }
            }
        }

        /// <summary>
        /// The grid size is the extent size divided by 30 with truncation, for example 11000 / 30
        /// gives 366 cells. Flooded cells are written -1 first and road cells 1 afterwards, so a
        /// cell covered by both ends up as road. Only roads of the kept components are passed in.
        /// </summary>
        private void _BuildGrids(FreshetEvacuationInputData inputData, IEnumerable<Primitive> roads)
        {
            // Грид
            int cellSize = 30;
            MaskGrid = new GridF(new Size((int)Extent.Width / cellSize, (int)Extent.Height / cellSize), new PointD(Extent.XMin, Extent.YMin), new PointD(Extent.XMax, Extent.YMax), 0);
            
            GridMaskBuilder gridMaskBuilder = new GridMaskBuilder();
            gridMaskBuilder.Begin(MaskGrid, RasterizationFlags.Rows);
            gridMaskBuilder.SetValueInPrimitive(inputData.FloodZone, -1.0);
            foreach (var road in roads)
            {
                gridMaskBuilder.SetValueInPrimitive(road, 1.0);
            }
            gridMaskBuilder.End();
        }

        /// <summary>
        /// Two-phase cost spread from all road cells, which start at cost 0. The first queue works
        /// over dry land: it lowers the cost of dry neighbours and pushes them back onto itself,
        /// and it hands flooded neighbours to the second queue. Only after dry land is fully
        /// settled does the second queue spread through water alone. So every cost path runs water
        /// first, then dry land, then road, which _TraceBack relies on. A cell re-enters a queue
        /// whenever its cost drops, so draining both FIFO queues yields the lowest costs under
        /// these move rules.
        /// </summary>
        void _CalculateDistanceGrids()
        {
            // Грид дистанции
            int cellSize = 30;
            // Same size and corners as MaskGrid, so a row and column index means the same cell in
            // all three grids.
            PrevGrid = new GridF(new Size((int)Extent.Width / cellSize, (int)Extent.Height / cellSize), new PointD(Extent.XMin, Extent.YMin), new PointD(Extent.XMax, Extent.YMax), 0);
            CostGrid = new GridF(new Size((int)Extent.Width / cellSize, (int)Extent.Height / cellSize), new PointD(Extent.XMin, Extent.YMin), new PointD(Extent.XMax, Extent.YMax), 0);

            Queue<Pos> queue1 = new Queue<Pos>();
            Queue<Pos> queue2 = new Queue<Pos>();
            for (int row = 0; row < CostGrid.EndRow; row++)
            {
                for (int col = 0; col < CostGrid.EndCol; col++)
                {
                    if (MaskGrid[row, col] > 0)
                    {
                        CostGrid[row, col] = 0;
                        queue1.Enqueue(new Pos() { I = row, J = col });
                    }
                    else
                    {
                        CostGrid[row, col] = float.PositiveInfinity;
                    }
                }
            }
            while (queue1.Count > 0)
            {
                Pos curPos = queue1.Dequeue();
                // Direction codes: 1 is J+1, 2 is J-1, 3 is I+1, 4 is I-1, and 5 to 8 are the
                // diagonals; _TraceBack reverses each one. With default weights a straight dry
                // step costs 30 × 0.2 = 6 and a diagonal one about 8.49.
                _GoGround(curPos, curPos.I, curPos.J + 1, cellSize, 1, queue1, queue2);
                _GoGround(curPos, curPos.I, curPos.J - 1, cellSize, 2, queue1, queue2);
                _GoGround(curPos, curPos.I + 1, curPos.J, cellSize, 3, queue1, queue2);
                _GoGround(curPos, curPos.I - 1, curPos.J, cellSize, 4, queue1, queue2);
                _GoGround(curPos, curPos.I - 1, curPos.J + 1, cellSize * SQRT2, 5, queue1, queue2);
                _GoGround(curPos, curPos.I - 1, curPos.J - 1, cellSize * SQRT2, 6, queue1, queue2);
                _GoGround(curPos, curPos.I + 1, curPos.J + 1, cellSize * SQRT2, 7, queue1, queue2);
                _GoGround(curPos, curPos.I + 1, curPos.J - 1, cellSize * SQRT2, 8, queue1, queue2);
            }
            // Water cells spread only to other water cells, never back onto dry land or roads.
            while (queue2.Count > 0)
            {
                Pos curPos = queue2.Dequeue();
                _GoWater(curPos, curPos.I, curPos.J + 1, cellSize, 1, queue2);
                _GoWater(curPos, curPos.I, curPos.J - 1, cellSize, 2, queue2);
                _GoWater(curPos, curPos.I + 1, curPos.J, cellSize, 3, queue2);
                _GoWater(curPos, curPos.I - 1, curPos.J, cellSize, 4, queue2);
                _GoWater(curPos, curPos.I - 1, curPos.J + 1, cellSize * SQRT2, 5, queue2);
                _GoWater(curPos, curPos.I - 1, curPos.J - 1, cellSize * SQRT2, 6, queue2);
                _GoWater(curPos, curPos.I + 1, curPos.J + 1, cellSize * SQRT2, 7, queue2);
                _GoWater(curPos, curPos.I + 1, curPos.J - 1, cellSize * SQRT2, 8, queue2);
            }

        }

        private struct Pos
        {
            public int I, J;
        }

        /// <summary>
        /// Road neighbours (mask 1) are never changed, since they already hold cost 0. A dry
        /// neighbour is queued for further dry spreading and a flooded one for the water phase,
        /// each only when the new cost is strictly lower.
        /// </summary>
        private void _GoGround(Pos curPos, int nextI, int nextJ, double step, int dir, Queue<Pos> groundQueue, Queue<Pos> waterQueue)
        {
            if (nextI < CostGrid.StartRow ||
                nextJ < CostGrid.StartCol ||
                nextI >= CostGrid.EndRow ||
                nextJ >= CostGrid.EndCol)
                return;
            double cost = CostGrid[curPos.I, curPos.J];
            if (MaskGrid[nextI, nextJ] == 0)
            {
                cost += step * OffroadWeight;
                if (cost < CostGrid[nextI, nextJ])
                {
                    CostGrid[nextI, nextJ] = (float)cost;
                    PrevGrid[nextI, nextJ] = dir;
                    groundQueue.Enqueue(new Pos() { I = nextI, J = nextJ });
                }
            }
            else if (MaskGrid[nextI, nextJ] == -1)
            {
                cost += step * WaterWeight;
                if (cost < CostGrid[nextI, nextJ])
                {
                    CostGrid[nextI, nextJ] = (float)cost;
                    PrevGrid[nextI, nextJ] = dir;
                    waterQueue.Enqueue(new Pos() { I = nextI, J = nextJ });
                }
            }
        }

        /// <summary>
        /// The water step cost is added first, but only flooded neighbours with a higher cost are
        /// updated.
        /// </summary>
        private void _GoWater(Pos curPos, int nextI, int nextJ, double step, int dir, Queue<Pos> waterQueue)
        {
            if (nextI < CostGrid.StartRow ||
                nextJ < CostGrid.StartCol ||
                nextI >= CostGrid.EndRow ||
                nextJ >= CostGrid.EndCol)
                return;
            double cost = CostGrid[curPos.I, curPos.J];
            cost += step * WaterWeight;
            if (MaskGrid[nextI, nextJ] == -1 && cost < CostGrid[nextI, nextJ])
            {
                CostGrid[nextI, nextJ] = (float)cost;
                PrevGrid[nextI, nextJ] = dir;
                waterQueue.Enqueue(new Pos() { I = nextI, J = nextJ });
            }
        }

        /// <summary>
        /// Walks PrevGrid from the start cell down to a cost-0 road cell, stepping opposite to each
        /// stored direction and adding 30, or 30·√2 for a diagonal step. The points up to and
        /// including the first non-flooded cell form the water part, and the offroad part starts at
        /// that cell. Throws if a direction code is missing or a step fails to lower the cost,
        /// which stops the walk from looping.
        /// </summary>
        private EvacuationRoute _TraceBack(Pos endPos)
        {
            Pos curPos = endPos;
            var route = new List<PointD>();
            PointD[] waterRoute = null;
            double step = 30;
            double offroadDistance = 0;
            double waterDistance = 0;
            var cost = CostGrid[curPos.I, curPos.J];

            bool waterRouteFlag = true;
            while (true)
            {
                route.Add(CostGrid.GetPoint(curPos.I, curPos.J));
                // Example: water, water, dry and road cells joined by steps of 30, 42.43 and 30.
                // At the dry cell the water part holds three points and waterDistance is 72.43.
                // The total reaches 102.43, so OffroadDistance is 30. A start on dry land gives a
                // one-point water part and a waterDistance of 0.
                if (waterRouteFlag && MaskGrid[curPos.I, curPos.J] != -1)
                {
                    waterRoute = route.ToArray();
                    // Keeps only the first non-flooded point, which begins the offroad part.
                    route.RemoveRange(0, route.Count-1);
                    waterDistance = offroadDistance;
                    waterRouteFlag = false;
                }
                // Cost 0 marks the seed road cells, where the walk ends.
                if (CostGrid[curPos.I, curPos.J] == 0)
                    break;
                int dir = (int)PrevGrid[curPos.I, curPos.J];
                if (dir == 1)
                {
                    curPos.J--;
                    offroadDistance += step;
                }
                else if (dir == 2)
                {
                    curPos.J++;
                    offroadDistance += step;
                }
                else if (dir == 3)
                {
                    curPos.I--;
                    offroadDistance += step;
                }
                else if (dir == 4)
                {
                    curPos.I++;
                    offroadDistance += step;
                }
                else if (dir == 5)
                {
                    curPos.I++;
                    curPos.J--;
                    offroadDistance += step * SQRT2;
                }
                else if (dir == 6)
                {
                    curPos.I++;
                    curPos.J++;
                    offroadDistance += step * SQRT2;
                }
                else if (dir == 7)
                {
                    curPos.I--;
                    curPos.J--;
                    offroadDistance += step * SQRT2;
                }
                else if (dir == 8)
                {
                    curPos.I--;
                    curPos.J++;
                    offroadDistance += step * SQRT2;
                }
                else
                {
                    // Code 0 would mean the cell was never reached from a road.
                    throw new Exception();
                }
                var prevCost = cost;
                cost = CostGrid[curPos.I, curPos.J];
                // The cost must fall strictly on every step back toward the road.
                if (!(cost < prevCost))
                    throw new Exception();
            }
            route.Add(CostGrid.GetPoint(curPos.I, curPos.J));

            // offroadDistance counted every step, so the water leg is taken out of it here.
            return new EvacuationRoute()
            {
                WaterDistance = waterDistance,
                OffroadDistance = offroadDistance - waterDistance,
                WaterPart = waterRoute,
                OffroadPart = route.ToArray()
            };
        }

        /// <summary>
        /// A point geometry gives its first vertex and a polygon its center. Any other geometry
        /// type throws, which aborts Calculate.
        /// </summary>
        PointD _GetPoint(Primitive geometry)
        {
            if (geometry.GeometryType == GeometryType.Point)
            {
                return (PointD)geometry[0][0];
            }
            if (geometry.GeometryType == GeometryType.Polygon)
            {
                return (PointD)PrimitiveOp.GetCenter(geometry);
            }
            throw new NotImplementedException();
            
        }
    }
}
