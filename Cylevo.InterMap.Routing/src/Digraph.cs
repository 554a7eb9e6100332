using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.InterMap.Routing
{
	/// <summary>
	///     Орграф.
	///     Реализация алгоритмов для поиска кратчайшего пути и вычисления матрицы растояний.
	///     Алгоритм Дейкстры.
	///     http://ru.wikipedia.org/wiki/Алгоритм_Дейкстры
	///     Биномиальная куча.
	///     http://ru.wikipedia.org/wiki/Биномиальная_куча
	///     Жадный алгоритм.
	///     http://ru.wikipedia.org/wiki/Жадный_алгоритм
	///     Жадный алгоритм с приоритетной очередью.
	///     http://citforum.susu.ac.ru/SDAnB/08/chapter11.htm
	/// </summary>
    public class Digraph
    {
		#region Методы

		// Константы
		private const int NIL = -1;
        private const int INITIAL_CAPACITY = 32;
        /// <summary>
        /// Optimize sizes the compacted arc array to 1.25 times the live arc count to leave room
        /// for later additions. Example: 100 arcs with 20 removed gives 100 new slots.
        /// </summary>
        private const float OPTIMIZE_RESERVE_ARCS = 1.25f;

		/// <summary>
		/// Стуктура вершины. 
		/// </summary>
		private struct Vertex
		{
			/// <summary>
			/// Метка (min стоимость до данной вершины из стартовой).
			/// </summary>
			public float T;
			/// <summary>
			/// Индекс дуги, применённой для посещения данной вершины.
			/// </summary>
			public int PrevArc;
			/// <summary>
			/// Голова интрузивного односвязного списка индексов (прямых) дуг, прилегающих к данной вершине.
			/// </summary>
			public int ForvardArcsHead;

			/// <summary>
			/// Инициализация значений элемента массива вершин.
			/// </summary>
			public void Init()
			{
				T = float.PositiveInfinity;
				PrevArc = NIL;
				ForvardArcsHead = NIL;
			}
		}

		/// <summary>
		/// Стуктура дуги.
		/// </summary>
		private struct Arc
		{
			/// <summary>
			/// Ключ дуги.
			/// </summary>
			public int Key;

			/// <summary>
			/// Индекс начальной вершины.
			/// </summary>
			public int Start;

			/// <summary>
			/// Индекс конечной вершины.
			/// </summary>
			public int End;

			/// <summary>
			/// Индекс следующей не посещённой дуги.
			/// </summary>
			public int Next;

			/// <summary>
			/// Инициализация значений элемента массива дуг.
			/// </summary>
			/// <param name="key">Ключ дуги.</param>
			/// <param name="start">Индекс начальной вершины.</param>
			/// <param name="end">Индекс конечной вершины.</param>
			/// <param name="next">Индекс следующей не посещённой дуги.</param>
			public Arc(int key, int start, int end, int next)
			{
				Key = key;
				Start = start;
				End = end;
				Next = next;
			}
		}

		#endregion

		#region Ссылки на компоненты

		/// <summary>
		/// Массив вершин.
		/// </summary>
        private Vertex[] _Vertices;

		/// <summary>
		///  Размер массива вершин.
		/// </summary>
        private int _VerticesCount;

		/// <summary>
		/// Массив дуг.
		/// </summary>
        private Arc[] _Arcs;

		/// <summary>
		/// Размер массива дуг.
		/// </summary>
        private int _ArcsCount;

		/// <summary>
		/// Голова интрузивного односвязного списка дуг со следующей удалённой дуги.
		/// </summary>
        private int _RemovedArcsListHead;

		/// <summary>
		/// Количество удалённых дуг.
		/// </summary>
        private int _RemovedArcsCount;
        
		/// <summary>
		/// Очередь, в которой минимальное значение мертки остаётся в начале.
		/// </summary>
        private PriorityQueue<float, int> _PriorityQueue;

		/// <summary>
		/// Список сегментов пути.
		/// </summary>
		private List<SimplePathSegment> _SimplePathSegments;

		/// <summary>
		/// Список узлов пути.
		/// </summary>
		private List<SimplePathNode> _SimplePathNodes;

		#endregion

		#region Свойства

		/// <summary>
		/// Число вершин графа.
		/// </summary>
		public int VerticesCount
        {
            get { return _VerticesCount; }
        }

		/// <summary>
		/// Статус автоматического расширения графа при попытке добавить вершину сверх его размера.
		/// </summary>
		public bool IsAutoExpand { get; set; }

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="verticesCount">Число вершин графа.</param>
        public Digraph(int verticesCount)
        {
			// Инициализация ссылок на компоненты
            _VerticesCount = verticesCount;
            _Vertices = new Vertex[verticesCount];
			_Arcs = new Arc[INITIAL_CAPACITY];
			_ArcsCount = 0;
			_RemovedArcsListHead = NIL;
			_RemovedArcsCount = 0;
            _PriorityQueue = new PriorityQueue<float,int>();
			_SimplePathSegments = new List<SimplePathSegment>();
			_SimplePathNodes = new List<SimplePathNode>();
            // Инициализация вершин.
            for (var i = 0; i < _VerticesCount; i++)
                _Vertices[i].Init();
        }

		/// <summary>
		/// Конструктор.
		/// </summary>
        public Digraph()
        {
			// Инициализация ссылок на компоненты
            IsAutoExpand = true;
            _PriorityQueue = new PriorityQueue<float, int>();
            _VerticesCount = 0;
            _Arcs = new Arc[INITIAL_CAPACITY];
            _ArcsCount = 0;
            _RemovedArcsListHead = NIL;
            _RemovedArcsCount = 0;
			_SimplePathSegments = new List<SimplePathSegment>();
			_SimplePathNodes = new List<SimplePathNode>();
            // Инициализация вершин.
            for (var i = 0; i < _VerticesCount; i++)
                _Vertices[i].Init();
        }

		#endregion

		#region Методы

		/// <summary>
		/// Добавление дуги в список дуг орграфа.
		/// </summary>
		/// <param name="arcKey">Ключ дуги.</param>
		/// <param name="startVertex">Начальная вершина дуги.</param>
		/// <param name="endVertex">Конечная вершина дуги.</param>
        public void AddArc(int arcKey, int startVertex, int endVertex)
        {
            // Out-of-range vertices grow the graph when auto-expand is on; negative indices always
            // throw.
            if (startVertex >= _VerticesCount)
            {
                if (IsAutoExpand) _ExpandVertices(startVertex + 1);
                else throw new ArgumentOutOfRangeException("startVertex");
            }
            else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("startVertex");
            if (endVertex >= _VerticesCount)
            {
                if (IsAutoExpand) _ExpandVertices(endVertex + 1);
                else throw new ArgumentOutOfRangeException("endVertex");
            }
            else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("endVertex");
            _AddForwardArc(arcKey, startVertex, endVertex);
        }

		/// <summary>
		/// Удаление дуги из списка дуг орграфа.
		/// </summary>
		/// <param name="arcKey">Ключ дуги.</param>
		/// <param name="startVertex">Начальная вершина дуги.</param>
		/// <param name="endVertex">Конечная вершина дуги.</param>
        public void RemoveArc(int arcKey, int startVertex, int endVertex)
        {
            // An arc to a vertex the graph does not have cannot exist, so with auto-expand this is
            // a no-op.
            if (startVertex >= _VerticesCount)
            {
                if (IsAutoExpand) return;
                else throw new ArgumentOutOfRangeException("startVertex");
            }
            else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("startVertex");
            if (endVertex >= _VerticesCount)
            {
                if (IsAutoExpand) return;
                else throw new ArgumentOutOfRangeException("endVertex");
            }
            else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("endVertex");
            _RemoveForwardArc(arcKey, startVertex, endVertex);
        }

		/// <summary>
		/// Оптимизация графа.
		/// </summary>
        public void Optimize()
        {
            // Compacts the arc array so each vertex's arcs become contiguous and removed slots
            // vanish; arc positions change, so indices held outside the graph become invalid.
            var newArcs = new Arc[Math.Max((int)((_ArcsCount - _RemovedArcsCount) * OPTIMIZE_RESERVE_ARCS), INITIAL_CAPACITY)];
            var newArcsCount = 0;
            for (var i = 0; i < _VerticesCount; i++)
            {
                var a = _Vertices[i].ForvardArcsHead;
                if (a == NIL)
                    continue;
                _Vertices[i].ForvardArcsHead = newArcsCount;
                newArcs[newArcsCount] = _Arcs[a];
                newArcsCount++;
                a = _Arcs[a].Next;
                while (a != NIL)
                {
                    newArcs[newArcsCount] = _Arcs[a];
                    newArcs[newArcsCount - 1].Next = newArcsCount;
                    a = _Arcs[a].Next;
                    newArcsCount++;
                }
            }
            _Arcs = newArcs;
            _ArcsCount = newArcsCount;
            _RemovedArcsListHead = NIL;
            _RemovedArcsCount = 0;
        }

		/// <summary>
		/// Поиск кратчайшего пути (список дуг) между двумя вершинами.
		/// </summary>
		/// <param name="startVertex">Начальная вершина.</param>
		/// <param name="endVertex">Конечная вершина.</param>
		/// <param name="arcWeightFunction">Функция определения стоимости дуги.</param>
		/// <returns>Кратчайший путь. Null - путь не найден.</returns>
		public SimplePath FindSimplePath(int startVertex, int endVertex, Func<int, double> arcWeightFunction = null)
		{
            // With no weight function every arc costs 1, so the path minimises the arc count.
            if (arcWeightFunction == null)
                return FindSimplePath(startVertex, endVertex, arc => 1);
			if (startVertex >= _VerticesCount)
			{
				if (IsAutoExpand) _ExpandVertices(startVertex + 1);
				else throw new ArgumentOutOfRangeException("startVertex");
			}
			else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("startVertex");
			if (endVertex >= _VerticesCount)
			{
				if (IsAutoExpand) _ExpandVertices(endVertex + 1);
				else throw new ArgumentOutOfRangeException("endVertex");
			}
			else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException("endVertex");

            // Сброс минимального значения вершин графа.
			for (var i = 0; i < _VerticesCount; i++)
				_Vertices[i].T = float.PositiveInfinity;

            // Очистка очереди.
			_PriorityQueue.Clear();

			// Запуск алгоритма.
			_Vertices[startVertex].T = 0;
			// The queue may hold stale entries for a vertex whose label later improved; they are
			// still dequeued, and the current label is read from the vertex.
			_PriorityQueue.Enqueue(0, startVertex);
			while (_PriorityQueue.Count > 0)
			{
				// Выбор вершины с минимальным значением метки.
				var cur = _PriorityQueue.Dequeue().Value;
				var cur_t = _Vertices[cur].T;
				// Если это выбранная конечная вершина, то переход к дальнейшим действиям.
				if (cur == endVertex) break;
                // Проход по прямым (исходящим) дугам.
                var a = _Vertices[cur].ForvardArcsHead;
                while (a != NIL)
                {
                    var arc = _Arcs[a];
                    // Weights are summed in float, so long paths lose precision compared with the
                    // double weights returned.
                    var end_t = cur_t + (float)arcWeightFunction(arc.Key);
                    if (end_t < _Vertices[arc.End].T)
                    {
                        _Vertices[arc.End].PrevArc = a;
                        _Vertices[arc.End].T = end_t;
                        _PriorityQueue.Enqueue(end_t, arc.End);
                    }
                    a = arc.Next;
                }
			}

			// Если минимальное значение конечной вершины бесконечность,
			// то кратчйший путь между заданными вершинами графа не существует.
			if (_Vertices[endVertex].T == float.PositiveInfinity)
				return null;

			// Path reconstruction relies on PrevArc values from this run; start equal to end gives
			// an empty segment list.
			return _BuildSimplePath(startVertex, endVertex);
		}

		/// <summary>
		/// Высчитывает метрику как кратчайшее расстояние между узлами и узлами.
		/// </summary>
		/// <param name="startVertices">Индексы вершин для которых вычисления будут вестись по строкам матрицы</param>
		/// <param name="endVertices">Индексы вершин для которых вычисления будут вестись по столбцам матрицы</param>
		/// <param name="arcWeightFunction">Весовая функция для дуг</param>
		/// <returns></returns>
		public double[,] CalcPathDistanceMatrix(IList<int> startVertices, IList<int> endVertices, Func<int, double> arcWeightFunction = null)
		{
            if (arcWeightFunction == null)
                return CalcPathDistanceMatrix(startVertices, endVertices, arc => 1);
			// Проверка
			foreach (var v in startVertices)
			{
				if (v >= _VerticesCount)
				{
					if (IsAutoExpand) _ExpandVertices(v + 1);
					else throw new ArgumentOutOfRangeException("startVertices");
				}
				else if (v < 0 || v >= _VerticesCount) throw new ArgumentOutOfRangeException("startVertices");
			}
			foreach (var v in endVertices)
			{
				if (v >= _VerticesCount)
				{
					if (IsAutoExpand) _ExpandVertices(v + 1);
					else throw new ArgumentOutOfRangeException("endVertices");
				}
				else if (v < 0 || v >= _VerticesCount) throw new ArgumentOutOfRangeException("endVertices");
			}
			var unvisitedEndVertices = new HashSet<int>();
			// Row v holds distances from startVertices[v]; unreachable ends stay positive
			// infinity.
			var matrix = new double[startVertices.Count, endVertices.Count];
			for (var v = 0; v < startVertices.Count; v++)
			{
				var startArc = startVertices[v];
				// The target set is refilled for each source because the previous search emptied
				// it.
				unvisitedEndVertices.UnionWith(endVertices);
				// Сброс минимального значения вершин графа.
				for (var i = 0; i < _VerticesCount; i++)
					_Vertices[i].T = float.PositiveInfinity;
				// Очистка очереди.
				_PriorityQueue.Clear();
				// Запуск алгоритма.
				_Vertices[startArc].T = 0;
				_PriorityQueue.Enqueue(0, startArc);
				while (_PriorityQueue.Count > 0)
				{
					// Выбор вершины с минимальным значением метки.
					var cur = _PriorityQueue.Dequeue().Value;
					var cur_t = _Vertices[cur].T;
					// Если это выбранная конечная вершина, то переход к дальнейшим действиям.
					if (unvisitedEndVertices.Remove(cur))
						if (unvisitedEndVertices.Count == 0)
							break;
                    // Проход по прямым (исходящим) дугам.
                    var a = _Vertices[cur].ForvardArcsHead;
                    while (a != NIL)
                    {
                        var arc = _Arcs[a];
                        var end_t = cur_t + (float)arcWeightFunction(arc.Key);
                        if (end_t < _Vertices[arc.End].T)
                        {
                            _Vertices[arc.End].PrevArc = a;
                            _Vertices[arc.End].T = end_t;
                            _PriorityQueue.Enqueue(end_t, arc.End);
                        }
                        a = arc.Next;
                    }
				}
				for (var i = 0; i < endVertices.Count; i++)
					matrix[v, i] = _Vertices[endVertices[i]].T;
			}
			return matrix;
		}

		/// <summary>
		/// Поиск связных графов.
		/// </summary>
		/// <returns>Индексы связных графов, соответствующих индексам вершин, какую вершину с каким графом связанна.</returns>
        public int[] GetComponentsIndex()
        {
            var indexes = new int[VerticesCount];
            const int NIL = -1;
            for (var i = 0; i < VerticesCount; i++)
                indexes[i] = NIL;
            var stack = new Stack<int>();
            var componentIndex = 0;
            for (var i = 0; i < VerticesCount; i++)
            {
                if (indexes[i] != NIL)
                    continue;
                indexes[i] = componentIndex;
                stack.Push(i);
                while (stack.Count > 0)
                {
                    var vIndex = stack.Pop();

                    // Forward arcs. -->
                    var a = _Vertices[vIndex].ForvardArcsHead;
                    while (a != NIL)
                    {
                        var arc = _Arcs[a];
                        // The check is against the current component only, so a vertex labelled in
                        // an earlier component is relabelled and explored again.
                        if (indexes[arc.End] != componentIndex)
                        {
                            indexes[arc.End] = componentIndex;
                            stack.Push(arc.End);
                        }
                        a = arc.Next;
                    }
                    // <-- Forward arcs.
                }
                componentIndex++;
            }
            return indexes;
        }

        /// <summary>
        /// Возвращает массив индексов дуг смежных с указанной вершиной.
        /// </summary>
        /// <param name="vertex">Вершина.</param>
        /// <returns>Массив индексов дуг.</returns>
        public int[] GetArcs(int vertex)
        {
            var hashSet = new HashSet<int>();
            var a = _Vertices[vertex].ForvardArcsHead;
            while (a != NIL)
            {
                var arc = _Arcs[a];
                hashSet.Add(arc.Key);
                a = arc.Next;
            }
            return hashSet.ToArray();
        }

		/// <summary>
		/// Возвращает массив индексов дуг, связывающих между собой переданные вершины графа.
		/// </summary>
		/// <param name="vertices">Набор вершин графа.</param>
		/// <returns>Массив индексов дуг.</returns>
		public int[] GetArcs(IEnumerable<int> vertices)
		{
			var hashSet = new HashSet<int>();
			foreach (var v in vertices)
			{
				var a = _Vertices[v].ForvardArcsHead;
				while (a != NIL)
				{
					var arc = _Arcs[a];
					hashSet.Add(arc.Key);
					a = arc.Next;
				}
			}
			return hashSet.ToArray();
		}
		#endregion

		#region Поиск по ключу дуги.

		/// <summary>
		/// Возвращает индекс начальной вершины дуги.
		/// </summary>
		/// <param name="arc"></param>
		/// <returns></returns>
		public int GetStartVertex(int arc)
		{
			return _Arcs[arc].Start;
		}

		/// <summary>
		/// Возвращает индекс конечной вершины дуги.
		/// </summary>
		/// <param name="arc"></param>
		/// <returns></returns>
		public int GetEndVertex(int arc)
		{
			return _Arcs[arc].End;
		}

		#endregion

		#region Вспомоательные методы

		/// <summary>
		/// Добавление прямой (исходящей) дуги в список дуг орграфа.
		/// </summary>
		/// <param name="arcKey">Ключ дуги.</param>
		/// <param name="startVertex">Начальная вершина дуги.</param>
		/// <param name="endVertex">Конечная вершина дуги.</param>
		private void _AddForwardArc(int arcKey, int startVertex, int endVertex)
        {
			// Removed slots are reused before the array grows.
			var a = _RemovedArcsListHead;
			if (a != NIL)
			{
				// Найдено удалённое ребро.
				_RemovedArcsListHead = _Arcs[a].Next;
				_RemovedArcsCount--;
            }
            else
            {
				if(_ArcsCount + 1 > _Arcs.Length)
				{
					// Расширение массива дуг, если закончилось место.
					var arcs = _Arcs;
					// The array doubles when full, so appends take amortised constant time.
					_Arcs = new Arc[_Arcs.Length * 2];
					Array.Copy(arcs, _Arcs, _ArcsCount);
				}
                a = _ArcsCount++;
            }
			// Добавление дуги прямого просмотра.
			_Arcs[a] = new Arc(arcKey, startVertex, endVertex, _Vertices[startVertex].ForvardArcsHead);
			_Vertices[startVertex].ForvardArcsHead = a;
        }

		/// <summary>
		/// Удаление прямой (исходящей) дуги из списка дуг орграфа.
		/// </summary>
		/// <param name="arcKey">Ключ дуги.</param>
		/// <param name="startVertex">Начальная вершина дуги.</param>
		/// <param name="endVertex">Конечная вершина дуги.</param>
		private void _RemoveForwardArc(int arcKey, int startVertex, int endVertex)
		{
			var a = _Vertices[startVertex].ForvardArcsHead;
			if (a == NIL)
				return; // Дуга для удаления не найдена.
			var prevA = a;
			var arc = _Arcs[a];
			// An arc matches only when both key and end vertex agree; only the first match is
			// removed.
			if (arc.Key == arcKey && arc.End == endVertex)
			{
				// Удаляется первая дуга.
				_Vertices[startVertex].ForvardArcsHead = arc.Next;
				_Arcs[a].Next = _RemovedArcsListHead;
				_RemovedArcsListHead = a;
				_RemovedArcsCount++;
                return;
            }
			a = arc.Next;
			while (a != NIL)
			{
				arc = _Arcs[a];
				if (arc.Key == arcKey && arc.End == endVertex)
				{
					// Произошло совпадение ключа дуги, начальной и конечной вершин.
					// Дуга найдена.
					_Arcs[prevA].Next = arc.Next;
					_Arcs[a].Next = _RemovedArcsListHead;
					_RemovedArcsListHead = a;
                    // This branch does not increment _RemovedArcsCount.
                    break;
				}
                prevA = a;
                a = arc.Next;
			}
		}

        /// <summary>
        /// Постоение кратчайшего пути между двумя вершинами.
        /// Вызывать можно только после применения к истинной конечной вершине 
        /// алгоритма Дийкстра с заданного начала.
        /// </summary>
        /// <param name="startVertex">Начальная вершина.</param>
        /// <param name="endVertex">Конечная вершина.</param>
        /// <returns>Кратчайший путь, представленный в виде списка дуг. Список дуг может быть пустым.</returns>
        private SimplePath _BuildSimplePath(int startVertex, int endVertex)
        {
            var cur_vertex = endVertex;
			_SimplePathNodes.Clear();
	        _SimplePathSegments.Clear();
			// Walks PrevArc links back from the end, so the lists come out reversed and are
			// flipped below.
			while (cur_vertex != startVertex)
				{
				var prev_arc = _Arcs[_Vertices[cur_vertex].PrevArc];
				var prev_vertex = prev_arc.Start;
				_SimplePathNodes.Add(new SimplePathNode(cur_vertex));
				_SimplePathSegments.Add(new SimplePathSegment(prev_arc.Key, prev_vertex, cur_vertex));
				cur_vertex = prev_vertex;
			}
			_SimplePathNodes.Add(new SimplePathNode(cur_vertex));

			_SimplePathNodes.Reverse();
			_SimplePathSegments.Reverse();

			// The path arrays are copied out, so the reused lists can be cleared on the next call.
			return new SimplePath(_SimplePathSegments.ToArray(), _SimplePathNodes.ToArray(), _Vertices[endVertex].T);
        }

		/// <summary>
		/// Расширение количесва вершин.
		/// </summary>
		/// <param name="minCapacity">Мининмальное количество вершин.</param>
		private void _ExpandVertices(int minCapacity)
		{
			if (minCapacity <= _VerticesCount)
				return;
			// The parameterless constructor leaves _Vertices null until the first expansion.
			if (_Vertices == null)
				_Vertices = new Vertex[Math.Max(minCapacity, INITIAL_CAPACITY)];
			else if (_Vertices.Length < minCapacity)
				Array.Resize(ref _Vertices, Math.Max(minCapacity, _Vertices.Length * 2));
			for (var i = _VerticesCount; i < minCapacity; i++)
				_Vertices[i].Init();
			_VerticesCount = minCapacity;
        }

		#endregion
	}
}
