/*
 * Exercises the map data model: a GeometryCollection that stores objects in a DataTable and
 * selects them by extent and by a filter expression on columns, MapObject semantics with typed
 * conversion of field values, a Layer filling itself from a Storage's data provider, insertion
 * into the thematic layer list, and a datum transform preference dictionary. Each test builds its
 * own objects and tables, so the tests share no state.
 */
using System.Data;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class MapModelTests
    {
        /// <summary>
        /// NewRow does not put the row into table.Rows. The row count of 2 after one removal below
        /// shows that GeometryCollection.Add inserts it.
        /// </summary>
        private static MapObject House(DataTable table, float x, float y, string name, object population)
        {
            DataRow row = table.NewRow();
            row["NAME"] = name;
            row["POP"] = population;
            return new MapObject(PrimitiveFactory.Point(x, y), row);
        }

        /// <summary>
        /// Sorting makes the assertions independent of the order GetObjects returns objects in.
        /// Sorting is by string, which matches numeric order only while IDs have one digit, as
        /// here.
        /// </summary>
        private static string[] Ids(MapObject[] mapObjects)
        {
            return mapObjects.Select(mapObject => mapObject.Id).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void GeometryCollectionSelectsObjectsByExtentAndSemanticFilter()
        {
            var table = new DataTable("Дома");
            // ID is an int column, so assigned IDs are numeric, while MapObject.Id exposes them as
            // strings ("1", "2", "3").
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("POP", typeof(int));
            var houses = new GeometryCollection(table);
            Assert.True(houses.IsEmpty);
            // Без идентификатора в строке объект получает MAX(ID) + 1: 1, 2, 3.
            houses.Add(House(table, 1, 1, "Школа", 10));
            houses.Add(House(table, 5, 5, "Общежитие", 200));
            houses.Add(House(table, 9, 9, "Башня", 300));
            Assert.False(houses.IsEmpty);

            // Extent (0,0)-(6,6) contains the points (1,1) and (5,5) but not (9,9). A null filter
            // means the extent alone decides.
            Assert.Equal(new[] { "1", "2" }, Ids(houses.GetObjects(new ExtentF(0, 0, 6, 6), null)));
            // The full extent holds all three points. POP > 100 then keeps 200 and 300, that is
            // IDs 2 and 3.
            Assert.Equal(new[] { "2", "3" }, Ids(houses.GetObjects(new ExtentF(0, 0, 10, 10), "POP > 100")));
            // Both conditions apply together: only (5,5), with POP 200, is inside the extent and
            // passes the filter.
            Assert.Equal(new[] { "2" }, Ids(houses.GetObjects(new ExtentF(0, 0, 6, 6), "POP > 100")));
            // The indexer takes the ID as a string, and Semantics reads the row's column value.
            Assert.Equal("Башня", houses["3"].Semantics["NAME"]);

            // Удалённый объект уходит и из индекса, и из таблицы; следующий получает ID 3 снова.
            houses.Remove("3");
            // A query around (9,9) checks that the spatial index no longer returns the removed
            // object.
            Assert.Empty(houses.GetObjects(new ExtentF(8, 8, 10, 10), null));
            // Only the rows for IDs 1 and 2 remain.
            Assert.Equal(2, table.Rows.Count);
            var tower = House(table, 9, 9, "Башня", 300);
            houses.Add(tower);
            Assert.Equal("3", tower.Id);
        }

        [Fact]
        public void SemanticsConvertValuesAndReportMissingFields()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(string));
            table.Columns.Add("FLOORS", typeof(string));
            table.Columns.Add("POP", typeof(int));
            DataRow row = table.NewRow();
            row["ID"] = "a1";
            row["FLOORS"] = "5";
            // The row was never added to the table, yet the object still reads its ID and fields
            // from it.
            var building = new MapObject(PrimitiveFactory.Point(0, 0), row);
            // Поле вне таблицы хранится в самом объекте.
            building["Geometry"] = building.Geometry;

            Assert.Equal("a1", building.Id);
            // The stored string "5" is converted to int on request.
            Assert.Equal(5, building.Semantics.TryGetValue<int>("FLOORS"));
            Assert.Same(building.Geometry, building.Semantics.TryGetValue("Geometry"));
            // Table columns come first in column order, then the field held by the object itself.
            Assert.Equal(new[] { "ID", "FLOORS", "POP", "Geometry" }, building.Semantics.FieldNames);
            // Пустое значение: null для ссылочных и Nullable-типов, умолчание - для значимых.
            Assert.Null(building.Semantics.TryGetValue("POP"));
            Assert.Null(building.Semantics.TryGetValue<int?>("POP"));
            Assert.Equal(7, building.Semantics.TryGetValue("POP", 7));
            // With an empty value, the typed out overload reports false for a non-nullable value
            // type. The object overload reports true and yields null.
            Assert.False(building.Semantics.TryGetValue("POP", out int population));
            Assert.True(building.Semantics.TryGetValue("POP", out object empty));
            Assert.Null(empty);
            // Отсутствующее поле и непреобразуемое значение.
            Assert.False(building.Semantics.TryGetValue("ABSENT", out object absent));
            Assert.Equal(20.0, building.Semantics.TryGetValue("ABSENT", 20.0));
            // "a1" cannot become a double, so the call returns false instead of throwing.
            Assert.False(building.Semantics.TryGetValue("ID", out double number));
        }

        [Fact]
        public void LayerLoadsObjectsOfExtentOnceFromStorageProvider()
        {
            var provider = new MemoryDataProvider();
            // The provider names objects by table name plus insertion index, as the asserted IDs
            // "Реки0" and "Реки1" show.
            provider.Add("Реки", PrimitiveFactory.Point(1, 1), "NAME", "Ока");
            provider.Add("Реки", PrimitiveFactory.Point(8, 8), "NAME", "Волга");
            var storage = new Storage { DataProvider = provider };
            var layer = new Layer();
            storage.Layers.Add(layer);
            // A single table in the provider yields exactly one source; Single throws otherwise.
            layer.Source = storage.GetSources().Single();

            // The first extent covers only (1,1). The second covers both points, so only Волга is
            // new on the second load.
            layer.LoadData(null, new ExtentF(0, 0, 5, 5), null);
            layer.LoadData(null, new ExtentF(0, 0, 10, 10), null);

            // Ока попала в обе области, но загружена один раз.
            Assert.Equal(new[] { "Реки0", "Реки1" }, layer.Geometry.Cast<MapObject>().Select(river => river.Id).OrderBy(id => id).ToArray());
            // Every loaded object is linked back to the layer that loaded it.
            Assert.All(layer.Geometry.Cast<MapObject>(), river => Assert.Same(layer, river.Layer));
            Assert.Equal("Волга", layer.Geometry["Реки1"].Semantics["NAME"]);
        }

        [Fact]
        public void InsertAtShiftsThematicLayersFromThatIndex()
        {
            var thematicMap = new ThematicMap();
            var blocks = new ThematicLayer { Name = "Кварталы" };
            var houses = new ThematicLayer { Name = "Дома" };
            thematicMap.ThematicLayers.Add(blocks);
            thematicMap.ThematicLayers.Add(houses);

            var rivers = new ThematicLayer { Name = "Реки" };
            // Index 1 puts rivers between blocks and houses. Houses moves from index 1 to 2.
            thematicMap.ThematicLayers.InsertAt(1, rivers);

            Assert.Equal(new[] { blocks, rivers, houses }, thematicMap.ThematicLayers.ToArray());
        }

        [Fact]
        public void DatumTransformPreferenceIsFoundByItsEpsgCode()
        {
            // Предпочтение перехода Пулково 1942 -> WGS 84 по EPSG:15865 хранится под своим кодом.
            var dictionary = new DatumTransformPreferenceDictionary(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".dat"));
            dictionary.Add(new DatumTransformPreference(15865, 6284, 6326, 15865));

            // The indexer returns an untyped value, so a cast is needed to read the preference's
            // fields.
            var preference = (DatumTransformPreference)dictionary[15865];
            Assert.NotNull(preference);
            // No authority is passed to the constructor, yet the preference reports EPSG.
            Assert.Equal(CoordinateSystemAuthority.EPSG, preference.Authority);
            Assert.Equal(6284, preference.SourceDatumCode);
        }
    }
}
