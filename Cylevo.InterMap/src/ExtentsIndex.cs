/*
 * Keeps rectangles tagged with caller keys and answers point and rectangle queries by walking a
 * set of binary space-partition trees held in flat arrays of structs linked by int indices. New
 * rectangles go first into a one-node staging tree. Once that tree holds more than 32, Balance
 * merges it with underfull or smaller trees and rebuilds them as one larger tree whose nodes split
 * on X or Y and keep straddling rectangles at the splitting node. Remove and Update find elements
 * through a second index, a binary search tree on key hash codes, built on first need and then
 * kept in step by Add and Balance. Begin and End suspend rebalancing for bulk loads, and queries
 * and tree building share the m_MinX..m_MaxY fields, so calls must not overlap.
 */
using System;
using System.Collections;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Дерево для ускорения определения объектов, пересекающих или
	/// накрывающихся с заданной точкой или прямоугольником.
	/// </summary>
	public class ExtentsIndex : ICollection, ISpatialIndex
	{
		// Тип для представления указателей на вершины и элементы дерева
		// или 'индексы' в используемых массивах структур.
		private const int NIL = -1;

		/// <summary>
		/// Starting slot count for elements; Add doubles it when full, and the subelement array,
		/// once built, grows with it.
		/// </summary>
		private const int ELEMENTS_INITIAL_CAPACITY = 32;
		/// <summary>
		/// Only node 0, the staging tree's root, exists at first; Balance enlarges m_Nodes to cover
		/// a tree's node range when that tree is first built.
		/// </summary>
		private const int NODES_INITIAL_CAPACITY = 1;
		/// <summary>
		/// Initial size of the query result buffer, doubled by SelectKey when a query finds more
		/// keys.
		/// </summary>
		private const int SELECTED_KEYS_INITIAL_CAPACITY = 32;

		/// <summary>
		/// Depth of the smallest partition tree; it also fixes the staging threshold, since 4
		/// doubled three times gives the 32 elements that tree 0 and tree 1 may hold.
		/// </summary>
		private const int MIN_TREE_LEVEL = 3;
		private const int MAX_TREE_LEVEL = 23;
		/// <summary>
		/// Depths 3 to 23 give 21 partition trees, plus staging tree 0: 23 - 3 + 2 = 22 entries.
		/// </summary>
		private const int TREES_CAPACITY = MAX_TREE_LEVEL - MIN_TREE_LEVEL + 2;

		/// <summary>
		/// A node splits only if at least this many elements would lie wholly left of the X pivot
		/// or wholly above the Y pivot; otherwise it stays a leaf.
		/// </summary>
		private const int MIN_DIVIDE_ELEMENTS = 4;

		/// <summary>
		/// Cap on bisection rounds while GetHorizontalPivot and GetVerticalPivot search for a
		/// balancing pivot.
		/// </summary>
		private const int PIVOT_MAX_STEPS = 16;

		// Состояния узла
		private enum NodeFlags
		{
			/// <summary>
			/// Leaf: descent stops here and Pivot is not read.
			/// </summary>
			None = 0,
			/// <summary>
			/// Split on X: the first child holds elements wholly below Pivot in X, the second those
			/// at or above it.
			/// </summary>
			Horizontal = 1,
			/// <summary>
			/// Split on Y, with the same rule applied to MinY and MaxY.
			/// </summary>
			Vertical = 2
		}

		// Блокировка дерева для предотвращения автоматической перебалансировки при добавлении или удалении элемента
		private bool m_IsLocked;

		// Количество объектов
		private int m_Count;
		// Данные элементов упакованы в массив структур
		private Element[] m_Elements;

		// Данные подэлементов упакованы в массив структур
		private Subelement[] m_Subelements;
		// Количество использованных элементов
		private int m_ElementsCount;

		// Данные узлов упакованы в массив структур
		private Node[] m_Nodes;

		// Данные деревьев упакованы в массив структур
		private Tree[] m_Trees;
		// Количество используемых деревьев
		private int m_TreesCount;

		// Ключи объектов, результат выборки массив объектов
		private object[] m_SelectedKeys;
		// Количество найденных объектов
		private int m_SelectedKeysCount;

		// Указатель на элемент списка свободных слотов для элементов
		private int m_RemovedElementsListHead;

		// Границы искомой области
		private float m_MinX, m_MinY;
		/// <summary>
		/// These hold the query box during Select and, through PrepareSplit, the bounding box of
		/// the list being split during Balance, so the two must never overlap.
		/// </summary>
		private float m_MaxX, m_MaxY;

		/// <summary>
		/// Конструктор экземпляра класса <see cref="Cylevo.InterMap.ExtentsIndex"/>.
		/// </summary>
		public ExtentsIndex()
		{
			// Инициализация массива элементов
			m_Elements = new Element[ELEMENTS_INITIAL_CAPACITY];

			m_SelectedKeys = new object[SELECTED_KEYS_INITIAL_CAPACITY];

			// Only node 0 is allocated here; the node range of each other tree is allocated by
			// Balance when first needed.
			m_Nodes = new Node[ NODES_INITIAL_CAPACITY ];
			
			// Инициализация деревьев
			m_Trees = new Tree[ TREES_CAPACITY ];

			// SubDivisions
			m_Subelements = null;
			// Slots below this count have been used at least once; freed ones go to the free list
			// instead of lowering it.
			m_ElementsCount = 0; // Индекс первого свободного элемента

			// Three doublings turn 4 and 2 into 32 and 16: the element capacity and node count of
			// the depth-3 tree.
			int maxElementsCount = MIN_DIVIDE_ELEMENTS;
            int nodesCount = 2;
			for (int level = 1; level <= MIN_TREE_LEVEL; level++)
			{
				nodesCount *= 2;
				maxElementsCount *= 2;
			}

			// Инициализация всех статистических элементов
			m_Count = 0;
			// Tree 0 is a staging tree of depth 0 with only node 0; Add puts every new element
			// there, and Balance empties it once it passes 32.
			m_Trees[0] = new Tree( 0, 1, maxElementsCount, 0 );
			// Node 0 starts as an empty leaf; NIL marks an empty list.
			m_Nodes[0] = new Node( NodeFlags.None, 0, NIL );

			int rootNode = 1;
			// Lays node ranges end to end: depth 3 is index 1 with nodes 1 to 16 and capacity 32,
			// depth 4 is index 2 with nodes 17 to 48 and capacity 64, and each step doubles both.
			// A range of 2^(level+1) nodes fits the 2^(level+1) - 1 nodes of a complete tree of
			// that depth.
			for (int level = MIN_TREE_LEVEL; level <= MAX_TREE_LEVEL; level++)
			{
				m_Trees[1 + level - MIN_TREE_LEVEL] = new Tree( rootNode, nodesCount, maxElementsCount, level );

				rootNode += nodesCount;
				nodesCount *= 2;
				maxElementsCount *= 2;
			}

			// Only tree 0 counts as in use; Select walks trees below m_TreesCount.
			m_TreesCount = 1;

			// The free-slot list, linked through Element.Next, starts empty.
			m_RemovedElementsListHead = NIL;

			m_IsLocked = false;
		}

		/// <summary>
		/// Начинает блок множественного добавления. Блок завершается
		/// вызовом метода End().
		/// </summary>
		public void Begin()
		{
			// Nesting is refused, so a single End always restores automatic balancing.
			if (m_IsLocked)
				throw new Exception("Не должно быть повторных вызовов метода Begin() без метода End().");

			m_IsLocked = true;
		}

		/// <summary>
		/// Заканчивает блок множественного добавления.
		/// </summary>
		public void End()
		{
			if (!m_IsLocked)
				throw new Exception("Метод End() должен вызываться после метода Begin().");

			m_IsLocked = false;
			// One rebalance here stands in for the ones Add and Remove skipped while locked; it
			// does nothing if tree 0 holds 32 or fewer.
			Balance();
		}

		/// <summary>
		/// Добавляет объект в индекс.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="minX"></param>
		/// <param name="minY"></param>
		/// <param name="maxX"></param>
		/// <param name="maxY"></param>
		public void Add(object key, double minX, double minY, double maxX, double maxY)
		{
			// Boxes with max equal to min pass these checks, so points can be indexed.
			if ( maxX < minX )
				throw new ArgumentException("Значение параметра maxX не должно быть меньше значения параметра minX.", "maxX");
			if ( maxY < minY )
				throw new ArgumentException("Значение параметра maxY не должно быть меньше значения параметра minY.", "maxY");
			if ( key == null)
				throw new ArgumentNullException("key", "Значение параметра key не должен быть null.");

			int element;

			// A freed slot is reused first; its Next links to the rest of the free list.
			if (m_RemovedElementsListHead != NIL)
			{
				element = m_RemovedElementsListHead;
				m_RemovedElementsListHead = m_Elements[element].Next;
			}
			else
			{
				// Without a free slot the next unused index is taken, doubling the array when
				// full: 32 slots grow to 64 when a 33rd is needed.
				if (m_ElementsCount + 1 > m_Elements.Length)
				{
					int newNodesCount = m_Elements.Length * 2;

					Element[] newElements = m_Elements;
					m_Elements = new Element[newNodesCount];
					Array.Copy(newElements, m_Elements, m_ElementsCount);

					// Subelements must keep the same length as elements, because both are indexed
					// by the same slot number.
					if (m_Subelements != null)
					{
						Subelement[] newSubelements = m_Subelements;
						m_Subelements = new Subelement[newNodesCount];
						Array.Copy(newSubelements, m_Subelements, m_ElementsCount);
					}
				}

				element = m_ElementsCount++;
			}

			m_Count++;

			// Coordinates are rounded to float here; queries and Update compare against these
			// rounded values.
			m_Elements[element] = new Element( key, (float)minX, (float)minY, (float)maxX, (float)maxY );

			// The new element goes onto the single node list of staging tree 0 whatever its
			// coordinates, so queries reach it by scanning that list.
			int myRootNode = m_Trees[0].RootNode;
			m_Elements[element].Next = m_Nodes[myRootNode].ListHead;
			m_Nodes[myRootNode].ListHead = element;
			m_Trees[0].ElementsCount++;

			// Once the hash index exists, the key is inserted into tree 0's hash tree so Remove
			// and Update can find it.
			if (m_Subelements != null)
			{
				if (m_Subelements.Length != m_Elements.Length)
					throw new Exception("Different");

				m_Subelements[element].KeyHashCode = key.GetHashCode();
				AddSubelementKey(0, element);
			}

			if (!m_IsLocked)
				Balance();
		}

		/// <summary>
		/// Удаляет объект из индекса.
		/// </summary>
		/// <param name="key"></param>
		public void Remove(object key)
		{
			// The hash index is built only on first need; after that Add and Balance maintain it.
			if (m_Subelements == null)
				BuildSubelements();

			// Every tree slot is checked, and the inner loop repeats, so every element with an
			// equal key is removed, since Add accepts duplicate keys.
			for (int tree = 0; tree < TREES_CAPACITY; tree++)
			{
				if (m_Trees[tree].ElementsCount == 0) continue;
				while( true )
				{
					int parent;
					int element;
					if ( !FindSubelementKey(out parent, out element, tree, key) ) break;

					// The element leaves the hash tree first; its Subelement.Node still names the
					// partition node whose list holds it.
					RemoveSubelement(tree, parent, element);
					int node = m_Subelements[element].Node;

					m_Trees[tree].ElementsCount--;
					m_Count--;

					// A null Key marks the slot as free for CopyTo and the enumerator.
					m_Elements[element].Key = null;

					// Node lists are singly linked, so an element that is not the head needs a
					// scan from the head to find its predecessor.
					if (m_Nodes[node].ListHead == element)
					{
						m_Nodes[node].ListHead = m_Elements[element].Next;
					}
					else
					{
						int head = m_Nodes[node].ListHead;
						while( true )
						{
							int next = m_Elements[head].Next;
							if (next == element)
							{
								m_Elements[head].Next = m_Elements[element].Next;
								break;
							}

							head = next;
						}
					}

					// The slot goes onto the free list for Add to reuse.
					m_Elements[element].Next = m_RemovedElementsListHead;
					m_RemovedElementsListHead = element;
				}
			}

			// Balance returns early unless tree 0 exceeds its capacity, which removal cannot
			// cause, so shrunken trees are merged only on a later rebalance after adds.
			if (!m_IsLocked)
				Balance();
		}

		/// <summary>
		/// Обновляет объект в индексе. Если обновляемый объект
		/// не был добавлен ранее, возникает исключение.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="minX"></param>
		/// <param name="minY"></param>
		/// <param name="maxX"></param>
		/// <param name="maxY"></param>
		public void Update(object key, double minX, double minY, double maxX, double maxY)
		{
			if (maxX < minX)
				throw new ArgumentException("Значение параметра maxX не должно быть меньше значения параметра minX.", "maxX");
			if (maxY < minY)
				throw new ArgumentException("Значение параметра maxY не должно быть меньше значения параметра minY.", "maxY");

			if (m_Subelements == null)
				BuildSubelements();

			// Only the first element found with this key is updated, searching trees in index
			// order.
			for (int tree = 0; tree < TREES_CAPACITY; tree++)
			{
				if (m_Trees[tree].ElementsCount == 0) continue;

				int parent;
				int element;
				if ( !FindSubelementKey(out parent, out element, tree, key) ) continue;


				// Если старые и новые значения границ совпали, сразу выходит.
				if ( m_Elements[element].MinX == (float)minX &&
					 m_Elements[element].MinY == (float)minY &&
					 m_Elements[element].MaxX == (float)maxX &&
					 m_Elements[element].MaxY == (float)maxY )
					return;


				// The element is moved, not edited in place: it leaves its tree and node list and
				// rejoins tree 0, since its new box may belong under a different partition node.
				RemoveSubelement(tree, parent, element);
				int node = m_Subelements[element].Node;

				// m_Count stays the same; only the per-tree counts change.
				m_Trees[tree].ElementsCount--;

				if (m_Nodes[node].ListHead == element)
				{
					m_Nodes[node].ListHead = m_Elements[element].Next;
				}
				else
				{
					int head = m_Nodes[node].ListHead;
					while( true )
					{
						int next = m_Elements[head].Next;
						if (next == element)
						{
							m_Elements[head].Next = m_Elements[element].Next;
							break;
						}

						head = next;
					}
				}

				// A fresh Element resets Next to NIL before being pushed onto tree 0's root list.
				m_Elements[element] = new Element( key, (float)minX, (float)minY, (float)maxX, (float)maxY );

				int myRootNode = m_Trees[0].RootNode;
				m_Elements[element].Next = m_Nodes[myRootNode].ListHead;
				m_Nodes[myRootNode].ListHead = element;
				m_Trees[0].ElementsCount++;

				m_Subelements[element].KeyHashCode = key.GetHashCode();
				AddSubelementKey(0, element);

				if (!m_IsLocked)
					Balance();

				return;
			}

			// Reached when no tree holds the key.
			throw new Exception("Объект " + key.ToString() + " не найден.");
		}

		/// <summary>
		/// Очищает индекс.
		/// </summary>
		public void Clear()
		{
			// Nulling keys releases the references held in used slots; the arrays keep their size.
			for(int i = m_ElementsCount - 1; i >= 0; i--)
				m_Elements[i].Key = null;
			m_ElementsCount = 0;

			m_Count = 0;
			m_RemovedElementsListHead = NIL;

			// Resetting RootElement empties every hash tree, while the subelement array, if built,
			// stays allocated for later adds.
			for(int i = TREES_CAPACITY - 1; i >= 0; i--)
			{
				m_Trees[i].ElementsCount = 0;
				m_Trees[i].RootElement = NIL;
			}
			m_TreesCount = 1;

			// Node flags and pivots are left as they were; with all tree counts zero, queries skip
			// every tree but 0, whose node 0 is always a leaf.
			for (int i = m_Nodes.Length - 1; i >= 0; i--)
				m_Nodes[i].ListHead = NIL;
		}

		/// <summary>
		/// Возвращает массив ключей объектов, накрывающих заданную точку.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public IList Select(double x, double y)
		{
			if (m_IsLocked)
				throw new Exception("Нельзя вызывать метод Select() между соседними вызовами Begin() и End().");

			BeginSelectKeys();

			// Перебираем только существующие деревья
			for (int tree = 0; tree < m_TreesCount; tree++)
			{
				Tree t = m_Trees[tree];
				// Empty trees, including ones Balance has merged into others, are skipped.
				if (t.ElementsCount <= 0) continue;

				// A point needs only one root-to-leaf path per tree; see SelectIfCrosses.
				SelectIfCrosses(t.RootNode, (float)x, (float)y);
			}

			return EndSelectKeys();
		}

		/// <summary>
		/// Возвращает массив ключей объектов, накрываемых или пересекающихся с заданным прямоугольником.
		/// </summary>
		/// <param name="minX"></param>
		/// <param name="minY"></param>
		/// <param name="maxX"></param>
		/// <param name="maxY"></param>
		/// <returns></returns>
		public IList Select(double minX, double minY, double maxX, double maxY)
		{
			if (m_IsLocked)
				throw new Exception("Нельзя вызывать метод Select() между соседними вызовами Begin() и End().");

			// The query box goes into the shared fields that SelectIfTouches reads.
			m_MinX = (float)minX;
			m_MinY = (float)minY;
			m_MaxX = (float)maxX;
			m_MaxY = (float)maxY;

			// The early empty result applies only when both axes are inverted; otherwise the
			// search runs with the bounds as given.
			if (m_MinX > m_MaxX && m_MinY > m_MaxY)
				return new object[0];

			BeginSelectKeys();

			// Перебираем только существующие деревья
			for (int tree = 0; tree < m_TreesCount; tree++)
			{
				Tree t = m_Trees[tree];
				if (t.ElementsCount <= 0) continue;

				// The root is passed along because child indices are computed relative to it.
				SelectIfTouches(t.RootNode, t.RootNode);
			}

			return EndSelectKeys();
		}

		/// <summary></summary>
		public override string ToString()
		{
			return "{Count=" + m_Count.ToString() + "}";
		}

		private void BeginSelectKeys()
		{
			m_SelectedKeysCount = 0;
		}

		/// <summary>
		/// Copies out a right-sized array and clears the used part of the shared buffer so it holds
		/// no key references between queries.
		/// </summary>
		private object[] EndSelectKeys()
		{
			object[] keys = new object[m_SelectedKeysCount];
			Array.Copy(m_SelectedKeys, keys, m_SelectedKeysCount);
			Array.Clear(m_SelectedKeys, 0, m_SelectedKeysCount);
			return keys;

		}

		private void SelectKey(object key)
		{
			// Doubling keeps appends amortised constant.
			if (m_SelectedKeys.Length <= m_SelectedKeysCount)
			{
				object[] oldKeys = m_SelectedKeys;
				m_SelectedKeys = new object[ m_SelectedKeys.Length * 2 ];

				Array.Copy(oldKeys, m_SelectedKeys, m_SelectedKeysCount);
			}

			m_SelectedKeys[m_SelectedKeysCount++] = key;
		}

		/// <summary>
		/// Reports elements in this node's list whose closed box meets the query, then recurses
		/// into children that can hold matches. The first child holds MaxX below the pivot, so it
		/// can only meet a query with m_MinX below it, and the second holds MinX at or above the
		/// pivot, needing m_MaxX at or above it. Example: pivot 5 and query X range 6 to 8 visit
		/// only the second child. Children sit at node*2 - root + 1 and + 2, the usual heap layout
		/// shifted to start at root.
		/// </summary>
		private void SelectIfTouches(int root, int node)
		{
			int element = m_Nodes[node].ListHead;
			while (element != NIL)
			{
				Element e = m_Elements[element];
				if ( e.MaxX >= m_MinX && e.MaxY >= m_MinY &&
					 e.MinX <= m_MaxX && e.MinY <= m_MaxY )
				{
					SelectKey(e.Key);
				}

				element = e.Next;
			}

			if (m_Nodes[node].Flags == NodeFlags.Horizontal)
			{
				if (m_MinX < m_Nodes[node].Pivot)
					SelectIfTouches(root, node * 2 - root + 1);
				if (m_MaxX >= m_Nodes[node].Pivot)
					SelectIfTouches(root, node * 2 - root + 2);
			}
			else if (m_Nodes[node].Flags == NodeFlags.Vertical)
			{
				if (m_MinY < m_Nodes[node].Pivot)
					SelectIfTouches(root, node * 2 - root + 1);
				if (m_MaxY >= m_Nodes[node].Pivot)
					SelectIfTouches(root, node * 2 - root + 2);
			}
		}

		/// <summary>
		/// Walks one path per tree: an element in the first child lies wholly below the pivot and
		/// one in the second wholly at or above it, so only the child on the point's side can
		/// contain the point, while straddling elements sit on the path itself. Containment is
		/// inclusive on all four edges.
		/// </summary>
		private void SelectIfCrosses(int root, float x, float y)
		{
			// Эта функция выбирает только один путь - по которому проходит заданный курсор
			int node = root;
			while( true )
			{
				Node currentNode = m_Nodes[ node ];

				int element = currentNode.ListHead;
				while (element != NIL)
				{
					Element e = m_Elements[element];
					if ( x >= e.MinX && y >= e.MinY &&
						 x <= e.MaxX && y <= e.MaxY )
					{
						SelectKey(e.Key);
					}
					element = e.Next;
				}

				if (currentNode.Flags == NodeFlags.Horizontal)
				{
					if (x < currentNode.Pivot)
						node = node * 2 - root + 1;
					else if (x >= currentNode.Pivot)
						node = node * 2 - root + 2;
				}
				else if (currentNode.Flags == NodeFlags.Vertical)
				{
					if (y < currentNode.Pivot)
						node = node * 2 - root + 1;
					else
						node = node * 2 - root + 2;
				}
				else
					break;
			}
		}

		/// <summary>
		/// Empties a tree into one list: each non-empty node list is walked to its tail, which is
		/// pointed at the gathered head, so the whole list is spliced in front. The count and
		/// hash-tree root are zeroed, but node flags stay for BuildDivisionsTree to overwrite, and
		/// the caller must take the count before calling.
		/// </summary>
		private void CollapseTree(ref int head, int tree)
		{
			m_Trees[tree].ElementsCount = 0;
			m_Trees[tree].RootElement = NIL;

			int rootNode = m_Trees[tree].RootNode;
			int endNode = rootNode + m_Trees[tree].NodesCount;
			for (int node = rootNode; node < endNode; node++)
			{
				if (m_Nodes[node].ListHead != NIL)
				{
					int element = m_Nodes[node].ListHead;
					while( true )
					{
						int next = m_Elements[element].Next;
						if (next == NIL)
							break;

						element = next;
					}

					m_Elements[element].Next = head;
					head = m_Nodes[node].ListHead;

					m_Nodes[node].ListHead = NIL;
				}
			}
		}

		/// <summary>
		/// Scans the list once to put its bounding box in m_MinX..m_MaxY and return its length. An
		/// empty list leaves the box at +infinity to -infinity, which gives zero counts in the
		/// pivot search, so an empty child becomes a leaf.
		/// </summary>
		private int PrepareSplit(int head)
		{
			int element = head;

			m_MinX = float.PositiveInfinity;
			m_MinY = float.PositiveInfinity;
			m_MaxX = float.NegativeInfinity;
			m_MaxY = float.NegativeInfinity;

			int count = 0;
			while (element != NIL)
			{
				Element e = m_Elements[element];

				if (e.MinX < m_MinX) m_MinX = e.MinX;
				if (e.MinY < m_MinY) m_MinY = e.MinY;
				if (e.MaxX > m_MaxX) m_MaxX = e.MaxX;
				if (e.MaxY > m_MaxY) m_MaxY = e.MaxY;

				count += 1;
				element = e.Next;
			}

			return count;
		}

		/// <summary>
		/// Partitions the list in one pass into elements wholly left of pivotX (MaxX below it),
		/// wholly right (MinX at or above it) and straddling ones, prepending each to its new list,
		/// so order within each list is reversed. The boundaries match GetHorizontalPivot's counts
		/// and the query descent tests.
		/// </summary>
		private void SplitHorizontal(out int outLeftHead, out int outRightHead, out int outCenterHead, int head, float pivotX)
		{
			int newLeftHead = NIL;
			int newRightHead = NIL;
			int newCenterHead = NIL;

			int element = head;
			while (element != NIL)
			{
				// e is a copy of the struct, so e.Next still holds the old successor after the
				// slot's Next is rewritten.
				Element e = m_Elements[element];
				if (e.MaxX < pivotX)
				{
					m_Elements[element].Next = newLeftHead;
					newLeftHead = element;
				}
				else if (e.MinX >= pivotX)
				{
					m_Elements[element].Next = newRightHead;
					newRightHead = element;
				}
				else
				{
					m_Elements[element].Next = newCenterHead;
					newCenterHead = element;
				}

				element = e.Next;
			}

			outLeftHead = newLeftHead;
			outRightHead = newRightHead;
			outCenterHead = newCenterHead;
		}

		/// <summary>
		/// Same as SplitHorizontal on Y: up takes MaxY below pivotY, down takes MinY at or above
		/// it.
		/// </summary>
		private void SplitVertical(out int outUpHead, out int outDownHead, out int outCenterHead, int head, float pivotY)
		{
			int newUpHead = NIL;
			int newDownHead = NIL;
			int newCenterHead = NIL;

			int element = head;
			while (element != NIL)
			{
				Element e = m_Elements[element];
				if (e.MaxY < pivotY)
				{
					m_Elements[element].Next = newUpHead;
					newUpHead = element;
				}
				else if (e.MinY >= pivotY)
				{
					m_Elements[element].Next = newDownHead;
					newDownHead = element;
				}
				else
				{
					m_Elements[element].Next = newCenterHead;
					newCenterHead = element;
				}

				element = e.Next;
			}

			outUpHead = newUpHead;
			outDownHead = newDownHead;
			outCenterHead = newCenterHead;
		}

		/// <summary>
		/// Bisects the range between minX and maxX for up to 16 rounds, counting elements wholly
		/// left and wholly right of the midpoint; straddling ones count for neither side. The range
		/// moves toward the heavier side until the counts differ by at most one. Example: X extents
		/// 0-1, 2-3, 4-5 and 6-7 give midpoint 3.5 with two on each side, so the first round stops
		/// and returns 3.5.
		/// </summary>
		private float GetHorizontalPivot(out int outLeftCount, out int outRightCount, int head, float minX, float maxX)
		{
			int leftCount = 0;
			int rightCount = 0;

			for (int i = 0; i < PIVOT_MAX_STEPS; i++)
			{
				float newPivotX = (minX + maxX) * 0.5f;

				int element = head;

				leftCount = 0;
				rightCount = 0;
				while (element != NIL)
				{
					Element e = m_Elements[element];
					if (e.MaxX < newPivotX)
						leftCount += 1;
					else if (e.MinX >= newPivotX)
						rightCount += 1;

					element = e.Next;
				}

				// Right side heavier by more than one: raising the lower bound shifts the next
				// midpoint right.
				if (leftCount + 1 < rightCount)
				{
					minX = newPivotX;
					continue;
				}
				if (rightCount + 1 < leftCount)
				{
					maxX = newPivotX;
					continue;
				}

				break;
			}

			outLeftCount = leftCount;
			outRightCount = rightCount;

			// After a break this equals the midpoint just tested.
			return (minX + maxX) * 0.5f;
		}

		/// <summary>
		/// Same bisection as GetHorizontalPivot on Y, where up counts MaxY below the pivot and down
		/// counts MinY at or above it.
		/// </summary>
		private float GetVerticalPivot(out int outUpCount, out int outDownCount, int head, float minY, float maxY)
		{
			int upCount = 0;
			int downCount = 0;

			for (int i = 0; i < PIVOT_MAX_STEPS; i++)
			{
				float newPivotY = (minY + maxY) * 0.5f;

				upCount = 0;
				downCount = 0;
				int element = head;
				while (element != NIL)
				{
					Element e = m_Elements[element];
					if (e.MaxY < newPivotY)
						upCount += 1;
					else if (e.MinY >= newPivotY)
						downCount += 1;

					element = e.Next;
				}

				if (upCount + 1 < downCount)
				{
					minY = newPivotY;
					continue;
				}
				if (downCount + 1 < upCount)
				{
					maxY = newPivotY;
					continue;
				}

				break;
			}

			outUpCount = upCount;
			outDownCount = downCount;

			return (minY + maxY) * 0.5f;
		}

		/// <summary>
		/// Builds the subtree at node from the given list. The node stays a leaf with the whole
		/// list when depth is spent or neither pivot leaves at least 4 elements on its lower side;
		/// otherwise it splits, straddlers stay at the node and the two sides recurse into the
		/// children one level down. Example: from level 3 the recursion reaches local index 14 at
		/// most, within the 16 nodes of tree 1.
		/// </summary>
		private void BuildDivisionsTree(int root, int node, int head, int level)
		{
			int elementsCount = PrepareSplit(head);

			int leftCount, rightCount;
			float pivotX = GetHorizontalPivot(out leftCount, out rightCount, head, m_MinX, m_MaxX);

			int upCount, downCount;
			float pivotY = GetVerticalPivot(out upCount, out downCount, head, m_MinY, m_MaxY);

			// Level reaches 0 at the deepest allowed nodes, which keeps child indices inside the
			// tree's node range.
			if ((leftCount < MIN_DIVIDE_ELEMENTS && upCount < MIN_DIVIDE_ELEMENTS) || (level <= 0))
			{
				// A leaf's pivot is never read, since Flags None stops every descent.
				m_Nodes[node] = new Node( NodeFlags.None, pivotX, head );
				return;
			}

			int newLeftHead, newRightHead, newCenterHead;
			int newUpHead, newDownHead;

			// The axis with more elements wholly on its lower side wins; ties go to X when the
			// list's box is wider than tall, and m_MinX..m_MaxY still hold this list's box because
			// recursion has not run yet.
			if (leftCount > upCount || (leftCount == upCount && (m_MaxX - m_MinX) > (m_MaxY - m_MinY)))
			{
				SplitHorizontal(out newLeftHead, out newRightHead, out newCenterHead, head, pivotX);
				m_Nodes[node] = new Node( NodeFlags.Horizontal, pivotX, newCenterHead );

				BuildDivisionsTree(root, node * 2 - root + 1, newLeftHead, level - 1);
				BuildDivisionsTree(root, node * 2 - root + 2, newRightHead, level - 1);
			}
			else
			{
				SplitVertical(out newUpHead, out newDownHead, out newCenterHead, head, pivotY);
				m_Nodes[node] = new Node( NodeFlags.Vertical, pivotY, newCenterHead );

				BuildDivisionsTree(root, node * 2 - root + 1, newUpHead, level - 1);
				BuildDivisionsTree(root, node * 2 - root + 2, newDownHead, level - 1);
			}
		}

		/// <summary>
		/// Runs only when staging tree 0 holds more than its 32-element capacity. It then gathers
		/// tree 0, middle trees under half full, the last tree if under a quarter full, and each
		/// non-empty tree from index 1 up until a tree's capacity covers the total, and rebuilds
		/// them there. Example: with 33 elements and no other trees, tree 1 holds only 32, so tree
		/// 2 (capacity 64, nodes 17 to 48, depth 4) is built and m_TreesCount becomes 3.
		/// </summary>
		private void Balance()
		{
			if (m_Trees[0].ElementsCount <= m_Trees[0].MaxElementsCount)
				return;

			int elementsCount = m_Trees[0].ElementsCount;

			int head = NIL;
			CollapseTree(ref head, 0);

			// Collapsed trees drop to zero count, so the scan below does not count them again.
			for (int tree = 1; tree < m_TreesCount - 1; tree++)
			{
				if (   m_Trees[tree].ElementsCount != 0 &&
					(m_Trees[tree].ElementsCount * 2) < m_Trees[tree].MaxElementsCount)
				{
					elementsCount += m_Trees[tree].ElementsCount;
					CollapseTree(ref head, tree);
				}
			}

			if (m_TreesCount > 1 &&
				(m_Trees[m_TreesCount - 1].ElementsCount * 4)
					< m_Trees[m_TreesCount - 1].MaxElementsCount)
			{
				elementsCount += m_Trees[m_TreesCount - 1].ElementsCount;
				CollapseTree(ref head, m_TreesCount - 1);
			}

			// Every non-empty tree passed on the way is merged in, so the result lands in the
			// first tree large enough for the running total.
			int targetTree = 1;
			for (; targetTree < TREES_CAPACITY; targetTree++)
			{
				if (m_Trees[targetTree].ElementsCount != 0)
				{
					elementsCount += m_Trees[targetTree].ElementsCount;
					CollapseTree(ref head, targetTree);
				}

				if (elementsCount <= m_Trees[targetTree].MaxElementsCount)
					break;
			}

			int rootNode = m_Trees[targetTree].RootNode;
			int nodesCount = m_Trees[targetTree].NodesCount;
			int level = m_Trees[targetTree].Level;

			// New node slots get NIL lists; a tree's range is allocated in full because children
			// are indexed within it.
			if (m_Nodes.Length < rootNode + nodesCount)
			{
				Node[] newNodes = m_Nodes;
				m_Nodes = new Node[ rootNode + nodesCount ];
				Array.Copy(newNodes, m_Nodes, newNodes.Length);

				for (int n = newNodes.Length; n < m_Nodes.Length; n++)
					m_Nodes[n].ListHead = NIL;
			}

			BuildDivisionsTree(rootNode, rootNode, head, level);
			m_Trees[targetTree].ElementsCount = elementsCount;

			// Rebuilding the hash tree records each element's new partition node in
			// Subelement.Node.
			if (m_Subelements != null)
			{
				m_Trees[targetTree].RootElement = BuildSubelementsTree( BuildSubelementsList(targetTree) );
			}

			// m_TreesCount becomes one past the highest non-empty tree, so queries also pass over
			// empty trees below it.
			m_TreesCount = 1;
			for (int t = 1; t < TREES_CAPACITY; t++)
			{
				if (m_Trees[t].ElementsCount != 0)
					m_TreesCount = t + 1;
			}
		}

		/// <summary>
		/// Chains every element of a tree through Subelement.Left, used here as a temporary list
		/// link, and records the partition node holding each one, which Remove and Update need to
		/// unlink it.
		/// </summary>
		private int BuildSubelementsList(int tree)
		{
			int list = NIL;

			int rootNode = m_Trees[tree].RootNode;
			int endNode = rootNode + m_Trees[tree].NodesCount;
			for (int node = rootNode; node < endNode; node++)
			{
				int head = m_Nodes[node].ListHead;
				while (head != NIL)
				{
					m_Subelements[head].Left = list;
					list = head;

					m_Subelements[head].Node = node;

					head = m_Elements[head].Next;
				}
			}

			return list;
		}

		/// <summary>
		/// Builds a hash-ordered binary search tree from a Left-linked list: the first element
		/// becomes the root, the rest are split into smaller hashes on the left and equal or larger
		/// on the right, and each side is built recursively. Equal hashes go right, the same rule
		/// AddSubelementKey and FindSubelementKey use.
		/// </summary>
		private int BuildSubelementsTree(int head)
		{
			if (head == NIL)
				return NIL;

			int root = m_Subelements[head].KeyHashCode;
			int leftHead = NIL;
			int rightHead = NIL;
			for (int i = m_Subelements[head].Left; i != NIL; )
			{
				int next = m_Subelements[i].Left;

				if (m_Subelements[i].KeyHashCode < root)
				{
					m_Subelements[i].Left = leftHead;
					leftHead = i;
				}
				else
				{
					m_Subelements[i].Left = rightHead;
					rightHead = i;
				}

				i = next;
			}

			// Left is overwritten only after the loop has read the rest of the list through it.
			m_Subelements[head].Left = BuildSubelementsTree(leftHead);
			m_Subelements[head].Right = BuildSubelementsTree(rightHead);

			return head;
		}

		/// <summary>
		/// Allocates the hash index at the element array's current length, which Add then keeps
		/// equal, stores hash codes for live slots and builds a hash tree for each non-empty tree
		/// in use.
		/// </summary>
		private void BuildSubelements()
		{
			m_Subelements = new Subelement[ m_Elements.Length ];

			for (int element = 0; element < m_ElementsCount; element++)
			{
				object key = m_Elements[element].Key;
				if (key != null)
					m_Subelements[element].KeyHashCode = key.GetHashCode();
			}

			for (int tree = 0; tree < m_TreesCount; tree++)
			{
				if (m_Trees[tree].ElementsCount > 0)
					m_Trees[tree].RootElement = BuildSubelementsTree( BuildSubelementsList(tree) );
			}
		}

		/// <summary>
		/// Inserts an element as a new leaf of the tree's hash tree; Node is set to the tree's root
		/// node, which for tree 0 is its only node.
		/// </summary>
		private void AddSubelementKey(int tree, int element)
		{
			m_Subelements[element].Left = NIL;
			m_Subelements[element].Right = NIL;
			m_Subelements[element].Node = m_Trees[tree].RootNode;
			m_Subelements[element].KeyHashCode = m_Elements[element].Key.GetHashCode();

			int node = m_Trees[tree].RootElement;
			if (node == NIL)
			{
				m_Trees[tree].RootElement = element;
				return;
			}
			for( int hash = m_Subelements[element].KeyHashCode; ; )
			{
				if ( hash < m_Subelements[node].KeyHashCode )
				{
					if (m_Subelements[node].Left != NIL)
					{
						node = m_Subelements[node].Left;
						continue;
					}

					m_Subelements[node].Left = element;
					return;
				}

				// Hashes equal to or above the node's go right, so equal hashes line up to the
				// right.
				if (m_Subelements[node].Right == NIL)
				{
					break;
				}

				node = m_Subelements[node].Right;
			}

			m_Subelements[node].Right = element;
		}

		/// <summary>
		/// Searches the hash tree; an equal hash with a different key continues right, where
		/// further equal hashes live, and the search stops when Equals matches. It returns the
		/// match and its parent, NIL when the match is the root, for RemoveSubelement.
		/// </summary>
		private bool FindSubelementKey(out int parent, out int element, int tree, object key)
		{
			int previousNode = NIL;
			int node = m_Trees[tree].RootElement;
			int keyHashCode = key.GetHashCode();
			while (node != NIL)
			{
				int hash = m_Subelements[node].KeyHashCode;

				if (keyHashCode < hash)
				{
					previousNode = node;
					node = m_Subelements[node].Left;
				}
				else if (keyHashCode > hash)
				{
					previousNode = node;
					node = m_Subelements[node].Right;
				}
				else
				{
					if (key.Equals( m_Elements[node].Key ))
						break;
					previousNode = node;
					node = m_Subelements[node].Right;
				}
			}

			if (node == NIL)
			{
				parent = -1;
				element = -1;
				return false;
			}

			parent = previousNode;
			element = node;
			return true;
		}

		/// <summary>
		/// Standard binary-tree deletion. A node with two children is replaced by the leftmost
		/// node of its right subtree, which keeps the ordering by hash.
		/// </summary>
		private void RemoveSubelement(int tree, int parent, int element)
		{
			int node = element;
			int previousNode = parent;

			int newNode;

			if (m_Subelements[node].Left == NIL)
			{
				newNode = m_Subelements[node].Right;
			}
			else if (m_Subelements[node].Right == NIL)
			{
				newNode = m_Subelements[node].Left;
			}
			else
			{
				newNode = m_Subelements[node].Right;
				int leftNode = m_Subelements[newNode].Left;

				// The successor is the right child itself: node.Right takes over the successor's
				// right subtree before the copy below, so the successor keeps it.
				if (leftNode == NIL)
				{
					m_Subelements[node].Right = m_Subelements[newNode].Right;
				}
				else
				{
					int previousLeftNode = newNode;
					newNode = leftNode;

					while( true )
					{
						leftNode = m_Subelements[newNode].Left;
						if (leftNode == NIL)
							break;

						previousLeftNode = newNode;
						newNode = leftNode;
					}

					// The leftmost node leaves its place, and its parent adopts the leftmost's
					// right subtree.
					m_Subelements[previousLeftNode].Left = m_Subelements[newNode].Right;
				}

				m_Subelements[newNode].Left = m_Subelements[node].Left;
				m_Subelements[newNode].Right = m_Subelements[node].Right;
			}

			// The replacement, possibly NIL, is hung where the removed node was: at the tree root
			// or on the parent's matching side.
			if (previousNode == NIL)
			{
				m_Trees[tree].RootElement = newNode;
			}
			else
			{
				if (m_Subelements[previousNode].Left == node)
				{
					m_Subelements[previousNode].Left = newNode;
				}
				else
				{
					m_Subelements[previousNode].Right = newNode;
				}
			}
		}

		/// <summary>
		/// Возвращает текущее количество объекотов в коллекции (ICollection).
		/// Для получения индексируемых объектов используйте метод Select().
		/// </summary>
		public int Count
		{
			get
			{
				return m_Count;
			}
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Копирует все объекты ICollection в консолидированный массив.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			// Упаковываем полезные данные
			int arrayIndex = index;
			// Live keys go out in slot order, which after freed slots are reused need not be
			// insertion order; the array needs room for Count keys from index.
			for (int i = 0; i < m_ElementsCount; i++)
			{
				object key = m_Elements[i].Key;
				if (key != null)
					array.SetValue(key, arrayIndex++);
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return this;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// The enumerator keeps this array reference and count, so an Add that reallocates
			// afterward is not seen by it.
			return new KeysEnumerator(m_Elements, m_ElementsCount);
		}

		/// <summary>
		/// Предоставляет метод итератора для перебора обрабатываемой коллекции (ICollection).
		/// Для взаимодействия с объектами используются методы Reset() и Current().
		/// </summary>
		private class KeysEnumerator : IEnumerator
		{
			private Element[] m_Elements;
			private int m_ElementsCount;
			private int m_CurrentIndex;
			private object m_CurrentKey;

			/// <summary>
			/// Создает экземпляр метода итератора для задания массива элементов и ограничения на кол-во элементов.
			/// </summary>
			/// <param name="elements">Массив элементов - подлежащих перебору</param>
			/// <param name="elementsCount">Общее количество элементов в задаваемом массиве - ограничения на кол-во элементов</param>
			public KeysEnumerator(Element[] elements, int elementsCount)
			{
				m_Elements = elements;
				m_ElementsCount = elementsCount;
				// -1 puts the position before the first slot; MoveNext advances first.
				m_CurrentIndex = -1;
				m_CurrentKey = null;
			}

			/// <summary>
			/// Устанавливает итератор в исходную позицию
			/// - перед первым элементом перебираемой коллекции.
			/// </summary>
			public void Reset()
			{
				m_CurrentIndex = -1;
				m_CurrentKey = null;
			}

			/// <summary>
			/// Извлекает текущий элемент выборки. Для перевода в начало выборки
			/// перед перебором элементов вызывайте метод Reset().
			/// </summary>
			public object Current
			{
				get
				{
					// Before the first MoveNext or after Reset this returns null rather than
					// throwing.
					return m_CurrentKey;
				}
			}


			/// <summary>
			///  Перемещает итератор в следующую позицию. 
			/// </summary>
			public bool MoveNext()
			{
				// Идем по оставшимся элементам
				for (m_CurrentIndex++; m_CurrentIndex < m_ElementsCount; m_CurrentIndex++)
				{
					// Freed slots have null keys and are skipped.
					m_CurrentKey = m_Elements[m_CurrentIndex].Key;
					if (m_CurrentKey != null)
						return true;						
				}

				return false;
			}
		}

		private struct Element
		{
			public object Key;
			public float MinX;
			public float MinY;
			public float MaxX;
			public float MaxY;
			/// <summary>
			/// Next links the element into one list: a node's list while live, the free list after
			/// removal.
			/// </summary>
			public int Next;
					
			public Element( object key, float minX, float minY, float maxX, float maxY )
			{
				Key  = key;
				MinX = minX;
				MinY = minY;
				MaxX = maxX;
				MaxY = maxY;
                Next = NIL;
			}
		}

		private struct Node
		{
			public NodeFlags Flags;
			public float Pivot;
			/// <summary>
			/// Heads the elements stored at this node: all of them for a leaf, only those
			/// straddling Pivot for a split node.
			/// </summary>
			public int    ListHead;
            
            public Node(NodeFlags flags, float pivot, int listHead)
			{
				Flags = flags;
				Pivot = pivot;
				ListHead = listHead;
			}

		}

		private struct Tree
		{
			public int RootNode;
			/// <summary>
			/// Root of this tree's hash tree over Subelements, NIL until built or when empty.
			/// </summary>
			public int RootElement;
			public int NodesCount;
			public int ElementsCount;
			public int MaxElementsCount;
			/// <summary>
			/// Depth passed to BuildDivisionsTree: 0 for tree 0, 3 to 23 for the others.
			/// </summary>
			public int Level;

			public Tree(int rootNode, int nodesCount, int maxElementsCount, int level)
			{
				RootNode = rootNode;
				NodesCount = nodesCount;
				ElementsCount = 0;
				MaxElementsCount = maxElementsCount;
				Level = level;
				RootElement = NIL;
			}
		}

		private struct Subelement
		{
			public int KeyHashCode;
			/// <summary>
			/// Left and Right are hash-tree links, with Left also serving as the list link during
			/// BuildSubelementsList; Node is the partition node whose list holds the element.
			/// </summary>
			public int Left;
			public int Right;
			public int Node;
		}
	}
}
