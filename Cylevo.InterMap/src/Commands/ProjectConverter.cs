/*
 * Converts a project object graph to and from JSON for Json.NET. WriteJson writes each supported
 * object as a JSON object, array or scalar and passes nested values back to the serializer, which
 * routes them into this converter again. ReadJson builds fresh objects from a loaded JObject or
 * scalar token, reading simple properties through expression helpers that turn a lambda such as ()
 * => map.Name into the key "name" and set it by reflection. Cross-references are stored as names
 * (symbol, object class, placer layers, source table) and resolved on read against state kept in
 * fields. That state is set by earlier steps, so one instance must read a project in order:
 * symbols, storages with their layers, then maps with scales and thematic maps.
 */
using Cylevo.InterMap.Coverage;
using Cylevo.InterMap.ProjectionEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cylevo.InterMap.Commands
{
    /// <summary>
    /// Reading a Project replaces the project field, but currentStorage, currentMap and
    /// currentThematicMap keep their last values until the next storage, map or thematic map is
    /// read.
    /// </summary>
    public class ProjectConverter : JsonConverter
    {
        private class GetBaseObj : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                return base.VisitConstant(node);
            }
        }




        /// <summary>
        /// Serializer from the latest ReadJson or WriteJson call; the Read and Write helpers use it
        /// for nested values so those pass through the same settings and converters.
        /// </summary>
        private JsonSerializer _serializer;
        /// <summary>
        /// Storage being read; each Layer read looks up its Source here, so it must be set before
        /// the storage's layers are read.
        /// </summary>
        private Storage currentStorage = null;
        /// <summary>
        /// Thematic map being read; pending placer names are resolved against its ThematicLayers.
        /// </summary>
        private ThematicMap currentThematicMap = null;
        /// <summary>
        /// Map being read; ThematicLayer reads snap their stored scale values to this map's Scales.
        /// </summary>
        private Map currentMap = null;
        /// <summary>
        /// Project being read; ObjectClass reads look up symbols in it and ThematicLayer reads look
        /// up object classes across its storages.
        /// </summary>
        private Project project = null;
        /// <summary>
        /// Thematic layers paired with the placer layer names read for them; filled while one
        /// thematic map's layers are read and resolved once all of them exist.
        /// </summary>
        private List<KeyValuePair<ThematicLayer, List<string>>> pendingPlacers = new List<KeyValuePair<ThematicLayer, List<string>>>();

        /// <summary>
        /// Получить имя свойства из анонимного класса.
        /// </summary>
        private string getPropertyName(Expression<Func<object>> expr, bool camelCase = true)
        {
            string result = "";
            // A member of reference type is the lambda body itself, e.g. () => map.Name gives
            // "Name".
            if (expr.Body is MemberExpression member)
            {
                result = member.Member.Name;
            }
            else if (expr.Body is UnaryExpression unary)
            {
                // A value-type member is wrapped in a Convert node because the lambda returns
                // object, so () => map.Enabled must be unwrapped to reach the member.
                result = ((MemberExpression)unary.Operand).Member.Name;
            }
            // By default the result is camelCased, "Name" becoming "name", the key form used in
            // the JSON.
            if (!camelCase)
                return result;

            return toCamelCase(result);
        }

        private void setValue(Expression<Func<object>> expr, object value)
        {
            string property = getPropertyName(expr);
            object closure = ((ConstantExpression)((MemberExpression)expr.Body).Expression).Value;
            object dest = ((FieldInfo)((MemberExpression)expr.Body).Member).GetValue(closure);

            Type type = typeof(Layer);
            PropertyInfo _prop = type.GetProperty(property, BindingFlags.Default | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            _prop.SetValue(dest, value);
        }

        /// <summary>
        /// Прочитать в свойство объект value по заданному выражению свойства.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="jobj"></param>
        /// <param name="f"></param>
        private void Read(object dest, JObject jobj, Expression<Func<object>> f)
        {
            // The camelCased member name is the JSON key; e.g. () => extent.XMin reads the key
            // "xMin".
            string fullname = getPropertyName(f, true);
            // A missing key leaves value null; otherwise the raw scalar is taken as Json.NET
            // parsed it, such as a long for integers and a double for decimals.
            object value = jobj[fullname]?.Value<JValue>().Value;
            // The property is looked up on the runtime type of dest with IgnoreCase, so "xMin"
            // finds XMin; when no property matches, the key is ignored.
            PropertyInfo pi = dest.GetType().GetProperty(fullname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if (pi != null)
            {
                if (pi.PropertyType.IsEnum)
                {
                    // Enum.Parse accepts a member name or a number in text form, so a stored 2
                    // becomes the member whose value is 2.
                    value = Enum.Parse(pi.PropertyType, value.ToString());
                }
                else if ((pi.PropertyType.IsClass && pi.PropertyType != typeof(string))
                    || pi.PropertyType == typeof(Color))
                {
                    // Class-typed properties other than string, and Color, are deserialized from
                    // the whole token, which sends types such as Color and SpatialObject back into
                    // ReadJson.
                    value = _serializer.Deserialize(jobj[fullname].CreateReader(), pi.PropertyType);
                }
                else
                {
                    // Remaining scalars are converted to the property type, e.g. a long 5 to int 5
                    // or a double 0.5 to float 0.5f.
                    value = Convert.ChangeType(value, pi.PropertyType);
                }

                // The empty index array marks a non-indexed property.
                pi.SetValue(dest, value, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[0], System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Прочитать в свойство объект value по заданному выражению свойства.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="jobj"></param>
        /// <param name="name">Имя свойства объекта</param>
        private void Read(object dest, JObject jobj, string name)
        {
            string camel = $"{char.ToLowerInvariant(name[0])}{name.Substring(1)}";
            dest.GetType().GetProperty(name)?.
                SetValue(dest, jobj[camel].Value<JValue>().Value, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the items of a JSON array to an existing collection property. The expression
        /// must be a property access on a captured local or a converter field, like () =&gt;
        /// map.Scales or () =&gt; project.Symbols.
        /// </summary>
        private void ReadCollection(Expression<Func<object>> expr, JsonReader reader, Type elementType, JsonSerializer serializer)
        {
            MemberExpression member = expr.Body as MemberExpression;

            if (member != null)
            {
                // The member's owner must itself be a field access on a constant, which is the
                // form a lambda takes when it captures a local or reads a field of this converter;
                // any other form throws an InvalidCastException here.
                object value = ((ConstantExpression)((MemberExpression)member.Expression).Expression).Value;
                object dest = ((FieldInfo)((MemberExpression)member.Expression).Member).GetValue(value);
                PropertyInfo destField = member.Member as PropertyInfo;

                // Only a property as the final member is filled; a field there leaves the
                // collection untouched.
                if (destField != null)
                {
                    //Компилирование лямбда-выражения для доступа к переменной (в данном случае к свойству класса).
                    object objInList = expr.Compile().Invoke();

                    JArray array = JArray.Load(reader);
                    foreach (JToken jitem in array)
                    {
                        // Each element goes through the serializer, so InterMap element types
                        // re-enter ReadJson and string elements are read as plain strings.
                        object item = serializer.Deserialize(jitem.CreateReader(), elementType);
                        // The element is added by calling the collection's Add method, found
                        // case-insensitively by reflection, because the collection type is known
                        // only at runtime.
                        objInList.GetType().GetMethod("add", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance).Invoke(objInList, new object[] { item });

                    }
                }
            }
        }


        /// <summary>
        /// Первый символ в нижний регистр.
        /// </summary>
        private string toCamelCase(string str)
        {
            // Only the first character changes: "XMin" becomes "xMin" and "CoordSystem" becomes
            // "coordSystem"; an empty string throws.
            return $"{char.ToLowerInvariant(str[0])}{str.Substring(1)}";
        }

        /// <summary>
        /// Записать значение свойства по заданному выражению свойства.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="f"></param>
        private void Write(JsonWriter writer, Expression<Func<object>> f)
        {
            Expression expr = f.Body;
            string fullname = "";
            Type declaringType = null;
            // Same two lambda forms as getPropertyName: a direct member access, or a
            // Convert-wrapped one for value-type members.
            var simple = expr as MemberExpression;
            if (simple != null)
            {
                fullname = simple.Member.Name;
                declaringType = simple.Member.DeclaringType;
            }

            var unaryEx = expr as UnaryExpression;
            if (unaryEx != null)
            {
                fullname = ((MemberExpression)unaryEx.Operand).Member.Name;
                declaringType = ((MemberExpression)unaryEx.Operand).Member.DeclaringType;
            }
             
            fullname = $"{char.ToLowerInvariant(fullname[0])}{fullname.Substring(1)}";

            // Compiling and invoking the lambda reads the member's current value from the captured
            // object.
            object value = f.Compile().Invoke();

            // Strings, and values that pass the declaring-type test, are written as plain JSON
            // values. Everything else goes to the serializer, so collections, colors and
            // coordinate systems get this converter's own formats.
            if ((declaringType.IsValueType && !declaringType.IsAnsiClass) || value is string)
            {
                writer.WritePropertyName(fullname);
                writer.WriteValue(value);
            }
            else
            {
                writer.WritePropertyName(fullname);
                _serializer?.Serialize(writer, value);
            }

        }

        public override bool CanConvert(Type objectType)
        {
            // Collections match only when their direct base type is InterMapCollection, so a class
            // two levels below it does not match; Symbol, Renderer and SpatialObject also match by
            // subclass.
            return objectType == typeof(Project) ||
                objectType.BaseType == typeof(InterMapCollection) ||
                objectType == typeof(InterMapObject) ||
                objectType == typeof(ObjectClass) ||
                objectType == typeof(Storage) ||
                objectType == typeof(Layer) ||
                objectType == typeof(Map) ||
                objectType == typeof(ThematicMap) ||
                objectType == typeof(ThematicLayer) ||
                objectType == typeof(Symbol) ||
                objectType == typeof(Renderer) ||
                objectType.IsSubclassOf(typeof(Symbol)) ||
                objectType.IsSubclassOf(typeof(Renderer)) ||
                objectType == typeof(Color) ||
                objectType == typeof(Scale) ||
                objectType == typeof(Extent) ||
                objectType == typeof(SpatialObject) ||
                objectType.IsSubclassOf(typeof(SpatialObject)) ||
                objectType == typeof(Source);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Stored so the Read and ReadCollection helpers deserialize nested values with the
            // same serializer.
            _serializer = serializer;
            JObject jobj = null;
            JToken jtoken = null;

            // A non-null ValueType means the reader sits on a scalar, which the Scale,
            // SpatialObject and Color branches use. Objects are loaded whole into a JObject, so
            // the order of keys in the file does not affect the branches below.
            if (reader.ValueType != null)
            {
                jtoken = JToken.ReadFrom(reader);
            }
            else
            {
                jobj = JObject.Load(reader);
            }

            if (objectType == typeof(Project))
            {
                // The project provider is not part of the JSON; it is carried over from the last
                // loaded project when there is one.
                IProjectProvider prv = Project.LastProject?.ProjectProvider;
                // Stored in the project field before any collection is read, because ObjectClass
                // and ThematicLayer reads look things up in it.
                project = new Project();
                project.ProjectProvider = prv;
                Read(project, jobj, () => project.Name);
                Read(project, jobj, () => project.Description);

                // Symbols are read first and storages next, so each object class can resolve its
                // symbolName. Maps come last, so their thematic layers can find object classes
                // across the storages; reordering these calls leaves those references null.
                ReadCollection(() => project.Symbols, jobj["symbols"].CreateReader(), typeof(Symbol), serializer);
                ReadCollection(() => project.Storages, jobj["storages"].CreateReader(), typeof(Storage), serializer);
                ReadCollection(() => project.Maps, jobj["maps"].CreateReader(), typeof(Map), serializer);

                return project;
            }

            if (objectType == typeof(Map))
            {
                var map = new Map();

                Read(map, jobj, () => map.Name);
                Read(map, jobj, () => map.Description);
                Read(map, jobj, () => map.Tolerance);
                Read(map, jobj, () => map.Unit);
                Read(map, jobj, () => map.Enabled);
                Read(map, jobj, () => map.CoordSystem);

                // Set before the thematic maps are read, since their thematic layers snap scale
                // values to this map's scales.
                currentMap = map;

                // ReadCollection only appends, so these collections are emptied first to keep read
                // items from joining whatever a new Map already holds.
                map.Scales.Clear();
                map.Extents.Clear();

                ReadCollection(() => map.Extents, jobj["extents"].CreateReader(), typeof(Extent), serializer);
                // Scales are read before thematic maps so that GetNearest in the ThematicLayer
                // branch has them to choose from.
                ReadCollection(() => map.Scales, jobj["scales"].CreateReader(), typeof(Scale), serializer);
                ReadCollection(() => map.ThematicMaps, jobj["thematicMaps"].CreateReader(), typeof(ThematicMap), serializer);

                return map;
            }

            if (objectType == typeof(ThematicMap))
            {
                var thematicMap = new ThematicMap();

                Read(thematicMap, jobj, () => thematicMap.Name);
                Read(thematicMap, jobj, () => thematicMap.Description);
                Read(thematicMap, jobj, () => thematicMap.Enabled);
                Read(thematicMap, jobj, () => thematicMap.BackColor);
                Read(thematicMap, jobj, () => thematicMap.HighlightColor);
                Read(thematicMap, jobj, () => thematicMap.TranslateToTranslit);

                currentThematicMap = thematicMap;
                // Placer names left from an earlier thematic map are dropped before this one's
                // layers queue theirs.
                pendingPlacers.Clear();

                ReadCollection(() => thematicMap.ThematicLayers, jobj["thematicLayers"].CreateReader(), typeof(ThematicLayer), serializer);

                // Placers are resolved only after all layers are read, so a layer may name a
                // placer that comes later in the array. Each name takes the first layer with that
                // name, and names matching no layer are skipped.
                foreach (var pending in pendingPlacers)
                {
                    var selItems = pending.Value.Select((n) => currentThematicMap.ThematicLayers.FindByName(n).FirstOrDefault())
                        .Where((tl) => tl != null).ToArray();

                    foreach (var item in selItems)
                    {
                        pending.Key.AddPlacerObject(item);
                    }
                }
                // Emptied again so these entries are not resolved a second time against another
                // thematic map.
                pendingPlacers.Clear();
                thematicMap.ThematicLayers.RecalcColors();

                return thematicMap;
            }

            if (objectType == typeof(Scale))
            {
                var scale = new Scale();
                Type type = typeof(Scale);
                // The Value property is set by reflection, with non-public members allowed in the
                // lookup; e.g. the token 25000 gives a Scale whose Value is 25000f.
                PropertyInfo _prop = type.GetProperty("Value", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _prop.SetValue(scale, jtoken.Value<float>());

                return scale;
            }

            if (objectType == typeof(SpatialObject))
            {
                // Reverses the "Authority:Code" string that WriteJson produces: "X:4326" yields
                // code 4326 and authority "X", which must be a CoordinateSystemAuthority member
                // name. A value without a colon throws on index 1.
                string code = jtoken.Value<string>();
                string authorityCode = code.Split(':')[1];
                string authority = code.Split(':')[0];
                return CoordinateSystem.FromCode(int.Parse(authorityCode), (CoordinateSystemAuthority)Enum.Parse(typeof(CoordinateSystemAuthority), authority));
            }

            if (objectType == typeof(Storage))
            {
                var storage = new Storage();
                // Set before the layers are read, because each Layer finds its Source in this
                // storage.
                currentStorage = storage;
                Read(storage, jobj, () => storage.Name);
                Read(storage, jobj, () => storage.ProviderName);
                Read(storage, jobj, () => storage.Enabled);
                // InitString is applied to the data provider only when the storage has one once
                // the properties above are set; its key is "initString".
                if (storage.DataProvider != null)
                {
                    Read(storage.DataProvider, jobj, () => storage.DataProvider.InitString);
                }

                ReadCollection(() => storage.Layers, jobj["layers"].CreateReader(), typeof(Layer), serializer);

                return storage;
            }

            if (objectType == typeof(Layer))
            {
                var layer = new Layer();

                Read(layer, jobj, () => layer.Name);
                Read(layer, jobj, () => layer.Caching);
                Read(layer, jobj, () => layer.Filter);
                Read(layer, jobj, () => layer.MaxSelectedScale);
                Read(layer, jobj, () => layer.LayerType);
                Read(layer, jobj, () => layer.Enabled);
                Read(layer, jobj, () => layer.SourceTableName);
                Read(layer, jobj, () => layer.PopupTemplate);
                // PopupFields and SearchColumns are string arrays appended to the layer's existing
                // lists.
                ReadCollection(() => layer.PopupFields, jobj["popupFields"].CreateReader(), typeof(string), serializer);
                ReadCollection(() => layer.SearchColumns, jobj["searchColumns"].CreateReader(), typeof(string), serializer);

                ReadCollection(() => layer.ObjectClasses, jobj["objectClasses"].CreateReader(), typeof(ObjectClass), serializer);

                // The source table name is matched with double quotes removed and case ignored, so
                // "\"Roads\"" matches a source named roads. When no source matches, Source is set
                // to null through the reflected property.
                var source = currentStorage.GetSources(false).FirstOrDefault(s => s.TableName.Equals(layer.SourceTableName.Replace("\"", ""), StringComparison.InvariantCultureIgnoreCase));
                Type type = typeof(Layer);
                PropertyInfo _prop = type.GetProperty("Source", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _prop.SetValue(layer, source);

                return layer;
            }

            if (objectType == typeof(ObjectClass))
            {
                var objectClass = new ObjectClass();

                Read(objectClass, jobj, () => objectClass.Name);
                Read(objectClass, jobj, () => objectClass.Filter);
                Read(objectClass, jobj, () => objectClass.SearchMember);
                Read(objectClass, jobj, () => objectClass.Selectable);
                Read(objectClass, jobj, () => objectClass.Enabled);

                // symbolName is the symbol FullName that WriteJson stores. It is matched
                // case-insensitively against project.Symbols, which must already be read, and a
                // missing match sets Symbol to null.
                string symbolName = jobj["symbolName"].Value<string>();
                var symbol = project.Symbols.Cast<Symbol>().FirstOrDefault(s => s.FullName.Equals(symbolName, StringComparison.InvariantCultureIgnoreCase));

                Type type = typeof(ObjectClass);
                PropertyInfo _prop = type.GetProperty("Symbol", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _prop.SetValue(objectClass, symbol);

                return objectClass;
            }

            if (objectType == typeof(Color))
            {
                // The int is the packed ARGB value from ToArgb; e.g. -65536 gives opaque red, with
                // A=255, R=255, G=0 and B=0.
                return Color.FromArgb(jtoken.Value<int>());
            }

            if (objectType == typeof(Extent))
            {
                var extent = new Extent();

                Read(extent, jobj, () => extent.Name);
                Read(extent, jobj, () => extent.XMin);
                Read(extent, jobj, () => extent.YMin);
                Read(extent, jobj, () => extent.XMax);
                Read(extent, jobj, () => extent.YMax);
                Read(extent, jobj, () => extent.CoordSystem);

                return extent;
            }

            if (objectType == typeof(Symbol))
            {
                // symbolType holds the short class name written by WriteJson and is resolved as
                // Cylevo.InterMap.<name> in the Symbol assembly, so only symbol classes in that
                // namespace are found.
                string symbolType = jobj["symbolType"].Value<string>();
                Type sType = typeof(Symbol).Assembly.GetType($"Cylevo.InterMap.{symbolType}");
                var symbol = (Symbol)Activator.CreateInstance(sType);

                // Renderers are appended before Name and Folder are set.
                ReadCollection(() => symbol.Renderers, jobj["renderers"].CreateReader(), typeof(Renderer), serializer);

                Read(symbol, jobj, () => symbol.Name);
                Read(symbol, jobj, () => symbol.Folder);

                return symbol;
            }

            if (objectType == typeof(Renderer))
            {
                Renderer rend = null;
                BinaryFormatter formatter = new BinaryFormatter { Binder = new Managers.InterMapSerializationBinder() };
                // The explicit byte[] conversion decodes the base64 string that Json.NET writes
                // for a byte array. The blob holds the whole renderer, so the name written beside
                // it is not read separately.
                using (var memStream = new MemoryStream(((byte[])jobj["data"])))
                {
                    rend = (Renderer)formatter.Deserialize(memStream);
                }

                return rend;
            }

            if (objectType == typeof(ThematicLayer))
            {
                var layer = new ThematicLayer();

                Read(layer, jobj, () => layer.Name);
                Read(layer, jobj, () => layer.Enabled);
                Read(layer, jobj, () => layer.ToolTipRule);
                Read(layer, jobj, () => layer.PopupTemplate);
                Read(layer, jobj, () => layer.WmsCapabilities);

                // Stored scale values are mapped to the nearest entries in currentMap.Scales, so
                // the layer refers to the map's own Scale objects rather than to new ones.
                float maxScaleValue = jobj["maxScale"].Value<float>();
                layer.MaxScale = currentMap.Scales.GetNearest(maxScaleValue);

                float minScaleValue = jobj["minScale"].Value<float>();
                layer.MinScale = currentMap.Scales.GetNearest(minScaleValue);
                // placerObjects is optional; a missing or empty list queues nothing, and the names
                // queued here are resolved by the ThematicMap branch.
                List<string> renderersString = jobj["placerObjects"]?.ToObject<List<string>>();

                if (renderersString != null && renderersString.Any())
                {
                    pendingPlacers.Add(new KeyValuePair<ThematicLayer, List<string>>(layer, renderersString));
                }

                // The object class is searched by FullName across every layer of every storage in
                // the project, ignoring case under the current culture; the first match wins and
                // none gives null.
                var objectClassName = jobj["objectClass"].Value<string>();
                var objectClass = project.Storages.Cast<Storage>()
                                  .SelectMany(s => s.Layers.Cast<Layer>()
                                      .SelectMany(l => l.ObjectClasses.Cast<ObjectClass>()))
                                          .FirstOrDefault(oc => oc.FullName.Equals(objectClassName, StringComparison.CurrentCultureIgnoreCase));

                layer.ObjectClass = objectClass;

                return layer;
            }

            // Types with no branch here, including collection types, Source and SpatialObject
            // subclasses, yield null.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Stored so the Write helper can hand non-scalar values to the same serializer.
            _serializer = serializer;

            // Collections become JSON arrays; every other value takes the first type branch below
            // that matches.
            if (!(value is InterMapCollection))
            {
                Project project = value as Project;
                if (project != null)
                {
                    Project proj = project;
                    writer.WriteStartObject();
                    // The format version key is written first; ReadJson does not read it.
                    writer.WritePropertyName("$formatVersion");
                    writer.WriteValue("0.1");
                    Write(writer, () => proj.Name);
                    Write(writer, () => proj.Description);

                    // Keys are written in a different order than ReadJson reads them, which works
                    // because reading loads the whole object before any branch runs.
                    writer.WritePropertyName("storages");
                    serializer.Serialize(writer, proj.Storages);

                    writer.WritePropertyName("maps");
                    serializer.Serialize(writer, proj.Maps);

                    Write(writer, () => proj.Symbols);
                    writer.WriteEndObject();
                    return;
                }
                Storage storage = value as Storage;
                if (storage != null)
                {
                    Storage stor = storage;
                    writer.WriteStartObject();
                    Write(writer, () => stor.Name);
                    Write(writer, () => stor.ProviderName);
                    Write(writer, () => stor.Enabled);
                    // InitString is written only when a DataProvider exists, matching the read
                    // side.
                    if (stor.DataProvider != null)
                    {
                        Write(writer, () => stor.DataProvider.InitString);
                    }
                    writer.WritePropertyName("layers");
                    serializer.Serialize(writer, stor.Layers);
                    writer.WriteEndObject();
                    return;
                }
                Extent extent = value as Extent;
                if (extent != null)
                {
                    Extent ext = extent;
                    writer.WriteStartObject();
                    Write(writer, () => ext.Name);
                    Write(writer, () => ext.XMin);
                    Write(writer, () => ext.YMin);
                    Write(writer, () => ext.XMax);
                    Write(writer, () => ext.YMax);
                    Write(writer, () => ext.CoordSystem);
                    writer.WriteEndObject();
                    return;
                }
                Layer layer = value as Layer;
                if (layer != null)
                {
                    Layer lay = layer;
                    writer.WriteStartObject();
                    Write(writer, () => lay.Name);
                    Write(writer, () => lay.Caching);
                    Write(writer, () => lay.Filter);
                    Write(writer, () => lay.MaxSelectedScale);
                    Write(writer, () => lay.LayerType);
                    Write(writer, () => lay.Enabled);
                    Write(writer, () => lay.SourceTableName);
                    Write(writer, () => lay.PopupTemplate);
                    // SearchColumns and PopupFields are not strings, so Write hands them to the
                    // serializer and they come out as arrays that ReadCollection reads back as
                    // strings.
                    Write(writer, () => lay.SearchColumns);
                    Write(writer, () => lay.PopupFields);
                    writer.WritePropertyName("objectClasses");
                    serializer.Serialize(writer, lay.ObjectClasses);
                    writer.WriteEndObject();
                    return;
                }
                ObjectClass initype = value as ObjectClass;
                if (initype != null)
                {
                    ObjectClass ic = initype;
                    writer.WriteStartObject();
                    Write(writer, () => ic.Name);
                    Write(writer, () => ic.FullName);
                    Write(writer, () => ic.Filter);
                    Write(writer, () => ic.SearchMember);
                    Write(writer, () => ic.Selectable);
                    Write(writer, () => ic.Enabled);

                    // The symbol is stored only by FullName and looked up in project.Symbols on
                    // read, so ic.Symbol must be set when writing.
                    writer.WritePropertyName("symbolName");
                    writer.WriteValue(ic.Symbol.FullName);
                    writer.WriteEndObject();
                    return;
                }
                Map map = value as Map;
                if (map != null)
                {
                    Map mapa = map;
                    writer.WriteStartObject();
                    Write(writer, () => mapa.Name);
                    Write(writer, () => mapa.Description);
                    Write(writer, () => mapa.Tolerance);
                    Write(writer, () => mapa.Unit);
                    Write(writer, () => mapa.Enabled);
                    Write(writer, () => mapa.CoordSystem);

                    // Extents, scales and thematic maps are written through the serializer, each
                    // collection reaching the array branch.
                    writer.WritePropertyName("extents");
                    serializer.Serialize(writer, mapa.Extents);
                    writer.WritePropertyName("scales");
                    serializer.Serialize(writer, mapa.Scales);
                    writer.WritePropertyName("thematicMaps");
                    serializer.Serialize(writer, mapa.ThematicMaps);

                    writer.WriteEndObject();
                    return;
                }
                SpatialObject spatialObject = value as SpatialObject;
                if (spatialObject != null)
                {
                    SpatialObject so = spatialObject;
                    // A coordinate system is a single scalar such as "X:4326", split at the colon
                    // on read.
                    writer.WriteValue(string.Format("{0}:{1}", so.Authority, so.Code));
                    return;
                }
                Scale scale = value as Scale;
                if (scale != null)
                {
                    Scale sc = scale;
                    // A scale is its bare float value.
                    writer.WriteValue(sc.Value);
                    return;
                }
                // as Color? unboxes a boxed Color; any other value leaves HasValue false.
                Color? color = value as Color?;
                if (color.HasValue)
                {
                    Color col = color.Value;
                    // ToArgb packs alpha, red, green and blue into one int, e.g. opaque red is
                    // -65536.
                    writer.WriteValue(col.ToArgb());
                    return;
                }
                ThematicMap thematicMap = value as ThematicMap;
                if (thematicMap != null)
                {
                    ThematicMap tmap = thematicMap;
                    writer.WriteStartObject();
                    Write(writer, () => tmap.Name);
                    Write(writer, () => tmap.Description);
                    Write(writer, () => tmap.Enabled);
                    Write(writer, () => tmap.BackColor);
                    Write(writer, () => tmap.HighlightColor);
                    Write(writer, () => tmap.TranslateToTranslit);

                    writer.WritePropertyName("thematicLayers");
                    serializer.Serialize(writer, tmap.ThematicLayers);
                    writer.WriteEndObject();
                    return;
                }

                Symbol symbol = value as Symbol;
                if (symbol != null)
                {
                    Symbol sym = symbol;
                    writer.WriteStartObject();
                    Write(writer, () => sym.Name);
                    Write(writer, () => sym.Folder);
                    writer.WritePropertyName("symbolType");
                    // The short runtime type name lets ReadJson create the matching Symbol
                    // subclass.
                    writer.WriteValue(sym.GetType().Name);
                    // Renderers go through the serializer, so each one takes the Renderer branch.
                    Write(writer, () => sym.Renderers);
                    writer.WriteEndObject();
                    return;
                }

                Renderer renderer = value as Renderer;
                if (renderer != null)
                {
                    Renderer rend = renderer;
                    writer.WriteStartObject();
                    Write(writer, () => rend.Name);

                    writer.WritePropertyName("data");
                    // serializeParent is a static field of InterMapObject, and FieldInfo.SetValue
                    // ignores the instance argument for static fields, so this sets a global flag
                    // rather than one for this renderer.
                    var field = typeof(InterMapObject).GetField("serializeParent", BindingFlags.NonPublic | BindingFlags.Static);
                    field.SetValue(rend, false);
                    BinaryFormatter formatter = new BinaryFormatter();
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // BinaryFormatter writes the renderer into memory, and the bytes become a
                        // base64 JSON value that the Renderer branch of ReadJson decodes.
                        formatter.Serialize(memStream, rend);
                        writer.WriteValue(memStream.ToArray());
                    }

                    writer.WriteEndObject();
                    return;
                }
                ThematicLayer thematicLayer = value as ThematicLayer;
                if (thematicLayer != null)
                {
                    ThematicLayer tlay = thematicLayer;
                    writer.WriteStartObject();
                    Write(writer, () => tlay.Name);
                    Write(writer, () => tlay.Enabled);

                    writer.WritePropertyName("maxScale");
                    // Min and max scales are written as float values; reading maps them back to
                    // the nearest scales of the containing map.
                    writer.WriteValue(tlay.MaxScale.Value);

                    writer.WritePropertyName("minScale");
                    writer.WriteValue(tlay.MinScale.Value);

                    Write(writer, () => tlay.ToolTipRule);
                    Write(writer, () => tlay.PopupTemplate);
                    Write(writer, () => tlay.WmsCapabilities);

                    writer.WritePropertyName("placerObjects");
                    writer.WriteStartArray();
                    // Placer layers are stored by name and resolved after all layers of the
                    // thematic map are read.
                    foreach (var item in tlay.PlacerObjects)
                    {
                        writer.WriteValue(item.Name);
                    }
                    writer.WriteEndArray();
                    writer.WritePropertyName("objectClass");
                    // The object class is stored by FullName, so it must be set when writing; on
                    // read it is searched across all storages of the project.
                    writer.WriteValue(tlay.ObjectClass.FullName);


                    writer.WriteEndObject();
                    return;
                }
                Source source = value as Source;
                if (source != null)
                {
                    Source s = source;
                    writer.WriteStartObject();
                    // Source is written with its table name, display name, coordinate system and
                    // geometry type.
                    Write(writer, () => s.TableName);
                    Write(writer, () => s.DisplayName);
                    Write(writer, () => s.CoordSystem);
                    Write(writer, () => s.GeometryType);

                    writer.WriteEndObject();
                    return;
                }
            }
            else
            {
                writer.WriteStartArray();
                // Each item is serialized on its own so its type's branch applies, and the
                // resulting array is what ReadCollection reads back.
                foreach (var item in (InterMapCollection)value)
                {
                    serializer.Serialize(writer, item);
                }
                writer.WriteEndArray();
                return;
            }


        }

        /// <summary>
        /// Задать значение свойства.
        /// </summary>
        /// <param name="memberLamda">Лямбда-выражение к свойству</param>
        /// <param name="target">Экземпляр получателя свойства</param>
        /// <param name="value">Значение свойства</param>
        public void SetValue(Expression<Func<object>> memberLamda, object target, object value)
        {
            // Only member-access bodies are handled; any other body returns without change. The
            // target is passed separately, so the object inside the lambda only selects the
            // property: SetValue(() => layer.Name, other, "x") sets other.Name.
            MemberExpression memberSelectorExpression = memberLamda.Body as MemberExpression;
            if (memberSelectorExpression == null)
            {
                return;
            }

            var property = memberSelectorExpression.Member as PropertyInfo;
            // A field as the member is ignored; only properties are set.
            if (property != null)
            {
                property.SetValue(target, value, null);
            }
        }
    }
}
