/*
 * Stores any number of values per key: a Dictionary maps each key to a Head struct holding the
 * newest value, the value count and the index of the next value, and older values sit as singly
 * linked chains in one shared Element array. Freed slots are threaded into a free list through
 * their Next fields and reused before the array grows. Head and Element are structs, so each
 * mutation reads a copy from the table, changes it and writes it back. Enumerators, CopyTo and
 * ValueCollection all walk the same head-then-chain order, which gives the newest value first.
 */
using System;

using System.Collections;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Evacuation
{
	/// <summary>
	/// Also serves as its own read-only ICollection&lt;TValue&gt; view over all values, returned by
	/// the Values property.
	/// </summary>
	public class MultiDictionary<TKey, TValue> :
			ICollection<KeyValuePair<TKey, TValue>>, ICollection<TValue>
	{
		#region Constants

		/// <summary>
		/// Marks the end of a chain or an empty free list; valid slot indices start at 0.
		/// </summary>
		private const int NIL = -1;
		private const int INITIAL_ELEMENT_CAPACITY = 16;

		#endregion

		#region Constructors

		/// <summary>
		/// The key comparer goes to the inner Dictionary, and the value comparer is used by Remove
		/// and every Contains lookup.
		/// </summary>
		public MultiDictionary(
			IEqualityComparer<TKey> keyEqualityComparer,
			IEqualityComparer<TValue> valueEqualityComparer)
		{
			_Table = new Dictionary<TKey, Head>(keyEqualityComparer);
			_Elements = new Element[INITIAL_ELEMENT_CAPACITY];
			_ValueEqualityComparer = valueEqualityComparer;

			_ValuesCount = 0;
			_NextFreeElement = 0;
			_FreeElementsHead = NIL;
		}

		public MultiDictionary() : 
			this(EqualityComparer<TKey>.Default, EqualityComparer<TValue>.Default) { }

		#endregion
	
		#region Public properties

		public int KeysCount
		{
			get { return _Table.Count; }
		}

		public int ValuesCount
		{
			get { return _ValuesCount; }
		}

		public ICollection<TKey> Keys
		{
			get { return _Table.Keys; }
		}

		public ICollection<TValue> Values
		{
			get { return this; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// For an existing key, the current head value is pushed into a new chain element and the
		/// new value takes its place in the head. For example, after Add(k,a) then Add(k,b), the
		/// head holds b with Next pointing at an element holding a, so enumeration yields b, a.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			Head head;
			if (_Table.TryGetValue(key, out head))
			{
				int elementIndex;
				// Slots are taken from the free list first; otherwise the next never-used slot is
				// taken, doubling the array when it is full (16, 32, 64 and so on).
				if (_FreeElementsHead == NIL)
				{
					if (_NextFreeElement >= _Elements.Length)
						Array.Resize(ref _Elements, _Elements.Length * 2);

					elementIndex = _NextFreeElement;
					_NextFreeElement++;
				}
				else
				{
					elementIndex = _FreeElementsHead;
					_FreeElementsHead = _Elements[elementIndex].Next;
				}

				Element element;
				element.Value = head.Value;
				element.Next = head.Next;
				_Elements[elementIndex] = element;

				head.Count++;
				head.Next = elementIndex;
				head.Value = value;
			}
			else
			{
				head = new Head();
				head.Value = value;
				head.Next = NIL;
				head.Count = 1;
				_Table.Add(key, head);
			}
			_ValuesCount++;
			// TryGetValue returned a copy of the struct, so the updated Head must be written back
			// or the table keeps the old count and links.
			_Table[key] = head;
		}

		/// <summary>
		/// Pushes each value in turn as the single-value Add does, so the last value enumerated
		/// ends up in the head. For example, Add(k, [x,y,z]) on a new key enumerates as z, y, x.
		/// </summary>
		public void Add(TKey key, IEnumerable<TValue> values)
		{
			IEnumerator<TValue> valueEnumerator = values.GetEnumerator();
			/// Check whether at least one element exists in values
			if (valueEnumerator.MoveNext() == false)
				return;

			Head head;
			if (_Table.TryGetValue(key, out head))
			{
				int firstElementIndex;
				if (_FreeElementsHead == NIL)
				{
					if (_NextFreeElement >= _Elements.Length)
						Array.Resize(ref _Elements, _Elements.Length * 2);

					firstElementIndex = _NextFreeElement;
					_NextFreeElement++;
				}
				else
				{
					firstElementIndex = _FreeElementsHead;
					_FreeElementsHead = _Elements[firstElementIndex].Next;
				}

				Element firstElement;
				firstElement.Value = head.Value;
				firstElement.Next = head.Next;
				_Elements[firstElementIndex] = firstElement;

				head.Count++;
				head.Next = firstElementIndex;
				head.Value = valueEnumerator.Current;
			}
			else
			{
				head = new Head();
				head.Value = valueEnumerator.Current;
				head.Next = NIL;
				head.Count = 1;
				_Table.Add(key, head);
			}
			_ValuesCount++;

			while (valueEnumerator.MoveNext())
			{
				int elementIndex;
				if (_FreeElementsHead == NIL)
				{
					if (_NextFreeElement >= _Elements.Length)
						Array.Resize(ref _Elements, _Elements.Length * 2);

					elementIndex = _NextFreeElement;
					_NextFreeElement++;
				}
				else
				{
					elementIndex = _FreeElementsHead;
					_FreeElementsHead = _Elements[elementIndex].Next;
				}

				Element element;
				element.Value = head.Value;
				element.Next = head.Next;
				_Elements[elementIndex] = element;

				head.Count++;
				head.Next = elementIndex;
				head.Value = valueEnumerator.Current;
				_Table[key] = head;
				_ValuesCount++;
			}
			_Table[key] = head;
		}

		/// <summary>
		/// Removes only the first matching value found, starting at the head; returns false if the
		/// key or the value is absent.
		/// </summary>
		public bool Remove(TKey key, TValue value)
		{
			Head head;
			if (_Table.TryGetValue(key, out head) == false)
				return false;

			if (_ValueEqualityComparer.Equals(value, head.Value))
			{
				// The last value removes the whole key. Otherwise the first chain element's value
				// moves up into the head and that slot is freed, and its Next becomes the head's
				// new link.
				if (head.Count == 1)
				{
					_Table.Remove(key);
					_ValuesCount--;
				}
				else
				{
					head.Value = _Elements[head.Next].Value;
					head.Next = _RemoveElement(head.Next);
					head.Count--;
					_Table[key] = head;
				}
				return true;
			}
			else
			{
				int previousElementIndex = NIL;
				int elementIndex = head.Next;
				while (elementIndex != NIL)
				{
					Element element = _Elements[elementIndex];
					if (_ValueEqualityComparer.Equals(element.Value, value))
					{
						/// Remove element from list
						int nextElementIndex = _RemoveElement(elementIndex);
						// Unlinks the slot by pointing its predecessor, or the head if it was
						// first in the chain, at the slot that followed it.
						if (previousElementIndex == NIL)
							head.Next = nextElementIndex;
						else
							_Elements[previousElementIndex].Next = nextElementIndex;

						head.Count--;
						_Table[key] = head;
						return true;
					}
					else
					{
						/// Advance enumeration
						previousElementIndex = elementIndex;
						elementIndex = element.Next;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Pushes every chained slot onto the free list, clearing its value, then drops the key.
		/// _ValuesCount falls by head.Count: once per slot plus once for the head value.
		/// </summary>
		public bool Remove(TKey key)
		{
			Head head;
			if (_Table.TryGetValue(key, out head) == false)
				return false;

			int currentElementIndex = head.Next;

			/// Remove values
			Element currentElement = new Element();
			while (currentElementIndex != NIL)
			{
				int nextElementIndex = _Elements[currentElementIndex].Next;
				currentElement.Next = _FreeElementsHead;
				currentElement.Value = default(TValue);
				_Elements[currentElementIndex] = currentElement;
				_FreeElementsHead = currentElementIndex;
				currentElementIndex = nextElementIndex;
				_ValuesCount--;
			}

			/// Remove head
			_Table.Remove(key);
			_ValuesCount--;

			return true;
		}

		public bool ContainsKey(TKey key)
		{
			return _Table.ContainsKey(key);
		}

		/// <summary>
		/// On a miss, the out value is a ValueCollection with no dictionary and an empty Head, so
		/// its Count is 0 and enumerating it yields nothing.
		/// </summary>
		public bool TryGetValues(TKey key, out ValueCollection values)
		{
			Head head;
			if (_Table.TryGetValue(key, out head))
			{
				values = new ValueCollection(this, head);
				return true;
			}
			else
			{
				values = new ValueCollection(null, new Head());
				return false;
			}
		}

		public bool TryGetValues(TKey key, out ICollection<TValue> values)
		{
			Head head;
			if (_Table.TryGetValue(key, out head))
			{
				values = new ValueCollection(this, head);
				return true;
			}
			else
			{
				values = new ValueCollection(null, new Head());
				return false;
			}
		}

		/// <summary>
		/// Throws ArgumentException rather than KeyNotFoundException for a missing key.
		/// </summary>
		public ValueCollection this[TKey key]
		{
			get
			{
				Head head;
				if (_Table.TryGetValue(key, out head))
				{
					return new ValueCollection(this, head);
				}
				else
					throw new ArgumentException("Key not found");
			}
		}

		#endregion

		#region ICollection<KeyValuePair<TKey, TValue>> implementation

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		/// <summary>
		/// Clears values in every slot up to the high-water mark so none stay referenced; the array
		/// keeps its grown length.
		/// </summary>
		public void Clear()
		{
			_Table.Clear();
			int count = _NextFreeElement;
			for (int i = 0; i < count; i++)
				_Elements[i].Value = default(TValue);
			_ValuesCount = 0;
			_NextFreeElement = 0;
			_FreeElementsHead = NIL;
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			Head head;
			if (_Table.TryGetValue(item.Key, out head))
			{
				return _ContainsValue(item.Value, head);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Requires room for every value of every key. Each key contributes its head value and then
		/// its chain, paired with that key.
		/// </summary>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			if(arrayIndex + _ValuesCount > array.Length)
				throw new ArgumentException("array");

			int currentTargetIndex = arrayIndex;
			foreach (var pair in _Table)
			{
				Head head = pair.Value;
				array[currentTargetIndex] = new KeyValuePair<TKey, TValue>(pair.Key, head.Value);
				currentTargetIndex++;
				int elementIndex = head.Next;

				while (elementIndex != NIL)
				{
					Element element = _Elements[elementIndex];
					array[currentTargetIndex] = new KeyValuePair<TKey, TValue>(pair.Key, element.Value);
					currentTargetIndex++;
					elementIndex = element.Next;
				}
			}
		}

		int ICollection<KeyValuePair<TKey, TValue>>.Count
		{
			get { return _ValuesCount; }
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			return Remove(item.Key, item.Value);
		}

		#endregion

		#region ICollection<TValue> implementation

		/// <summary>
		/// This view is read-only, so Add, Clear and Remove throw NotSupportedException; Contains
		/// scans every key.
		/// </summary>
		void ICollection<TValue>.Add(TValue item)
		{
			throw new NotSupportedException();
		}

		void ICollection<TValue>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<TValue>.Contains(TValue item)
		{
			foreach (var pair in _Table)
			{
				if (_ContainsValue(item, pair.Value))
					return true;
			}
			return false;
		}

		void ICollection<TValue>.CopyTo(TValue[] array, int arrayIndex)
		{
			if (arrayIndex + _ValuesCount > array.Length)
				throw new ArgumentException("array");
			int currentTargetIndex = arrayIndex;
			foreach (var pair in _Table)
			{
				Head head = pair.Value;
				array[currentTargetIndex] = head.Value;
				currentTargetIndex++;
				int elementIndex = head.Next;

				while (elementIndex != NIL)
				{
					Element element = _Elements[elementIndex];
					array[currentTargetIndex] = element.Value;
					currentTargetIndex++;
					elementIndex = element.Next;
				}
			}
		}

		int ICollection<TValue>.Count
		{
			get { return _ValuesCount; }
		}

		bool ICollection<TValue>.IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<TValue>.Remove(TValue item)
		{
			throw new NotSupportedException();
		}

		#endregion
	
		#region IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable implementation

		/// <summary>
		/// The same enumerator class backs the pair view and the value view; the non-generic
		/// IEnumerator.Current returns the boxed KeyValuePair.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return new KeyValuePairEnumerator(this);
		}

		#endregion

		#region IEnumerable<TValue>, IEnumerable implementation

		IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
		{
			return new KeyValuePairEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new KeyValuePairEnumerator(this);
		}

		#endregion

		#region Utility methods/structures

		/// <summary>
		/// Holds a copy of the key's Head taken at creation, so Count, the first value and the
		/// first link reflect that moment; the chain itself is read from the live array.
		/// </summary>
		public struct ValueCollection : ICollection<TValue>
		{
			private MultiDictionary<TKey, TValue> _MultiDictionary;
			private Head _Head;

			internal ValueCollection(MultiDictionary<TKey, TValue> multiDictionary, Head head)
			{
				_MultiDictionary = multiDictionary;
				_Head = head;
			}

			#region ICollection<TValue> implementation

			void ICollection<TValue>.Add(TValue item)
			{
				throw new NotSupportedException();
			}

			void ICollection<TValue>.Clear()
			{
				throw new NotSupportedException();
			}

			public bool Contains(TValue item)
			{
				return _MultiDictionary._ContainsValue(item, _Head);
			}

			public void CopyTo(TValue[] array, int arrayIndex)
			{
				// Checks capacity against this key's count only, not the whole dictionary's.
				if (arrayIndex + _Head.Count > array.Length)
					throw new ArgumentException("array");

				int currentTargetIndex = arrayIndex;
				Element[] elements = _MultiDictionary._Elements;
				array[currentTargetIndex] = _Head.Value;
				currentTargetIndex++;
				int elementIndex = _Head.Next;

				while (elementIndex != NIL)
				{
					Element element = elements[elementIndex];
					array[currentTargetIndex] = element.Value;
					currentTargetIndex++;
					elementIndex = element.Next;
				}
			}

			public int Count
			{
				get { return _Head.Count; }
			}

			bool ICollection<TValue>.IsReadOnly
			{
				get { return true; }
			}

			bool ICollection<TValue>.Remove(TValue item)
			{
				throw new NotSupportedException();
			}

			#endregion

			#region IEnumerable<TValue>, IEnumerable implementation

			public IEnumerator<TValue> GetEnumerator()
			{
				return new ValueEnumerator(_MultiDictionary, _Head);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion
		}

		#region KeyValuePairEnumerator

		/// <summary>
		/// Walks table entries in Dictionary order. For each key it yields the head value, then
		/// follows Next links until NIL, and then moves on to the next key.
		/// </summary>
		private class KeyValuePairEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>, IEnumerator<TValue>
		{
			private MultiDictionary<TKey, TValue> _MultiDictionary;
			private IEnumerator<KeyValuePair<TKey, Head>> _KeyHeadEnumerator;

			private int _NextElementIndex;
			private TKey _CurrentKey;
			private TValue _CurrentValue;
			private bool _IsValid;

			public KeyValuePairEnumerator(MultiDictionary<TKey, TValue> multiDictionary)
			{
				_MultiDictionary = multiDictionary;
				_KeyHeadEnumerator = _MultiDictionary._Table.GetEnumerator();
				_NextElementIndex = NIL;
				_IsValid = false;
			}

			public KeyValuePair<TKey, TValue> Current
			{
				get
				{
					if (_IsValid == false)
						throw new InvalidOperationException();

					return new KeyValuePair<TKey, TValue>(_CurrentKey, _CurrentValue);
				}
			}

			TValue IEnumerator<TValue>.Current
			{
				get
				{
					if (_IsValid == false)
						throw new InvalidOperationException();

					return _CurrentValue;
				}
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				// NIL here means the current key's chain is done, or that enumeration has not
				// started, so the next table entry is fetched.
				if (_NextElementIndex == NIL)
				{
					if (_KeyHeadEnumerator.MoveNext())
					{
						var current = _KeyHeadEnumerator.Current;
						Head head = current.Value;
						_CurrentKey = current.Key;
						_CurrentValue = head.Value;
						_NextElementIndex = head.Next;
						_IsValid = true;
						return true;
					}
					else
					{
						_CurrentKey = default(TKey);
						_CurrentValue = default(TValue);
						_IsValid = false;
						return false;
					}
				}
				else
				{
					// A chain step keeps _CurrentKey, so every value of a key is paired with that
					// same key.
					Element element = _MultiDictionary._Elements[_NextElementIndex];
					_CurrentValue = element.Value;
					_NextElementIndex = element.Next;
					return true;
				}
			}

			public void Reset()
			{
				_KeyHeadEnumerator.Reset();
				_NextElementIndex = NIL;
				_IsValid = false;
				_CurrentKey = default(TKey);
				_CurrentValue = default(TValue);
			}

			public void Dispose()
			{
				_KeyHeadEnumerator.Dispose();
			}
		}

		#endregion

		#region ValueEnumerator

		/// <summary>
		/// Enumerates one key's values from a Head snapshot, tracking whether it has started so
		/// that an empty Head yields nothing.
		/// </summary>
		private class ValueEnumerator : IEnumerator<TValue>
		{
			private MultiDictionary<TKey, TValue> _MultiDictionary;
			private Head _Head;

			private int _NextElementIndex;
			private TValue _CurrentValue;
			private State _State;

			public ValueEnumerator(MultiDictionary<TKey, TValue> multiDictionary, Head head)
			{
				_MultiDictionary = multiDictionary;
				_Head = head;
				_NextElementIndex = NIL;
				_State = State.NotStarted;
			}

			public TValue Current
			{
				get
				{
					if (_State != State.Enumerating)
						throw new InvalidOperationException();

					return _CurrentValue;
				}
			}

			public void Dispose()
			{
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				if (_NextElementIndex == NIL)
				{
					if (_State == State.NotStarted)
					{
						// Count 0 occurs only for the empty Head built by a failed TryGetValues.
						if (_Head.Count == 0)
						{
							_State = State.Finished;
							return false;
						}
						_CurrentValue = _Head.Value;
						_NextElementIndex = _Head.Next;
						_State = State.Enumerating;
						return true;
					}
					else if (_State == State.Enumerating)
					{
						_CurrentValue = default(TValue);
						_State = State.Finished;
						return false;
					}
					else
						throw new InvalidOperationException();
				}
				else
				{
					Element element = _MultiDictionary._Elements[_NextElementIndex];
					_CurrentValue = element.Value;
					_NextElementIndex = element.Next;
					return true;
				}
			}

			public void Reset()
			{
				_NextElementIndex = NIL;
				_State = State.NotStarted;
				_CurrentValue = default(TValue);
			}

			private enum State
			{
				NotStarted, Enumerating, Finished
			}
		}

		#endregion

		#region Element and Head

		/// <summary>
		/// Next links to the following value of the same key, or to the following free slot while
		/// the slot sits in the free list.
		/// </summary>
		private struct Element
		{
			public TValue Value;
			public int Next;
		}

		/// <summary>
		/// Value is the newest value of the key, Count includes that head value, and Next indexes
		/// the first older value or is NIL.
		/// </summary>
		internal struct Head
		{
			public TValue Value;
			public int Count;
			public int Next;
		}

		#endregion

		/// <summary>
		/// Returns the freed slot's old Next so the caller can relink the chain around it; also
		/// lowers _ValuesCount.
		/// </summary>
		private int _RemoveElement(int elementIndex)
		{
			/// Update Element (Set value to default in order to release a possible reference, link it into the free list)
			Element element = _Elements[elementIndex];
			int result = element.Next;
			element.Next = _FreeElementsHead;
			element.Value = default(TValue);
			_Elements[elementIndex] = element;
			_FreeElementsHead = elementIndex;
			_ValuesCount--;
			return result;
		}

		/// <summary>
		/// Compares the head value first, then each chained value in order, and stops at the first
		/// match.
		/// </summary>
		private bool _ContainsValue(TValue value, Head head)
		{
			if (_ValueEqualityComparer.Equals(head.Value, value))
				return true;

			int elementIndex = head.Next;
			while (elementIndex != NIL)
			{
				Element element = _Elements[elementIndex];
				if (_ValueEqualityComparer.Equals(element.Value, value))
					return true;
				elementIndex = element.Next;
			}
			return false;
		}

		#endregion

		#region Fields

		private Dictionary<TKey, Head> _Table;
		private Element[] _Elements;
		/// <summary>
		/// Total values across all keys, including head values; the pair and value views report it
		/// as Count.
		/// </summary>
		private int _ValuesCount;
		/// <summary>
		/// High-water mark: slots at or above this index have not been used since construction or
		/// the last Clear.
		/// </summary>
		private int _NextFreeElement;
		/// <remarks>
		/// Is set to NIL if no free element exists
		/// </remarks>
		private int _FreeElementsHead;
		private IEqualityComparer<TValue> _ValueEqualityComparer;

		#endregion
	}
}
