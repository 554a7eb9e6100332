/*
 * Edits and checks the index-linked vertex graph, in which Next leads downstream and Branch links
 * the vertices sharing a joint into a ring. RemoveVertices drops vertices, remaps both kinds of
 * link onto the compacted array and then repairs it. The repair leaves no vertex with two
 * predecessors and no ring with a redundant dead-end member, and RemoveVertices calls itself until
 * nothing needs repair. GetVertexMultiplicity measures a ring, and CalculatePrevVertices inverts
 * Next.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Содержит операции над графами дискретизированных гидросетей <see cref="RiverVertex"/>
	/// </summary>
	public static class RiverGraphOperations
	{
		public static RiverVertex[] RemoveVertices(this RiverVertex[] sourceVertices, IEnumerable<int> verticesToRemove)
		{
			var destinationVertices = new List<RiverVertex>();
			var removeVerticesSet = new HashSet<int>(verticesToRemove);

			// With an empty set the source array itself is returned, not a copy.
			if (removeVerticesSet.Count == 0)
			{
				return sourceVertices;
			}

			// destinationIndexes maps each old index to its new one, or -1 if removed;
			// sourceIndexes maps each new index back to the old one.
			int[] destinationIndexes = new int[sourceVertices.Length];
			var sourceIndexes = new List<int>();

			// Генерация вершин назначения
			for (int i = 0; i < sourceVertices.Length; i++)
			{
				if (removeVerticesSet.Contains(i))
				{
					destinationIndexes[i] = -1;
				}
				else
				{
					int destinationIndex = destinationVertices.Count;
					destinationVertices.Add(sourceVertices[i]);
					destinationIndexes[i] = destinationIndex;
					sourceIndexes.Add(i);
				}
			}

			// Назначение новых соседств
			for (int destinationIndex = 0; destinationIndex < destinationVertices.Count; destinationIndex++)
			{
				var vertex = destinationVertices[destinationIndex];

				if (vertex.Next != -1)
				{
					// When the next vertex is removed, Next moves to a kept member of that
					// vertex's Branch ring; if none remains, Next is cleared.
					if (destinationIndexes[vertex.Next] == -1)
					{
						// Если соседняя вершина должна быть удалена
						int currentDestinationIndex = vertex.Next;

						// Попытка найти первую сохраняемую вершину в цепочке кратных вершин и установка её в качестве нового соседа
						int objectIndex = sourceVertices[vertex.Next].Branch;
						// The walk ends at a kept ring member, at the end of an open chain, or
						// back at the removed vertex itself when every member is removed.
						while (objectIndex != -1 && destinationIndexes[objectIndex] == -1 && objectIndex != currentDestinationIndex)
						{
							objectIndex = sourceVertices[objectIndex].Branch;
						}

						// Returning to the removed vertex leaves objectIndex on it, so
						// destinationIndexes gives -1 and Next is cleared that way too.
						if (objectIndex != -1)
						{
							vertex.Next = destinationIndexes[objectIndex];
						}
						else
						{
							vertex.Next = -1;
						}
					}
					else
					{
						// Если соседняя вершина сохраняется - достаточно перепривязки к новому индексу
						vertex.Next = destinationIndexes[vertex.Next];
					}
				}
				if (vertex.Branch != -1)
				{
					int currentDestinationIndex = sourceIndexes[destinationIndex];
					int objectIndex = vertex.Branch;

					// Relies on Branch links forming a closed ring; it stops at the first kept
					// member or back at this vertex, in which case the ring is dissolved.
					while (destinationIndexes[objectIndex] == -1 && objectIndex != currentDestinationIndex)
					{
						objectIndex = sourceVertices[objectIndex].Branch;
					}

					if (destinationIndexes[objectIndex] == destinationIndex)
					{
						vertex.Branch = -1;
					}
					else
					{
						vertex.Branch = destinationIndexes[objectIndex];
					}
				}

				destinationVertices[destinationIndex] = vertex;
			}

			// Генерализированный граф может потребовать исправления

			int[] prevIndexes = destinationIndexes;
			// The old-to-new map is no longer needed, so its array, long enough for every
			// compacted index, is reused for predecessors.
			destinationIndexes = null;

			for (int i = 0; i < sourceVertices.Length; i++)
			{
				prevIndexes[i] = -1;
			}

			List<int> correctionList = null;
			// The bound is taken before any duplicates are appended, so duplicates are not visited
			// by this loop.
			int destinationCount = destinationVertices.Count;
			for (int destinationIndex = 0; destinationIndex < destinationCount; destinationIndex++)
			{
				var vertex = destinationVertices[destinationIndex];
				if (vertex.Next != -1)
				{
					// The first vertex pointing at a target becomes its predecessor; any later one
					// is given a duplicate of the target instead, so each vertex keeps at most one
					// predecessor.
					if (prevIndexes[vertex.Next] == -1)
					{
						prevIndexes[vertex.Next] = destinationIndex;
					}
					else
					{
						var nextVertex = destinationVertices[vertex.Next];
						int newVertexDestinationIndex = destinationVertices.Count;

						// Дублирование пары вершин
						var vertex2 = new RiverVertex
						{
							RiverId = nextVertex.RiverId,
							Point = nextVertex.Point,
							PositionOnSegment = nextVertex.PositionOnSegment,
							Next = -1,
							DistanceToNext = 0
						};

						// The duplicate has Next = -1 and joins the target's ring: a target with
						// no ring forms a two-member ring with it, otherwise the duplicate is
						// inserted right after the target.
						if (nextVertex.Branch == -1)
						{
							vertex2.Branch = vertex.Next;
						}
						else
						{
							vertex2.Branch = nextVertex.Branch;
						}

						nextVertex.Branch = newVertexDestinationIndex;
						destinationVertices[vertex.Next] = nextVertex;
						destinationVertices.Add(vertex2);

						vertex.Next = newVertexDestinationIndex;
						destinationVertices[destinationIndex] = vertex;
					}
				}
				else if (vertex.Branch != -1)
				{
					// For a ring member that ends a line, counts the members that continue
					// downstream and those with a predecessor found so far in this pass.
					int destinationCount2 = 0;
					int destinationCount1 = 0;

					int currentDestinationIndex = destinationIndex;
					do
					{
						var vertex1 = destinationVertices[currentDestinationIndex];
						if (vertex1.Next != -1)
						{
							destinationCount1++;
						}
						if (prevIndexes[currentDestinationIndex] != -1)
						{
							destinationCount2++;
						}
						currentDestinationIndex = vertex1.Branch;
					}
					while (currentDestinationIndex != -1 && currentDestinationIndex != destinationIndex);

					// With at most one inflow and one outflow the ring marks no confluence or
					// split, so this member is removed. E.g. in ring A↔B, where X leads to A and B
					// leads on to Y, removing A sends X to B and clears B's Branch.
					if (destinationCount2 <= 1 && destinationCount1 <= 1)
					{
						if (correctionList == null)
						{
							correctionList = new List<int>();
						}

						correctionList.Add(destinationIndex);
					}
				}
			}

			// The removal is repeated on the compacted array until a pass needs no corrections.
			if (correctionList != null)
			{
				// перезапуск операции Remove
				return RemoveVertices(destinationVertices.ToArray(), correctionList);
			}

			return destinationVertices.ToArray();
		}

		/// <summary>
		/// Counts the vertices in the ring holding vertexIndex, e.g. 3 for 5→20→31→5, or 1 when
		/// Branch is -1.
		/// </summary>
		public static int GetVertexMultiplicity(this IList<RiverVertex> vertices, int vertexIndex, bool isCheckIntegrity = true)
		{
			if (vertices[vertexIndex].Branch == -1)
			{
				return 1;
			}

			int objectIndex = vertexIndex;
			int i = 0;
			do
			{
				i++;
				objectIndex = vertices[objectIndex].Branch;
				if (objectIndex == -1)
				{
					// Without checking, an open chain gives the number of steps taken before -1.
					if (!isCheckIntegrity)
						break;
					
					throw new RiverGraphIntegrityException($"Ошибка целостности графа дискретизации сети водотоков в вершине {vertexIndex}: цикл кратных вершин не замкнут", vertexIndex);
				}
			}
			while (objectIndex != vertexIndex);

			// A count of 1 means the vertex's Branch points at itself.
			if (i == 1 & isCheckIntegrity)
			{
				throw new RiverGraphIntegrityException(
					$"Ошибка целостности графа дискретизации сети водотоков в вершине {vertexIndex}: цикл из одной кратной вершины",
					vertexIndex);
			}

			return i;
		}

		/// <summary>
		/// For each vertex, gives the index of the vertex whose Next points at it, or -1.
		/// </summary>
		public static int[] CalculatePrevVertices(IList<RiverVertex> vertices, bool isCheckIntegrity = true)
		{
			int count = vertices.Count;
			int[] prevIndexes = new int[count];
			for (int i = 0; i < count; i++)
			{
				prevIndexes[i] = -1;
			}

			for (int i = 0; i < count; i++)
			{
				var vertex = vertices[i];
				if (vertex.Next != -1)
				{
					if (isCheckIntegrity && prevIndexes[vertex.Next] != -1)
					{
						throw new RiverGraphIntegrityException(
							$"Ошибка целостности графа дискретизации сети водотоков в вершине {vertex.Next}: вершина является следующей для нескольких вершин", vertex.Next);
					}

					// Without checking, a shared target keeps its highest-indexed predecessor.
					prevIndexes[vertex.Next] = i;
				}
			}

			return prevIndexes;
		}
	}
}
