/*
 * Round-trips projects, renderer data and symbol files, and checks that data carrying a type
 * outside the project's own set is refused. Each test instance gets its own temporary folder,
 * created in the constructor and deleted with everything in it in Dispose. Open runs
 * ProjectOpenCommand over a FileProjectProvider and rethrows reported errors, so a failed open
 * fails the test. Serialize can append a Hashtable to the data of one chosen type through
 * HashtableEntrySurrogate, and the refusal tests feed that output to the readers. AddThematicMap
 * and AssertStorageWithObjectClass rely on the fixture JSON having exactly one map, storage, layer
 * and object class.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Cylevo.InterMap;
using Cylevo.InterMap.Commands;
using Cylevo.InterMap.Managers;
using Cylevo.Sys.IO;
using Newtonsoft.Json;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// The fixture holds one symbol, one storage with one layer and one object class, and one
        /// map with one extent and two scales. The object class refers to the symbol only by the
        /// name "Дом", so loading must resolve that name. The helpers call Single() on each list,
        /// so a second entry in any of them breaks them. The renderer test replaces the exact text
        /// "renderers": [], so that spacing must stay as it is.
        /// </summary>
        private const string PROJECT_JSON = @"{
  ""name"": ""Город"", ""description"": ""Дома"",
  ""symbols"": [ { ""name"": ""Дом"", ""folder"": """", ""symbolType"": ""PointSymbol"", ""renderers"": [] } ],
  ""storages"": [ { ""name"": ""Сервер WFS"", ""providerName"": ""WFS Provider"", ""enabled"": true,
    ""layers"": [ { ""name"": ""Дома"", ""caching"": true, ""filter"": """", ""maxSelectedScale"": 1, ""layerType"": ""Standart"",
      ""enabled"": true, ""sourceTableName"": ""houses"", ""popupTemplate"": null, ""searchColumns"": [ ""NAME"" ], ""popupFields"": [],
      ""objectClasses"": [ { ""name"": ""Жилые"", ""filter"": ""TYPE = 1"", ""searchMember"": false, ""selectable"": true, ""enabled"": true, ""symbolName"": ""Дом"" } ] } ] } ],
  ""maps"": [ { ""name"": ""Карта"", ""description"": null, ""tolerance"": 0, ""unit"": ""Meter"", ""enabled"": true, ""coordSystem"": ""EPSG:3857"",
    ""extents"": [ { ""name"": ""Центр"", ""xMin"": 0, ""yMin"": 0, ""xMax"": 1000, ""yMax"": 1000, ""coordSystem"": ""EPSG:3857"" } ],
    ""scales"": [ 1000, 100000 ], ""thematicMaps"": [] } ]
}";

        /// <summary>
        /// xUnit creates a new instance for each test, so the Guid gives every test its own folder
        /// and no files are shared between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "intermap-projects-" + Guid.NewGuid().ToString("N"));

        public ProjectTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returns the loaded project. If reading fails, the exception raised by the Error handler
        /// propagates out of Execute instead.
        /// </summary>
        private static Project Open(string fileName)
        {
            var command = new ProjectOpenCommand { ProjectProvider = new FileProjectProvider(fileName) };
            // Throwing inside the handler turns a reported error into an exception from Execute.
            // The refusal tests depend on this to catch it with ThrowsAny.
            command.Error += (sender, e) => throw e.Exception;
            command.Execute();
            return command.Project;
        }

        /// <summary>
        /// Дописывает к данным объекта посторонний Hashtable: конструктор объекта при чтении
        /// лишнюю запись пропускает, так что данные без неё читаются так же.
        /// </summary>
        private class HashtableEntrySurrogate : ISerializationSurrogate
        {
            /// <summary>
            /// The object's own data is written first, so every original value is still present.
            /// "Extra" comes after it and puts the Hashtable type into the stream, which a reader
            /// that limits types has to reject.
            /// </summary>
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                ((ISerializable)obj).GetObjectData(info, context);
                info.AddValue("Extra", new Hashtable());
            }

            /// <summary>
            /// The surrogate is only used for writing, so reading back through it is not supported.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => throw new NotSupportedException();
        }

        /// <summary>
        /// Сериализует <paramref name="graph"/>; при <paramref name="withHashtableIn"/> к данным
        /// объектов этого типа дописывается посторонний Hashtable.
        /// </summary>
        private static byte[] Serialize(object graph, Type withHashtableIn = null)
        {
            // With no type given, the selector stays empty and serialization is the same as a
            // plain BinaryFormatter.
            var selector = new SurrogateSelector();
            if (withHashtableIn != null)
                selector.AddSurrogate(withHashtableIn, new StreamingContext(StreamingContextStates.All), new HashtableEntrySurrogate());
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter { SurrogateSelector = selector }.Serialize(stream, graph);
                // ToArray copies the bytes out before the stream is disposed.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Добавляет к карте проекта тематическую карту из двух слоёв класса "Жилые": подписи
        /// второго слоя не должны перекрывать ни объекты первого, ни свои.
        /// </summary>
        private static ThematicMap AddThematicMap(Project project)
        {
            Map map = (Map)project.Maps.Cast<InterMapObject>().Single();
            Layer layer = (Layer)((Storage)project.Storages.Cast<InterMapObject>().Single()).Layers.Cast<InterMapObject>().Single();
            ObjectClass objectClass = (ObjectClass)layer.ObjectClasses.Cast<InterMapObject>().Single();
            var thematicMap = new ThematicMap();
            map.ThematicMaps.Add(thematicMap);
            var blocks = new ThematicLayer { Name = "Кварталы" };
            var houses = new ThematicLayer { Name = "Дома" };
            // Each layer is added to the map before its properties are set, and both layers get
            // the same object class.
            foreach (ThematicLayer thematicLayer in new[] { blocks, houses })
            {
                thematicMap.ThematicLayers.Add(thematicLayer);
                new SetThematicLayerPropertiesCommand { ThematicLayer = thematicLayer, NewObjectClass = objectClass }.Execute();
            }
            // The "Дома" layer lists itself among its placer objects. The saved JSON therefore has
            // a reference to an object that is still being read, and the round trip has to resolve
            // it.
            new AddPlacerObjectsCommand { ThematicLayer = houses, PlacerObjectsToAdd = new[] { blocks, houses } }.Execute();
            return thematicMap;
        }

        /// <summary>
        /// Used by both round-trip tests. The last check passes only if the object class's
        /// "symbolName" was resolved to the Symbol object loaded from the same file.
        /// </summary>
        private static void AssertStorageWithObjectClass(Project project)
        {
            Storage storage = (Storage)project.Storages.Cast<InterMapObject>().Single();
            Assert.Equal("Сервер WFS", storage.Name);
            Assert.Equal("WFS Provider", storage.ProviderName);
            Layer layer = (Layer)storage.Layers.Cast<InterMapObject>().Single();
            Assert.Equal("Дома", layer.Name);
            Assert.Equal(new[] { "NAME" }, layer.SearchColumns);
            ObjectClass objectClass = (ObjectClass)layer.ObjectClasses.Cast<InterMapObject>().Single();
            Assert.Equal("Жилые", objectClass.Name);
            Assert.Equal("TYPE = 1", objectClass.Filter);
            Assert.Equal("Дом", objectClass.Symbol.Name);
        }

        [Fact]
        public void ItmjProjectIsSavedAndLoadedBack()
        {
            string source = Path.Combine(_folder, "source.itmj");
            // UTF-8 keeps the Cyrillic names intact for the reader.
            File.WriteAllText(source, PROJECT_JSON, Encoding.UTF8);
            Project project = Open(source);
            AssertStorageWithObjectClass(project);
            // The thematic map is added after the first load, so only the saved file contains the
            // self-reference checked at the end.
            AddThematicMap(project);

            // Записывается с настройками чтения ProjectOpenCommand, но ссылки сохраняются только
            // у объектов: списки полей слоя ProjectConverter читает как простые массивы JSON.
            var settings = new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                Formatting = Formatting.Indented,
                ContractResolver = new ContractResolverWithPrivates(),
                Converters = { new ProjectConverter(), new Newtonsoft.Json.Converters.StringEnumConverter() }
            };
            string saved = Path.Combine(_folder, "saved.itmj");
            // The output is read back by Open, so the settings must produce JSON that the reading
            // side accepts.
            File.WriteAllText(saved, JsonConvert.SerializeObject(project, settings), Encoding.UTF8);

            Project loaded = Open(saved);
            Assert.Equal("Город", loaded.Name);
            AssertStorageWithObjectClass(loaded);
            Map map = (Map)loaded.Maps.Cast<InterMapObject>().Single();
            Assert.Equal("Центр", map.Extents.ToArray().Single().Name);
            // The integer scales 1000 and 100000 come back as float values.
            Assert.Equal(new[] { 1000f, 100000f }, map.Scales.ToArray().Select(scale => scale.Value));
            // Ссылка тематического слоя на самого себя разрешается, когда прочитан весь список слоёв.
            ThematicLayer houses = map.ThematicMaps.ToArray().Single().ThematicLayers.FindByName("Дома").Single();
            // The order "Кварталы", then "Дома" matches the array passed to
            // AddPlacerObjectsCommand, so the list order survives the round trip.
            Assert.Equal(new[] { "Кварталы", "Дома" }, houses.PlacerObjects.Select(thematicLayer => thematicLayer.Name));
            // Поставщика "WFS Provider" нет (или он отказывает без лицензии), источник слоя не
            // найден, но имя его таблицы сохраняется.
            Assert.Equal("houses", ((Layer)((Storage)loaded.Storages.Cast<InterMapObject>().Single()).Layers.Cast<InterMapObject>().Single()).SourceTableName);
        }

        [Fact]
        public void ItmProjectIsSavedAndLoadedBack()
        {
            string source = Path.Combine(_folder, "source.itmj");
            File.WriteAllText(source, PROJECT_JSON, Encoding.UTF8);
            Project project = Open(source);

            // Блок данных .itm (GZip + BinaryFormatter) строит ProjectManager.ToDataBlock;
            // открытой команды сохранения в коде нет, поэтому метод вызывается через отражение.
            MethodInfo toDataBlock = typeof(ProjectManager).GetMethod("ToDataBlock", BindingFlags.NonPublic | BindingFlags.Static);
            string saved = Path.Combine(_folder, "saved.itm");
            // The provider writes the block as the .itm file, and Open reads it back through the
            // same provider type.
            new FileProjectProvider(saved).SaveDataBlock((byte[])toDataBlock.Invoke(null, new object[] { project }));

            Project loaded = Open(saved);
            Assert.Equal("Город", loaded.Name);
            AssertStorageWithObjectClass(loaded);
            // Assert.Same checks that loading points the storage's OwnerProject at the loaded
            // instance itself, not at some other Project.
            Assert.Same(loaded, ((Storage)loaded.Storages.Cast<InterMapObject>().Single()).OwnerProject);
        }

        [Fact]
        public void ItmjRendererDataOfProjectTypesIsReadAndForeignTypeIsRefused()
        {
            // Данные отрисовщика ProjectConverter пишет BinaryFormatter'ом.
            string ProjectWithRenderer(string name, byte[] data)
            {
                string fileName = Path.Combine(_folder, name);
                // The empty renderers array is replaced by one renderer whose data is the Base64
                // text of the given bytes.
                string renderers = $@"""renderers"": [ {{ ""name"": ""Заливка"", ""data"": ""{Convert.ToBase64String(data)}"" }} ]";
                File.WriteAllText(fileName, PROJECT_JSON.Replace(@"""renderers"": []", renderers), Encoding.UTF8);
                return fileName;
            }

            var renderer = new Renderer_Fill { BrushColor = System.Drawing.Color.Red };
            // These bytes contain only Renderer_Fill and its member types, so they must load.
            Project project = Open(ProjectWithRenderer("plain.itmj", Serialize(renderer)));
            Renderer_Fill loaded = (Renderer_Fill)((Symbol)project.Symbols.Cast<InterMapObject>().Single()).Renderers.Cast<Renderer>().Single();
            // Colors are compared by ToArgb because Color equality also compares name and
            // known-color state, not just the ARGB value.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), loaded.BrushColor.ToArgb());

            // The same renderer, now with a Hashtable appended to its data. ThrowsAny also accepts
            // exceptions derived from SerializationException.
            string foreign = ProjectWithRenderer("foreign.itmj", Serialize(renderer, typeof(Renderer_Fill)));
            Assert.ThrowsAny<SerializationException>(() => Open(foreign));
        }

        [Fact]
        public void LineDynamicSymbolKeepsAlignmentAndDistance()
        {
            var renderer = new Renderer_Line_DynamicSymbol();
            // Выравнивание и расстояние задаёт команда: свойства отрисовщика меняются только изнутри сборки.
            new SetRenderer_Line_DynamicSymbolPropertiesCommand { Renderer = renderer, NewAlignment = PolylineLabelAlignment.BelowLine, NewDistance = 1.5f }.Execute();
            using (var stream = new MemoryStream(Serialize(renderer)))
            {
                // A plain BinaryFormatter is enough here, because no extra entry was added.
                var loaded = (Renderer_Line_DynamicSymbol)new BinaryFormatter().Deserialize(stream);
                Assert.Equal(PolylineLabelAlignment.BelowLine, loaded.Alignment);
                // The exact float comparison holds because 1.5 is exactly representable in binary.
                Assert.Equal(1.5f, loaded.Distance);
            }
        }

        [Fact]
        public void TrueTypeSymbolKeepsFillColorFieldName()
        {
            var renderer = new Renderer_Point_TrueTypeSymbol { FillColorFieldName = "Цвет" };
            using (var stream = new MemoryStream(Serialize(renderer)))
            {
                Assert.Equal("Цвет", ((Renderer_Point_TrueTypeSymbol)new BinaryFormatter().Deserialize(stream)).FillColorFieldName);
            }
        }

        [Fact]
        public void SymbolsFileIsOpenedAndForeignTypeInItIsRefused()
        {
            Symbol[] OpenSymbols(string fileName)
            {
                // Mirrors Open: reported errors are rethrown, so a refused file raises an
                // exception.
                var command = new OpenSymbolsCommand { FileName = fileName };
                command.Error += (sender, e) => throw e.Exception;
                command.Execute();
                return command.LoadedSymbols;
            }

            string saved = Path.Combine(_folder, "saved.sym");
            var save = new SaveSymbolsCommand { FileName = saved, OutputSymbols = new Symbol[] { new PointSymbol { Name = "Дом" } } };
            save.Error += (sender, e) => throw e.Exception;
            save.Execute();
            Assert.Equal("Дом", OpenSymbols(saved).Single().Name);

            // Тот же формат, что пишет SaveSymbolsCommand, но в данных знака лежит Hashtable.
            string foreign = Path.Combine(_folder, "foreign.sym");
            using (var buffer = new MemoryStream())
            {
                // leaveOpen is true, so disposing the writer flushes it but keeps the buffer
                // usable for packing.
                using (var writer = new BinaryWriter(buffer, Encoding.UTF8, true))
                {
                    writer.Write("Cylevo.InterMap.Symbols");
                    writer.Write(1);
                    writer.Write(1);
                    // The Hashtable goes into the PointSymbol data, not into the array around it.
                    writer.Write(Serialize(new Symbol[] { new PointSymbol { Name = "Дом" } }, typeof(PointSymbol)));
                }
                // The buffer is rewound so Archiver.Pack reads the data from the start.
                buffer.Position = 0;
                using (var file = File.Create(foreign))
                    Archiver.Pack(buffer, file);
            }
            // ThrowsAny<Exception> accepts any failure type, because the test only requires that
            // the file is not opened.
            Assert.ThrowsAny<Exception>(() => OpenSymbols(foreign));
        }
    }
}
