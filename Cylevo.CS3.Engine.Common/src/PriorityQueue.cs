/*
 * Binary min-heap keyed by TPriority: Dequeue and Peek return the item with the smallest priority.
 * Items live in a growable array where the children of index i sit at 2i+1 and 2i+2. Enqueue sifts
 * a new item up, and Dequeue sifts the former last item down from the root. Items with equal
 * priority come out in no guaranteed order. The ICollection members adapt the queue to
 * ICollection<Item>, with Contains and Remove not supported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Common
{
    public class PriorityQueue<TPriority, TValue> : ICollection<PriorityQueue<TPriority, TValue>.Item>
        where TPriority : System.IComparable<TPriority>
    {
        /// <summary>
        /// Priority-value pair returned by Dequeue and Peek and yielded by enumeration; being a
        /// struct, it is copied into and out of the array.
        /// </summary>
        public struct Item
        {
            public TPriority Priority { get; set; }
            public TValue Value { get; set; }
            public override string ToString()
            {
                return $"{Priority}; {Value}";
            }
        }

        #region Constructors

        public PriorityQueue()
        {
            _Count = 0;
            _Capacity = 0;
            _Items = null;
        }

        #endregion

        #region Public Members

        public int Count { get { return _Count; } }

        public void Enqueue(TPriority priority, TValue value)
        {
            // Capacity is 16 after the first Enqueue and doubles whenever the array is full: 16,
            // 32, 64.
            if ( _Count + 1 > _Capacity )
                if( _Capacity == 0 )
                    _Reserve(INITIAL_CAPACITY);
                else
                    _Reserve(_Capacity * 2);

            int index = _Count; // node we're filling, initially a leaf
            _Count++;
            // Instead of swapping, each parent with a larger priority is shifted down into the
            // hole until a parent with priority less than or equal to the new one is met. An equal
            // parent stops the climb, so the new item stays below it.
            while (index > 0)
            {
                int parentIndex = (index - 1) / 2;
                if (_Items[parentIndex].Priority.CompareTo(priority) <= 0)
                    break;
                _Items[index] = _Items[parentIndex];
                index = parentIndex;
            }
            _Items[index].Priority = priority;
            _Items[index].Value = value;
        }

        public Item Dequeue()
        {
            TPriority priority;
            TValue value;
            Dequeue(out priority, out value);
            return new Item() { Priority = priority, Value = value };
        }

        public void Dequeue(out TPriority priority, out TValue value)
        {
            // An empty queue throws System.Exception; callers check Count first.
            if (_Count <= 0)
                throw new System.Exception();

            _Count--;
            priority = _Items[0].Priority;
            value = _Items[0].Value;

            // The last item fills the root's hole: at each level the smaller child moves up while
            // it is smaller than lastNode, and lastNode is written where the descent stops.
            // Example: heap [1,3,2,5] returns 1. lastNode 5 meets children 3 and 2, so 2 moves to
            // the root. Index 2 has no children, giving [2,3,5].
            Item lastNode = _Items[_Count];
            int index = 0;
            while (true)
            {
                int childIndex1 = index * 2 + 1;
                int childIndex2 = index * 2 + 2;
                // Only the left child exists, or none; a lone left child is the last array slot
                // and has no children itself, so after moving it the loop ends.
                if (childIndex2 >= _Count)
                {
                    if (childIndex1 >= _Count)
                    {
                        break;
                    }
                    else if (lastNode.Priority.CompareTo(_Items[childIndex1].Priority) <= 0)
                    {
                        break;
                    }
                    else
                    {
                        _Items[index] = _Items[childIndex1];
                        index = childIndex1;
                        break;
                    }
                }
                else if (_Items[childIndex1].Priority.CompareTo(_Items[childIndex2].Priority) < 0)
                {
                    if (lastNode.Priority.CompareTo(_Items[childIndex1].Priority) <= 0)
                    {
                        break;
                    }
                    else
                    {
                        _Items[index] = _Items[childIndex1];
                        index = childIndex1;
                    }
                }
                else if (lastNode.Priority.CompareTo(_Items[childIndex2].Priority) <= 0)
                {
                    break;
                }
                else
                {
                    _Items[index] = _Items[childIndex2];
                    index = childIndex2;
                }
            }
            _Items[index] = lastNode;
        }

        public Item Peek()
        {
            TPriority priority;
            TValue value;
            Peek(out priority, out value);
            return new Item() { Priority = priority, Value = value };
        }

        public void Peek(out TPriority priority, out TValue value)
        {
            if (_Count <= 0)
                throw new System.Exception();

            priority = _Items[0].Priority;
            value = _Items[0].Value;
        }
       
        public void Clear()
        {
            // Only the count is reset; the array and its capacity are kept for later Enqueue
            // calls, and old entries stay in the array until overwritten.
            _Count = 0;
        }

        public override string ToString()
        {
            if ( _Count == 0 )
                return "Empty";
            
            TPriority priority; TValue value;
            if( _Count == 1 )
            {
                Peek(out priority, out value);    
                return $"1 item; ({priority}; {value})";
            } 
                
            Peek(out priority, out value);
            return $"{_Count} items: ({priority}; {value}), ...";
        }

        #endregion

        #region Private members

        private const int INITIAL_CAPACITY = 16;

        private Item[] _Items;

        private void _Reserve(int capacity)
        {
            if (_Capacity >= capacity)
                return;

            // _Reserve never shrinks the array; Array.Resize keeps the existing items when
            // growing.
            _Capacity = capacity;

            if (_Items == null)
                _Items = new Item[_Capacity];
            else
                System.Array.Resize(ref _Items, _Capacity);
        }
        
        private int _Count;
        private int _Capacity;
        #endregion

        #region Implementation of ICollection<Item>

        void ICollection<Item>.Add(Item item)
        {
            Enqueue(item.Priority, item.Value);
        }

        bool ICollection<Item>.Contains(Item item)
        {
            throw new System.NotSupportedException();
        }

        void ICollection<Item>.CopyTo(Item[] array, int arrayIndex)
        {
            // Copies the first Count slots in heap array order, not sorted by priority.
            if (_Items != null)
                System.Array.Copy(_Items, 0, array, arrayIndex, _Count);
        }

        bool ICollection<Item>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<Item>.Remove(Item item)
        {
            throw new System.NotSupportedException();
        }

        System.Collections.Generic.IEnumerator<Item> IEnumerable<Item>.GetEnumerator()
        {
            if (_Items == null)
                return Enumerable.Empty<Item>().GetEnumerator();
            // Enumeration sorts a copy of the live items by ascending priority without changing
            // the heap; OrderBy is stable, so ties keep their array order.
            return _Items.Take(Count).OrderBy(item => item.Priority).GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Item>)this).GetEnumerator();
        }

        #endregion
    }
}
