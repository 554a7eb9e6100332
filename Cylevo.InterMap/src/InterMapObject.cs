/*
 * Base type of map objects: it holds Id, name, description, folder, enabled flag and parent, and
 * routes property changes into one notification path. OnPropertyChanged marks the owning project
 * and the object as changed and, when a redraw is requested, clears the preview cache and raises
 * the static NeedDraw if IsNeedRedraw agrees; then it raises the instance INotifyPropertyChanged
 * event and the static PropertyChanged. Notifications are muted while constructing or cloning, for
 * one object through SupressPropertyChanged, or for every object through the static switch.
 * GetObjectData writes the same keys the deserializing constructor reads, with the parent
 * optional. Cloning creates an instance through a parameterless constructor and copies fields via
 * CopyPropertiesFrom, which subclasses extend.
 */
using Cylevo.InterMap.Resources;
using Cylevo.InterMap.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
    [Serializable]
    public abstract class InterMapObject : ISerializable, INotifyPropertyChanged, ICloneable
    {
        // разделитель пути к объекту
        public const string PATH_SEPARATOR = "\\";
        // родительский объект
        private InterMapObject _parent;
        // сериализовать ли родителя
        private static bool serializeParent = true;
        /// <summary>
        /// Set by every reported change and by the Changed setter; copied on clone but not
        /// serialized.
        /// </summary>
        private bool _changed;
        /// <summary>
        /// Static, so a single switch mutes notifications for every object in the process.
        /// </summary>
        private static bool _isAllPropertyChangedSupressed;
        /// <summary>
        /// Per-object mute; there is no counting, so one Resume call undoes any number of Supress
        /// calls.
        /// </summary>
        private bool _isPropertyChangedSupressed;

        /// <summary>
        /// Static events are shared by all instances, and the sender identifies the object;
        /// ClearDelegates empties them.
        /// </summary>
        public static event EventHandler StructureChanged;
        public static event EventHandler PropertyChanged;
        public static event EventHandler NeedDraw;
        internal static event EventHandler ObjectSerialized;
        internal static event EventHandler ObjectDeserialized;

        internal abstract InterMapObject[] GetChildren();
        protected abstract Bitmap CreatePreview(Size size);

        public abstract Project OwnerProject { get; }

        public static bool EnableEvents => false;

        internal static bool SkipEvents => false;

        /// <summary>
        /// Read by GetObjectData; when false, Parent is written as null, so the parent's object
        /// graph is not serialized along with this object.
        /// </summary>
        internal static bool SerializeParent
        {
            get => serializeParent;
            set => serializeParent = value;
        }

        /// <summary>
        /// While true, OnPropertyChanged reports nothing and OnNeedDraw raises nothing.
        /// </summary>
        protected bool IsConstructingOrCloning { get; set; }

        public static void SupressAllPropertyChanged()
        {
            _isAllPropertyChangedSupressed = true;
        }

        public static void ResumeAllPropertyChanged()
        {
            _isAllPropertyChangedSupressed = false;
        }

        public void SupressPropertyChanged()
        {
            _isPropertyChangedSupressed = true;
        }

        public void ResumePropertyChanged()
        {
            _isPropertyChangedSupressed = false;
        }

        private static void OnObjectSerialized()
        {
            ObjectSerialized?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false without a project. A thematic map needs a redraw only if it is the
        /// project's current one, a map only if it is the current thematic map's Map, and a layer
        /// only if it is among that map's layers (false when there is no current map); any other
        /// object inside a project returns true.
        /// </summary>
        public bool IsNeedRedraw()
        {
            bool result = true;
            Project project = this.OwnerProject;
            
            if (project == null)
                return false;
            
            if (this is ThematicMap thematicMap)
                result = thematicMap == project.CurrentThematicMap;
            else if (this is Map map)
                result = map == project.CurrentThematicMap?.Map;
            else if (this is ThematicLayer layer)
                result = project.CurrentThematicMap?.ThematicLayers.Contains(layer)??false;
            
            return result;
        }

        private static void OnNeedDraw(InterMapObject sender)
        {
            if (sender.IsNeedRedraw())
                NeedDraw?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Preview cache keyed by size; emptied by every OnNeedDraw call, muted or not.
        /// </summary>
        private Dictionary<Size, Bitmap> _hashedPreviews = new Dictionary<Size, Bitmap>();
        // доступ
        private bool _enabled = true;
        private string _folder = string.Empty;
        private Guid _id = Guid.Empty;
        private string _name = string.Empty;
        private string _description = string.Empty;

        /// <summary>
        /// Both constructors pass through here, so a deserialized object first gets a fresh Id,
        /// which the stored one then replaces.
        /// </summary>
        internal InterMapObject()
        {
            IsConstructingOrCloning = true;
            _id = Guid.NewGuid();
            IsConstructingOrCloning = false;
        }

        /// <summary>
        /// Reads the fields under the keys GetObjectData writes; a missing key or wrong type is
        /// wrapped in an exception naming the concrete type. Fields are set directly, so no change
        /// notification fires, and ObjectDeserialized is raised only after every field has been
        /// read.
        /// </summary>
        protected InterMapObject(SerializationInfo information, StreamingContext context) : this()
        {
            try
            {
                _id = (Guid)information.GetValue("Id", typeof(Guid));
                _name = information.GetString("Name");
                _description = information.GetString("Description");
                _folder = information.GetString("Folder");
                _enabled = information.GetBoolean("Enabled");
                _parent = information.GetValue("Parent", typeof(InterMapObject)) as InterMapObject;
            }
            catch (Exception ex)
            {
                string message = string.Format(Exceptions.Str_DeserializationError,this.GetType());
                throw new Exception(message, ex);
            }
            if (ObjectDeserialized != null)
                ObjectDeserialized(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes handlers one by one from each invocation list, leaving all five static events
        /// empty; per-instance events are untouched.
        /// </summary>
        public static void ClearDelegates()
        {
            if (NeedDraw != null)
            {
                var needDraws = NeedDraw.GetInvocationList();
                foreach (EventHandler needDrawDelegate in needDraws)
                    NeedDraw -= needDrawDelegate;
            }

            if (StructureChanged != null)
            {
                var structureChangeds = StructureChanged.GetInvocationList();
                foreach (EventHandler structureChangedDelegate in structureChangeds)
                    StructureChanged -= structureChangedDelegate;
            }

            if (PropertyChanged != null)
            {
                var propertyChangeds = PropertyChanged.GetInvocationList();
                foreach (EventHandler propertyChangedDelegate in propertyChangeds)
                    PropertyChanged -= propertyChangedDelegate;
            }

            if (ObjectSerialized != null)
            {
                var objectSerializeds = ObjectSerialized.GetInvocationList();
                foreach (EventHandler objectSerializedDelegate in objectSerializeds)
                    ObjectSerialized -= objectSerializedDelegate;
            }

            if (ObjectDeserialized != null)
            {
                var objectDeserializeds = ObjectDeserialized.GetInvocationList();
                foreach (EventHandler objectDeserializedDelegate in objectDeserializeds)
                    ObjectDeserialized -= objectDeserializedDelegate;
            }
        }

        // создаёт превью для объекта, который полностью даёт контроль за размером создаваемого объекта
        protected static Bitmap CreateBitmapForTreeView(Symbol symbol, Size size)
        {
            // Leaves a 1-pixel margin on each side, so a 16x16 request asks the symbol for a 14x14
            // preview.
            int margin = 1; // граница вокруг превьюшки
            int width = size.Width - 2 * margin;
            int height = size.Height - 2 * margin;

            return symbol.CreatePreview(new Size(width, height));
        }

        /// <summary>
        /// The cache is cleared even while muted, so the next GetPreview renders again; raising
        /// NeedDraw also needs all three mute flags off.
        /// </summary>
        protected void OnNeedDraw()
        {
            _hashedPreviews.Clear();
            if (!IsConstructingOrCloning && !_isAllPropertyChangedSupressed && !_isPropertyChangedSupressed)
                OnNeedDraw(this);
        }

        /// <summary>
        /// Structure changes always request a redraw; CallerMemberName fills in
        /// "OnStructureChanged" as the property name.
        /// </summary>
        protected void OnStructureChanged()
        {
            OnPropertyChanged(true);
        }

        /// <summary>
        /// Order matters: project marked changed, redraw if requested, own flag set, trace line,
        /// then the instance event before the static one. A null or empty name skips only the
        /// trace; both events still fire with it.
        /// </summary>
        internal virtual void OnPropertyChanged(bool needRedraw, [CallerMemberName] string propertyName = null)
        {
            if (IsConstructingOrCloning || _isAllPropertyChangedSupressed || _isPropertyChangedSupressed)
                return;
            if (OwnerProject != null) OwnerProject.Changed = true;

            if (needRedraw)
                OnNeedDraw();

            _changed = true;

            if (!string.IsNullOrEmpty(propertyName))
                Trace.WriteLine("Изменено свойство '" + propertyName + "' у объекта " + this.GetType().Name + " (" + FullName + ").");
            
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            PropertyChangedEvent?.Invoke(this, e);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Used by setters with no argument, so the setter's own name is sent, as "Enabled" from
        /// the Enabled setter, and a redraw is always requested.
        /// </summary>
        internal void OnPropertyChanged([CallerMemberName] string callerName = null)
        {
            OnPropertyChanged(true,callerName);
        }

        public virtual void OnPaste(InterMapCollection collection)
        {
        }

        /// <summary>
        /// Needs a public parameterless constructor for Activator; failure becomes
        /// NotSupportedException. The new object's notifications are suppressed while copying and
        /// resumed in finally, so subclass copies that use setters do not mark the project changed.
        /// The clone keeps the source's Id; Paste assigns a new one afterwards.
        /// </summary>
        public virtual InterMapObject CreateClone()
        {
            InterMapObject result;

            //  пытаемся найти конструктор по умолчанию
            try
            {
                result = (InterMapObject)Activator.CreateInstance(this.GetType());
            }
            catch (Exception e)
            {
                throw new NotSupportedException(string.Format("Не удаётся клонировать объект типа {0}, поскольку он не имеет открытого конструктора по умолчанию",GetType()), e);
            }

            // защита от пересохранения в бд
            try
            {
                result.SupressPropertyChanged();
                //copy the fields
                result.CopyPropertiesFrom(this);
                return result;
            }
            finally
            {
                result.ResumePropertyChanged();
            }
        }

        /// <summary>
        /// Copies fields directly, bypassing setters and their checks; Parent and the changed flag
        /// are copied, the preview cache and event handlers are not.
        /// </summary>
        protected virtual void CopyPropertiesFrom(InterMapObject source)
        {
            _id = source._id;
            _name = source._name;
            _description = source._description;
            _enabled = source._enabled;
            _folder = source._folder;
            _parent = source._parent;
            _changed = source._changed;
        }

        /// <summary>
        /// Builds a path from ancestor names, replacing a collection parent with that collection's
        /// own parent and stopping at a Project. Example: an object inside a collection whose
        /// parent is map M, itself parented by project P, gives "M"; the object's own name is not
        /// included.
        /// </summary>
        public string GetFullPath()
        {
            // Each recursive step runs its own read check on that ancestor, and reading
            // parent.Name checks again.
            if (this is ProtectedObject)
                SecurityManager.Demand(this as ProtectedObject, ActionType.Read);
            string result = string.Empty;
            if (_parent != null)
            {
                InterMapObject parent = _parent;
                if (_parent is InterMapCollection)
                    parent = _parent.Parent;
                if (parent != null && !(parent is Project))
                {
                    result = parent.Name;
                    string parentOfParent = parent.GetFullPath();

                    if (parentOfParent != String.Empty)
                        result = parentOfParent + PATH_SEPARATOR + result;
                }
            }

            return result;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", _id);
            info.AddValue("Name", _name);
            info.AddValue("Description", _description);
            info.AddValue("Folder", _folder);
            info.AddValue("Enabled", _enabled);
            if (serializeParent)
                info.AddValue("Parent", _parent);
            else
                info.AddValue("Parent", null);
            OnObjectSerialized();
        }

        /// <summary>
        /// The hash follows Id, so an object stored as a hash key must not have its Id changed, as
        /// Paste does, while stored.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Looks up the cache by width and height, otherwise renders with CreatePreview and stores
        /// the result. Callers always get a Clone, so disposing the returned bitmap leaves the
        /// cached one intact.
        /// </summary>
        public Bitmap GetPreview(Size size)
        {
            foreach (Size sz in _hashedPreviews.Keys)
            {
                if (sz.Width == size.Width && sz.Height == size.Height)
                {
                    return (_hashedPreviews[sz].Clone() as Bitmap);
                }
            }
            Bitmap loc_preview = CreatePreview(size);
            _hashedPreviews.Add(size,loc_preview);
            return (loc_preview.Clone() as Bitmap);
        }

        /// <summary>
        /// Example: path "M", folder "Roads" and name "Main" give "M\Roads\Main"; with no path and
        /// no folder it is just the name. Each pair of separators collapses to one, and separators
        /// at either end are trimmed.
        /// </summary>
        public string FullName
        {
            get
            {
                string result = string.Empty;
                result = GetFullPath();
                if (result!=string.Empty) result+=PATH_SEPARATOR;
                if (Folder != string.Empty)
                    result += Folder + PATH_SEPARATOR;
                result += _name;
                result = result.Replace(@"\\", PATH_SEPARATOR);
                return result.Trim(PATH_SEPARATOR.ToCharArray());
            }
        }

        // включен ли объект
        public virtual bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Enabled changes request a redraw; the other setters below report without one.
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        // папка
        public virtual string Folder
        {
            get { return _folder; }
            // The value is trimmed before comparing, so " a " and "a" count as the same folder.
            internal set
            {
                string newValue = value.Trim();
                if (_folder != newValue)
                {
                    _folder = newValue;
                    OnPropertyChanged(false);
                }
            }
        }

        // родитель
        public virtual InterMapObject Parent
        {
            get { return _parent; }
            // Only this assembly can reparent; collections set it on Insert, on _Remove and while
            // deserializing.
            internal set
            {
                if (_parent != value)
                {
                    _parent = value;
                    OnPropertyChanged(false);
                }
            }
        }

        // описание
        public virtual string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(false);
                }
            }
        }

        // id объекта
        public virtual Guid Id
        {
            get { return _id; }
            // Guid.Empty is rejected only when it differs from the current Id.
            internal set
            {
                if (value != _id)
                {
                    Guid zero = Guid.Empty;
                    if (zero.Equals(value)) throw new ArgumentException(Messages.Str_InterMapObject_EmptyId);
                    _id = value;
                    OnPropertyChanged(false);
                }
            }
        }

        // название объекта
        public virtual string Name
        {
            // Protected objects demand read access on every read, including internal uses such as
            // Contains, FullName and GetFullPath.
            get
            {
                if (this is ProtectedObject)
                {
                    ProtectedObject protectedObject = this as ProtectedObject;
                    SecurityManager.Demand(protectedObject, ActionType.Read);
                }
                return this._name;
            }
            set
            {
                // The value is trimmed, and an all-blank name throws. Setting the first name on an
                // object whose name is still empty raises no notification, so initial naming does
                // not mark the project changed; later renames notify without a redraw.
                string newValue = value.Trim();
                if (newValue != _name)
                {
                    if (newValue == string.Empty) throw new Exception(Messages.Str_InterMapObject_EmptyName);
                    if (_name == string.Empty)
                        _name = newValue;
                    else
                    {
                        _name = newValue;
                        OnPropertyChanged(false);
                    }
                }
            }
        }

        // был ли этот объект изменен
        public virtual bool Changed
        {
            get { return _changed; }
            // A plain flag; setting it raises nothing.
            set { _changed = value; }
        }

        /// <summary>
        /// Backs the explicit INotifyPropertyChanged event, whose name clashes with the static
        /// PropertyChanged event; InterMapCollection therefore subscribes through an
        /// INotifyPropertyChanged cast.
        /// </summary>
        private event PropertyChangedEventHandler PropertyChangedEvent;
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { this.PropertyChangedEvent += value; }
            remove { this.PropertyChangedEvent -= value; }
        }

        /// <summary>
        /// ICloneable is mapped onto CreateClone, so it follows the same rules on constructors and
        /// Id.
        /// </summary>
        object ICloneable.Clone()
        {
            return CreateClone();
        }

    }
}
