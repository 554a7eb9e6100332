/*
 * Array-backed binary min-heap: index 0 holds the smallest priority, and no parent has a greater
 * priority than its children. Enqueue grows the array and sifts a hole up from the end. Dequeue
 * removes the root and sifts the former last item down from the top, and Peek reads the root. The
 * ICollection members reuse these; enumeration sorts a copy by priority because the array is only
 * heap-ordered.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Cylevo.InterMap.Geometry.Implementation
{
    class PriorityQueue<TPriority, TValue> : ICollection<PriorityQueue<TPriority, TValue>.Item>
        where TPriority : IComparable<TPriority>
    {
        private Item[] _Items;
        private int _Count;
        private int _Capacity;

        private const int INITIAL_CAPACITY = 16;

        public PriorityQueue()
        {
            _Count = 0;
            _Capacity = 0;
            _Items = null;
        }

        /// <summary>
        /// Only grows. Array.Resize keeps the existing items in the larger array.
        /// </summary>
        private void _Reserve(int capacity)
        {
            if (_Capacity < capacity)
            {
                _Capacity = capacity;
                if (_Items == null)
                {
                    _Items = new Item[_Capacity];
                }
                else
                {
                    Array.Resize(ref _Items, _Capacity);
                }
            }
        }

        public void Enqueue(TPriority priority, TValue value)
        {
            // Capacity starts at 16, then doubles: 16, 32, 64.
            if (_Count + 1 > _Capacity)
            {
                if (_Capacity == 0)
                {
                    _Reserve(INITIAL_CAPACITY);
                }
                else
                {
                    _Reserve(2*_Capacity);
                }
            }

            int pos = _Count;
            _Count++;
            // Moves a hole upward, shifting each larger parent down instead of swapping. The
            // parent of pos is (pos-1)/2, e.g. 5 gives 2. An equal-priority parent stops the
            // climb, so equal items are not reordered here.
            while (pos > 0)
            {
                int parentPos = (pos - 1)/2;
                if (_Items[parentPos].Priority.CompareTo(priority) <= 0)
                {
                    break;
                }
                _Items[pos] = _Items[parentPos];
                pos = parentPos;
            }
            _Items[pos].Priority = priority;
            _Items[pos].Value = value;
        }

        public Item Dequeue()
        {
            TPriority priority;
            TValue value;
            Dequeue(out priority, out value);

            return new Item()
            {
                Priority = priority,
                Value = value
            };
        }

        /// <summary>
        /// Throws on an empty queue. Decrementing _Count frees the last slot, and that item is
        /// reinserted by sifting a hole down from the root.
        /// </summary>
        public void Dequeue(out TPriority priority, out TValue value)
        {
            if (_Count <= 0)
            {
                throw new Exception();
            }

            _Count--;

            priority = _Items[0].Priority;
            value = _Items[0].Value;

            Item lastItem = _Items[_Count];
            int pos = 0;
            int childPos;
            int rightChildPos;
            while (true)
            {
                // The children of pos are 2·pos+1 and 2·pos+2, e.g. 2 gives 5 and 6. Both are
                // checked against the reduced _Count.
                childPos = pos*2 + 1;
                rightChildPos = pos*2 + 2;
                // Only a left child is in range. It has no children within _Count, so at most one
                // more move is needed.
                if (rightChildPos >= _Count)
                {
                    if (childPos >= _Count)
                    {
                        break;
                    }
                    if (lastItem.Priority.CompareTo(_Items[childPos].Priority) <= 0)
                    {
                        break;
                    }
                    _Items[pos] = _Items[childPos];
                    pos = childPos;
                    break;
                }
                // The smaller child moves up. On equal priorities the right child wins because the
                // test is strict.
                if (_Items[childPos].Priority.CompareTo(_Items[rightChildPos].Priority) < 0)
                {
                    if (lastItem.Priority.CompareTo(_Items[childPos].Priority) <= 0)
                    {
                        break;
                    }
                    _Items[pos] = _Items[childPos];
                    pos = childPos;
                }
                else
                {
                    if (lastItem.Priority.CompareTo(_Items[rightChildPos].Priority) <= 0)
                    {
                        break;
                    }
                    _Items[pos] = _Items[rightChildPos];
                    pos = rightChildPos;
                }
            }
            // When the queue empties, lastItem is the old root read from index 0, written back to
            // a slot now outside _Count.
            _Items[pos] = lastItem;
        }

        public Item Peek()
        {
            TPriority priority;
            TValue value;
            Peek(out priority, out value);

            return new Item()
            {
                Priority = priority,
                Value = value
            };
        }

        public void Peek(out TPriority priority, out TValue value)
        {
            if (_Count <= 0)
            {
                throw new Exception();
            }

            priority = _Items[0].Priority;
            value = _Items[0].Value;
        }

        public struct Item
        {
            public TPriority Priority { get; set; }
            public TValue Value { get; set; }
        }

        /// <summary>
        /// Only resets the count; the array and its capacity are kept for reuse.
        /// </summary>
        public void Clear()
        {
            _Count = 0;
        }

        public int Count
        {
            get { return _Count; }
        }

        #region Fake IEnumerable<Item> implementation

        void ICollection<Item>.Add(Item item)
        {
            Enqueue(item.Priority, item.Value);
        }

        bool ICollection<Item>.Contains(Item item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies in heap array order, not priority order. It copies nothing if nothing was ever
        /// enqueued.
        /// </summary>
        void ICollection<Item>.CopyTo(Item[] array, int arrayIndex)
        {
            if (_Items != null)
            {
                Array.Copy(_Items, 0, array, arrayIndex, _Count);
            }
        }

        bool ICollection<Item>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<Item>.Remove(Item item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Yields the first Count slots ordered by priority; with no array yet, it yields nothing.
        /// </summary>
        IEnumerator<Item> IEnumerable<Item>.GetEnumerator()
        {
            return 
                (from item in (_Items ?? new Item[0]).Take(Count) 
                orderby item.Priority 
                select item).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Item>)this).GetEnumerator();
        }

        #endregion
    }
}
