using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

namespace Cylevo.InterMap.Implementation
{
	/// <summary>
	/// Avl-дерево.
	/// Узлы хранятся в массиве, ссылки между узлами задаются индексами.
	/// </summary>
	/// <typeparam name="TKey"></typeparam>
	/// <typeparam name="TValue"></typeparam>
	public class AvlTree<TKey, TValue> : IEnumerable<TValue>, IEnumerable
	{
		#region -- Public members -----------------------------------------------

		/// <summary>
		/// Counts every value, including the ones chained under equal keys.
		/// </summary>
		public int Count { get; private set; }

		/// <summary>
		/// Возвращает значение, разрешено ли много элементов с одним ключом.
		/// </summary>
		/// <remarks>
		/// Для AvlMultiTree.
		/// </remarks>
		protected virtual bool IsMulti
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region -- Inernal data struturesm --------------------

		/// <summary>
		/// Структура элемента Avl-дерева.
		/// </summary>
		[DebuggerDisplay("Key = {Key}, Value = {Value}, P={Parent} L={Left} R={Right} B={Balance}")]
		struct AvlNode
		{
			public TKey Key;
			public TValue Value;
			public int Parent;
			public int Left;
			public int Right;
			public int Balance;
			public int Next;
		}
		#endregion

		#region -- Constructor --------------------------------------------------

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="comparer">Компаратор ключей.</param>
		public AvlTree(IComparer<TKey> comparer)
		{
			_Comparer = comparer;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public AvlTree()
			: this(Comparer<TKey>.Default)
		{
		}

		#endregion

		#region -- Public methods -----------------------------------------------

		/// <summary>
		/// Добавляет ключ и значени в дерево. Если такой ключ уже есть, то будет создан список.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <param name="value">Значение.</param>
		public virtual void Insert(TKey key, TValue value)
		{
			// Index 0 is reserved as the null link; real nodes start at 1.
			if (_Root == 0)
			{
				_Root = _AddNode(new AvlNode { Key = key, Value = value });
				++Count;
				return;
			}
			int pNode = _Root;
			for (; ; )
			{
				var node = _Nodes[pNode];
				var compareResult = _Comparer.Compare(key, node.Key);
				if (compareResult < 0) // <
				{
					if (node.Left == 0)
					{
						node.Left = _AddNode(new AvlNode { Key = key, Value = value, Parent = pNode });
						_Nodes[pNode] = node;
						// Balance is the left height minus the right height; inserting on the left
						// adds +1 to the parent.
						_InsertBalance(pNode, +1);
						++Count;
						break;
					}
					else
					{
						pNode = node.Left;
					}
				}
				else if (compareResult > 0) // >
				{
					if (node.Right == 0)
					{
						node.Right = _AddNode(new AvlNode { Key = key, Value = value, Parent = pNode });
						_Nodes[pNode] = node;
						_InsertBalance(pNode, -1);
						++Count;
						break;
					}
					else
					{
						pNode = node.Right;
					}
				}
				else // ==
				{
					if (IsMulti)
					{
						// A duplicate key in a multi-tree is chained through Next off the tree
						// node and does not change the tree shape or balances.
						var next = _AddNode(new AvlNode { Key = key, Value = value, Next = node.Next });
						_Nodes[pNode].Next = next;
						++Count;
						break;
					}
					else
					{
						// In a plain tree an equal key replaces the value without changing Count.
						_Nodes[pNode].Value = value;
						break;
					}
				}
			} // for (;;)
		}

		/// <summary>
		/// Удаляет первое вхождение ключа из дерева.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>True - удалено.</returns>
		public bool Delete(TKey key)
		{
			// Find the node in the binary tree to be deleted.
			int nNode1 = _Find(key);
			if (nNode1 == 0)
			{
				return false;
			}
			_Delete(nNode1);
			return true;
		}

		/// <summary>
		/// Ищет значение ключа.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если ключ не найден. Значение - если ключ найден.</returns>
		public TValue Find(TKey key)
		{
			var node = _Find(key);
			return node == 0 ? default(TValue) : _Nodes[node].Value;
		}

		/// <summary>
		/// Ищет значение ключа.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <param name="value">Значение. Default(TValue) - если ключ не найден.</param>
		/// <returns>True - ключ найден, иначе - false.</returns>
		public bool Find(TKey key, out TValue value)
		{
			var node = _Find(key);
			if (node == 0)
			{
				value = default(TValue);
				return false;
			}

			value = _Nodes[node].Value;
			return true;
		}

		/// <summary>
		/// Ищет значение ключа, равного запрошенному или ближайшего меньшего.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если значения нет. Значение - если ключ найден.</returns>
		public TValue FindLessOrEqual(TKey key)
		{
			var node = _FindLessOrEqual(key);
			return node == 0 ? default(TValue) : _Nodes[node].Value;
		}

		/// <summary>
		/// Ищет значение ключа, равного запрошенному или ближайшего меньшего.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <param name="value">Значение. Default(TValue) - если ключ не найден.</param>
		/// <returns>True - ключ найден, иначе - false.</returns>
		public bool FindLessOrEqual(TKey key, out TValue value)
		{
			var node = _FindLessOrEqual(key);
			if (node == 0)
			{
				value = default(TValue);
				return false;
			}

			value = _Nodes[node].Value;
			return true;
		}

		/// <summary>
		/// Ищет значение ключа, равного или превышающего запрошенный.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если значения нет. Значение - если ключ найден.</returns>
		public TValue FindGreaterOrEqual(TKey key)
		{
			var node = _FindGreaterOrEqual(key);
			return node == 0 ? default(TValue) : _Nodes[node].Value;
		}

		/// <summary>
		/// Ищет значение ключа, равного или превышающего запрошенный.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <param name="value">Значение. Default(TValue) - если ключ не найден.</param>
		/// <returns>True - ключ найден, иначе - false.</returns>
		public bool FindGreaterOrEqual(TKey key, out TValue value)
		{
			var node = _FindGreaterOrEqual(key);
			if (node == 0)
			{
				value = default(TValue);
				return false;
			}
			value = _Nodes[node].Value;
			return true;
		}

		/// <summary>
		/// Ищет и удаляет значение ключа, равного запрошенному или ближайшего меньшего.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если значения нет. Значение - если ключ найден.</returns>
		public TValue TryPopLessOrEqual(TKey key)
		{
			var node = _FindLessOrEqual(key);
			if (node == 0)
			{
				return default(TValue);
			}

			var value = _Nodes[node].Value;
			_Delete(node);
			return value;
		}

		/// <summary>
		/// Ищет и удаляет значение ключа, равного или превышающего запрошенный.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если значения нет. Значение - если ключ найден.</returns>
		public TValue TryPopGreaterOrEqual(TKey key)
		{
			var node = _FindGreaterOrEqual(key);
			if (node == 0)
			{
				return default(TValue);
			}
			var value = _Nodes[node].Value;
			_Delete(node);
			return value;
		}

		/// <summary>
		/// Ищет и удаляет значение ключа.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Default(TValue) - если значения нет. Значение - если ключ найден.</returns>
		public TValue TryPop(TKey key)
		{
			var node = _Find(key);
			if (node == 0)
			{
				return default(TValue);
			}

			var value = _Nodes[node].Value;
			_Delete(node);
			return value;
		}
		#endregion

		#region -- Private data structures and moethods -------------------------

		/// <summary>
		/// Компаратор.
		/// </summary>
		IComparer<TKey> _Comparer;

		/// <summary>
		/// Элементы дерева.
		/// </summary>
		AvlNode[] _Nodes = new AvlNode[INITIAL_CAPACITY];

		/// <summary>
		/// Начальная длина массива элементов.
		/// </summary>
		const int INITIAL_CAPACITY = 16;

		/// <summary>
		/// Индекс корня в массиве элементов.
		/// </summary>
		int _Root;

		/// <summary>
		/// Индекс последнего элемента в массиве элементов.
		/// </summary>
		int _Last;

		/// <summary>
		/// Индекс первого удаленного элемента в массиве элементов.
		/// </summary>
		int _RemovedTail;

		/// <summary>
		/// Добавляет узел в массив нод.
		/// </summary>
		/// <param name="node">Добавляемый узел.</param>
		/// <returns>Индекс добавленного элемента.</returns>
		int _AddNode(AvlNode node)
		{
			// Freed slots form a singly linked list through Next and are reused before the array
			// grows.
			if (_RemovedTail != 0)
			{
				var lastRemoved = _RemovedTail;
				_RemovedTail = _Nodes[_RemovedTail].Next;
				_Nodes[lastRemoved] = node;
				return lastRemoved;
			}
			_Last++;
			if (_Last >= _Nodes.Length)
			{
				// Capacity doubles, e.g. 16, 32, 64.
				Array.Resize(ref _Nodes, _Nodes.Length * 2);
			}
			_Nodes[_Last] = node;
			return _Last;
		}

		/// <summary>
		/// Удаляет узел из массива нод и помещает его в список свободных.
		/// </summary>
		/// <param name="position">Индекс удаляемого узла.</param>
		void _RemoveNode(int position)
		{
			// The slot is cleared so the stale key and value do not stay referenced.
			var next = new AvlNode { Next = _RemovedTail };
			_Nodes[position] = next;
			_RemovedTail = position;
		}

		#endregion

		#region -- Private search methods ---------------------------------------

		/// <summary>
		/// Ищет ключ в дереве.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>Индекс найденного элемента. 0 - ничего не найдено.</returns>
		int _Find(TKey key)
		{
			int pNode = _Root;
			while (pNode != 0)
			{
				AvlNode node = _Nodes[pNode];
				if (_Comparer.Compare(key, node.Key) < 0)
				{
					pNode = node.Left;
				}
				else if (_Comparer.Compare(key, node.Key) > 0)
				{
					pNode = node.Right;
				}
				else
				{
					return pNode;
				}
			}
			return 0;
		}

		/// <summary>
		/// Ищет ключ в дереве.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>
		/// Индекс найденного элемента, равного ключу, или меньшего, ближайшего к ключу.
		/// 0 - ничего не найдено.
		/// </returns>
		int _FindLessOrEqual(TKey key)
		{
			if (_Root == 0)
			{
				return 0;
			}
			int pNode = _Root;
			while (pNode != 0)
			{
				AvlNode node = _Nodes[pNode];
				if (_Comparer.Compare(key, node.Key) < 0)
				{
					if (node.Left == 0)
					{
						break;
					}
					pNode = node.Left;
				}
				else if (_Comparer.Compare(key, node.Key) > 0)
				{
					if (node.Right == 0)
					{
						break;
					}
					pNode = node.Right;
				}
				else
				{
					return pNode;
				}
			}
			// The descent ended at a leaf-side node; if its key is greater, the answer is its
			// in-order predecessor.
			if (_Comparer.Compare(key, _Nodes[pNode].Key) >= 0)
			{
				return pNode;
			}
			return _GetPrev(pNode);
		}

		/// <summary>
		/// Ищет ключ в дереве.
		/// </summary>
		/// <param name="key">Ключ.</param>
		/// <returns>
		/// Индекс найденного элемента, равного ключу, или большего, ближайшего к ключу.
		/// 0 - ничего не найдено.
		/// </returns>
		int _FindGreaterOrEqual(TKey key)
		{
			if (_Root == 0)
			{
				return 0;
			}
			int pNode = _Root;
			while (pNode != 0)
			{
				AvlNode node = _Nodes[pNode];
				if (_Comparer.Compare(key, node.Key) < 0)
				{
					if (node.Left == 0)
					{
						break;
					}
					pNode = node.Left;
				}
				else if (_Comparer.Compare(key, node.Key) > 0)
				{
					if (node.Right == 0)
					{
						break;
					}
					pNode = node.Right;
				}
				else
				{
					return pNode;
				}
			}
			// If the last node's key is smaller, the answer is its in-order successor.
			if (_Comparer.Compare(key, _Nodes[pNode].Key) <= 0)
			{
				return pNode;
			}
			return _GetNext(pNode);
		}

		#endregion

		#region -- Iterator -----------------------------------------------------

		/// <summary>
		/// Perform an iteration in order.
		/// </summary>
		/// <returns>The iterator.</returns>
		public IEnumerator<TValue> GetEnumerator()
		{
			// Find the lowest Node.
			int i = _Root;
			if (i == 0)
			{
				yield break;
			}

			// Walks back to the smallest key; this costs O(log n) per step rather than going
			// straight to the leftmost node.
			for (; ; )
			{
				var prev = _GetPrev(i);
				if (prev == 0)
				{
					break;
				}
				i = prev;
			}
			do
			{
				var item = i;
				// Values with the same key come out in chain order after the tree node's own
				// value.
				while (item != 0)
				{
					var node = _Nodes[item];
					yield return node.Value;
					item = node.Next;
				}
				i = _GetNext(i);
			}
			while (i != 0);
		}

		/// <summary>
		/// Возвращает номер ноды предыдущего нод.
		/// </summary>
		/// <param name="i">Исходный нод.</param>
		/// <returns>Нод предыдущего по порядку нода.</returns>
		int _GetPrev(int i)
		{
			// If node has a left child, return the rightmost child of this.
			int pNodeTemp = _Nodes[i].Left;
			if (pNodeTemp != 0)
			{
				int p;
				var lastRight = pNodeTemp;
				while ((p = _Nodes[lastRight].Right) != 0)
				{
					lastRight = p;
				}
				return lastRight;
			}

			// Otherwise, return the nearest ancestor from whose right subtree we came.
			// Or return 0 if none exists.
			int pNode = i;
			int pNodeOld = 0;
			while (pNode != 0)
			{
				var node = _Nodes[pNode];
				// Climbs until it arrives from a right child; that ancestor is the predecessor.
				if (node.Right == pNodeOld && pNodeOld != 0)
				{
					return pNode;
				}
				pNodeOld = pNode;
				pNode = node.Parent;
			}
			return 0;
		}

		/// <summary>
		/// Возвращает номер ноды последующего нода.
		/// </summary>
		/// <param name="i">Исходный нод.</param>
		/// <returns>Нод следующего по порядку нода.</returns>
		int _GetNext(int i)
		{
			// If node has a right child, return the leftmost child of this.
			int pNodeTemp = _Nodes[i].Right;
			if (pNodeTemp != 0)
			{
				int p;
				var lastLeft = pNodeTemp;
				while ((p = _Nodes[lastLeft].Left) != 0)
				{
					lastLeft = p;
				}
				return lastLeft;
			}

			// Otherwise, return the nearest ancestor from whose left subtree we came.
			// Or return 0 if none exists.
			int pNode = i;
			int pNodeOld = 0;
			while (pNode != 0)
			{
				var node = _Nodes[pNode];
				// Climbs until it arrives from a left child; that ancestor is the successor.
				if (node.Left == pNodeOld && pNodeOld != 0)
				{
					return pNode;
				}
				pNodeOld = pNode;
				pNode = node.Parent;
			}
			return 0;
		}

		#endregion

		#region -- Delete -------------------------------------------------------

		void _Delete(int i)
		{
			var node = _Nodes[i];
			// Handle trivial (terminal or semi-terminal node).
			int pLeft = node.Left;
			int pRight = node.Right;

			// У нода есть элементы с тем же ключом. Переносим в нод следующий из них.
			if (node.Next != 0)
			{
				var next = node.Next;
				_Nodes[i].Value = _Nodes[next].Value;
				_Nodes[i].Next = _Nodes[next].Next;
				_RemoveNode(next);
			}
			else if (pLeft == 0)
			{
				if (pRight == 0)
				// Node's a leaf.
				{
					// No child nodes - Delete node and flag parent's correct child link as 0.
					if (i == _Root)
					{
						_Root = 0;
					}
					else
					{
						int pParent = node.Parent;
						if (_Nodes[pParent].Left == i)
						{
							_Nodes[pParent].Left = 0;
							_DeleteBalance(pParent, -1);
						}
						else
						{
							_Nodes[pParent].Right = 0;
							_DeleteBalance(pParent, +1);
						}
					}
					_RemoveNode(i);
				}
				else
				// Node has a child on the right.
				{
					// Only child on right - populate node values with child's values and delete child.
					_Replace(i, pRight);
					// Balance 0 adjusts nothing at i itself but walks the height loss up from i.
					_DeleteBalance(i, 0);
					_RemoveNode(pRight);
				}
			}
			else if (pRight == 0)
			// Node has a child, but only on the left.
			{
				// Only child on left - populate node values with left child's values
				// and delete left child.
				_Replace(i, pLeft);
				_DeleteBalance(i, 0);
				_RemoveNode(pLeft);
			}
			else
			// Node has children on both left and right.
			{
				// Non-terminal node. Find immediate successor and put it in place of the node.
				int pStep = pRight;
				// The right child is the successor; it takes the deleted node's place and its own
				// right subtree shrinks, hence +1 from the right side.
				if (_Nodes[pStep].Left == 0)
				{
					// Случай, когда у правого потомка нет левого потомка: он и есть преемник.
					int pMyParent = node.Parent;
					AvlNode pNew = _Nodes[pStep];
					pNew.Parent = pMyParent;
					pNew.Left = pLeft;
					// The successor inherits the deleted node's balance before the height change
					// is applied.
					pNew.Balance = node.Balance;
					_Nodes[pStep] = pNew;
					_Nodes[pLeft].Parent = pStep;
					if (i == _Root)
					{
						_Root = pStep;
					}
					else if (_Nodes[pMyParent].Left == i)
					{
						_Nodes[pMyParent].Left = pStep;
					}
					else
					{
						_Nodes[pMyParent].Right = pStep;
					}
					_DeleteBalance(pStep, +1);
				}
				else
				{
					// Случай, когда преемник - крайний левый нод правого поддерева.
					int pTemp;
					while (_Nodes[pStep].Left != 0)
					{
						pStep = _Nodes[pStep].Left;
					}
					int pMyParent = node.Parent;
					int pSuccParent = _Nodes[pStep].Parent;
					int pSuccRight = _Nodes[pStep].Right;
					// The successor is unlinked from its parent, which lost height on the left, so
					// rebalancing starts there with −1.
					if (_Nodes[pSuccParent].Left == pStep)
					{
						_Nodes[pSuccParent].Left = pSuccRight;
					}
					else
					{
						_Nodes[pSuccParent].Right = pSuccRight;
					}
					if ((pTemp = pSuccRight) != 0)
					{
						_Nodes[pTemp].Parent = pSuccParent;
					}
					AvlNode pNew = _Nodes[pStep];
					pNew.Parent = pMyParent;
					pNew.Left = pLeft;
					pNew.Balance = node.Balance;
					pNew.Right = pRight;
					_Nodes[pStep] = pNew;
					_Nodes[pRight].Parent = pStep;
					_Nodes[pLeft].Parent = pStep;
					if (i == _Root)
					{
						_Root = pStep;
					}
					else if (_Nodes[pMyParent].Left == i)
					{
						_Nodes[pMyParent].Left = pStep;
					}
					else
					{
						_Nodes[pMyParent].Right = pStep;
					}
					_DeleteBalance(pSuccParent, -1);
				}
				// The deleted node's slot is freed only after all links point to the successor.
				_RemoveNode(i);
			}
			--Count;
		}

		#endregion

		#region -- Insert -------------------------------------------------------

		void _InsertBalance(int i, int balance)
		{
			var pNode = i;
			while (pNode != 0)
			{
				var node = _Nodes[pNode];
				node.Balance += balance;
				balance = node.Balance;
				_Nodes[pNode] = node;
				// A zero balance means the subtree height did not grow, so the ancestors do not
				// change.
				if (balance == 0)
				{
					break;
				}
				if (balance == +2) // Left heavy
				{
					// Left child leaning the same way needs one rotation; leaning the other way
					// needs a double one.
					if (_Nodes[node.Left].Balance == +1)
					{
						_RotateRight(pNode);  // case 1
					}
					else
					{
						_RotateLeftRight(pNode);  // case 1.1
					}
					// After a rotation on insert the subtree regains its former height, so
					// climbing stops.
					break;
				}
				if (balance == -2) // Right heavy
				{
					if (_Nodes[node.Right].Balance == -1)
					{
						_RotateLeft(pNode);  // case 2
					}
					else
					{
						_RotateRightLeft(pNode);  // case 2.1
					}
					break;
				}
				if (node.Parent != 0)
				{
					// The next ancestor is adjusted by the side this subtree hangs on.
					balance = _Nodes[node.Parent].Left == pNode ? +1 : -1;
				}
				pNode = node.Parent;
			}
		}

		/// <summary>
		/// Single left rotation.
		/// </summary>
		/// <param name="i">The root of the subtree to be rotated.</param>
		/// <returns>The new root of the subtree after rotation.</returns>
		int _RotateLeft(int i)
		{
			AvlNode node = _Nodes[i];

			//        x                                 z
			//       / \        ---\                  / \
			//      A   z       ---/                  x   D
			//         / \                            / \
			//        y   D                          A   y
			// y is taken out of z and becomes the right child of x,
			// then x is added as the left child of z.
			// The A and D subtrees remain left and right subtrees of x and z respectively.

			// set return value = this.right
			int pNodeRight = node.Right;
			int pNodeRightLeft = _Nodes[pNodeRight].Left;
			int pParent = node.Parent;

			_Nodes[pNodeRight].Parent = pParent;
			_Nodes[pNodeRight].Left = i;

			node.Right = pNodeRightLeft;
			node.Parent = pNodeRight;

			if (pNodeRightLeft != 0)
			{
				_Nodes[pNodeRightLeft].Parent = i;
			}

			if (i == _Root)
			{
				_Root = pNodeRight;
			}
			// Update parent (grandparent of inserted node) link.
			else if (_Nodes[pParent].Right == i)
			{
				_Nodes[pParent].Right = pNodeRight;
			}
			else
			{
				_Nodes[pParent].Left = pNodeRight;
			}

			// Update balance factors now.
			++_Nodes[pNodeRight].Balance;
			node.Balance = -(_Nodes[pNodeRight].Balance); // -((right factor).balance + 1)

			_Nodes[i] = node;
			return pNodeRight;
		}

		/// <summary>
		/// Single right rotation.
		/// </summary>
		/// <param name="i">The root of the subtree to be rotated.</param>
		/// <returns>The new root of the subtree.</returns>
		int _RotateRight(int i)
		{
			// same as RotateLeft, where left <--> right
			AvlNode node = _Nodes[i];

			int pNodeLeft = node.Left;
			int pNodeLeftRight = _Nodes[pNodeLeft].Right;
			int pParent = node.Parent;

			_Nodes[pNodeLeft].Parent = pParent;
			_Nodes[pNodeLeft].Right = i;

			node.Left = pNodeLeftRight;
			node.Parent = pNodeLeft;

			if (pNodeLeftRight != 0)
			{
				_Nodes[pNodeLeftRight].Parent = i;
			}
			if (i == _Root)
			{
				_Root = pNodeLeft;
			}
			// Update parent (grandparent of inserted node) link.
			else if (_Nodes[pParent].Left == i)
			{
				_Nodes[pParent].Left = pNodeLeft;
			}
			else
			{
				_Nodes[pParent].Right = pNodeLeft;
			}

			// Update balance factors now.
			--_Nodes[pNodeLeft].Balance;
			node.Balance = -(_Nodes[pNodeLeft].Balance); // -((left factor).balance - 1)

			_Nodes[i] = node;
			return pNodeLeft;
		}

		/// <summary>
		/// Left-right rotation, a combination of RotateLeft followed by RotateRight.
		/// </summary>
		/// <param name="i">The root of the rotation.</param>
		/// <returns>The new root after rotation.</returns>
		int _RotateLeftRight(int i)
		{
			AvlNode node = _Nodes[i];

			int pNodeLeft = node.Left;
			int pNodeLeftRight = _Nodes[pNodeLeft].Right;
			int pParent = node.Parent;
			int pNodeOrphan = _Nodes[pNodeLeftRight].Right;
			int pNodeOrphanLeftRight = _Nodes[pNodeLeftRight].Left;

			_Nodes[pNodeLeftRight].Parent = pParent;
			node.Left = pNodeOrphan;

			_Nodes[pNodeLeft].Right = pNodeOrphanLeftRight;
			_Nodes[pNodeLeftRight].Left = pNodeLeft;
			_Nodes[pNodeLeftRight].Right = i;

			_Nodes[pNodeLeft].Parent = pNodeLeftRight;
			node.Parent = pNodeLeftRight;

			if (pNodeOrphan != 0)
			{
				_Nodes[pNodeOrphan].Parent = i;
			}
			if (pNodeOrphanLeftRight != 0)
			{
				_Nodes[pNodeOrphanLeftRight].Parent = pNodeLeft;
			}

			// Update parent (grandparent of inserted node) link.
			if (i == _Root)
			{
				_Root = pNodeLeftRight;
			}
			else
			{
				if (_Nodes[pParent].Left == i)
				{
					_Nodes[pParent].Left = pNodeLeftRight;
				}
				else
				{
					_Nodes[pParent].Right = pNodeLeftRight;
				}
			}

			// Update balance factors according to the balance of the new subtree root.
			if (_Nodes[pNodeLeftRight].Balance == -1)
			{
				node.Balance = 0;
				_Nodes[pNodeLeft].Balance = 1;
			}
			else if (_Nodes[pNodeLeftRight].Balance == 0)
			{
				node.Balance = 0;
				_Nodes[pNodeLeft].Balance = 0;
			}
			else
			{
				node.Balance = -1;
				_Nodes[pNodeLeft].Balance = 0;
			}
			// The new subtree root always ends up balanced after a double rotation.
			_Nodes[pNodeLeftRight].Balance = 0;  // Make _Nodes[pNodeLeftRight].Balance zero always.

			_Nodes[i] = node;
			return pNodeLeftRight;
		}

		/// <summary>
		/// Right-left rotation, a combination of RotateRight followed by RotateLeft.
		/// </summary>
		/// <param name="i">The root of the subtree to be rotated.</param>
		/// <returns>The new root of the subtree.</returns>
		int _RotateRightLeft(int i)
		{
			// Mirror of RotateLeftRight: all the rotation directions are reversed.
			AvlNode node = _Nodes[i];

			int pNodeRight = node.Right;
			int pNodeRightLeft = _Nodes[pNodeRight].Left;
			int pParent = node.Parent;
			int pNodeOrphan = _Nodes[pNodeRightLeft].Left;
			int pNodeOrphanRight = _Nodes[pNodeRightLeft].Right;

			_Nodes[pNodeRightLeft].Parent = pParent;
			node.Right = pNodeOrphan;

			_Nodes[pNodeRight].Left = pNodeOrphanRight;
			_Nodes[pNodeRightLeft].Right = pNodeRight;
			_Nodes[pNodeRightLeft].Left = i;
			_Nodes[pNodeRight].Parent = pNodeRightLeft;
			node.Parent = pNodeRightLeft;

			if (pNodeOrphan != 0)
			{
				_Nodes[pNodeOrphan].Parent = i;
			}
			if (pNodeOrphanRight != 0)
			{
				_Nodes[pNodeOrphanRight].Parent = pNodeRight;
			}
			if (i == _Root)
			{
				_Root = pNodeRightLeft;
			}
			else
			{
				if (_Nodes[pParent].Right == i)
				{
					_Nodes[pParent].Right = pNodeRightLeft;
				}
				else
				{
					_Nodes[pParent].Left = pNodeRightLeft;
				}
			}
			// Update balance factors.
			if (_Nodes[pNodeRightLeft].Balance == 1)
			{
				node.Balance = 0;
				_Nodes[pNodeRight].Balance = -1;
			}
			else if (_Nodes[pNodeRightLeft].Balance == 0)
			{
				node.Balance = 0;
				_Nodes[pNodeRight].Balance = 0;
			}
			else
			{
				node.Balance = 1;
				_Nodes[pNodeRight].Balance = 0;
			}
			_Nodes[pNodeRightLeft].Balance = 0;
			_Nodes[i] = node;
			return pNodeRightLeft;
		}
		#endregion

		#region -- DeleteBalance ------------------------------------------------

		void _DeleteBalance(int i, int balance)
		{
			for (; i != 0; i = _Nodes[i].Parent)
			{
				_Nodes[i].Balance += balance;
				balance = _Nodes[i].Balance;

				if (balance == 2)
				{
					// A left child with balance 0 is also handled by a single rotation during
					// delete; the height then stays the same.
					if (_Nodes[_Nodes[i].Left].Balance >= 0)
					{
						i = _RotateRight(i);
						// Balance −1 after the rotation means the subtree height did not shrink,
						// so rebalancing stops.
						if (_Nodes[i].Balance == -1)
						{
							return;
						}
					}
					else
					{
						i = _RotateLeftRight(i);
					}
				}
				else if (balance == -2)
				{
					if (_Nodes[_Nodes[i].Right].Balance <= 0)
					{
						i = _RotateLeft(i);
						if (_Nodes[i].Balance == +1)
						{
							return;
						}
					}
					else
					{
						i = _RotateRightLeft(i);
					}
				}
				else if (balance != 0)
				{
					// Balance ±1 after a deletion means this subtree kept its height, so the
					// ancestors are not touched.
					return;
				}
				var parent = _Nodes[i].Parent;
				if (parent != 0)
				{
					// Deletion lowers height, so from the left side the parent moves −1 and from
					// the right +1.
					balance = _Nodes[parent].Left == i ? -1 : +1;
				}
			}
		}
		#endregion

		/// <summary>
		/// Пересыл между двумя нодами
		/// </summary>
		/// <param name="target">Удаляемый нод</param>
		/// <param name="source">Перемещаемый нод</param>
		void _Replace(int target, int source)
		{
			AvlNode node = _Nodes[source];
			// The source's fields, children included, are copied into the target slot; the
			// children's parent links are then pointed at the target.
			if (target == _Root)
			{
				node.Parent = 0;
			}
			else
			{
				node.Parent = _Nodes[target].Parent;
			}
			_Nodes[target] = node;

			if (node.Left != 0)
			{
				_Nodes[node.Left].Parent = target;
			}
			if (node.Right != 0)
			{
				_Nodes[node.Right].Parent = target;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
