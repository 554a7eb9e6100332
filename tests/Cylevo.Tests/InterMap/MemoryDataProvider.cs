/*
 * Serves map objects held in memory, one list per table name, through the data provider interface,
 * so tests can use layers without a real data source. Add fills the tables and object lists;
 * GetSources, GetColumns, GetExtent and GetObjects read them back. Writing, adding sources,
 * min/max and unique values are not supported and throw NotSupportedException, while index
 * creation and deserialization do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.Tests.InterMap
{
    /// <summary>
    /// Поставщик данных для тестов: объекты таблиц в памяти (на месте подключаемого поставщика,
    /// который в программе загружает DataProviderManager).
    /// </summary>
    internal class MemoryDataProvider : IDataProvider
    {
        /// <summary>
        /// Both dictionaries use the same keys and are filled together by Add; members reading them
        /// throw KeyNotFoundException for a table Add never saw.
        /// </summary>
        private readonly Dictionary<string, DataTable> _tables = new Dictionary<string, DataTable>();
        /// <summary>
        /// Each entry pairs an object's geometry with its attribute row.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<Primitive, DataRow>>> _objects = new Dictionary<string, List<Tuple<Primitive, DataRow>>>();

        /// <summary>
        /// Добавляет объект в таблицу; семантика - пары "поле, значение".
        /// </summary>
        public void Add(string tableName, Primitive geometry, params object[] fieldsAndValues)
        {
            // The first Add for a table fixes its columns: an ID string column plus one per field,
            // typed by that call's value; later calls must use the same field names with values
            // that fit those types.
            if (!_tables.TryGetValue(tableName, out DataTable table))
            {
                table = new DataTable(tableName);
                table.Columns.Add("ID", typeof(string));
                // Fields come as name, value pairs; on the first call every value must be
                // non-null, since its GetType gives the column type.
                for (int i = 0; i < fieldsAndValues.Length; i += 2)
                    table.Columns.Add((string)fieldsAndValues[i], fieldsAndValues[i + 1].GetType());
                _tables.Add(tableName, table);
                _objects.Add(tableName, new List<Tuple<Primitive, DataRow>>());
            }

            DataRow row = table.NewRow();
            // The ID is the table name plus the number of objects already added: the first houses
            // object gets houses0, the next houses1.
            row["ID"] = tableName + _objects[tableName].Count;
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                row[(string)fieldsAndValues[i]] = fieldsAndValues[i + 1];
            table.Rows.Add(row);
            _objects[tableName].Add(Tuple.Create(geometry, row));
        }

        public void GetObjects(GeometryCollection geometryCollection, Source source, ExtentF box, ref ICacheInfo cacheInfo, string filter)
        {
            // Only the bounding-box test is applied; filter and cacheInfo are ignored, and each
            // match is returned with a clone of the stored geometry and the row's ID as its Id.
            foreach (var item in _objects[source.TableName])
            {
                if (item.Item1.Extent.IntersectsWith(box))
                    geometryCollection.Add(new MapObject(item.Item1.Clone(), item.Item2) { Id = (string)item.Item2["ID"] });
            }
        }

        public ExtentF GetExtent(Source source)
        {
            // Starts from the empty extent and unions in the extent of every stored object.
            ExtentF extent = ExtentF.Empty;
            foreach (var item in _objects[source.TableName])
                extent = ExtentF.Union(extent, item.Item1.Extent);
            return extent;
        }

        public DataColumn[] GetColumns(string tableName, bool system)
        {
            // Returns a new array over the table's columns; the system flag is ignored.
            DataColumn[] columns = new DataColumn[_tables[tableName].Columns.Count];
            _tables[tableName].Columns.CopyTo(columns, 0);
            return columns;
        }

        public Source[] GetSources()
        {
            List<Source> sources = new List<Source>();
            // One source per table added so far.
            foreach (string tableName in _tables.Keys)
                sources.Add(new Source(tableName));
            return sources.ToArray();
        }

        public bool CanWrite => false;
        public string InitString { get; set; }
        public void AddSource(Source source) => throw new NotSupportedException();
        public Exception Check() => null;
        public void CreateIndex(Source source, object indexParameters) { }
        public void Deserialize(byte[] data) { }
        public void GetMinMax(string tableName, string fieldName, out object min, out object max) => throw new NotSupportedException();
        public Dictionary<object, int> GetUniqueValues(string tableName, string fieldName) => throw new NotSupportedException();
        public bool IsIndexed(Source source) => false;
        public void SaveChanges(Layer layer) => throw new NotSupportedException();
    }
}
