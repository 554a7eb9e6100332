/*
 * Computes a depth-first post-order of river vertices addressed by list index, without changing
 * the vertices. From each vertex the search follows its Next index and every other member of the
 * circular list formed by Branch links. A vertex's index is emitted only after all of those
 * successors are finished. Each index appears once in the returned array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
	public class RiverVertexTopologicalSorter
	{
		public static readonly RiverVertexTopologicalSorter Instance = new RiverVertexTopologicalSorter();
		private List<int> _Buffer = new List<int>();
		private Stack<VertexVisit> _Stack = new Stack<VertexVisit>();
		private RiverVertex[] _Vertices;
		private VertexStates[] _VertexStates;

		/// <summary>
		/// Defaults to false, so reaching a vertex still on the current path throws unless this is
		/// set.
		/// </summary>
		public bool IsIgnoreCycles { get; set; }

		public int[] CalculateSortIndex(IList<RiverVertex> vertices)
		{
			_Vertices = vertices.ToArray();
			var n = _Vertices.Length;
			_VertexStates = new VertexStates[n];

			_Buffer.Clear();
			for (var i = 0; i < n; i++)
			{
				if (_VertexStates[i] == VertexStates.White)
					_DepthFirstSearch(i);
			}
			return _Buffer.ToArray();
		}

		private void _DepthFirstSearch(int start)
		{
			_Stack.Clear();
			_Stack.Push(new VertexVisit() { VertexIndex = start, IsVisited = false });
			while (_Stack.Count > 0)
			{
				var visit = _Stack.Pop();
				var index = visit.VertexIndex;
				var state = _VertexStates[index];

				if (visit.IsVisited)
				{
					// Successors finished earlier, so they come before this index in the result.
					_Buffer.Add(index);
					_VertexStates[index] = VertexStates.Black;
					continue;
				}
				if (state == VertexStates.White)
				{
					visit.IsVisited = true;
					_Stack.Push(visit);
					_VertexStates[index] = VertexStates.Gray;

					// A value of -1 marks no Next vertex or no Branch link.
					if (_Vertices[index].Next != -1)
					{
						_Stack.Push(new VertexVisit() { VertexIndex = _Vertices[index].Next, IsVisited = false });
					}

					// Walks the Branch chain until it returns to this vertex, pushing every other
					// member as a successor; the chain must close on this index.
					if (_Vertices[index].Branch != -1)
					{
						var nextIndex = _Vertices[index].Branch;
						while (nextIndex != index)
						{
							_Stack.Push(new VertexVisit() { VertexIndex = nextIndex, IsVisited = false });
							nextIndex = _Vertices[nextIndex].Branch;
						}
					}
				}
				else if (state == VertexStates.Black)
				{
				}
				else if (state == VertexStates.Gray)
				{
					// Gray means the vertex is still on the current path, so reaching it again
					// closes a cycle.
					if (!IsIgnoreCycles)
						throw new Exception("Граф содержит цикл");
				}
				else
				{
					throw new Exception();
				}
			}
		}

		private enum VertexStates : byte
		{
			White,
			Gray,
			Black,
		}
		
		private struct VertexVisit
		{
			public int VertexIndex;
			public bool IsVisited;
		}
	}
}
