namespace Cylevo.InterMap.Routing
{
	/// <summary>
	/// Ребро графа, описывающего транспортную сеть
	/// </summary>
	public class FlowGraphEdge
	{
		/// <summary>
		/// Вершина-исток
		/// </summary>
		public int Start { get; }
		/// <summary>
		/// Вершина-сток
		/// </summary>
		public int End { get; }
		/// <summary>
		/// Индекс второго ребра, связывающего эти две вершины
		/// </summary>
		public int ReversedEdge { get; }
		/// <summary>
		/// Пропускная способность ребра
		/// </summary>
		public int Capacity { get; }
        /// <summary>
        /// Стоимость единицы пропускной способности
        /// </summary>
        public int Cost { get; }
		/// <summary>
		/// Текущий поток
		/// </summary>
		public int Flow { get; set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		public FlowGraphEdge(int start, int end, int reverseEdge, int capacity, int cost)
		{
			Start = start;
			End = end;
			ReversedEdge = reverseEdge;
			Capacity = capacity;
			Cost = cost;
		}
	}
}
