using System.Collections.Generic;

namespace Cylevo.InterMap.Routing
{
	/// <summary>
	/// Граф транспортной сети
	/// </summary>
	public class FlowGraph
	{
		/// <summary>
		/// Количество вершин графа
		/// </summary>
		public int NumVertices { get; }

        /// <summary>
        /// Список рёбер, сгруппированных по вершинам-истокам
        /// </summary>
        public List<FlowGraphEdge>[] Edges { get; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="numVertices">Количество вершин</param>
		public FlowGraph(int numVertices)
		{
			NumVertices = numVertices;
			Edges = new List<FlowGraphEdge>[numVertices];
			for (int i = 0; i < numVertices; i++)
			{
				Edges[i] = new List<FlowGraphEdge>();
			}
		}

		/// <summary>
		/// Добавление ребра в граф
		/// </summary>
		/// <param name="start">Вершина-исток</param>
		/// <param name="end">Вершина-сток</param>
		/// <param name="capacity">Пропускная способность</param>
		/// <param name="cost">Стоимость единицы пропускной способности</param>
		/// <returns>Созданное ребро</returns>
		public FlowGraphEdge AddEdge(int start, int end, int capacity, int cost)
		{
			// Positions are taken before either add, so each records where its partner will land.
			// If start equals end, l1 and l2 are equal, and the stored indices point at the edge
			// itself rather than its partner.
			var l1 = Edges[start].Count;
			var l2 = Edges[end].Count;
			var edgePointer = new FlowGraphEdge(start, end, l2, capacity, cost);
			var reverseEdgePointer = new FlowGraphEdge(end, start, l1, 0, -cost);
			Edges[start].Add(edgePointer);
			Edges[end].Add(reverseEdgePointer);
			return edgePointer;
		}

		/// <summary>
		/// Возвращает обратное ребро для указанного
		/// </summary>
		/// <param name="edge">Ребро</param>
		/// <returns>Обратное ребро</returns>
		public FlowGraphEdge GetReversedEdge(FlowGraphEdge edge)
		{
			// Uses the stored position, which stays valid only while edges are appended and never
			// removed or reordered.
			return Edges[edge.End][edge.ReversedEdge];
		}
	}
}
