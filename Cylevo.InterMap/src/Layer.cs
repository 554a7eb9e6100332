/*
 * Represents one map layer: it binds a data source table through its storage's data provider,
 * holds the loaded geometry, and decides which thematic layers of its object classes draw or
 * select a given object at a given scale. Loading goes from the LoadData overloads through
 * LoadDataInternal into a LoadLayerDataCommand, which fills a GeometryCollection and, when caching
 * is on, hands back cache info. Geometry changes, filter changes and source coordinate-system
 * changes all feed back into the layer: the first raises Modified, the others clear the loaded
 * geometry. Modified can be batched by pairing BeginModify with EndModify. Layer state is written
 * by GetObjectData and read back by the private serialization constructor under matching keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using Cylevo.Data;
using Cylevo.Diagnostics;
using Cylevo.Text;
using Cylevo.InterMap.Commands;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Properties;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Слой карты
    /// </summary>
    [Serializable]
    public sealed class Layer : ProtectedObject
    {
        /// <summary>
        /// Cache state from the last load into the layer's own geometry; it is replaced only when
        /// Caching is on.
        /// </summary>
        private ICacheInfo _cacheInfo;
        private bool _caching;
        private string _filter;
        private GeometryCollection _geometryCollection;
        /// <summary>
        /// Set by SetModified while a BeginModify batch is open, so that EndModify can raise
        /// Modified afterwards.
        /// </summary>
        private bool _isModified;
        private LayerType _layerType;
        private float _maxSelectedScale;
        /// <summary>
        /// Depth of nested BeginModify calls; while it is above zero, SetModified only records the
        /// change.
        /// </summary>
        private int _modifyLockCount;
        private ObjectClasses _objectClasses;
        private Source _source;
        /// <summary>
        /// Fallback table name that SourceTableName returns when no Source is attached.
        /// </summary>
        private string _sourceTableName;
        /// <summary>
        /// Kept in a field so the same handler instance can be detached when the Source is
        /// replaced.
        /// </summary>
        private EventHandler _onSourceCoordChange;
        /// <summary>
        /// A null value means the list has not been built yet; the PopupFields getter then builds
        /// it from the provider's columns on first access.
        /// </summary>
        private List<string> _popupFields = new List<string>();
        /// <summary>
        /// Коллекция столбцов исходной таблицы, по которым можно осуществлять поиск
        /// объектов на карте
        /// </summary>
        public List<string> SearchColumns { get; set; } = new List<string>();

        #region protected & private

        /// <summary>
        /// Restores a layer from the keys written by GetObjectData. Any failure in the outer block
        /// is logged and passed to ProjectManager, and every field after the failing read keeps its
        /// default value.
        /// </summary>
        private Layer(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            try
            {
                _caching = information.GetBoolean("Caching");
                _filter = information.GetString("Filter");
                _maxSelectedScale = information.GetSingle("MaxSelectedScale");
                _source = information.GetValue("Source", typeof (Source)) as Source;
                // The handler is set before subscribing so that a later Source assignment can
                // detach this same instance.
                _onSourceCoordChange = source_OnChangeCoordSys;
                if (_source != null)
                    _source.OnChangeCoordSys += _onSourceCoordChange;
                _objectClasses = information.GetValue("ObjectClasses", typeof (ObjectClasses)) as ObjectClasses;
                // A fresh, empty geometry collection is created, because loaded geometry is not
                // part of the serialized state.
                _geometryCollection = new GeometryCollection(this);
                _geometryCollection.Changed += _GeometryCollection_Changed;

                // A missing or unreadable LayerType entry does not fail the whole restore; the
                // layer falls back to Standart.
                try
                {
                    _layerType = (LayerType) information.GetInt32("LayerType");
                }
                catch (Exception ex)
                {
                    ex.LogWarning();
                    _layerType = LayerType.Standart;
                }

                SearchColumns = information.TryGetValue("SearchColumns", new List<string>());
                // Duplicate field names are removed. A missing entry leaves the list null, so
                // PopupFields builds it from the data provider on first access.
                _popupFields = information.TryGetValue("PopupFields", (List<string>)null)?.Distinct().ToList();
                PopupTemplate = information.TryGetValue<string>("PopupTemplate");
            }
            catch (Exception ex)
            {
                ex.LogError();
                ProjectManager.OnDeserializationError(this, ex);
            }
        }

        /// <summary>
        /// Sets the defaults for a new layer: filter empty, caching on, maximum selected scale 1,
        /// Standart type and an empty class collection parented to this layer.
        /// IsConstructingOrCloning is raised for the duration of this setup and cleared at the end.
        /// </summary>
        public Layer()
        {
            IsConstructingOrCloning = true;
            Name = ObjectNames.STR_Layer_Name;
            _maxSelectedScale = 1;
            _caching = true;
            _filter = string.Empty;
            _layerType = LayerType.Standart;
            _onSourceCoordChange = source_OnChangeCoordSys;
            _geometryCollection = new GeometryCollection(this);
            _geometryCollection.Changed += _GeometryCollection_Changed;
            _objectClasses = new ObjectClasses
            {
                Parent = this
            };
            IsConstructingOrCloning = false;
        }
        
        /// <summary>
        /// Any change in the loaded geometry counts as a layer modification and is routed through
        /// the BeginModify/EndModify batching.
        /// </summary>
        private void _GeometryCollection_Changed(object sender, EventArgs e)
        {
            SetModified();
        }

        /// <summary>
        /// Rethrows the error that the load command reports. If the command raises it inside
        /// Execute, the exception propagates out of LoadDataInternal to the caller's catch block.
        /// </summary>
        private void command_Error(object sender, ErrorEventArgs e)
        {
            throw e.Exception;
        }

        private void DataProvider_ActionFinish(object sender, EventArgs e)
        {
            ProjectManager.OnActionFinish();
        }

        private void DataProvider_ActionProgress(object sender, ProgressEventArgs e)
        {
            ProjectManager.OnActionProgress(e.FullCount, e.Count);
        }

        private void DataProvider_ActionStart(object sender, EventArgs e)
        {
            ProjectManager.OnActionStart();
        }

        /// <summary>
        /// The three helpers below return neutral results when the layer has no storage or
        /// provider: an empty column array, null bounds or an empty dictionary.
        /// </summary>
        private DataColumn[] GetColumns(bool system)
        {
            var provider = DataProvider;
            return provider != null
                ? provider.GetColumns(_source.TableName, system)
                : new DataColumn[0];
        }

        private void GetMinMax(string fieldName, out object min, out object max)
        {
            min = null;
            max = null;
            var provider = DataProvider;
            if (provider == null)
                return;
            provider.GetMinMax(_source.TableName, fieldName, out min, out max);
        }

        private Dictionary<object, int> GetUniqueValues(string fieldName)
        {
            var provider = DataProvider;
            return provider != null
                ? provider.GetUniqueValues(_source.TableName, fieldName)
                : new Dictionary<object, int>();
        }

        /// <summary>
        /// Runs a LoadLayerDataCommand that fills the given collection for the box in the view
        /// coordinate system. The command starts from the caller's cache info, and the updated
        /// cache is copied back through the ref parameter only when Caching is on.
        /// </summary>
        private void LoadDataInternal(GeometryCollection geometry, SpatialObject viewCoordSys, ExtentF box,
                                      ref ICacheInfo cacheInfo, string filter,  IDictionary<string, object> context)
        {
            var command = new LoadLayerDataCommand();
            command.Error += command_Error;
            command.Layer = this;
            command.Geometry = geometry;
            command.CacheInfo = cacheInfo;
            command.CoordSystem = viewCoordSys;
            command.Extent = box;
            command.Filter = filter;
            command.Context = context;
            command.Execute();
            if (Caching)
                cacheInfo = command.CacheInfo;
        }

        /// <summary>
        /// Gives subscribers a chance to handle an invalid filter and to set Cancel. With no
        /// subscriber, the exception is thrown to the caller of the Filter setter.
        /// </summary>
        private void OnFilterError(ErrorEventArgs args)
        {
            if (FilterError != null)
                FilterError(this, args);
            else
                throw args.Exception;
        }

        /// <summary>
        /// Geometry loaded in the old coordinate system is discarded, so it must be loaded again.
        /// </summary>
        private void source_OnChangeCoordSys(object sender, EventArgs e)
        {
            _geometryCollection.Clear(false);
        }

        #endregion
        internal event EventHandler<ErrorEventArgs> FilterError;

        public event EventHandler Modified;

        /// <summary>
        /// Layers cannot be cloned; callers get NotSupportedException.
        /// </summary>
        public override InterMapObject CreateClone()
        {
            throw new NotSupportedException();
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Caching", _caching);
            info.AddValue("Filter", _filter);
            info.AddValue("MaxSelectedScale", _maxSelectedScale);
            info.AddValue("ObjectClasses", _objectClasses);
            info.AddValue("Source", _source);
            info.AddValue("LayerType", (int) LayerType);
            info.AddValue("SearchColumns", SearchColumns);
            info.AddValue("PopupFields", _popupFields);
            info.AddValue("PopupTemplate", PopupTemplate);
        }

        public void BeginModify()
        {
            _modifyLockCount++;
            // Only the outermost BeginModify resets the pending flag, so changes made before a
            // nested BeginModify are kept.
            if (_modifyLockCount == 1)
                _isModified = false;
        }
        
        public void CreateIndex(object indexParameters)
        {
            DataProvider?.CreateIndex(_source, indexParameters);
        }

        /// <summary>
        /// Throws when called without an open BeginModify. After decrementing the depth, it raises
        /// Modified if a change is pending and someone subscribes, even if an outer batch is still
        /// open. Example: Begin, Begin, a change, End raises Modified at the inner End and leaves
        /// the depth at 1. With no subscribers the pending flag stays set.
        /// </summary>
        public void EndModify()
        {
            if (_modifyLockCount <= 0)
                throw new Exception("Данному вызову EndModify() не предшествовалвызов метода BeginModify()");
            _modifyLockCount--;
            if (_isModified && (Modified != null))
            {
                Modified(this, EventArgs.Empty);
                _isModified = false;
            }
        }

        /// <summary>
        /// Метод получение шаблона попап окна по умолчанию
        /// </summary>
        /// <returns>Возвращает строку с HTML кодом.</returns>
        public string GetDefaultTemplate(ThematicObject selectedObject = null)
        {
            // Builds an HTML table with one row per popup field: the field alias, then a {column}
            // placeholder for the value. The geometry column is left out.
            var templateBuilder = new StringBuilder();
            //add header template
            templateBuilder.AppendLine("<div class=\"popup_title\">{$layer.name}</div>");
            templateBuilder.AppendLine("<div class=\"popup_body\">");
            templateBuilder.AppendLine("  <table>");
            foreach (var column in PopupFields.Where(column =>
                !column.Equals(Source.GeometryColumn, StringComparison.InvariantCultureIgnoreCase)))
            {
                try
                {
                    // For a selected object, fields whose value is null, empty or longer than 300
                    // characters are skipped, so the template has no empty or oversized rows.
                    if (selectedObject != null)
                    {
                        var value = selectedObject.MapObject[column]?.ToString();
                        if (string.IsNullOrEmpty(value)) continue;
                        if (value.Length > 300) continue;
                    }

                    // Any failure for one column, such as in the alias lookup or the value access,
                    // drops only that row because the catch below is empty.
                    string fieldAlias = OwnerProject.AliasManager.GetFieldAlias(Storage.Name, Source.TableName, column);
                    templateBuilder.AppendLine("    <tr>");
                    templateBuilder.AppendLine("      <td>" + fieldAlias +
                                               "</td><td>{" + column + "}</td>");
                    templateBuilder.AppendLine("    </tr>");
                }
                catch { }
            }
            templateBuilder.AppendLine("  </table>");
            templateBuilder.AppendLine("</div>");
            return templateBuilder.ToString();
        }

        /// <summary>
        /// Returns the thematic layers in the given thematic map that belong to classes whose
        /// filter accepts the object. The object must belong to this layer (same Id); otherwise the
        /// result is empty. Classes without a filter match without any test.
        /// </summary>
        public ThematicLayer[] GetThematicLayersForObject(MapObject obj, ThematicMap thematicMap)
        {
            var result = new List<ThematicLayer>();

            if (obj.Layer == null || obj.Layer.Id != Id)
                return result.ToArray();

            DataTable sortedTable = null;
            DataColumn idCol = null;

            foreach (var @class in ObjectClasses)
            {
                if (!string.IsNullOrWhiteSpace(@class.Filter))
                {
                    // A one-row table is built once, on the first filtered class. It holds the
                    // object's values plus a CompoundId column set to the layer Id, and it is
                    // sorted by that column, so DefaultView.Find(Id) returns -1 exactly when the
                    // current RowFilter excludes the row.
                    if (sortedTable == null)
                    {
                        var coreRow = obj.Semantics.DataRow;
                        if (Geometry.DataTable != null)
                        {
                            sortedTable = Geometry.DataTable.Clone();
                        }
                        else
                        {
                            sortedTable = coreRow.Table.Clone();
                        }
                        idCol = new DataColumn("CompoundId", typeof (string));
                        sortedTable.Columns.Add(idCol);
                        var values = new object[sortedTable.Columns.Count];
                        // The copy fills the leading columns in order, so it relies on the
                        // object's row lining up with the first columns of the cloned schema.
                        Array.Copy(coreRow.ItemArray, values, coreRow.ItemArray.Length);
                        values[values.Length - 1] = Id;
                        sortedTable.Rows.Add(values);
                        sortedTable.DefaultView.Sort = idCol.ColumnName;

                        // The layer's own filter is checked first. If it excludes the object, the
                        // method returns only the layers collected from unfiltered classes
                        // processed before this point.
                        if (Filter != string.Empty)
                        {
                            sortedTable.DefaultView.RowFilter = Filter;
                            if (sortedTable.DefaultView.Find(Id) == -1)
                                return result.ToArray();
                        }
                    }

                    try
                    {
                        // Each class filter replaces the previous RowFilter on the same view. A
                        // filter with bad syntax is logged, cleared, and its class is skipped.
                        sortedTable.DefaultView.RowFilter = @class.Filter;
                    }
                    catch (SyntaxErrorException ex)
                    {
                        ex.LogWarning();
                        sortedTable.DefaultView.RowFilter = null;
                        continue;
                    }

                    if (sortedTable.DefaultView.Find(Id) == -1)
                        continue;
                }
                foreach (ThematicLayer layer in @class.ThematicLayers)
                {
                    if (layer.ThematicMap == thematicMap)
                        result.Add(layer);
                }
            }
            // Both objects are disposed only on the normal exit path; the early return above skips
            // this.
            idCol?.Dispose();
            sortedTable?.Dispose();
            return result.ToArray();
        }

        /// <summary>
        /// Includes non-selectable classes; it is the five-argument overload with
        /// isIncludeNonSelectable set to true.
        /// </summary>
        public ThematicLayer[] GetThematicLayersForObject(MapObject obj, ThematicMap thematicMap, double scale, bool isIncludeDynamic)
        {
            return GetThematicLayersForObject(obj, thematicMap, scale, isIncludeDynamic, true);
        }

        /// <summary>
        /// Narrows the filter-matched thematic layers by annotation kind, selectability and scale
        /// range.
        /// </summary>
        public ThematicLayer[] GetThematicLayersForObject(MapObject obj, ThematicMap thematicMap, double scale, bool isIncludeDynamic, bool isIncludeNonSelectable)
        {
            var result = new List<ThematicLayer>();
            var layers = GetThematicLayersForObject(obj, thematicMap);
            foreach (var layer in layers)
            {
                var isDynamicAnno = layer.ObjectClass.Symbol.IsDynamicAnno;
                if (isDynamicAnno && !isIncludeDynamic) continue;
                
                if (!layer.ObjectClass.Selectable && !isIncludeNonSelectable) continue;

                // A layer matches when MaxScale <= scale < MinScale. Example: MaxScale 1000 and
                // MinScale 50000 accept a scale of 20000 and reject 50000.
                if (scale >= layer.MaxScale.Value && scale < layer.MinScale.Value)
                {
                    result.Add(layer);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Reports true when there is no provider, so a layer without storage is never treated as
        /// needing an index.
        /// </summary>
        public bool IsIndexed()
        {
            var provider = DataProvider;
            return provider == null || provider.IsIndexed(_source);
        }

        public bool IsInThematicMap(ThematicMap thematicMap)
        {
            foreach (var @class in ObjectClasses)
            {
                foreach (var layer in @class.ThematicLayers)
                {
                    if (layer.ThematicMap == thematicMap)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same scale range test as the filtering overload, but ignores annotation kind
        /// and selectability and stops at the first matching layer.
        /// </summary>
        public bool IsObjectVisible(MapObject obj, ThematicMap thematicMap, double scale)
        {
            ThematicLayer[] layers = GetThematicLayersForObject(obj, thematicMap);
            foreach (ThematicLayer layer in layers)
            {
                if (scale >= layer.MaxScale.Value && scale < layer.MinScale.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the whole source extent into the layer's own geometry, using the coordinate system
        /// of the project's current thematic map (null if any link is missing). Nothing is loaded
        /// while the storage reports an error, and failures are only logged.
        /// </summary>
        public void LoadData(string filter)
        {
            try
            {
                if (Storage.Error != null)
                    return;
                
                // Locking on the Storage instance serializes this load with any other code that
                // locks the same storage.
                lock (Storage)
                {
                    var extent = Storage.DataProvider.GetExtent(_source);
                    // Grows the extent by 1% of its width and height. For example, a 200 by 100
                    // extent gets inflate amounts of 2 and 1.
                    extent = ExtentF.Inflate(extent, extent.Width * 0.01f, extent.Height * 0.01f);

                    LoadDataInternal(Geometry, OwnerProject?.CurrentThematicMap?.Map?.CoordSystem, extent,
                                     ref _cacheInfo, filter, null);
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// Failures are not rethrown. The original exception is logged, and a wrapped one naming
        /// the storage and layer is posted to MessageManager.
        /// </summary>
        public void LoadData(GeometryCollection geometry, SpatialObject viewCoordSys, ExtentF box,
                             ref ICacheInfo cacheInfo, string filter, IDictionary<string, object> context = null)
        {
            try
            {
                LoadDataInternal(geometry, viewCoordSys, box, ref cacheInfo, filter, context);
            }
            catch (Exception ex)
            {
                var exception = new Exception(string.Format(Exceptions.Str_Layer_LoadDataError, Storage, this), ex);
                ex.LogError();
                Managers.MessageManager.AddMessage(exception);
            }
        }

        /// <summary>
        /// Loads into the layer's own geometry and cache info.
        /// </summary>
        public void LoadData(SpatialObject viewCoordSys, ExtentF box, string filter)
        {
            LoadData(_geometryCollection, viewCoordSys, box, ref _cacheInfo, filter, null);
        }

        /// <summary>
        /// Loads the full source extent without inflating it. If reading the extent fails, the
        /// error is logged and reported, and nothing is loaded.
        /// </summary>
        public void LoadData(SpatialObject viewCoordSys, string filter)
        {
            ExtentF extent;
            try
            {
                extent = Storage.DataProvider.GetExtent(_source);
            }
            catch (Exception ex)
            {
                var exception = new Exception(string.Format(Exceptions.Str_Layer_LoadDataError, Storage, this), ex);
                ex.LogError(exception.Message);
                Managers.MessageManager.AddMessage(exception);
                return;
            }
            LoadData(viewCoordSys, extent, filter);
        }

        /// <summary>
        /// After the provider saves the layer, the collection's captured-objects list is emptied.
        /// Without a provider, nothing is saved or cleared.
        /// </summary>
        public void Save()
        {
            var provider = DataProvider;
            if (provider == null) return;
            provider.SaveChanges(this);
            _geometryCollection?.CapturedObjectsList.Clear();
        }

        /// <summary>
        /// Inside a BeginModify batch, the change is only recorded; outside one, Modified is raised
        /// at once.
        /// </summary>
        public void SetModified()
        {
            if (_modifyLockCount > 0)
                _isModified = true;
            else
            {
                Modified?.Invoke(this, EventArgs.Empty);
            }
        }

        #region overrides

        /// <summary>
        /// Chooses the preview image from the source geometry type. A layer with no source, or an
        /// unlisted type, shows the polygon image.
        /// </summary>
        protected override Bitmap CreatePreview(Size size)
        {
            if (_source == null)
                return Images.Polygon;
            switch (_source.GeometryType)
            {
                case GeometryType.Point:
                    return Images.Point;
                case GeometryType.Line:
                    return Images.Line;
                case GeometryType.Area:
                    return Images.Polygon;
                default:
                    return Images.Polygon;
            }
        }

        /// <summary>
        /// Lists the base children, then each object class followed directly by that class's own
        /// children.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            var result = new List<InterMapObject>(base.GetChildren());
            foreach (var objectClass in _objectClasses)
            {
                result.Add(objectClass);
                result.AddRange(objectClass.GetChildren());
            }
            return result.ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null when the layer has no storage or the storage has no provider; the helpers above
        /// check for this.
        /// </summary>
        private IDataProvider DataProvider => Storage?.DataProvider;

        public override Project OwnerProject => Storage?.OwnerProject;

        /// <summary>
        /// Получает или устанавливает контейнер с информацией по кэшу слоя
        /// </summary>
        public ICacheInfo CacheInfo
        {
            // Reading the cache demands read rights. The setter performs no security check.
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _cacheInfo;
            }
            set
            {
                if (_cacheInfo != value)
                {
                    _cacheInfo = value;
                }
            }
        }


        /// <summary>
        /// Получает или устанавливает следует ли кэшировать данные по данному слою
        /// </summary>
        public bool Caching
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _caching;
            }
            set
            {
                // Assigning the current value returns before the edit check and raises no change
                // notification.
                if (_caching == value)
                    return;

                SecurityManager.Demand(this, ActionType.Edit);
                _caching = value;
                OnPropertyChanged("Caching");
            }
        }

        /// <summary>
        /// Builds a new, empty table on every access. It copies the name, type and nullability of
        /// every source column, including system columns. It is null when there is no source or
        /// provider.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                if (Source == null || Storage?.DataProvider == null) return null;
                DataTable dtSource = new DataTable(Source.TableName);
                var columns = Storage.DataProvider.GetColumns(Source.TableName, true);

                foreach (DataColumn sourceCol in columns)
                {
                    var destCol = new DataColumn(sourceCol.ColumnName, sourceCol.DataType)
                    {
                        AllowDBNull = sourceCol.AllowDBNull
                    };
                    dtSource.Columns.Add(destCol);
                }
                return dtSource;
            }
        }
        /// <summary>
        /// Получает или устанавливает атрибутивный фильтр слоя
        /// </summary>
        public string Filter
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _filter;
            }
            internal set
            {
                // A new filter is checked by applying it as a RowFilter on an empty copy of the
                // schema. If the filter is invalid, FilterError subscribers can cancel the
                // assignment. If they do not cancel, the value is stored anyway.
                if (_filter != value)
                {
                    SecurityManager.Demand(this, ActionType.Edit);
                    if (DataTable != null)
                    {
                        try
                        {
                            using (DataTable dataTable = DataTable.Clone())
                                dataTable.DefaultView.RowFilter = value;
                        }
                        catch (Exception ex)
                        {
                            ErrorEventArgs args = new ErrorEventArgs(new ArgumentException(ex.Message));
                            OnFilterError(args);
                            if (args.Cancel)
                                return;
                        }
                    }
                    _filter = value;
                    // The loaded geometry is cleared because it was loaded under the old filter.
                    _geometryCollection.Clear(false);
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Получает коллекцию, которая хранит в себе контейнеры для геометрических объектов этого слоя
        /// </summary>
        public GeometryCollection Geometry
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _geometryCollection;
            }
        }

        public LayerType LayerType
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _layerType;
            }
            // Changing the type requires edit rights and notifies listeners; assigning the same
            // value does nothing.
            internal set
            {
                if (_layerType != value)
                {
                    SecurityManager.Demand(this, ActionType.Edit);
                    _layerType = value;
                    OnPropertyChanged("LayerType");
                }
            }
        }

        public float MaxSelectedScale
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _maxSelectedScale;
            }
            internal set
            {
                if (_maxSelectedScale != value)
                {
                    SecurityManager.Demand(this, ActionType.Edit);
                    _maxSelectedScale = value;
                    OnPropertyChanged("MaxSelectedScale");
                }
            }
        }

        public ObjectClasses ObjectClasses
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _objectClasses;
            }
        }

        /// <summary>
        /// Получает список полей для отображения попап-окна
        /// </summary>
        public List<string> PopupFields => _popupFields ?? (_popupFields = 
                Storage.DataProvider?.GetColumns(_source.TableName, false)
                    .Where(column => !column.ColumnName.Equals(_source.GeometryColumn))
                    .Select(column => column.ColumnName)
                    .ToList()
                 ?? new List<string>() 
            );
        /// <summary>
        /// Получает или задает html-шаблон попап-окна в виде строки
        /// </summary>
        public string PopupTemplate { get; set; }

        public Source Source
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return _source;
            }
            set
            {
                // Replacing the source detaches the coordinate-change handler from the old source,
                // clears the loaded geometry and empties any existing popup field list. It then
                // attaches the handler to the new source.
                if (_source != value)
                {
                    SecurityManager.Demand(this, ActionType.Edit);
                    if (_source != null)
                    {
                        _source.OnChangeCoordSys -= _onSourceCoordChange;
                    }
                    _source = value;
                    _geometryCollection.Clear(false);
                    _popupFields?.Clear();
                    if (_source != null)
                    {
                        _sourceTableName = _source.TableName;
                        _source.OnChangeCoordSys += _onSourceCoordChange;
                        // A source with no table name makes the layer Virtual; this goes through
                        // the LayerType setter, so it also demands edit rights and raises a
                        // notification.
                        if (string.IsNullOrEmpty(_source.TableName))
                        {
                            LayerType = LayerType.Virtual;
                        }
                        // An existing popup field list is refilled with all columns, system ones
                        // included. A list that was never built stays null, and the getter builds
                        // it later.
                        if (DataTable != null)
                            _popupFields?.AddRange(DataTable.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));
                    }
                    OnPropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// Получает или устанавливает имя таблицы в источнике данных, к которой это хранилище привязано
        /// </summary>
        public string SourceTableName
        {
            // Prefers the attached source's table name. The stored value is used only while no
            // source is set.
            get
            {
                if (_source != null)
                {
                    return _source.TableName;
                }
                return _sourceTableName;
            }
            set { _sourceTableName = value; }
        }

        /// <summary>
        /// A layer sits either directly under its Storage or one level below it; any other parent
        /// gives null.
        /// </summary>
        public Storage Storage => Parent switch
                                   {
                                   null => null,
                                   Storage storage => storage,
                                   _ => Parent.Parent as Storage
                                   };

        #endregion
    }
}
