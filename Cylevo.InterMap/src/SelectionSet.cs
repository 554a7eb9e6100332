using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Holds selected map objects in insertion order, with a hashtable keyed by layer id followed
    /// by object id to reject duplicates, and keeps a running extent that encloses every member's
    /// geometry.
    /// </summary>
    public class SelectionSet : System.Collections.IEnumerable
    {
        private bool _IsChangingSelection;
        private System.Collections.Generic.List<MapObject> _SelectionSet;
        private System.Collections.Hashtable _MapObjects;
        private MapRenderer _MapRenderer;
        private Cylevo.InterMap.Geometry.ExtentF _Extent;
        private bool _IsFireChangeEvent;

        internal SelectionSet(MapRenderer mapRenderer)
        {
            _MapRenderer = mapRenderer;

            _SelectionSet = new System.Collections.Generic.List<MapObject>();
            _MapObjects = new System.Collections.Hashtable();

            _IsFireChangeEvent = true;
        }

        private void _SelectionChanged()
        {
            // While a Begin/End block is open every change is swallowed; EndSelectionChanging
            // raises a single event afterwards.
            if (_IsChangingSelection)
                return;

            // Only the set that the renderer currently treats as active raises the event; other
            // SelectionSet instances change silently. IsFireChangeEvent lets internal callers mute
            // it without a Begin/End pair.
            if (_IsFireChangeEvent == true && Equals(_MapRenderer.ActiveSelection) == true && _MapRenderer.SelectionChangedHandler != null)
            {
                _MapRenderer.SelectionChangedHandler(this, null);
            }
        }


        /// <summary>
        /// Begins changing the selection set.
        /// </summary>
        /// <remarks>
        /// The Selection.SelectionChangedHandler event is not fired until EndSelectionChanging is called.
        /// </remarks>
        public void BeginSelectionChanging()
        {
            // Calls cannot nest: a second Begin before End throws, as does End without Begin.
            if (_IsChangingSelection)
                throw (new Exception());

            _IsChangingSelection = true;
        }

        /// <summary>
        /// Ends the selection update.
        /// </summary>
        /// <remarks>
        /// The Selection.SelectionChangedHandler event is fired at this time.
        /// </remarks>
        public void EndSelectionChanging()
        {
            if (!_IsChangingSelection)
                throw (new Exception());

            // The flag must be cleared before OnChange, otherwise _SelectionChanged would return
            // early and the closing event would be lost.
            _IsChangingSelection = false;
            OnChange();
        }

        /// <summary>
        /// Fires the Selection.SelectionChangedHandler event.
        /// </summary>
        public void OnChange()
        {
            _SelectionChanged();
        }

        /// <summary>
        /// Adds selections from a map objects array to this selection.
        /// </summary>
        /// <param name="mapObjects"></param>
        public void AddRange(MapObject[] mapObjects)
        {
            foreach (MapObject item in mapObjects)
            {
                // Objects without a layer cannot form a key, and objects without geometry cannot
                // contribute to the extent, so both are skipped.
                if (item.Layer == null || item.Geometry == null)
                    continue;

                // The key joins the two ids with a separator, so layer 1 with object 23 and layer
                // 12 with object 3 give distinct keys.
                string key = item.Layer.Id.ToString() + "|" + item.Id.ToString();
                if (_MapObjects.ContainsKey(key) == false)
                {
                    _SelectionSet.Add(item);
                    _MapObjects.Add(key, item);

                    // The first member's extent is taken whole; later members only widen it, so
                    // the extent never shrinks here.
                    if (_Extent == ExtentF.Empty)
                    {
                        _Extent = item.Geometry.Extent;
                    }
                    else
                    {
                        _Extent.XMin = Math.Min(item.Geometry.Extent.XMin, _Extent.XMin);
                        _Extent.YMin = Math.Min(item.Geometry.Extent.YMin, _Extent.YMin);
                        _Extent.XMax = Math.Max(item.Geometry.Extent.XMax, _Extent.XMax);
                        _Extent.YMax = Math.Max(item.Geometry.Extent.YMax, _Extent.YMax);
                    }
                }
            }
            // Fires once after the whole batch rather than once per item, and fires even when
            // nothing new was added.
            _SelectionChanged();
        }

        /// <summary>
        /// Adds a MapObject to the current selection set.
        /// </summary>
        /// <param name="value">The MapObject to add to the current selection.</param>
        public void Add(MapObject value)
        {
            if (value.Layer == null)
                return;

            if (value.Geometry == null)
                return;

            string key = value.Layer.Id.ToString() + "|" + value.Id.ToString();
            if (_MapObjects.ContainsKey(key) == false)
            {
                _SelectionSet.Add(value);
                _MapObjects.Add(key, value);

                if (_Extent == ExtentF.Empty)
                {
                    _Extent = value.Geometry.Extent;
                }
                else
                {
                    _Extent.XMin = Math.Min(value.Geometry.Extent.XMin, _Extent.XMin);
                    _Extent.YMin = Math.Min(value.Geometry.Extent.YMin, _Extent.YMin);
                    _Extent.XMax = Math.Max(value.Geometry.Extent.XMax, _Extent.XMax);
                    _Extent.YMax = Math.Max(value.Geometry.Extent.YMax, _Extent.YMax);
                }

                // The handler runs after the extent is widened, so a listener reading Extent at
                // this point sees the new bounds.
                _SelectionChanged();
            }
        }

        /// <summary>
        /// Adds the objects of another selection set to the current selection set.
        /// </summary>
        /// <param name="value">The selection set to combine with the current set.</param>
        public void Add(SelectionSet value)
        {
            // Each item goes through Add(MapObject), which also drops objects without geometry and
            // raises one event per added item.
            foreach (MapObject item in value)
            {
                if (item.Layer == null)
                    continue;

                string key = item.Layer.Id.ToString() + "|" + item.Id.ToString();
                if (_MapObjects.ContainsKey(key) == false)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Removes a MapObject from the current selection set.
        /// </summary>
        /// <param name="mapObject">The MapObject to remove from the current selection set.</param>
        public void Remove(MapObject mapObject)
        {
            if (mapObject.Layer == null)
                return;

            if (mapObject.Geometry == null)
                return;

            string key = mapObject.Layer.Id.ToString() + "|" + mapObject.Id.ToString();
            if (_MapObjects.ContainsKey(key) == true)
            {
                // Removes the stored instance found by key rather than the argument, since the
                // caller may pass a different object with the same layer and id.
                _SelectionSet.Remove(_MapObjects[key] as MapObject);
                _MapObjects.Remove(key);
                // Like Add, the event fires after the extent is updated below.
                if (_SelectionSet.Count == 0)
                {
                    _Extent = ExtentF.Empty;
                }
                else
                {
                    // Removing an object can shrink the bounds, so the extent is rebuilt from all
                    // remaining members instead of adjusted; this costs one pass over the set.
                    _Extent = _SelectionSet[0].Geometry.Extent;
                    foreach (MapObject item in _SelectionSet)
                    {
                        _Extent.XMin = Math.Min(_Extent.XMin, item.Geometry.Extent.XMin);
                        _Extent.YMin = Math.Min(_Extent.YMin, item.Geometry.Extent.YMin);
                        _Extent.XMax = Math.Max(_Extent.XMax, item.Geometry.Extent.XMax);
                        _Extent.YMax = Math.Max(_Extent.YMax, item.Geometry.Extent.YMax);
                    }
                }
                _SelectionChanged();
            }
        }

        /// <summary>
        /// Retrieves an enumerator which iterates the map objects in the selection set.
        /// </summary>
        /// <returns>An enumerator which iterates the map objects in the selection set.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _SelectionSet.GetEnumerator();
        }

        /// <summary>
        /// Removes all objects from the selection set.
        /// </summary>
        public void Clear()
        {
            _SelectionSet.Clear();
            _MapObjects.Clear();
            _Extent = ExtentF.Empty;
            _SelectionChanged();
        }

        /// <summary>
        /// Determines whether the selection set contains a given MapObject.
        /// </summary>
        /// <param name="value">The MapObject to check for.</param>
        /// <returns>true if the selection set contains the specified MapObject; otherwise, false.</returns>
        public bool Contains(MapObject value)
        {
            // Objects missing a layer or geometry are never stored, so they are reported as absent
            // without a lookup.
            if (value.Layer == null)
                return false;

            if (value.Geometry == null)
                return false;

            string key = value.Layer.Id.ToString() + "|" + value.Id.ToString();
            return _MapObjects.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the selection set contains a given primitive.
        /// </summary>
        /// <param name="value">The primitive to check for.</param>
        /// <returns>true if the selection set contains the specified primitive; otherwise, false.</returns>
        public bool Contains(Primitive value)
        {
            // Unlike Contains(MapObject), this is a linear scan comparing geometries with Equals,
            // and a null value throws.
            foreach (MapObject item in _SelectionSet)
            {
                if (value.Equals(item.Geometry) == true)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the MapObject for a specified primitive.
        /// </summary>
        /// <param name="value">The primitive to find a corresponding MapObject for.</param>
        /// <returns>The MapObject of the specified primitive if it exists in the selection set; otherwise, null.</returns>
        public MapObject GetObjectForPrimitive(Primitive value)
        {
            // Returns the first member whose geometry matches; later matches are ignored.
            if (value == null)
                return null;

            foreach (MapObject item in _SelectionSet)
            {
                if (value.Equals(item.Geometry) == true)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Internal switch that suppresses the change event entirely; it is independent of the
        /// Begin/End block.
        /// </summary>
        internal bool IsFireChangeEvent
        {
            get { return _IsFireChangeEvent; }
            set { _IsFireChangeEvent = value; }
        }

        /// <summary>
        /// Returns an extent which encloses all of the objects in the selection set.
        /// </summary>
        /// <returns>An extent which encloses all of the objects in the selection set.</returns>
        public ExtentF Extent
        {
            get { return _Extent; }
        }

        /// <summary>
        /// Returns the number of objects in the selection set.
        /// </summary>
        /// <returns>The number of objects in the selection set.</returns>
        public int Count
        {
            get { return _SelectionSet.Count; }
        }

        /// <summary>
        /// Returns the map object at a given index within the selection set.
        /// </summary>
        /// <returns>The map object at a given index within the selection set.</returns>
        public MapObject this[int index]
        {
            // Indexes follow insertion order and shift down after a Remove.
            get { return _SelectionSet[index]; }
        }
    }
}
