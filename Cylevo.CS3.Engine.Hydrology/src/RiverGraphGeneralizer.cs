using System.Collections.Generic;

using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Генерализатор графов дискретизированных гидросетей.
	/// Основная задача: упрощение графа за счёт исключения вершин, соответствующих неинформативным и
	/// малоинформативным участкам гидросети.
	/// </summary>
	public class RiverGraphGeneralizer
	{
		/// <summary>
		/// Tributary head length above which a confluence is kept as a separate significant branch,
		/// in the units of DistanceToNext.
		/// </summary>
		public double MinSignificantConfluentLength { get; set; } = 10_000;

		/// <summary>
		/// Вершины исходного графа
		/// </summary>
		private RiverVertex[] _Vertices;

		/// <summary>
		/// Индексы предыдущих вершин, -1 для вершин без предыдущей
		/// </summary>
		private int[] _VerticesPrev;

		/// <summary>
		/// Длины "голов" - участков реки, в состав которых не входят её притоки
		/// </summary>
		private double[] _VerticesHeadLength;

		/// <summary>
		/// Индексы начальных вершин, от которых рассчитана длина "головы"
		/// </summary>
		private int[] _VerticesStart;
		
		/// <summary>
		/// Индексы предыдущих вершин для вершин основного русла, для остальных -1
		/// </summary>
		private int[] _VerticesMainPrev;

		/// <summary>
		/// Признаки вершин, включаемых в обобщённых граф
		/// </summary>
		private bool[] _VerticesIsMarked;

		/// <summary>
		/// Выполняет генерализация графа: исключается часть вершин, оставлются только вершины участков наивысшего порядка
		/// </summary>
		/// <param name="vertices">Исходные вершины графа</param>
		/// <returns>Вершины генерализованного графа</returns>
		public RiverVertex[] Generalize(RiverVertex[] vertices)
		{
			try
			{
				_Vertices = vertices;
				// Integrity is not checked here, since a vertex may legitimately have several
				// predecessors.
				_VerticesPrev = RiverGraphOperations.CalculatePrevVertices(vertices, isCheckIntegrity: false);
				_VerticesMainPrev = new int[_Vertices.Length];
				_VerticesHeadLength = new double[_Vertices.Length];
				_VerticesIsMarked = new bool[_Vertices.Length];
				_VerticesStart = new int[_Vertices.Length];

				for(int i = 0; i < _Vertices.Length; i++)
				{
					// NegativeInfinity marks a vertex not yet reached in the forward pass.
					_VerticesHeadLength[i] = double.NegativeInfinity;
					_VerticesMainPrev[i] = -1;
					_VerticesStart[i] = -1;
				}

				var _Queue = new PriorityQueue<double, int>();

				// Обход от начала к концу рек и ветвей с подсчётом "длин головы" и выбором основного русла
				for (int v = 0; v < _Vertices.Length; v++)
				{
					// Если вершина не имеет предыдущей, то она является началом реки
					if (_VerticesPrev[v] == -1 && _Vertices[v].Branch == -1)
					{
						_VerticesHeadLength[v] = 0;
						_VerticesStart[v] = v;

						_Queue.Enqueue(0, v);
					}
				}
				while (_Queue.Count > 0)
				{
					double headLength = 0;
					int v = -1;

					_Queue.Dequeue(out headLength, out v);
					// Устаревшая запись: длина головы вершины с тех пор изменилась, обход продолжит её новая запись
					if (headLength != _VerticesHeadLength[v]) continue;

					var vs = _Vertices[v];

					// Если вершина имеет следующую
					if (vs.Next != -1)
					{
						// Длина головы увеличивается на дистанцию до следующей вершины
						double v2HeadLentgh = headLength + vs.DistanceToNext;

						// Если вершине не было присвоено первоначальной длины головы или новая длина выше и вершина v является началом ветви,
						// или новая длина ниже и v является продолжением текущей ветви
						if (_VerticesHeadLength[vs.Next] == double.NegativeInfinity ||
							((v2HeadLentgh > _VerticesHeadLength[vs.Next] && _VerticesStart[vs.Next] != _VerticesStart[v]) ||
								(v2HeadLentgh < _VerticesHeadLength[vs.Next] && _VerticesStart[vs.Next] == _VerticesStart[v])))
						{
							_VerticesHeadLength[vs.Next] = v2HeadLentgh;
							_VerticesMainPrev[vs.Next] = v;
							_VerticesStart[vs.Next] = _VerticesStart[v];
							_Queue.Enqueue(v2HeadLentgh, vs.Next);
						}
					}

					// Если вершина имеет кратные вершины
					if (vs.Branch != -1 && headLength > _VerticesHeadLength[vs.Branch])
					{
						int objectIndex = vs.Branch;
						while (objectIndex != v)
						{
							if (_VerticesHeadLength[objectIndex] == double.NegativeInfinity ||
								((headLength > _VerticesHeadLength[objectIndex] && _VerticesStart[objectIndex] != _VerticesStart[v])		||
									(headLength < _VerticesHeadLength[objectIndex] && _VerticesStart[objectIndex] == _VerticesStart[v])))
							{
								_VerticesHeadLength[objectIndex] = headLength;
								_VerticesMainPrev[objectIndex] = _VerticesMainPrev[v];
								_VerticesStart[objectIndex] = _VerticesStart[v];
								_Queue.Enqueue(headLength, objectIndex);
							}

							objectIndex = _Vertices[objectIndex].Branch;
						}
					}
				}
				_Queue.Clear();

				// Обход от устьев и значимых конфлюэнсов в порядке убывания "длины головы"
				for (int v = 0; v < _Vertices.Length; v++)
				{
					// Seeds the backward pass with mouths and with confluence vertices whose own
					// head is long but did not become the main predecessor of the next vertex.
					if ((_Vertices[v].Next == -1 && _Vertices[v].Branch == -1) ||
						(_Vertices[v].Next != -1 && _VerticesMainPrev[_Vertices[v].Next] != v && _VerticesHeadLength[v] > MinSignificantConfluentLength))
					{
						// Negated, so the longest heads come out first and claim the main channels
						// before shorter tributaries.
						_Queue.Enqueue(-_VerticesHeadLength[v], v);
					}
				}
				while (_Queue.Count > 0)
				{
					double headLength = 0;
					int v = -1;

					_Queue.Dequeue(out headLength, out v);
					bool isStopVertexFound = false;

					// Поиск уже отмеченной вершины выше по основному руслу
					int vFound = v;
					// If any vertex up this main channel is already marked, this branch lies
					// inside an already kept line and is skipped.
					while (vFound != -1)
					{
						if (_VerticesIsMarked[vFound])
						{
							isStopVertexFound = true;
							break;
						}

						vFound = _VerticesMainPrev[vFound];
					}

					// Если такой вершины не нашлось
					if (!isStopVertexFound)
					{
						// Обход ниже по течению с отметкой вершин до первой уже отмеченной вершины
						int objectIndex = _Vertices[v].Next;

						while (objectIndex != -1 && !_VerticesIsMarked[objectIndex])
						{
							_VerticesIsMarked[objectIndex] = true;

							// At a dangling end the walk continues through the Branch ring to
							// reach the chain that leaves this joint.
							if (_Vertices[objectIndex].Next != -1)
								objectIndex = _Vertices[objectIndex].Next;
							else if (_Vertices[objectIndex].Branch == -1)
								break;
							else
								objectIndex = _Vertices[objectIndex].Branch;
						}

						// Обход выше по течению по основному руслу с отметкой вершин, в том числе и исходной, как значимых
						while (v != -1 && !_VerticesIsMarked[v])
						{
							_VerticesIsMarked[v] = true;

							v = _VerticesMainPrev[v];
						}
					}
				}

				var verticesToExclude = new List<int>();
				for (int v = 0; v < vertices.Length; v++)
				{
					if (_VerticesIsMarked[v] == false)
					{
						verticesToExclude.Add(v);
					}
				}

				return _Vertices.RemoveVertices(verticesToExclude);
			}
			finally
			{
				_VerticesPrev = null;
				_VerticesMainPrev = null;
				_VerticesHeadLength = null;
				_VerticesIsMarked = null;
				_VerticesStart = null;
			}
		}
	}
}
