/*
 * Exposes a WFS server as a read-only map data provider. InitString carries the settings (address,
 * credentials, protocol version, trace, auth mode, lazy loading), and assigning it discards the
 * cached client and layer list so the next access reconnects. The WfsClient and the
 * LayersCollection are built on first use: the first layer lookup calls GetCapabilities, and
 * fetching a layer by name calls DescribeFeatureType when its fields are not yet known. Column,
 * extent, source and object queries all go through that layer collection, and feature data comes
 * from GetFeature, with geometry cells turned into primitives in the source's coordinate system.
 * Serialize and Deserialize store only InitString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cylevo.InterMap.Geometry;
using Cylevo.Sys;

namespace Cylevo.InterMap.Provider.Wfs {

    #region IDataProvider
    /// <summary>Provider for WFS</summary>
    [DisplayName("WFS Provider")]
    public class WfsProvider : IDataProvider, IShowDialog, IDisposable {
        // ReSharper disable InconsistentNaming
        const Int32 WGS84_CODE = 4326;
        // ReSharper restore InconsistentNaming
        // ReSharper disable once InconsistentNaming
        const String COMPONENT_CODE = "ШСКД.00052.02-01";
        //ReSharper disable PropertyCanBeMadeInitOnly.Local
        internal String Url { get; set; }
        /// <summary>
        /// User and Password are read only when the client is first created, so changing them later
        /// does not affect an existing client until InitString is assigned again.
        /// </summary>
        internal String User { get; set; }
        internal String Password { get; set; }
        internal WfsVersion Version { get; set; }
        //ReSharper restore PropertyCanBeMadeInitOnly.Local
        public bool CanWrite => false;

        /// <summary>
        /// Настраивает поставщика данных на взаимодействие с сервером <see cref="Url"/>.
        /// Указывается к какому именно WFS сервису выполнить подключение
        /// Также указываются параметры конкретного WFS-запроса
        /// </summary>
        public String InitString {
            // Keys are written here with the "lasyLoad" spelling, and the setter accepts both that
            // and "lazyLoad", so strings saved earlier still load. A value with a separator or a
            // quote is written in quotes.
            get => $"url={QuoteValue(Url)};user={QuoteValue(User)};password={QuoteValue(Password)};version={Version};trace={IsTrace};authMode={AuthMode};lasyLoad={LazyLoad}";
            set {
                if (string.IsNullOrEmpty(value))
                    return;
                // The key runs up to '=', and the value is either a quoted run with doubled quotes
                // or an unquoted run up to ';' or ',' with an optional ",digits" tail. For
                // example, url="a;b";trace=true yields url → a;b and trace → true.
                var reg = new System.Text.RegularExpressions.Regex("(?<key>[^=;,]+)=(\"(?<quoted>([^\"]|\"\")*)\"|(?<val>[^;,]+(,\\d+)?))", System.Text.RegularExpressions.RegexOptions.Singleline);
                var col = reg.Matches(value);
                // URL, user, password and version are reset before parsing, so any of them missing
                // from the string falls back to null or 1.1.0. IsTrace, AuthMode and LazyLoad keep
                // their previous values when absent.
                Url = null;
                User = null;
                Password = null;
                Version = WfsVersion.WFS_1_1_0;
                // A string with no key=value pair at all, such as a bare address with no '=', is
                // taken whole as the address.
                if (col.Count == 0) {
                    Url = value;
                } else {
                    foreach (System.Text.RegularExpressions.Match mt in col) {
                        // Keys are lower-cased, so matching ignores case, and unknown keys are
                        // skipped.
                        var key = mt.Groups["key"].Value.ToLower();
                        // Doubled quotes inside a quoted value collapse, so "a""b" becomes a"b.
                        var val = mt.Groups["quoted"].Success ? mt.Groups["quoted"].Value.Replace("\"\"", "\"") : mt.Groups["val"].Value;
                        switch (key) {
                            case "url":
                                Url = val;
                                break;
                            case "user":
                                User = val;
                                break;
                            case "password":
                                Password = val;
                                break;
                            case "version":
                                // Version and authMode read only the unquoted group. A quoted or
                                // unknown name makes Enum.Parse throw, and keys applied earlier in
                                // the loop stay set.
                                Version = (WfsVersion) Enum.Parse(typeof(WfsVersion), mt.Groups["val"].Value);
                                break;
                            case "trace":
                                // Any value other than one that parses as true gives false.
                                IsTrace = Boolean.TryParse(mt.Groups["val"].Value, out var b) && b;
                                break;
                            case "authmode":
                                AuthMode = (AuthModeEnum) Enum.Parse(typeof(AuthModeEnum), mt.Groups["val"].Value);
                                break;
                            case "lazyload":
                            case "lasyload":
                                LazyLoad = Boolean.TryParse(mt.Groups["val"].Value, out var lzl) && lzl;
                                break;
                        }
                    }
                }
                // Checked after parsing, so by the time this throws the fields have already been
                // overwritten.
                if (Url == null)
                    throw new Exception("Не задан адрес WFS-сервиса!");

                // Dropping both caches makes the next access build a client with the new settings
                // and reload capabilities.
                _wfsClient = null;
                _layers = null;
            }
        }

        /// <summary>
        /// Поставщик будет загружать только список векторных слоёв без сведений о типе геометрии и колонках таблицы.
        /// Список колонок загрузится после первого же запроса к слою.
        /// Этот режим предпочтителен для индексации сервера. При работе с картографическими сервисами рекомендуется выставлять в false.
        /// Всегда true значение будет тогда, когда не указать тип геометрии в колонке Source!!!
        /// </summary>
        internal bool LazyLoad { get; set; } = true;
        /// <summary>
        /// Passed to the client when it is created.
        /// </summary>
        public bool IsTrace { get; set; }
        /// <summary>
        /// Заключает в кавычки значение, в котором есть разделитель или кавычка; кавычки внутри удваиваются.
        /// </summary>
        static String QuoteValue(String value) {
            // Example: ab;c becomes "ab;c", a"b becomes "a""b", and a plain value or null comes
            // back unchanged (null prints as empty in InitString).
            return value != null && value.IndexOfAny(new[] { ';', ',', '"' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
        public WfsProvider() {
            // The license check runs before anything else, so a failed check stops construction.
            Cylevo.Sys.Protect.License.ValidateComponent(COMPONENT_CODE);
            Version = WfsVersion.WFS_1_1_0;
        }
        public void AddSource(Source source) {
        }

        public Exception Check() {
            return null;
        }

        public void CreateIndex(Source source, object indexParameters) {
        }

        public DataTable CreateTable(String tableName) {
            return null;
        }

        public void DeleteSource(Source source) {
        }

        /// <summary>
        /// Reads the single length-prefixed string written by Serialize and applies it through
        /// InitString, which can throw as described there.
        /// </summary>
        public void Deserialize(Byte[] data) {
            using (var mem = new MemoryStream(data))
            using (var bin = new BinaryReader(mem)) {
                InitString = bin.ReadString();
            }
        }

        //IDataProvider
        public void Dispose() {
            _License?.Dispose();
        }

        /// <summary>
        /// Возвращает перечень полей и типов в таблице или запросе
        /// </summary>
        /// <param name="tableName"> имя источника (таблицы, запроса)</param>
        /// <param name="system"> если true, в перечень включаются и геометрические поля</param>
        /// <returns>перечень имени полей и типов</returns>
        public DataColumn[] GetColumns(String tableName, Boolean system) {
            // An unknown table name gives an empty array rather than an error. A known one may
            // trigger DescribeFeatureType through the layer indexer.
            var list = new List<DataColumn>();
            if (!Layers.ContainsKey(tableName))
                return list.ToArray();
            // When system is false, fields whose type counts as geometry are left out.
            foreach (var val in Layers[tableName].NestedFields)
                if (system || !GmlConverter.IsGeometryType(val.Value))
                    list.Add(new DataColumn(val.Key, val.Value));
            return list.ToArray();
        }

        /// <summary>
        /// The layer's WGS84 bounding box is transformed into the layer's EPSG code when that code
        /// is not 4326. Any failure, including an unknown layer, yields ExtentF.Empty.
        /// </summary>
        public ExtentF GetExtent(Source source) {
            try {
                var l = Layers[source.TableName];
                var ret = CylevoHelper.ToExtentF(l.Feature.WGS84BoundingBox, l.EpsgCode);
                var lCode = l.EpsgCode;
                if (lCode != WGS84_CODE) {
                    ret = GeoTransform.FromCodes(WGS84_CODE, lCode).Transform(ret);
                    ret.CoordinateSystemCode = lCode;
                }
                return ret;
            } catch {
                return ExtentF.Empty;
            }
        }

        public String[] GetGeometryTables() {
            // Enumerating layers loads capabilities but does not describe feature types.
            return Layers.Select(l => l.Feature.Name).ToArray();
        }

        public void GetMinMax(String source, String fieldName, out Object min, out Object max) {
            min = null;
            max = null;
        }


        /// <summary>
        /// Возвращает таблицы источника в базе данных, которые не содержат геометрических полей
        /// </summary>
        /// <returns>Массив имён таблиц</returns>
        public String[] GetNonGeometryTables() {
            return new String[] { };
        }

        /// <summary>
        /// Only the geometry column is requested, so the returned object carries no attribute row.
        /// Null is returned when the server sends no rows.
        /// </summary>
        public MapObject GetObject(Source source, Object id) {
            if (string.IsNullOrEmpty(source.TableName))
                throw new ArgumentNullException(nameof(source));
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            MapObject mo = null;
            var dt = WfsClient.GetFeature(Layers[source.TableName], 1, id.ToString(), new[] { source.GeometryColumn }, null, null, null);
            if (dt.Rows.Count > 0) {
                // The geometry cell is converted using the source's coordinate system code and
                // then normalized.
                var p = CylevoHelper.ToPrimitive(dt.Rows[0][source.GeometryColumn], source.CoordSystem.Code);
                p.FullNormalize();
                mo = new MapObject(p) { State = MapObjectState.Unmodified };
            }
            return mo;
        }

        /// <summary>
        /// Fetches features for the part of the box not yet covered by the cache, copies their
        /// attributes into a fresh DataTable on the collection, and adds one map object per row
        /// that has a geometry.
        /// </summary>
        public void GetObjects(GeometryCollection geometryCollection, Source source, ExtentF box, ref ICacheInfo cacheInfo, String filter) {
            if (string.IsNullOrEmpty(source.TableName))
                throw new ArgumentNullException(nameof(source));
            var layer = Layers[source.TableName];
            // When the source names no geometry column, the first field with a geometry type is
            // chosen and written back into the source, so later calls reuse it.
            if (String.IsNullOrEmpty(source.GeometryColumn) && layer.NestedFields.Any()) {
                var spatialCol = layer.NestedFields.FirstOrDefault(e => GmlConverter.IsGeometryType(e.Value));
                source.GeometryColumn = spatialCol.Key;
                source.GeometryType = CylevoHelper.GetCylevoGeometryType(spatialCol.Value);
            }
            // The cache is created once and handed back through ref, so the caller's next call
            // sees which areas are already loaded.
            if (cacheInfo == null)
                cacheInfo = new GeometryMaskCacheInfo(source.CoordSystem);
            Primitive notLoaded = (cacheInfo as GeometryMaskCacheInfo)?.GetNotLoadedGeometry(box);
            // An empty not-loaded region means the whole box was fetched before, so no request is
            // sent.
            if (notLoaded != null && notLoaded.IsEmpty)
                return;
            // The request is narrowed to the extent of the region still missing.
            box = notLoaded.Extent;
            if (geometryCollection == null)
                throw new ArgumentNullException(nameof(geometryCollection));
            var bbox = new Double[4];
            // For codes without normal axis order, X and Y are swapped. For example, XMin=30,
            // YMin=50, XMax=31, YMax=51 is sent as [50, 30, 51, 31].
            if (AxisOrder.IsNormalOrder(source.CoordSystem.Code)) {
                bbox[0] = box.XMin;
                bbox[1] = box.YMin;
                bbox[2] = box.XMax;
                bbox[3] = box.YMax;
            } else {
                bbox[0] = box.YMin;
                bbox[1] = box.XMin;
                bbox[2] = box.YMax;
                bbox[3] = box.XMax;
            }
            // An infinite or empty box sends no bbox, so the whole layer is requested.
            var dt = WfsClient.GetFeature(
                Layers[source.TableName], null, null, null,
                box.IsInfinite || box.IsEmpty ? null : bbox, null, filter);
            // The collection's table is replaced on every call and holds only non-geometry
            // columns.
            geometryCollection.DataTable = new DataTable(source.TableName);
            geometryCollection.DataTable.Columns.AddRange(GetColumns(source.TableName, false));
            geometryCollection.DataTable.BeginLoadData();
            // Inserts are bracketed by BeginChange and EndChange, and table loading by
            // BeginLoadData and EndLoadData.
            geometryCollection.BeginChange(GeometryCollection.LockModes.Insert | GeometryCollection.LockModes.Update | GeometryCollection.LockModes.Delete);
            foreach (DataRow dr in dt.Select(filter)) {
                DataRow nr = geometryCollection.DataTable.NewRow();
                Primitive p = null;
                // Only the layer's own SpatialField column becomes geometry. Rows where it yields
                // no primitive are not added.
                String spCol = Layers[source.TableName].SpatialField;
                foreach (DataColumn dc in dt.Columns) {
                    if (dc.ColumnName.Equals(spCol)) {
                        p = CylevoHelper.ToPrimitive(dr[spCol], source.CoordSystem.Code);
                        p.FullNormalize();
                    } else
                        nr[dc.ColumnName] = dr[dc.ColumnName];
                }
                if (p != null) {
                    geometryCollection.Add(new MapObject(p, nr) { State = MapObjectState.Unmodified });
                }
            }
            geometryCollection.DataTable.EndLoadData();
            // After the batch, the requested box is marked as loaded in the cache.
            geometryCollection.EndChange();
            (cacheInfo as GeometryMaskCacheInfo)?.SetLoadedGeometry(box);
        }

        /// <summary>
        /// With LazyLoad, each layer becomes a source with only name, coordinate system and title,
        /// and no server call per layer. Otherwise each layer is described, and layers without a
        /// geometry field are skipped.
        /// </summary>
        public Source[] GetSources() {
            var tables = new List<Source>();
            foreach (var layer in Layers) {
                if (LazyLoad) {
                    tables.Add(new Source(layer.Feature.Name) { CoordSystem = CoordinateSystem.FromCode(layer.EpsgCode), DisplayName = layer.Feature.Title });
                } else {
                    if (!layer.IsFieldsReady)
                        WfsClient.DescribeFeatureType(layer);
                    var spatialCol = layer.NestedFields.FirstOrDefault(e => GmlConverter.IsGeometryType(e.Value));
                    // A default pair has a null Value, which marks a layer with no geometry field.
                    if (spatialCol.Value != null) {
                        var source = new Source(layer.Feature.Name) { GeometryColumn = spatialCol.Key, GeometryType = CylevoHelper.GetCylevoGeometryType(spatialCol.Value), CoordSystem = CoordinateSystem.FromCode(layer.EpsgCode), DisplayName = layer.Feature.Title };
                        tables.Add(source);
                    }
                }
            }
            return tables.ToArray();
        }

        public Dictionary<Object, Int32> GetUniqueValues(String tableName, String fieldName) {
            // Delegates with an empty filter.
            return GetUniqueValues(tableName, fieldName, string.Empty);
        }

        public Dictionary<Object, Int32> GetUniqueValues(String tableName, String fieldName, String filter) {
            return null;
        }

        public bool IsIndexed(Source source) {
            return false;
        }
        /// <summary>
        /// Requests every feature of the layer and rebuilds the given table: rows and columns are
        /// cleared, all columns including geometry are added, and each row is imported.
        /// </summary>
        public DataRow[] LoadData(String tableName, String clause, DataTable table) {
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));
            if (table == null)
                throw new ArgumentNullException(nameof(table));
            var dt = WfsClient.GetFeature(Layers[tableName], null, null, null, null, null, null);
            table.BeginLoadData();
            try {
                table.TableName = dt.TableName;
                table.Clear();
                table.Columns.Clear();
                table.Columns.AddRange(GetColumns(tableName, true));
                foreach (DataRow dr in dt.Rows)
                    table.ImportRow(dr);
            } finally {
                // In finally, so loading mode ends even if import fails.
                table.EndLoadData();
            }
            // Returns every row of the rebuilt table.
            return table.Select();
        }
        public void SaveChanges(Layer layer) {
        }
        /// <summary>
        /// The writer is disposed before ToArray so its output is flushed. MemoryStream.ToArray
        /// still works after the stream is closed.
        /// </summary>
        public Byte[] Serialize() {
            using (var mem = new MemoryStream()) {
                using (var bin = new BinaryWriter(mem)) {
                    bin.Write(InitString);
                }
                return mem.ToArray();
            }
        }

        public DialogResult ShowDialog() {
            // The dialog works on this provider instance.
            return InputBox.Execute(this);
        }
        public void UpdateSource(Source source) {
        }
        /// <summary>
        /// Wraps the layer dictionary from GetCapabilities, loaded on first use. Load forces a
        /// reload, and the indexer describes a layer's fields on demand.
        /// </summary>
        internal class LayersCollection : IEnumerable<WfsLayer> {
            readonly WfsProvider _provider;
            Dictionary<string, WfsLayer> _layers;
            public LayersCollection(WfsProvider provider) {
                _provider = provider;
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return ((System.Collections.IEnumerable)Layers.Values).GetEnumerator();
            }
            public void Load() {
                _layers = _provider.WfsClient.GetCapabilities();
            }
            public bool ContainsKey(string layerName) {
                return Layers.ContainsKey(layerName);
            }
            public IEnumerator<WfsLayer> GetEnumerator() {
                return ((System.Collections.Generic.IEnumerable<WfsLayer>)Layers.Values).GetEnumerator();
            }
            /// <summary>
            /// The first access to any member issues GetCapabilities.
            /// </summary>
            Dictionary<string, WfsLayer> Layers => _layers ?? (_layers = _provider.WfsClient.GetCapabilities());

            public WfsLayer this[string layerName] {
                get {
                    // An unknown name throws instead of returning null, so callers that may miss
                    // use ContainsKey first.
                    if (!Layers.ContainsKey(layerName))
                        throw new Exception("Запрашиваемый слой " + layerName + " отсутствует.");
                    var l = Layers[layerName];
                    // DescribeFeatureType runs only until the layer reports its fields as ready.
                    if (!l.IsFieldsReady)
                        _provider.WfsClient.DescribeFeatureType(l);
                    return l;
                }
            }
        }

        #region Public Events

        /// <remarks>В принципе, можно бы обойтись только ErrorEvent, но лучше для каждого события сделать
        /// своё, т.к. это предназначено для вызова внешних методов, подписанных на события поставщика.</remarks>
        public event EventHandler<Cylevo.Sys.ErrorEventArgs> Error;
        public event EventHandler Finish;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler Start;

        #endregion Public Events


        #region Properties API
        /// <summary>
        /// Built on first use from the current settings and kept until InitString is assigned
        /// again.
        /// </summary>
        internal WfsClient WfsClient => _wfsClient ?? (_wfsClient = new WfsClient(this.Url, this.Version, this.User, this.Password, this.IsTrace, this.AuthMode));

        LayersCollection _layers;
        WfsClient _wfsClient;
        /// <summary>
        /// A new collection loads nothing until it is enumerated or indexed.
        /// </summary>
        LayersCollection Layers => _layers ?? (_layers = new LayersCollection(this));
        #endregion Private Properties








        #region Methods

        private readonly Sys.Security.License _License;
        public AuthModeEnum AuthMode { get; set; }

        #endregion Methods

        #region Methods API

        //ReSharper disable once VirtualMemberNeverOverridden.Global
        protected void OnError(Cylevo.Sys.ErrorEventArgs e) {
            // The null-conditional call makes raising the event harmless when nobody subscribes.
            Error?.Invoke(this, e);
        }

        //ReSharper disable once VirtualMemberNeverOverridden.Global
        protected void OnFinish(EventArgs e) {
            Finish?.Invoke(this, e);
        }

        //ReSharper disable once VirtualMemberNeverOverridden.Global
        protected void OnProgress(Cylevo.Sys.ProgressEventArgs e) {
            Progress?.Invoke(this, e);
        }

        //ReSharper disable once VirtualMemberNeverOverridden.Global
        protected void OnStart(EventArgs e) {
            Start?.Invoke(this, e);
        }
        #endregion Methods API

        #region Properties

        /// <summary>
        /// Описывает поставщик
        /// </summary>
        public String Description => "Позволяет читать данные, получаемые от WFS-сервера.";


        #endregion Properties

        public override string ToString() {
            // Shows the configured address, which is empty before InitString is set.
            return $"server {Url}";
        }
    }
    #endregion IDataProvider
}
