using System.Collections.Generic;
namespace Cylevo.CS3.Engine.FloodZone
{
    /// <summary>
    /// Discrete Priority Queue where the priority value is an integer.
    /// Introduces a queue-pop iteration pattern.
    /// 
    /// This implementation uses a <see cref="System.Collections.Generic.Stack{T}"/>
    /// instead of <see cref="Queue{T}"/>,
    /// which results in the items with the same priority being FILO instead of FIFO.
    /// This implementation can be faster than the Queue counterpart.
    /// This implementation is helpful for graph traversal (ex: shortest path algorithms).
    /// </summary>
    /// <typeparam name="T">Item type that is going to be inserted/retrieved.</typeparam>
    public class DiscretePriorityQueue<T>
    {
        /// <summary>
        /// Bucket i holds the items whose priority is _Offset + i; null means no bucket is
        /// attached.
        /// </summary>
        private Stack<T>[] _Cycle = new Stack<T>[256];

        // Maintain a sort of stack of inner Stack<T>
        // in order to minimize frequency of new Stack being created.
        private Stack<Stack<T>> _Pool = new Stack<Stack<T>>();

        /// <summary>
        /// Index of the lowest slot that may hold items; every slot below it is treated as empty.
        /// </summary>
        private int _Position = 0;
        private int _Offset = 0;
        #region Public Methods
        /// <summary>
        /// Enqueues an item with the given priority.
        /// </summary>
        /// <param name="priority">The priority value of the item.</param>
        /// <param name="item">The item to insert.</param>
        public void Enqueue(int priority, T item)
        {
            // businesslogic, 
            // there may be no _Cycle to hold the item to be inserted at the moment
            // because of shifting.
            // if this is the case:
            // shift (or expand) the _Cycle
            // _ShiftOrExpandCycle return void
            // because it only modify:
            // _Cycle
            // _Position
            // _Offset

            int index;
            index = priority - _Offset;
            // One shift or expansion may not reach a far priority, so the check repeats until the
            // index fits.
            while (index < 0 || index >= _Cycle.Length)
            {
                _ShiftOrExpandCycle(priority);

                // do the calculation again
                index = priority - _Offset;
            }

            // businesslogic,
            // found the _Cycle that has the priority to insert
            // add item to the _Cycle that has a specific priority
            // if the _cycle doesn't exist, create new _Cycle.
            #region case when _cycle[index] exists, and index is not lower than _Position.
            Stack<T> _Bag = _Cycle[index];
            // A bucket below _Position has already been passed by TryDequeue, so it is handled by
            // the path below, which moves _Position back down.
            if (_Bag != null && index >= _Position)
            {
                _Bag.Push(item);

                return; // short circuit the method
            }
            #endregion

            // do the shifting or expanding again,
            // to make sure there _cycle is instantiated for the priority to insert
            index = priority - _Offset;
            if (index < 0 || index >= _Cycle.Length)
            {
                _ShiftOrExpandCycle(priority);

                // do the calculation again
                index = priority - _Offset;
            }
            _Bag = _Cycle[index];
            #region Case when _cycle[index] is null, create a new instance.
            if (_Bag == null)
            {
                _Bag = _ReuseOrCreateBag();
                _Cycle[index] = _Bag;
            }
            #endregion

            _Bag.Push(item);

            // Keeps _Position at or below the lowest filled slot so TryDequeue finds this item
            // first.
            if (index < _Position)
            {
                _Position = index;  // set _Position to the lowest index [_position...N]
            }
        }

        /// <summary>
        /// Dequeues, Tries to remove and return the object with the lowest priority value from the queue.
        /// </summary>
        /// <param name="priority">the priority value of the object removed from the queue</param>
        /// <param name="item">the object removed from the queue</param>
        /// <returns>true if an element was removed and returned from the queue successfully, false if the queue is empty</returns>
        public bool TryDequeue(out int priority, out T item)
        {
            while (_Position < _Cycle.Length)
            {
                Stack<T> _Bag = _Cycle[_Position];
                if (_Bag == null)
                {
                    // Buckets below _Position are never read, which is why Enqueue lowers
                    // _Position when it fills a lower slot.
                    _Position++;
                }
                else
                {
                    if (_Bag.Count > 0)
                    {
                        item = _Bag.Pop();
                        // Slot index plus _Offset gives the priority back. Example: _Offset -10
                        // and _Position 3 give priority -7.
                        priority = _Offset + _Position;
                        return true;
                    }
                    else
                    {
                        // Emptied buckets go back to the pool and their slot is cleared, so a scan
                        // never stops on an empty bucket twice.
                        _Cycle[_Position] = null;
                        _Position++;
                        _Pool.Push(_Bag);
                    }
                }
            }
            // After a full scan _Position equals _Cycle.Length, so stepping back keeps it a valid
            // index for the next Enqueue and TryDequeue.
            _Position--;
            item = default(T);
            priority = 0;
            return false;
        }
        #endregion

        #region Utils Methods
        /// <summary>
        /// Cleared buckets are dropped rather than pooled; the array keeps its current length.
        /// </summary>
        public void Clear()
        {
            _Position = 0;
            _Offset = 0;
            for (int i = 0; i < _Cycle.Length; ++i)
            {
                if (_Cycle[i] != null)
                {
                    _Cycle[i].Clear();
                }
                _Cycle[i] = null;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Shift the Bag to the left or right
        /// and expand the Bag to wrap the priority value
        /// </summary>
        /// <param name="priority">The priority value the cycle has to cover.</param>
        private void _ShiftOrExpandCycle(int priority)
        {
            int _LastItem = _Cycle.Length - 1;

            #region Find the position of the last Bag that has item.
            // Scans down to the highest non-null bucket, stopping at _Position so an empty queue
            // yields a span of a single slot.
            for (; _LastItem > _Position && _Cycle[_LastItem] == null; _LastItem--)
            {
            }
            #endregion

            int _Low = _Offset + _Position;
            int _High = _Offset + _LastItem + 1;

            if (priority < _Low)
            {
                _Low = priority;
            }
            if (priority >= _High)
            {
                _High = priority + 1;
            }

            int _InsertPosition = _Position;
            int _InsertOffset = _Offset;

            #region Expand the _Cycle
            // Grows only when the span would fill more than half the array; otherwise the live
            // buckets are slid in place, so frequent moves stay cheap.
            if (((_High - _Low) * 2 > _Cycle.Length))
            {
                int _NewLength = _Cycle.Length * 2;
                // Doubling may still fall short when a priority lands far away, so the length is
                // at least the whole span.
                if (_High - _Low > _NewLength)
                {
                    _NewLength = _High - _Low;
                }
                Stack<T>[] _NewCycle = _Cycle;
                _Cycle = new Stack<T>[_NewLength];
                // Centres the occupied span with a third of the free slots below it, leaving
                // headroom for lower priorities. Example: length 512 and span 100 give (512-100)/3
                // = 137.
                _Position = (_Cycle.Length - (_High - _Low)) / 3;
                _Offset = _Low - _Position;
                #region Point the items into the correct position.
                for (int ii = _LastItem; ii >= _InsertPosition; ii--)
                {
                    _Cycle[ii + _InsertOffset - _Offset] = _NewCycle[ii];
                }
                #endregion
                return;
            }
            #endregion

            #region Shifting the _Cycle
            _Position = (_Cycle.Length - (_High - _Low)) / 3;
            _Offset = _Low - _Position;
            if (_Offset < _InsertOffset)    // shift to the right
            {
                // Moving right copies from the top down so no bucket is overwritten before it has
                // been moved.
                for (int ii = _LastItem; ii >= _InsertPosition; ii--)
                {
                    Stack<T> _Moved = _Cycle[ii];
                    _Cycle[ii] = null;
                    _Cycle[ii + _InsertOffset - _Offset] = _Moved;
                }
            }
            else
            {
                // Moving left copies from the bottom up for the same reason.
                for (int ii = _InsertPosition; ii <= _LastItem; ii++)
                {
                    Stack<T> _Moved = _Cycle[ii];
                    _Cycle[ii] = null;
                    _Cycle[ii + _InsertOffset - _Offset] = _Moved;
                }
            }
            #endregion

            #region Pointing the slots outside the occupied range into null
            // the items from 0 until the Min position have to be cleared from memory.
            for (int ii = 0; ii < _Position; ii++)
            {
                _Cycle[ii] = null;
            }
            // Slots above the new high end may still hold stale references left behind by the
            // move.
            for (int ii = _High - _Offset; ii < _Cycle.Length; ii++)
            {
                _Cycle[ii] = null;
            }
            #endregion
        }

        /// <summary>
        /// Reuses a pooled Stack&lt;T&gt;; if there is no old Stack&lt;T&gt;, create a new Stack&lt;T&gt;.
        /// </summary>
        /// <returns>Stack instance.</returns>
        private Stack<T> _ReuseOrCreateBag()
        {
            if (_Pool.Count > 0)
            {
                return _Pool.Pop();
            }
            return new Stack<T>();
        }
        #endregion
    }
}
