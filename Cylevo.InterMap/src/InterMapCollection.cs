/*
 * Holds an ordered list of child map objects and turns every add, remove and in-place swap into
 * checks and notifications. Changes first go through Demand, which asks the security manager for
 * edit rights on the collection's parent when that parent is a protected object. Enumeration walks
 * a snapshot of the list and skips protected members the caller may not read, so name lookups and
 * FindByName only see readable members. Forwarding of member property changes is wired lazily:
 * members carry the forwarding handler only while ItemPropertyChanged has subscribers, and Insert
 * and _Remove test the same condition to stay consistent. Serialization stores each member under a
 * key made of a fixed prefix plus its Id, and the deserializing constructor rebuilds the list from
 * those keys.
 */
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace Cylevo.InterMap
{
    [Serializable]
    public abstract class InterMapCollection : InterMapObject, IEnumerable<InterMapObject>
    {
        /// <summary>
        /// Walks a private copy of the members, so changing the collection during a loop does not
        /// disturb it, and yields a protected object only when the security manager grants read
        /// access.
        /// </summary>
        protected class InterMapEnumerator<T> : IEnumerator<T>  where T : InterMapObject
        {
            private readonly List<T> _list;
            /// <summary>
            /// -1 means before the first element; Current is only meaningful after MoveNext has
            /// returned true.
            /// </summary>
            private int _index = -1;

            internal InterMapEnumerator(T[] interMapObjects)
            {
                _list = new List<T>(interMapObjects);
                Reset();
            }

            public void Dispose() { }

            /// <summary>
            /// Advances until it finds a readable member. Example: with members [A, B (protected,
            /// no read right), C], the first call returns true on A at index 0, the second skips B
            /// and stops on C at index 2, and the third steps to 3 and returns false. Reaching the
            /// end resets the index to -1, so a further MoveNext starts over from the first member.
            /// </summary>
            public bool MoveNext()
            {
                while (_index < _list.Count)
                {
                    _index++;
                    if (_index >= _list.Count)
                    {
                        Reset();
                        return false;
                    }

                    InterMapObject interMapObject = _list[_index];
                    if (interMapObject is ProtectedObject)
                    {
                        if (SecurityManager.HasPermission(interMapObject as ProtectedObject, ActionType.Read))
                            return true;
                    }
                    else
                        return true;
                }

                Reset();
                return false;
            }

            public void Reset()
            {
                _index = -1;
            }

            /// <summary>
            /// Both Current accessors index the list directly, so reading them before MoveNext or
            /// after it returned false throws.
            /// </summary>
            T IEnumerator<T>.Current => _list[_index];
            public object Current => _list[_index];
        }

        private const int DEMO_COUNT_LIMIT = 2;
        /// <summary>
        /// Serialization key prefix for members; the deserializing constructor recognises members
        /// only by this prefix, so base fields such as Id and Name are not mistaken for members.
        /// </summary>
        private const string MEMBER_NAME_START = "InterMapCollectionMember";
        // коллекция объектов
        private List<InterMapObject> _mapObjects;

        /// <summary>
        /// Scans every entry of the serialization info and keeps those whose key starts with the
        /// member prefix. Each member is given this collection as Parent while its own
        /// notifications are suppressed, so loading reports no change. Any failure is wrapped in an
        /// exception naming the concrete type, and the constructing flag is cleared in finally
        /// either way.
        /// </summary>
        protected InterMapCollection(SerializationInfo information, StreamingContext context) : base(information, context)
        {
            IsConstructingOrCloning = true;
            _mapObjects = new List<InterMapObject>();

            try
            {
                SerializationInfoEnumerator enumerator = information.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var entry = enumerator.Current;
                    if (entry.Name.StartsWith(MEMBER_NAME_START))
                    {
                        var value = entry.Value;
                        // A null entry passes the cast and is skipped below; a value of another
                        // type makes the cast throw, which ends in the catch.
                        InterMapObject interMapObject = (InterMapObject)value;
                        if (interMapObject != null)
                        {
                            interMapObject.SupressPropertyChanged();
                            interMapObject.Parent = this;
                            interMapObject.ResumePropertyChanged();
                            _mapObjects.Add(interMapObject);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = string.Format(Exceptions.Str_DeserializationError,this.GetType());
                throw new Exception(message, ex);
            }
            finally
            {
                IsConstructingOrCloning = false;
            }
        }

        protected InterMapCollection()
        {
            _mapObjects = new List<InterMapObject>();
        }

        /// <summary>
        /// Returns true both when the item was removed and when it was not a member; a non-member
        /// returns before Demand, so no permission check runs for it. A member is detached (Parent
        /// set to null) before it leaves the list, its forwarding handler is dropped only while
        /// forwarding is active, and then structure-changed and collection-changed notifications
        /// fire in that order.
        /// </summary>
        private bool _Remove(InterMapObject interMapObject)
        {
            if (!this.Contains(interMapObject))
                return true;
            Demand();
            
            interMapObject.Parent = null;
            _mapObjects.Remove(interMapObject);
            if (ItemPropertyChangedEvent != null)
                ((INotifyPropertyChanged)interMapObject).PropertyChanged -= new PropertyChangedEventHandler(InterMapObject_PropertyChanged);
            OnStructureChanged();
            OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove,interMapObject));
            return true;
        }

        /// <summary>
        /// Generic enumerator over a snapshot; like the public GetEnumerator it filters out
        /// unreadable protected members.
        /// </summary>
        IEnumerator<InterMapObject> IEnumerable<InterMapObject>.GetEnumerator()
        {
            return new InterMapEnumerator<InterMapObject>(_mapObjects.ToArray());
        }

        private event EventHandler ItemChanged;
        private event EventHandler<PropertyChangedEventArgs> ItemPropertyChangedEvent;

        public event CollectionChangeEventHandler CollectionChanged;

        /// <summary>
        /// The first subscriber attaches the forwarding handler to every current member and the
        /// last one to leave detaches it from all, so members carry no handler while nobody
        /// listens. Removing a freshly created delegate works because delegate equality compares
        /// target and method.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ItemPropertyChanged
        {
            add
            {
                if (ItemPropertyChangedEvent == null)
                {
                    foreach (InterMapObject o in _mapObjects)
                        ((INotifyPropertyChanged)o).PropertyChanged += new PropertyChangedEventHandler(InterMapObject_PropertyChanged);
                }
                ItemPropertyChangedEvent += value;
            }
            remove { ItemPropertyChangedEvent -= value; if (ItemPropertyChangedEvent ==null) 
                {
                    foreach (InterMapObject o in _mapObjects)
                        ((INotifyPropertyChanged)o).PropertyChanged -= new PropertyChangedEventHandler(InterMapObject_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Re-raises a member's change with the member, not the collection, as sender.
        /// </summary>
        private void InterMapObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChangedEvent?.Invoke(sender, e);
        }

        public virtual bool Contains(InterMapObject interMapObject)
        {
            return _mapObjects.Contains(interMapObject);
        }

        /// <summary>
        /// Compares names ignoring case under the current culture, and because it enumerates
        /// through the filtering enumerator, a protected member the caller cannot read does not
        /// count as present.
        /// </summary>
        public virtual bool Contains(string name)
        {
            return this.Any(obj => string.Equals(obj.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        public virtual IEnumerator GetEnumerator()
        {
            return new InterMapEnumerator<InterMapObject>(ToArray());
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            foreach(var mo in _mapObjects)
                info.AddValue(MEMBER_NAME_START + mo.Id.ToString(), mo);
        }

        public override string ToString()
        {
            // Uses the base text (the Name) when it is non-empty, otherwise the type name followed
            // by " Count:3" for three members.
            if (base.ToString() != string.Empty) return base.ToString();
            return string.Format("{0} Count:{1}",this.GetType(),this.Count);
        }

        public InterMapObject[] FindByName(string name)
        {
            return FindByName(name, false);
        }
        /// <summary>
        /// Exact mode compares whole names ignoring case; partial mode lowercases both sides and
        /// matches substrings, so "road" finds "Main Road 2". Unreadable protected members are
        /// skipped by the enumeration.
        /// </summary>
        public InterMapObject[] FindByName(string name,bool partial)
        {
            List<InterMapObject> interMapObjects = new List<InterMapObject>();

            foreach (InterMapObject interMapObject in this)
            {
                if ((!partial && string.Equals(interMapObject.Name, name, StringComparison.CurrentCultureIgnoreCase))
                   || (partial && interMapObject.Name.ToLower().Contains(name.ToLower())))
                    interMapObjects.Add(interMapObject);
            }

            return interMapObjects.ToArray();
        }

        /// <summary>
        /// Returns defaultName unchanged when it is free. Otherwise the greedy regex strips only
        /// the last digit: "Layer2" gives base "Layer" and first candidate "Layer 1", while "Layer
        /// 12" gives base "Layer 1" and first candidate "Layer 1 1". A name of digits only, such as
        /// "7", leaves an empty base, so it falls back to "7" and tries "7 1".
        /// </summary>
        public string GetUniqueName(string defaultName)
        {
            string name = defaultName;
            if (!Contains(name)) return defaultName;
            Regex regex = new Regex("(.*)\\d+$");
            Match match = regex.Match(defaultName);

            if (match.Success)
                name = match.Groups[1].Value;
            if (name == "")
                name = defaultName;
            // Counts up from 1 until Contains reports the candidate free; that check ignores case
            // and unreadable members.
            int num = 1;
            while (true)
            {
                string str = name + " " + num;
                if (!Contains(str))
                {
                    name = str;
                    break;
                }
                else
                    ++num;
            }
            return name;
        }

        public int IndexOf(InterMapObject interMapObject)
        {
            return _mapObjects.IndexOf(interMapObject);
        }

        public InterMapObject[] ToArray()
        {
            return _mapObjects.ToArray();
        }

        /// <summary>
        /// After the base copy, replaces the list with clones made by each member's CreateClone;
        /// each clone keeps the Parent its original had, and no forwarding handlers are attached to
        /// the clones.
        /// </summary>
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);
            if (source is InterMapCollection collection)
            {
                _mapObjects = collection._mapObjects.Select(o => o.CreateClone()).ToList();
            }
        }

        /// <summary>
        /// Collections have no preview, so GetPreview on one throws NotSupportedException.
        /// </summary>
        protected override Bitmap CreatePreview(Size size) { throw new NotSupportedException(); }

        /// <summary>
        /// The edit check targets the parent, not the collection; when the parent is null or not a
        /// ProtectedObject, no check is made.
        /// </summary>
        protected void Demand()
        {
            if (this.Parent is ProtectedObject)
                SecurityManager.Demand(this.Parent as ProtectedObject, ActionType.Edit);
        }

        /// <summary>
        /// Live list for subclasses; changes made through it skip Demand, notifications and handler
        /// wiring.
        /// </summary>
        protected List<InterMapObject> List => _mapObjects;

        /// <summary>
        /// An item already present is ignored; otherwise it is appended through Insert, which
        /// performs the checks and notifications.
        /// </summary>
        public virtual void Add(InterMapObject interMapObject)
        {
            if (Contains(interMapObject))
                return;
            this.Insert(_mapObjects.Count, interMapObject);
        }

        /// <summary>
        /// Tells the parent about the change, with "OnCollectionChanged" as the property name and a
        /// redraw requested, then raises CollectionChanged.
        /// </summary>
        protected virtual void OnCollectionChanged(CollectionChangeEventArgs e)
        {
            Parent?.OnPropertyChanged(nameof(OnCollectionChanged));
            CollectionChanged?.Invoke(this, e);
        }

        protected virtual void OnItemChanged(EventArgs e)
        {
            Parent?.OnPropertyChanged(nameof(OnItemChanged));
            ItemChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool Remove(InterMapObject interMapObject)
        {
            return _Remove(interMapObject);
        }

        /// <summary>
        /// An index outside 0..Count-1 throws from the list indexer before _Remove runs.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            _Remove(_mapObjects[index]);
        }

        /// <summary>
        /// Depth-first: each member is followed by all of its descendants, so members A (children
        /// A1, A2) and B give [A, A1, A2, B].
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            List<InterMapObject> allChildrens = new List<InterMapObject>();
            foreach (InterMapObject lm in _mapObjects)
            {
                allChildrens.Add(lm);
                allChildrens.AddRange(lm.GetChildren());
            }
            return allChildrens.ToArray();
        }

        public virtual bool IsFixedSize => false;
        public virtual bool IsReadOnly => false;
        public int Count => _mapObjects.Count;
        public bool IsSynchronized => true;
        public object SyncRoot => this._mapObjects;

        /// <summary>
        /// The setter replaces an entry in place after Demand, without changing Parent, handler
        /// wiring or raising any event; Swap relies on it.
        /// </summary>
        public InterMapObject this[int index]
        {
            get => _mapObjects[index];
            internal set
            {
                Demand();
                _mapObjects[index] = value;
            }
        }

        /// <summary>
        /// Returns null when no member has the Id; unlike enumeration, this lookup does no read
        /// check.
        /// </summary>
        public InterMapObject this[Guid id] { get => _mapObjects.FirstOrDefault(obj => obj.Id.Equals(id)); }

        /// <summary>
        /// Iterates a copy because each Remove changes the live list; every removal detaches the
        /// member and notifies. Demand runs once here and again for each member inside _Remove.
        /// </summary>
        public void Clear()
        {
            Demand();
            List<InterMapObject> objectsCopy = new List<InterMapObject>(_mapObjects);
            foreach(InterMapObject obj in objectsCopy)
                this.Remove(obj);
            _mapObjects.Clear();
        }

        /// <summary>
        /// Unlike Add there is no duplicate check. The member's Parent is set to this collection's
        /// own Parent, and the forwarding handler is attached only while ItemPropertyChanged has
        /// listeners.
        /// </summary>
        public void Insert(int index, InterMapObject interMapObject)
        {
            Demand();
            _mapObjects.Insert(index, interMapObject);
            interMapObject.Parent = Parent;
            if (ItemPropertyChangedEvent != null)
                ((INotifyPropertyChanged)interMapObject).PropertyChanged += new PropertyChangedEventHandler(InterMapObject_PropertyChanged);
            OnStructureChanged();
            OnCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, interMapObject));
        }

        /// <summary>
        /// Gives the object a new Id and a name made from its current name plus the clone suffix,
        /// made unique in this collection by GetUniqueName, then appends it through Add.
        /// </summary>
        internal InterMapObject Paste(InterMapObject interMapObject)
        {
            Demand();
            interMapObject.Id = Guid.NewGuid();
            interMapObject.Name = GetUniqueName(interMapObject.Name + Strings.Str_CloneName);
            Add(interMapObject);
            return interMapObject;
        }
        /// <summary>
        /// Both objects must be members: IndexOf returns -1 for an absent one, and the indexer then
        /// throws. Going through the internal indexer means no collection-changed event fires.
        /// </summary>
        internal void Swap(InterMapObject object1,InterMapObject object2)
        {
            Demand();
            int index1 = this.IndexOf(object1);
            int index2 = this.IndexOf(object2);
            this[index1] = object2;
            this[index2] = object1;
        }
    }
}
