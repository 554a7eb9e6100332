/*
 * Keeps an unordered set of map objects in a dictionary used only for its keys, and caches their
 * combined bounding extent. Add grows the cached extent in place, Remove marks it stale only when
 * the removed object touched one of its edges, and the Extent getter rebuilds it lazily by
 * scanning every member. Each mutation raises Changed, but between BeginChange and EndChange the
 * notification is deferred and raised once when the outermost EndChange runs. BeginChange holds
 * the SyncRoot monitor until the matching EndChange, so the two calls must be paired on one
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    public class MapObjectsSet : ICollection<MapObject>, ICloneable
    {
        /// <summary>
        /// Keys are the members; the int values are always stored as 0 and never read.
        /// </summary>
        private Dictionary<MapObject, int> _Table;

        /// <summary>
        /// Nesting depth of BeginChange calls; while it is above zero, _OnChanged only records that
        /// a change happened.
        /// </summary>
        private int _LockCount = 0;
        private bool _IsChanged = false;
        /// <summary>
        /// Cached single member handed out by GetElement; cleared by Clear and by removing that
        /// object.
        /// </summary>
        private MapObject _HeadElement = null;
        public MapObjectsSet()
        {
            _Table = new Dictionary<MapObject, int>();
            SyncRoot = this;
        }

        /// <summary>
        /// Copies through Dictionary.Add, so a null or duplicate entry in the source collection
        /// throws, and no Changed event is raised.
        /// </summary>
        public MapObjectsSet(ICollection<MapObject> mapObjects) : this()
        {
            foreach (MapObject mapObject in mapObjects)
            {
                _Table.Add(mapObject, 0);
            }
            SyncRoot = this;
        }
        /// <summary>
        /// Copies the larger set, then toggles each member of the smaller one: present ones are
        /// removed and absent ones added. Example: a = {1, 2}, b = {2, 3, 4} copies b, then adds 1
        /// and removes 2, giving {1, 3, 4}.
        /// </summary>
        public static MapObjectsSet SymmetricDifference(MapObjectsSet a, MapObjectsSet b)
        {
            var set = new MapObjectsSet();
            if (a.Count < b.Count)
            {
                set.AddRange(b);
                foreach (MapObject mapObject in a)
                {
                    if (set.Contains(mapObject))
                        set.Remove(mapObject);
                    else
                        set.Add(mapObject);
                }
            }
            else
            {
                set.AddRange(a);
                foreach (MapObject mapObject in b)
                {
                    if (set.Contains(mapObject))
                        set.Remove(mapObject);
                    else
                        set.Add(mapObject);
                }
            }
            return set;
        }

        /// <summary>
        /// Valid only while _IsInvalidExtent is false; otherwise it may be stale and the Extent
        /// getter recomputes it.
        /// </summary>
        private ExtentF _Extent = ExtentF.Empty;
        private bool _IsInvalidExtent = true;

        private void _UpdateExtent()
        {
            if (!_IsInvalidExtent)
            {
                return;
            }

            // An empty set yields ExtentF.Empty and stays flagged invalid, so every later read
            // rescans.
            if (_Table.Count == 0)
            {
                _Extent = ExtentF.Empty;
                _IsInvalidExtent = true;
                return;
            }
            var xMin = float.MaxValue;
            var yMin = float.MaxValue;
            var xMax = float.MinValue;
            var yMax = float.MinValue;

            foreach (var mapObject in _Table.Keys)
            {
                var extent = mapObject.Geometry.Extent;
                if (extent.XMin < xMin)
                {
                    xMin = extent.XMin;
                }
                if (extent.XMax > xMax)
                {
                    xMax = extent.XMax;
                }
                if (extent.YMin < yMin)
                {
                    yMin = extent.YMin;
                }
                if (extent.YMax > yMax)
                {
                    yMax = extent.YMax;
                }
            }

            _Extent = new ExtentF(xMin, yMin, xMax, yMax, 0);
            _IsInvalidExtent = false;
        }

        /// <summary>
        /// Inside a BeginChange block the event is postponed by setting the flag that EndChange
        /// checks.
        /// </summary>
        private void _OnChanged()
        {
            if (_LockCount > 0)
            {
                _IsChanged = true;
            } else {
                if (Changed != null)
                {
                    this.Changed(this, EventArgs.Empty);                    
                }
            }
        }

        /// <summary>
        /// Widens the cached extent to include a newly added object's bounds; Add calls it only
        /// while the cache is valid, because widening a stale extent would not make it correct.
        /// </summary>
        private void _ExpandExtent(ExtentF extent)
        {
            if (extent.XMin < _Extent.XMin)
            {
                _Extent.XMin = extent.XMin;
            }
            if (extent.YMin < _Extent.YMin)
            {
                _Extent.YMin = extent.YMin;
            }
            if (extent.XMax > _Extent.XMax)
            {
                _Extent.XMax = extent.XMax;
            }
            if (extent.YMax > _Extent.YMax)
            {
                _Extent.YMax = extent.YMax;
            }
        }

        public void Add(MapObject item)
        {
            if (null == item)
            {
                throw new ArgumentNullException();
            }

            lock (SyncRoot)
            {
                // Dictionary.Add throws on an object already in the set, so duplicates are
                // rejected rather than ignored.
                _Table.Add(item, 0);
                if (!_IsInvalidExtent)
                {
                    _ExpandExtent(item.Geometry.Extent);
                }
            }

            _OnChanged();
        }

        public void Clear()
        {
            // Clearing an empty set returns without raising Changed.
            if (_Table.Count == 0)
            {
                return;
            }

            lock (SyncRoot)
            {
                _Table.Clear();
                _HeadElement = null;
                _IsInvalidExtent = true;
            }
            _OnChanged();
        }

        public bool Contains(MapObject item)
        {
            return _Table.ContainsKey(item);
        }

        public void CopyTo(MapObject[] array, int arrayIndex)
        {
            _Table.Keys.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _Table.Count; }
        }

        bool ICollection<MapObject>.IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(MapObject item)
        {
            lock (SyncRoot)
            {
                if (!_Table.Remove(item))
                {
                    return false;
                }

                if (_HeadElement == item)
                {
                    _HeadElement = null;
                }
                // Removing an object strictly inside the cached bounds cannot shrink them, so the
                // cache is kept; if any of its edges equals a cached edge the bounds may shrink,
                // so a full rescan is scheduled. Example: with a cache of (0,0)-(10,10), removing
                // (2,2)-(5,5) keeps it, while removing (0,3)-(4,4) invalidates it.
                if (!_IsInvalidExtent)
                {
                    if (item.Geometry != null)
                    {
                        var extent = item.Geometry.Extent;
                        if (extent.XMin == _Extent.XMin || extent.YMin == _Extent.YMin ||
                            extent.XMax == _Extent.XMax || extent.YMax == _Extent.YMax)
                        {
                            this._IsInvalidExtent = true;
                        }                        
                    }
                }
            }
            _OnChanged();
            return true;
        }

        public IEnumerator<MapObject> GetEnumerator()
        {
            return _Table.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Holding the monitor keeps the batch together against other locking callers; Add
        /// re-enters the same monitor, which Monitor permits. Each Add still raises Changed unless
        /// the call sits inside BeginChange.
        /// </summary>
        public void AddRange(ICollection<MapObject> mapObjects)
        {
            lock (SyncRoot)
            {
                foreach (var item in mapObjects)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Enters the SyncRoot monitor and leaves it held; only the matching EndChange releases it.
        /// The outermost call resets the pending-change flag.
        /// </summary>
        public void BeginChange()
        {
            if (_LockCount == int.MaxValue)
            {
                throw new Exception();
            }

            Monitor.Enter(SyncRoot);
            if (_LockCount == 0)
            {
                _IsChanged = false;
            }
            _LockCount++;
        }

        public ExtentF Extent
        {
            get
            {
                if (this._IsInvalidExtent)
                {
                    _UpdateExtent();
                }
                return this._Extent;
            }
        }

        /// <summary>
        /// Lock object for Add, Remove, Clear, AddRange and change blocks; it starts as the set
        /// itself and can be replaced.
        /// </summary>
        public object SyncRoot { get; set; }

        #region 그룹화 - 대용량 데이터에 대한 속도 향상을 위해서...
        /// <summary>
        /// Undoes one BeginChange level; at the outermost level it raises Changed once if anything
        /// changed in between, then releases the monitor, which must happen on the thread that
        /// called BeginChange.
        /// </summary>
        public void EndChange()
        {
            if (_LockCount <= 0)
            {
                throw new Exception();
            }
            _LockCount--;
            if (_LockCount == 0 && _IsChanged)
            {
                _OnChanged();
                _IsChanged = false;
            }
            Monitor.Exit(SyncRoot);
        }


        public MapObjectsSet Clone()
        {
            return new MapObjectsSet(this);                        
        }

        /// <summary>
        /// Returns the sole member when the set holds exactly one object, and null for empty or
        /// larger sets; the result is cached in _HeadElement.
        /// </summary>
        public MapObject GetElement()
        {
            if (_Table.Count != 1)
            {
                return null;
            }
            if (_HeadElement == null && _Table.Count >= 1)
            {
                foreach (var o in _Table.Keys)
                {
                    _HeadElement = o;
                    break;
                }
            }
            return _HeadElement;
        }

        public MapObject[] ToArray()
        {
            var mapObjects = new MapObject[_Table.Count];
            this._Table.Keys.CopyTo(mapObjects, 0);
            return mapObjects;
        }
        #endregion
        
        /// <summary>
        /// Lets a single object be used wherever a set is expected; a null object throws
        /// ArgumentNullException from Add.
        /// </summary>
        public static implicit operator MapObjectsSet(MapObject mapObject)
        {
            var set = new MapObjectsSet();
            set.Add(mapObject);
            return set;
        }

        public event EventHandler Changed;
    }
}
