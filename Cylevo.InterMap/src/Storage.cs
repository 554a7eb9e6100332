/*
 * Keeps one data store: its provider name, the provider's binary settings, its layers and its
 * cached list of sources. The IDataProvider is created lazily from the provider name and the
 * settings bytes, then cached, and sources, indexes and checks go through it. Check and
 * CheckDataProvider probe the provider and record the outcome in Error and State, and StateChanged
 * fires on each real State change. Sources load from the provider on first use and are reconciled
 * with it on demand, matching table names case-insensitively and ignoring double quotes.
 */
using Cylevo.Data.Interfaces;

using Cylevo.Diagnostics;
using Cylevo.InterMap.Enums;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Managers.ServiceManagers;
using Cylevo.InterMap.Resources;

using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Внемодельный класс, которые представляет "хранилище данных" (во внешнем представлении)
    /// или "набор векторных карт" (во внутреннем представлении).
    /// </summary>
    [Serializable]
    public sealed class Storage : ProtectedObject
    {
        #region Constructors

        /// <summary>
        /// Older serialized data may lack this key, so the deserialization constructor falls back
        /// to reading an init string under it.
        /// </summary>
        private const string KEY_INIT_STRING = "InitString";
        private const string KEY_DATAPROVIDER_DATA = "DataProviderData";

        /// <summary>
        /// Owned collection of layers; its Parent is set to this store on construction and after
        /// deserialization.
        /// </summary>
        private Layers layers;
        /// <summary>
        /// Cached provider instance; null until the DataProvider getter or CheckDataProvider
        /// creates one from providerName and dataProviderData.
        /// </summary>
        private IDataProvider dataProvider;
        private Exception error;
        private byte[] dataProviderData; // Данные провайдера, сериализованные в бинарном формате.
        private string providerName = string.Empty; // Имя провайдера данных для создания хранилища
        /// <summary>
        /// Null until first loaded from the provider or deserialized; while null, source operations
        /// call _InitSources first.
        /// </summary>
        private List<Source> _Sources;
        /// <summary>
        /// Written only through the State setter, so StateChanged fires on each real change.
        /// </summary>
        private StorageStates _State = StorageStates.None;

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        /// <param name="information"></param>
        /// <param name="context"></param>
        private Storage(SerializationInfo information, StreamingContext context) :
            base(information, context)
        {
            try
            {
                try
                {
                    // Newer data stores the provider settings as a byte array; a
                    // SerializationException here means the key is absent and the fallback below
                    // runs.
                    dataProviderData = (byte[])information.GetValue(KEY_DATAPROVIDER_DATA, typeof(byte[]));
                }
                catch (SerializationException ex)
                {
                    ex.LogWarning();

                    // The old init string is wrapped into bytes with BinaryWriter.Write(string),
                    // which adds a length prefix before the UTF-8 text, so providers receive one
                    // binary format either way.
                    var data = information.GetString(KEY_INIT_STRING);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (BinaryWriter sw = new BinaryWriter(memoryStream))
                            sw.Write(data);
                        dataProviderData = memoryStream.ToArray();
                    }

                }

                // Read the values.
                providerName = information.GetString("ProviderName");
                // The cast leaves layers null if the stored value is not a Layers; only a non-null
                // collection is re-parented to this store.
                layers = information.GetValue("Layers", typeof(Layers)) as Layers;
                if (layers != null)
                    layers.Parent = this;

                try
                {
                    // Sources are optional in stored data; if reading fails, _Sources stays null
                    // and is loaded from the provider on first use.
                    _Sources = (List<Source>)information.GetValue("Sources", typeof(List<Source>));
                }
                catch (Exception ex)
                {

                    ex.LogWarning();
                }
            }
            catch (Exception ex)
            {
                // Any other read failure is reported to the project manager instead of aborting
                // deserialization, so the object may be left partly filled.
                ProjectManager.OnDeserializationError(this, ex);
            }
        }

        /// <summary>
        /// Конструктор для создания с нуля
        /// </summary>
        public Storage()
            : base()
        {
            // The flag brackets the Name assignment and layer setup made during construction.
            IsConstructingOrCloning = true;
            Name = ObjectNames.STR_Storage_Name;
            layers = new Layers() { Parent = this };
            dataProviderData = null;
            IsConstructingOrCloning = false;
        }

        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Empties every layer's loaded geometry and drops its cache info, so the next draw reloads
        /// data under the new provider settings.
        /// </summary>
        private void _ClearLoadedData()
        {
            foreach (Layer layer in layers)
            {
                layer.Geometry.Clear(false);
                layer.CacheInfo = null;
            }
        }

        private void _InitSources()
        {
            // Must be called only while _Sources is null; every caller checks this first.
            if (_Sources != null)
                throw new Exception();

            // With no provider available, _Sources stays null and callers return an empty result
            // or do nothing.
            if (DataProvider == null)
                return;

            _Sources = new List<Source>(DataProvider.GetSources());
        }
        #endregion Private methods

        #region Public properties

        /// <summary>
        /// Данные провайдера, сериализованные в бинарном формате
        /// </summary>
        public byte[] DataProviderData
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return dataProviderData;
            }
            internal set
            {
                // This is a reference comparison, so assigning a new array with the same content
                // still counts as a change.
                if (dataProviderData == value)
                    return;

                SecurityManager.Demand(this, ActionType.Edit);
                dataProviderData = value;
                // An already created provider takes the new settings in place; otherwise they are
                // used when the provider is next created.
                if (dataProvider != null)
                    dataProvider.Deserialize(value);
                _ClearLoadedData();
                OnPropertyChanged(true);
            }
        }

        public override Project OwnerProject => Parent as Project;

        public Exception Error
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return error;
            }
            set
            {
                // State is set on every non-null assignment, even when the same exception is
                // assigned again; assigning null leaves State unchanged.
                if (error != value)
                {
                    SecurityManager.Demand(this, ActionType.Read);
                    error = value;
                }

                if (value != null)
                    State = StorageStates.Error;
            }
        }

        /// <summary>
        /// Имя провайдера данных
        /// </summary>
        public string ProviderName
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return providerName;

            }

            internal set
            {
                if (providerName == value)
                    return;

                SecurityManager.Demand(this, ActionType.Edit);
                providerName = value;
                OnPropertyChanged(true);
            }
        }

        /// <summary>
        /// Коллекция <see cref="Layer">карт</see>
        /// </summary>
        public Layers Layers
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);
                return layers;
            }
        }

        /// <summary>
        /// Провайдер данных хранилища
        /// </summary>
        public IDataProvider DataProvider
        {
            get
            {
                SecurityManager.Demand(this, ActionType.Read);

                // On first access the provider is looked up by name and built from the stored
                // settings; the result is cached in dataProvider.
                if (dataProvider == null)
                {
                    var provider = DataProviderManager.GetDataProvider(providerName);                   
                    if (provider != null)
                    {
                        try
                        {
                            return dataProvider = provider.CreateDataProvider(dataProviderData);
                        }
                        catch (Exception ex)
                        {

                            // A failing provider constructor is logged and shown as a message;
                            // null is returned and nothing is cached, so the next access tries
                            // again.
                            ex.LogWarning();
                            MessageManager.AddMessage(ex);
                            return null;
                        }


                    }
                    else
                        return null;
                }
                else
                    return dataProvider;
            }
            set
            {
                // Assigning bypasses the lookup and the security check, and null makes the next
                // get recreate the provider.
                dataProvider = value;
            }
        }

        public bool CanWrite => DataProvider.CanWrite;

        public StorageStates State
        {
            get => _State;
            set
            {
                // Repeating the current value raises no StateChanged.
                if (value == _State)
                    return;

                _State = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion public properties

        #region Protected members overrides

        /// <summary>
        /// Every store has the same fixed preview image whatever the size asked for.
        /// </summary>
        protected override Bitmap CreatePreview(Size size)
        {
            return Images.Type_Storage;
        }

        /// <summary>
        /// Returns the base children, then each layer followed at once by that layer's own
        /// descendants.
        /// </summary>
        internal override InterMapObject[] GetChildren()
        {
            List<InterMapObject> items = new List<InterMapObject>(base.GetChildren());
            foreach (Layer layer in layers)
            {
                items.Add(layer);
                items.AddRange(layer.GetChildren());
            }
            return items.ToArray();
        }
        #endregion Protected members overrides

        #region Public members overrides

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Вызывается при изменении свойств
        /// </summary>
        /// <param name="needRedraw">Требуется ли обновление карты</param>
        internal override void OnPropertyChanged(bool needRedraw, string propertyName = null)
        {
            base.OnPropertyChanged(needRedraw, nameof(this.OnPropertyChanged));

            // While an error is recorded, each property change re-runs the check so Error and
            // State follow the new settings.
            if (Error != null)
                Check(true);
        }

        /// <summary>
        /// Gets the provider first, then runs its own check; any failure is wrapped in a
        /// data-load-failed exception naming this store. Stores the result in the error field, sets
        /// State to Ok or Error, and returns the result.
        /// </summary>
        public Exception Check()
        {
            Exception error;

            try
            {
                State = StorageStates.Checking;

                Trace.WriteLine($"Проверка доступности хранилища '{Name}'");

                // CheckDataProvider returns null on success; if the provider is still null after
                // that, a data-load-failed exception is made instead of calling
                // DataProvider.Check.
                error = CheckDataProvider()
                    ?? (DataProvider != null ? DataProvider.Check() : new Exception(string.Format(Exceptions.Str_Storage_DataLoadFailed, this)));
            }
            catch (Exception ex)
            {

                ex.LogWarning();
                error = ex;
            }

            // Wraps the cause, so a caller gets one outer message naming the store with the real
            // cause as InnerException.
            if (error != null)
                error = new Exception(string.Format(Exceptions.Str_Storage_DataLoadFailed, this), error);
            this.error = error;
            State = (error == null ? StorageStates.Ok : StorageStates.Error);
            return error;
        }

        public Exception Check(bool isChangeState)
        {
            try
            {
                if (isChangeState)
                    State = StorageStates.Checking;
                // Goes through the Error setter, so a non-null result also moves State to Error
                // there.
                Error = Check();
                return Error;
            }
            finally
            {
                // Runs even when Check throws, so State ends as Ok or Error according to the
                // recorded Error.
                State = (Error == null ? StorageStates.Ok : StorageStates.Error);
            }
        }

        public override InterMapObject CreateClone()
        {
            // Cloning of stores is refused outright.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Возвращает информацию, необходимую для сериализации этой коллекции объектов.
        /// </summary>
        /// <param name="info">Объект, сохраняющий информацию, необходимую для сериализации данного объекта.В качестве источника принимает также объект, предоставляющий сериализованные данные для данного объекта.</param>
        /// <param name="context">Источник и назначение данного потока сериализации.В качестве источника принимает также объект, предоставляющий сериализованные данные для данного объекта.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ProviderName", providerName);
            // Only the bytes are stored, never the live provider, which is rebuilt from
            // providerName and these bytes when needed.
            info.AddValue(KEY_DATAPROVIDER_DATA, dataProviderData);
            info.AddValue("Layers", layers);
            info.AddValue("Sources", _Sources);
        }

        /// <summary>
        /// Reports failure by returning the exception instead of throwing. If no provider is
        /// registered under providerName, the cached instance is cleared and an error is returned.
        /// </summary>
        public Exception CheckDataProvider()
        {
            try
            {
                var desc = DataProviderManager.GetDataProvider(providerName);
                if (desc == null)
                {
                    dataProvider = null;
                    return new Exception("Провайдер данных '" + providerName + "' недоступен.");
                }
                // A fresh provider is always built, to prove the current settings still load; it
                // replaces nothing if one is cached already.
                var created = desc.CreateDataProvider(dataProviderData);
                if (dataProvider == null)
                    dataProvider = created;
                else
                    (created as IDisposable)?.Dispose();
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }

        }

        public void CreateIndex(Source source, object indexParameters)
        {

            // A null source is refused before the provider is called.
            if (source == null)
                throw new NullReferenceException();

            dataProvider.CreateIndex(source, indexParameters);
            // Refresh layers

            foreach (var layer in layers)
                if (layer.Source == source)
                    layer.Geometry.Clear(false);
        }

        /// <summary>
        /// Without forceReload this returns the cached list, loaded from the provider on first
        /// call. With forceReload, the cached list is merged with the provider's current list as
        /// below; the result is always a new array, empty when there are no sources.
        /// </summary>
        public Source[] GetSources(bool forceReload = false)
        {
            if (_Sources == null)
                _InitSources();
            else
            if (forceReload && DataProvider != null)
            {
                Source[] providerSources = dataProvider.GetSources();

                // Picks provider sources that match a cached one by table name but differ in
                // display name, geometry column or coordinate system code. A coordinate system
                // counts only when the provider gives one. For example "\"Roads\"" and "roads"
                // match because quotes are removed and case is ignored.
                foreach (Source changeSource in providerSources.Where(source => _Sources.Exists(exists => exists.TableName
                .Replace("\"", "")
                .Equals(source.TableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase)
                    ? (source.CoordSystem != null && exists.CoordSystem?.Code != source.CoordSystem?.Code) ||
                        !exists.GeometryColumn.Equals(source.GeometryColumn, StringComparison.InvariantCultureIgnoreCase) ||
                        !exists.DisplayName.Equals(source.DisplayName, StringComparison.InvariantCultureIgnoreCase)
                    : false)))
                {

                    // The cached entry is changed in place and enabled, so objects already holding
                    // that Source see the new values.
                    var changeLayer = _Sources.Find(source => source.TableName.Replace("\"", "")
                    .Equals(changeSource.TableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase));

                    if (changeLayer != null)
                    {
                        changeLayer.Enabled = true;
                        if (changeSource.CoordSystem != null && changeLayer.CoordSystem?.Code != changeSource.CoordSystem?.Code)
                            changeLayer.CoordSystem = changeSource.CoordSystem;
                        if (!changeLayer.GeometryColumn.Equals(changeSource.GeometryColumn, StringComparison.InvariantCultureIgnoreCase))
                            changeLayer.GeometryColumn = changeSource.GeometryColumn;
                        if (!changeLayer.DisplayName.Equals(changeSource.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                            changeLayer.DisplayName = changeSource.DisplayName;
                        // Copies the provider's spelling of the table name, for example its
                        // quotes, when it differs from the cached one beyond letter case.
                        if (!changeLayer.TableName.Equals(changeSource.TableName, StringComparison.InvariantCultureIgnoreCase))
                            changeLayer.TableName = changeSource.TableName;
                    }
                }

                // The query is lazy but is consumed by AddRange before the list changes, so new
                // entries are not checked against themselves.
                IEnumerable<Source> newSources = providerSources
                    .Where(source => !_Sources.Exists(exists => exists.TableName
                        .Replace("\"", "")
                        .Equals(source.TableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase)));
                _Sources.AddRange(newSources);

                IEnumerable<Source> deleteSources = _Sources.Where(source => !providerSources.Any(s => s.TableName
                .Replace("\"", "")
                .Equals(source.TableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase)));

                // Sources the provider no longer lists stay in the cache but are disabled, so
                // layers that use them keep their reference.
                foreach (Source source in deleteSources)
                    source.Enabled = false;

                // Every cached source the provider still lists is re-enabled, including ones
                // disabled by an earlier reload.
                IEnumerable<Source> enableSources = _Sources.Where(source => providerSources.Any(s => s.TableName
                .Replace("\"", "")
                .Equals(source.TableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase)));

                foreach (Source source in enableSources)
                    source.Enabled = true;

            }

            return _Sources != null ? _Sources.ToArray() : new Source[0];
        }

        public void AddSource(Source source)
        {
            if (_Sources == null)
                _InitSources();
            if (_Sources == null)
                return;

            // Names are compared ignoring case but with quotes kept. Duplicates are refused only
            // for non-empty names, so several unnamed sources may be added.
            bool exixts = _Sources.Any((s) => s.TableName.Equals(source.TableName, StringComparison.InvariantCultureIgnoreCase));
            if (exixts && !string.IsNullOrEmpty(source.TableName))
                throw new Exception("В списке уже есть источник с таким именем (" + source.TableName + ")");
            _Sources.Add(source);
            // The source stays in the cached list even when no provider is available to receive
            // it.
            DataProvider?.AddSource(source);
        }

        public void DeleteSource(Source source)
        {
            if (_Sources == null)
                _InitSources();
            if (_Sources == null)
                return;
            Source forDel = null;

            // An unnamed source is removed by reference; named ones are matched by an exact,
            // case-sensitive table name.
            if (string.IsNullOrEmpty(source.TableName))
                forDel = source;
            else
            {
                foreach (Source sc in _Sources)
                    if (sc.TableName == source.TableName)
                    {
                        forDel = sc;
                        break;
                    }
                if (forDel == null)
                    throw new Exception("Источника с именем '" + source.TableName + "' нет в коллекции");
            }

            // Only the cached list changes here; the provider is not told.
            _Sources.Remove(forDel);
        }

        public void UpdateSource(Source source)
        {
            if (_Sources == null)
                _InitSources();
            if (_Sources == null)
                return;

            // Found by table name ignoring case; the new object takes the old one's position in
            // the list.
            Source forUpdate = _Sources.FirstOrDefault(s => s.TableName.Equals(source.TableName, StringComparison.InvariantCultureIgnoreCase));

            if (forUpdate == null)
                throw new Exception("Источника с именем '" + source.TableName + "' нет в коллекции");
            _Sources[_Sources.IndexOf(forUpdate)] = source;
        }

        #endregion Public members overrides

        #region Events

        /// <summary>
        /// Raised by the State setter after _State has changed, with empty event arguments.
        /// </summary>
        public event EventHandler StateChanged;
        #endregion
    }
}
