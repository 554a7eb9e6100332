using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.InterMap.Geometry;
namespace Cylevo.CS3.Engine.FloodZone
{
    /// <summary>
    /// Линейная интерполяция высоты фронта паводка по речной сети.
    /// Интерполируется только одна реализация речного сегмента с максимальной высотой.
    /// </summary>
    /// <remarks>
    /// С точки зрения математики более правильным алгоритмом является метод наименьших квадратов.
    /// Но этот метод трудно применить, когда в реках имеются ветвления.
    /// Сфера применения этого алгоритма - низкие равнинные реки в зимнее время. 
    /// Такие реки часто ветвятся и вдоль линии реки соседствуют друг с другом.
    /// Необходимо исключить интерполяцию по параллельному рукаву.
    /// </remarks>
    public class RiverNetFloodInterpolator
    {
        /// <summary>
        /// Маркеры паводка на реке.
        /// </summary>
        private Dictionary<int, FloodPoint> _FloodPointsTable = new Dictionary<int, FloodPoint>();
        /// <summary>
        /// Маркеры паводка на интересных адресатах.
        /// </summary>
        private List<FloodPoint> _FloodPoints = new List<FloodPoint>();
        /// <summary>
        /// Вершины графа реки.
        /// </summary>
        private IList<RiverVertex> _RiverVertices;
        /// <summary>
        /// Вектор связности вершин.
        /// </summary>
        /// <remarks>
        /// Номер предыдущей вершины в маршруте от ближайшего затопленного сегмента к начальной точке водосора.
        /// Если -1, то предыдущий вершины в маршруте к начальной точке нет. 
        /// </remarks>
        private int[] _PrevVector;
        /// <summary>
        /// Вектор расстояний вершин от точки входя воды до маркера паводка на реке.
        /// </summary>
        /// <remarks>
        /// Расстояние от самого дальноу радиуса параводка не учитывается (см. описание алгоритма ниже) 
        /// Расстояние может выйти за дальнюю границу.
        /// После интерполяции оно будет обрезаться по дальней границе.
        /// </remarks>
        private float[] _DistanceVector;
        /// <summary>
        /// Вектор дальних радиусов паводка.
        /// </summary>
        private float[] _RadiusVector;
        /// <summary>
        /// Вектора уровней паводка.
        /// </summary>
        private float[] _FloodHeightVector;
        /// <summary>
        /// Шаг высоты для интерполяции.
        /// </summary>
        /// <remarks>
        /// Если перепад высоты рек слишком большой, краевые значения уровня интерполированных паводка получаются отсеченными слишком грубо. 
        /// Для того, чтобы улучшить качество интерполяции на большом перепаде высот, алгоритм подбирает дальний радиус.
        /// В идеале интерполяция должна вестись модифицированным алгоримтом, интерполирующим сразу и затоплености сегмента, и дальний радиус (wavefront track).
        /// </remarks>
        public double HeightStep { get; set; } = CommonSettings.Instance.TaskSettings.FreshetTask.FloodInterpolationHeightStep;
        /// <summary>
        /// Поиск ближайщей точки реки к точке паводка.
        /// </summary>
        public double SearchTolerance { get; set; } = CommonSettings.Instance.TaskSettings.FreshetTask.FloodInterpolationRiverSearchTolerance;
        /// <summary>
        /// Дальний радиус заливки по-умолчанию.
        /// </summary>
        public double Radius { get; set; } = CommonSettings.Instance.TaskSettings.FreshetTask.CalculationDistance;
        /// <summary>
        /// Начинает интерполяцию.
        /// </summary>
        /// <param name="riverVertices">Сворачиваемые вершины графа реки.</param>
        /// <exception cref="ArgumentNullException"><paramref name="riverVertices"/> - <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">Метод <see cref="Begin"/> вызван повторно.</exception>
        public void Begin(IList<RiverVertex> riverVertices)
        {
            // Begin must be paired with End; a second Begin without End throws instead of silently
            // discarding the vertices and markers collected so far.
            if (riverVertices == null)
                throw new ArgumentNullException(nameof(riverVertices));
            if (_RiverVertices != null)
                throw new InvalidOperationException("Метод Begin() вызван повторно без метода End()");
            // A non-null vertex list is what marks the session as open; AddFloodPoint and End both
            // test it.
            _RiverVertices = riverVertices;
            _FloodPointsTable.Clear();
            _FloodPoints.Clear();
        }
        /// <summary>
        /// Заканчивает интерполяцию и возвращает список маркеров паводка на адресатах.
        /// </summary>
        /// <returns>Список маркеров паводка на адресатах.</returns>
        /// <exception cref="InvalidOperationException">Метод <see cref="Begin"/> не был вызван ранее.</exception>
        public FloodPoint[] End()
        {
            if (_RiverVertices == null)
                throw new InvalidOperationException("Метод End() вызван без метода Begin()");
            // Interpolation runs once, at End, over every marker added; adding markers after End
            // throws until Begin is called again.
            _InterpolateSegments();
            // Clearing the list closes the session, so Begin may be called again.
            _RiverVertices = null;
            return _FloodPoints.ToArray();
        }

        /// <summary>
        /// Добавляет маркер паводка для реки.
        /// </summary>
        /// <param name="floodPoint">Маркер паводка на реке.</param>
        /// <exception cref="InvalidOperationException">Этот метод вызван вне вызовов методов <see cref="Begin"/> и <see cref="End"/>.</exception>
        public void AddFloodPoint(FloodPoint floodPoint)
        {
            if (_RiverVertices == null)
                throw new InvalidOperationException("Этот метод можно вызывать между вызовами методов Begin() и End()");
            // Only vertices strictly closer than SearchTolerance qualify; comparing squared
            // distances avoids a square root per vertex.
            double bestSqr = SearchTolerance * SearchTolerance;
            int bestIndex = -1;
            for (int i = 0; i < _RiverVertices.Count; i++)
            {
                RiverVertex vertex = _RiverVertices[i];
                double sqr = _SqrDist(floodPoint.Point, vertex.Point);
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    bestIndex = i;
                }
            }
            // A marker with no river vertex within tolerance is passed through unchanged and takes
            // no part in the interpolation.
            if (bestIndex == -1)
            {
                _FloodPoints.Add(floodPoint);
                return;
            }
            // A later marker snapped to the same vertex replaces the earlier one in the table, but
            // both may still reach the output list.
            _FloodPointsTable[bestIndex] = floodPoint;
            if (floodPoint.HeightSystem == HeightSystem.Baltic)
            {
                _FloodPoints.Add(floodPoint);
                return;
            }
            RiverVertex riverPoint = _RiverVertices[bestIndex];
            // A relative level is converted to an absolute one by adding the vertex level, e.g.
            // vertex 100.0 plus 1.5 gives 101.5; a NaN level is kept in the table but not output.
            if (!double.IsNaN(floodPoint.FloodLevel))
                _FloodPoints.Add(new FloodPoint(riverPoint.Point.X, riverPoint.Point.Y, riverPoint.Level + floodPoint.FloodLevel, HeightSystem.Baltic, floodPoint.MaxRadius));
        }
        /// <summary>
        /// Интерполирует значения высот паводка между вершинами и высоту дальнего радиуса затопленных сегментов.
        /// </summary>
        private void _InterpolateSegments()
        {
            int count = _RiverVertices.Count;
            // All four vectors are rebuilt on each call, sized to the vertex count.
            _PrevVector = new int[count];
            _DistanceVector = new float[count];
            _FloodHeightVector = new float[count];
            _RadiusVector = new float[count];
            for (int i = 0; i < count; i++)
            {
                _PrevVector[i] = -1;
                // Infinity marks a vertex not yet reached from any marker; NaN height marks a
                // vertex with no flood level yet.
                _DistanceVector[i] = float.PositiveInfinity;
                _FloodHeightVector[i] = float.NaN;
            }
            foreach (KeyValuePair<int, FloodPoint> keyValue in _FloodPointsTable)
            {
                int vertexIndex = keyValue.Key;
                FloodPoint floodPoint = keyValue.Value;
                if (double.IsNaN(floodPoint.FloodLevel))
                    continue;
                _DistanceVector[vertexIndex] = 0f;
                // Heights are stored as the level above the vertex level, so interpolation works
                // on depth rather than absolute level.
                _FloodHeightVector[vertexIndex] = (float)(floodPoint.HeightSystem == HeightSystem.Baltic ? floodPoint.FloodLevel - _RiverVertices[vertexIndex].Level : floodPoint.FloodLevel);
                // A marker without its own radius uses the default Radius.
                _RadiusVector[vertexIndex] = (float)(floodPoint.MaxRadius ?? Radius);
            }

            int[] topologySortedVertices = new RiverTopologicalSorter { IsIgnoreCycles = true }.Sort(_RiverVertices);
            // Reversed DFS post-order puts upstream vertices before downstream ones, so distances
            // spread down the river in one pass per round.
            Array.Reverse(topologySortedVertices);
            // Each round relaxes distances and picks the shortest open segment; it ends only when
            // no segment is left to fill, and each filled segment zeroes the distances of its
            // vertices.
            while (true)
            {
                int headVertexIndex = -1;
                double headFloodHeightLevel = double.NaN;
                double headMaxRadius = double.NaN;
                double segmentLength = double.PositiveInfinity;
                foreach (int vertexIndex in topologySortedVertices)
                {

                    double vertexDistance = _DistanceVector[vertexIndex];
                    // Vertices not yet reached from a marker cannot start or extend a route.
                    if (vertexDistance == double.PositiveInfinity)
                        continue;
                    RiverVertex vertex = _RiverVertices[vertexIndex];
                    // A river end reached from a marker becomes a segment head with no level of
                    // its own; the flood is then carried with falling radius.
                    if (vertex.Next == -1)
                    {
                        //Вершина - конец речной сети.
                        if (float.IsNaN(_FloodHeightVector[vertexIndex]) && vertexDistance < segmentLength)
                        {
                            segmentLength = vertexDistance;
                            headVertexIndex = vertexIndex;
                            headFloodHeightLevel = double.NaN;
                            headMaxRadius = double.NaN;
                        }
                    }
                    else if (vertexDistance + vertex.DistanceToNext < _DistanceVector[vertex.Next])
                    {
                        //Расстояние от предыдущей вершины речной сети до нынешней меньше, чем текущее расстояние до следующей вершины. 
                        //Значит, нынешняя вершина ближе к параводу, чем следующая. Перехватываем маршрут.
                        _PrevVector[vertex.Next] = vertexIndex;
                        _DistanceVector[vertex.Next] = (float)(vertexDistance + vertex.DistanceToNext);
                    }
                    else if (!float.IsNaN(_FloodHeightVector[vertex.Next]) && float.IsNaN(_FloodHeightVector[vertexIndex]) && (vertexDistance + vertex.DistanceToNext < segmentLength))
                    {
                        //Паводок ближе к следующей вершине вероятнее всего не достигает текущую.
                        //Но уровень паводка в сегменте может быть в диапазоне осевых значений уровней паводка на концах сегмента.
                        //Переносим конец сегмента ближе к истоку.
                        segmentLength = vertexDistance + vertex.DistanceToNext;
                        headVertexIndex = vertexIndex;
                        headFloodHeightLevel = _FloodHeightVector[vertex.Next];
                        headMaxRadius = _RadiusVector[vertex.Next];
                    }
                    //Пробегаем по набору вершин в месте слияния притоков. 
                    //Номер следующего притока в списке равен номеру текущей вершины. Список замкнутый.
                    if (vertex.Branch != -1)
                    {
                        int mergingVertexIndex = vertexIndex;
                        do
                        {
                            if (vertexDistance < _DistanceVector[mergingVertexIndex])
                            {
                                //Если уровень расстояния до вершины окажется меньше, чем у следующей, то заменяем пуить к следующей на струть к текущей (см. предыдущий шаг).
                                _PrevVector[mergingVertexIndex] = vertexIndex;
                                _DistanceVector[mergingVertexIndex] = (float)vertexDistance;
                            }
                            else if (!float.IsNaN(_FloodHeightVector[mergingVertexIndex]) && float.IsNaN(_FloodHeightVector[vertexIndex]) && vertexDistance < segmentLength)
                            {
                                //Проверяем на вхождение паводка внутрь сегмента (см. предыдущий шаг).
                                segmentLength = vertexDistance;
                                headVertexIndex = vertexIndex;
                                headFloodHeightLevel = _FloodHeightVector[mergingVertexIndex];
                                headMaxRadius = _RadiusVector[mergingVertexIndex];
                            }
                            vertex = _RiverVertices[mergingVertexIndex];
                            mergingVertexIndex = vertex.Branch;
                        } while (mergingVertexIndex != vertexIndex && mergingVertexIndex != -1);
                    }
                }
                // No segment was found in this round, so every reachable segment is filled.
                if (headVertexIndex == -1)
                    break;
                _InterpolateSegments(headVertexIndex, headFloodHeightLevel, headMaxRadius, segmentLength);
            }
        }
        /// <summary>
        /// Интерполирует значения высот паводка между вершинами и высоту дальнего радиуса затопленных сегментов на участке реки.
        /// </summary>
        private void _InterpolateSegments(int tail, double tailFloodHeight, double tailRadius, double segmentLength)
        {
            //Поиск маршрута паводка.
            int pathVertexIndex = tail;
            do
            {
                // Walks back along predecessors to the nearest vertex that already has a flood
                // height; this relies on each route starting at a marker.
                pathVertexIndex = _PrevVector[pathVertexIndex];
            } while (float.IsNaN(_FloodHeightVector[pathVertexIndex]));
            int tunnelVertexIndex = pathVertexIndex;
            //Уровень паводка и дальний радиус в пересекаемой вершине
            double tunnelFloodHeight = _FloodHeightVector[tunnelVertexIndex];
            double tunnelRadius = _RadiusVector[tunnelVertexIndex];
            double floodHeightStep, radiusStep;
            // With no level at the head, the height is held constant and the radius shrinks by one
            // unit per unit of distance, e.g. radius 500 over 120 gives 380 at the head.
            if (double.IsNaN(tailFloodHeight))
            {
                tailFloodHeight = tunnelFloodHeight;
                tailRadius = _RadiusVector[tunnelVertexIndex] - segmentLength;
                radiusStep = -1d;
            }
            else
            {
                // Both steps are slopes per unit of distance.
                radiusStep = (tailRadius - tunnelRadius) / segmentLength;
            }
            floodHeightStep = (tailFloodHeight - tunnelFloodHeight) / segmentLength;
            double floodHeight = tailFloodHeight;
            double lastHeight = _RiverVertices[tail].Level + floodHeight;
            // A NaN start level is replaced by infinity so that the first vertex always passes the
            // HeightStep test.
            if (double.IsNaN(lastHeight))
                lastHeight = double.PositiveInfinity;
            double radius = tailRadius;
            //Интерполяция
            pathVertexIndex = tail;
            double lastDistance = segmentLength;
            while (pathVertexIndex != tunnelVertexIndex)
            {
                //Интерполяция для текущей вершины
                double oldDistance = lastDistance;
                lastDistance = _DistanceVector[pathVertexIndex];
                // Values are interpolated linearly from the head back toward the known vertex,
                // using each vertex's distance from the route start.
                floodHeight -= floodHeightStep * (oldDistance - lastDistance);
                radius -= radiusStep * (oldDistance - lastDistance);
                int mergingVertexIndex = pathVertexIndex;
                do
                {
                    _FloodHeightVector[mergingVertexIndex] = (float)floodHeight;
                    _RadiusVector[mergingVertexIndex] = (float)radius;
                    // A zero distance makes filled vertices act as new sources in later rounds.
                    _DistanceVector[mergingVertexIndex] = 0f;
                    mergingVertexIndex = _RiverVertices[mergingVertexIndex].Branch;
                } while (mergingVertexIndex != pathVertexIndex && mergingVertexIndex != -1);
                double height = _RiverVertices[pathVertexIndex].Level + _FloodHeightVector[pathVertexIndex];
                // A new output point is added only after the absolute level has changed by more
                // than HeightStep, which thins the output on gentle slopes.
                if (Math.Abs(lastHeight - height) > HeightStep)
                {
                    // Vertices that hold an input marker, have an undefined height, or have a
                    // non-positive radius produce no output point.
                    if (!_FloodPointsTable.ContainsKey(pathVertexIndex) && !float.IsNaN(_FloodHeightVector[pathVertexIndex]) && radius > 0d)
                        _FloodPoints.Add(new FloodPoint { FloodLevel = height, Point = _RiverVertices[pathVertexIndex].Point, MaxRadius = radius });
                    lastHeight = height;
                }
                pathVertexIndex = _PrevVector[pathVertexIndex];
            }
        }
        private double _SqrDist(PointD first, PointD second)
        {
            double xDiff = second.X - first.X;
            double yDiff = second.Y - first.Y;
            return xDiff * xDiff + yDiff * yDiff;
        }
    }
}
