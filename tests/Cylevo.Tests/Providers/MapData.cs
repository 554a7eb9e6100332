using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.Tests.Providers
{
    /// <summary>
    /// Поставщик данных InterMap для тестов (создаётся сервисом InterMapGeoService по настройкам слоя):
    /// строка инициализации - имя набора объектов, который тест кладёт в <see cref="Sets"/>; источники в EPSG:3857.
    /// </summary>
    public class MapDataProvider : IDataProvider
    {
        public static readonly Dictionary<string, Dictionary<string, MapObject[]>> Sets = new Dictionary<string, Dictionary<string, MapObject[]>>();

        public string InitString { get; set; }

        public Source[] GetSources()
        {
            return Sets[InitString].Keys.Select(table => new Source(table, table, 3857, GeometryType.None, false)).ToArray();
        }

        public ExtentF GetExtent(Source source)
        {
            return ExtentF.Union(Sets[InitString][source.TableName].Select(o => o.Geometry.Extent));
        }

        public void GetObjects(GeometryCollection geometryCollection, Source source, ExtentF box, ref ICacheInfo cacheInfo, string filter)
        {
            foreach (var mapObject in Sets[InitString][source.TableName].Where(o => o.Geometry.Extent.IntersectsWith(box)))
                geometryCollection.Add(new MapObject(mapObject.Geometry.Clone(), mapObject.Semantics.Clone()) { Id = mapObject.Id });
        }

        public bool CanWrite => false;
        public void AddSource(Source source) => throw new NotSupportedException();
        public Exception Check() => null;
        public void CreateIndex(Source source, object indexParameters) => throw new NotSupportedException();
        public byte[] Serialize() => throw new NotSupportedException();
        public void Deserialize(byte[] data) => throw new NotSupportedException();
        public DataColumn[] GetColumns(string tableName, bool system) => throw new NotSupportedException();
        public void GetMinMax(string tableName, string fieldName, out object min, out object max) => throw new NotSupportedException();
        public Dictionary<object, int> GetUniqueValues(string tableName, string fieldName) => throw new NotSupportedException();
        public bool IsIndexed(Source source) => false;
        public void SaveChanges(Layer layer) => throw new NotSupportedException();
    }

    /// <summary>
    /// Тесты, загружающие настройки района: CommonSettings.Instance общие для процесса, поэтому такие тесты
    /// идут в одной коллекции, не параллельно.
    /// </summary>
    [Xunit.CollectionDefinition(Name)]
    public class CommonSettingsCollection
    {
        public const string Name = "CommonSettings";
    }

    /// <summary>
    /// Объекты карты и настройки района, где каждый логический слой - источник набора объектов.
    /// </summary>
    internal static class MapData
    {
        /// <summary>
        /// Объект в EPSG:3857; семантика - пары "поле, значение".
        /// </summary>
        public static MapObject Object(string wkt, params object[] fieldsAndValues)
        {
            var geometry = Primitive.FromWkt(wkt);
            geometry.CoordinateSystemCode = 3857;
            var mapObject = new MapObject(geometry) { Id = Guid.NewGuid().ToString("N") };
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                mapObject[(string)fieldsAndValues[i]] = fieldsAndValues[i + 1];
            return mapObject;
        }

        /// <summary>
        /// Кладёт слои (имя слоя = имя источника) в новый набор и загружает настройки района
        /// (defaultCS 3857) с этими слоями, дополнительными настройками задач и содержимым элементов source
        /// (сопоставления и вычисляемые поля).
        /// </summary>
        public static void LoadSettings(Dictionary<string, MapObject[]> layers, string taskSettings = "", string sourceXml = "")
        {
            string set = Guid.NewGuid().ToString("N");
            MapDataProvider.Sets[set] = layers;
            string layersXml = string.Concat(layers.Keys.Select(name =>
                $"<layer name=\"{name}\" type=\"{typeof(MapDataProvider).AssemblyQualifiedName}\" initString=\"{set}\"><source name=\"{name}\">{sourceXml}</source></layer>"));
            string file = Path.Combine(Path.GetTempPath(), "Cylevo.CS3." + set + ".config");
            File.WriteAllText(file,
                "<Cylevo.Configuration defaultCS=\"3857\"><providers>" +
                "<geoProvider type=\"Cylevo.CS3.Provider.Geo.InterMap.InterMapGeoService, Cylevo.CS3.Provider.Geo.InterMap\"><layers>" + layersXml + "</layers></geoProvider>" +
                "</providers><taskSettings>" + taskSettings + "</taskSettings></Cylevo.Configuration>");
            try
            {
                if (!CommonSettings.FromXml(file))
                    throw new InvalidOperationException("Настройки района не загружены");
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
