/*
 * Finds a line of segments from a source joint to a terminal joint. For each source, it runs
 * Dijkstra's shortest-path search over OutflowSegments weighted by segment length. Among all
 * terminals reached, it keeps the route with the greatest shortest distance. Node state in _Nodes
 * is reset before each search, while the best line and its length carry over until the method
 * returns.
 */
using System.Collections.Generic;

using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Выбирает самую длинную линию в последовательности участков гидросети
	/// </summary>
	public class RiverLineCalculator
	{
		/// <summary>
		/// Выбирает самую длинну линию в ветке гидросети
		/// </summary>
		/// <param name="riverNetSegments">Участки гидросети</param>
		/// <returns>Список участков, соединённых последовательно в самую длинную линию</returns>
		public RiverNetSegment[] SelectLongestLine(RiverNetSegment[] riverNetSegments)
		{
			// If no terminal is reached at a positive distance, for example with no segments, null
			// is returned.
			_LongestLine = null;
			_LongestLineLength = 0;

			foreach (var segment in riverNetSegments)
			{
				if (_Nodes.ContainsKey(segment.Start) == false)
				{
					_Nodes.Add(segment.Start, new Node { Joint = segment.Start });
				}
				if (_Nodes.ContainsKey(segment.End)== false)
				{
					_Nodes.Add(segment.End, new Node { Joint = segment.End });
				}
			}

			// Node state is reset for every segment, but only a segment whose start has no inflow
			// starts a search, so a source with several outflows is searched once per outflow.
			foreach (RiverNetSegment segment in riverNetSegments)
			{
				foreach (var node in _Nodes.Values)
				{
					node.IsVisited = false;
					node.PrevSegment = null;
					node.PrevNode = null;
					node.SumDistance = double.PositiveInfinity;
				}

				if (segment.Start.InflowSegments == null || segment.Start.InflowSegments.Length == 0)
				{
					_Search(segment.Start);
				}
			}

			_Nodes.Clear();
			return _LongestLine;
		}

		/// <summary>
		/// Выполняет поиск кратчайших путей от начальной вершины до конечных и запоминает самую длинную из найденных линий
		/// </summary>
		private void _Search(RiverNetJoint startJoint)
		{
			_Queue.Clear();

			var startNode = _Nodes[startJoint];
			startNode.SumDistance = 0;

			_Queue.Enqueue(0, startNode);

			while (_Queue.Count > 0)
			{
				double priority = 0;
				Node node = null;
				_Queue.Dequeue(out priority, out node);

				// A node may be queued several times as its distance improves; only its first,
				// smallest dequeue is processed.
				if (node.IsVisited)
				{
					continue;
				}

				node.IsVisited = true;

				// A joint whose OutflowSegments is null is a terminal; its distance is final once
				// dequeued, and the strict comparison keeps the first of equal lengths.
				if (node.Joint.OutflowSegments == null)
				{
					if (node.SumDistance > _LongestLineLength)
					{
						_LongestLineLength = node.SumDistance;
						_LongestLine = _BacktrackLine(node);
					}
					continue;
				}

				foreach (var segment in node.Joint.OutflowSegments)
				{
					double distance = node.SumDistance + segment.Length;
					var nextNode = _Nodes[segment.End];

					if (distance < nextNode.SumDistance)
					{
						nextNode.SumDistance = distance;
						nextNode.PrevNode = node;
						nextNode.PrevSegment = segment;

						_Queue.Enqueue(distance, nextNode);
					}
				}
			}
		}

		private RiverNetSegment[] _BacktrackLine(Node endNode)
		{
			var line = new List<RiverNetSegment>();

			var node = endNode;
			// Follows PrevNode from the end node to the search start, whose PrevNode was reset to
			// null; reversing then gives upstream-to-downstream order.
			while (node.PrevNode != null)
			{
				line.Add(node.PrevSegment);
				node = node.PrevNode;
			}

			line.Reverse();

			return line.ToArray();
		}

		private class Node
		{
			public RiverNetJoint Joint;
			public bool IsVisited;
			public double SumDistance;
			public Node PrevNode;
			public RiverNetSegment PrevSegment;
		}

		private Dictionary<RiverNetJoint, Node> _Nodes = new Dictionary<RiverNetJoint, Node>();
		private PriorityQueue<double, Node> _Queue = new PriorityQueue<double, Node>();
		private RiverNetSegment[] _LongestLine;
		private double _LongestLineLength;
	}
}
