/*
 * Runs WfsClient against a WFS server provided by a shared class fixture. Each test builds a
 * client from the fixture URL and a protocol version. Server tests go in this order:
 * GetCapabilities gives layers keyed by name, DescribeFeatureType fills a layer's field types, and
 * GetFeature returns a DataTable with those fields as columns. Other tests run without a request:
 * GML positions are read through XmlSerializer and CylevoHelper.ToPrimitive, WfsProvider is saved
 * and loaded, and layer fields are loaded from an inline schema. The last test checks the error
 * message when a request fails.
 */
using System.Linq;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wfs;
using Cylevo.InterMap.Provider.Wfs.GML;
using Xunit;

namespace Cylevo.Tests.Wfs
{
    /// <summary>
    /// WfsClient (за проверкой лицензии WfsProvider) против MapServer с данными Wfs/Data/*.geojson.
    /// В WFS 1.1.0 и 2.0.0 EPSG:4326 отдаётся в порядке осей EPSG: широта, долгота.
    /// В 2.0.0 MapServer называет слои с префиксом пространства имён: "ms:lakes".
    /// </summary>
    public class WfsClientTests : Xunit.IClassFixture<WfsServerFixture>
    {
        /// <summary>
        /// xUnit creates one fixture for the whole class and passes the same instance to every
        /// test's constructor, so all tests use one server URL.
        /// </summary>
        private readonly WfsServerFixture _server;

        public WfsClientTests(WfsServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The same checks run for both versions. The prefix is added to each expected layer name,
        /// so "" gives lakes and "ms:" gives ms:lakes.
        /// </summary>
        [Theory]
        [InlineData(WfsVersion.WFS_1_1_0, "")]
        [InlineData(WfsVersion.WFS_2_0_0, "ms:")]
        public void CapabilitiesAndFeatureTypeDescribeLayers(WfsVersion version, string prefix)
        {
            var client = new WfsClient(_server.Url, version);

            var layers = client.GetCapabilities();
            // The keys are sorted before comparing, because Assert.Equal on sequences checks order
            // and the key order of the capabilities result is not tested.
            Assert.Equal(new[] { "lakes", "roads", "settlements" }.Select(n => prefix + n), layers.Keys.OrderBy(k => k));
            WfsLayer settlements = layers[prefix + "settlements"];
            Assert.Equal(4326, settlements.EpsgCode);
            // охват точек: долгота 30.25..30.75, широта 59.25..59.75
            Assert.Equal(new[] { 30.25, 59.25 }, settlements.Feature.WGS84BoundingBox.LowerCorner);
            Assert.Equal(new[] { 30.75, 59.75 }, settlements.Feature.WGS84BoundingBox.UpperCorner);

            // DescribeFeatureType changes the given layer in place. After it, IsFieldsReady is
            // true and NestedFields maps each field to a CLR type.
            client.DescribeFeatureType(settlements);
            Assert.True(settlements.IsFieldsReady);
            Assert.Equal("msGeometry", settlements.SpatialField);
            Assert.Equal(typeof(GeometryPropertyType), settlements.NestedFields["msGeometry"]);
            // The identifier column under WfsLayer.COLUMN_ID is a string. Schema integers become
            // long and decimals become double.
            Assert.Equal(typeof(string), settlements.NestedFields[WfsLayer.COLUMN_ID]);
            Assert.Equal(typeof(long), settlements.NestedFields["population"]);
            Assert.Equal(typeof(double), settlements.NestedFields["height"]);
            Assert.Equal(typeof(string), settlements.NestedFields["name"]);
        }

        [Fact]
        public void GetFeatureReadsPointsWithAttributes()
        {
            var client = new WfsClient(_server.Url, WfsVersion.WFS_1_1_0);
            WfsLayer layer = client.GetCapabilities()["settlements"];
            client.DescribeFeatureType(layer);

            // With no count or box, GetFeature returns every settlement, which is three rows.
            var table = client.GetFeature(layer);

            Assert.Equal(3, table.Rows.Count);
            var row = table.Rows[1];
            Assert.Equal("settlements.2", row[WfsLayer.COLUMN_ID]);
            Assert.Equal("Берёзово", row["name"]);
            Assert.Equal(350L, row["population"]);
            Assert.Equal(7.25, row["height"]);
            // The geometry cell holds the deserialized GML property. Its _Geometry is a PointType
            // whose pos comes latitude first: 59.25, then 30.75.
            var point = (PointType)((GeometryPropertyType)row["msGeometry"])._Geometry;
            Assert.Equal(new[] { 59.25, 30.75 }, point.pos);
        }

        [Fact]
        public void GetFeatureVersion2ReadsPolygonWithHole()
        {
            var client = new WfsClient(_server.Url, WfsVersion.WFS_2_0_0);
            WfsLayer layer = client.GetCapabilities()["ms:lakes"];
            client.DescribeFeatureType(layer);

            var table = client.GetFeature(layer);

            // Single() checks that the layer returns exactly one lake and takes that row.
            var row = table.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Круглое", row["name"]);
            Assert.Equal(4.5, row["depth"]);
            // GML 3.2 MultiSurface -> один полигон: внешний контур и дырка по 5 точек (замкнутые)
            Primitive lake = CylevoHelper.ToPrimitive(row[layer.SpatialField], 4326);
            Assert.Equal(GeometryType.Polygon, lake.GeometryType);
            // A count of 2 means one exterior ring plus one hole.
            Assert.Equal(2, lake.Count);
            Assert.Equal(5, lake[0].Count);
            Assert.Equal(new PointD(59.0, 30.0), lake[0][0]);
            Assert.Equal(new PointD(59.25, 30.0), lake[0][1]);
            Assert.Equal(new PointD(59.0625, 30.0625), lake[1][0]);
        }

        // Рамка вокруг Озёрков (30.5 59.75). MapServer читает bbox без указания СК в WFS 1.1.0
        // как долготу, широту, а в 2.0.0 - в порядке осей EPSG:4326 (широта, долгота).
        [Theory]
        [InlineData(WfsVersion.WFS_1_1_0, "settlements", 30.4, 59.7, 30.6, 59.8)]
        [InlineData(WfsVersion.WFS_2_0_0, "ms:settlements", 59.7, 30.4, 59.8, 30.6)]
        public void GetFeatureLimitsByCountAndBox(WfsVersion version, string name, double x1, double y1, double x2, double y2)
        {
            var client = new WfsClient(_server.Url, version);
            WfsLayer layer = client.GetCapabilities()[name];
            client.DescribeFeatureType(layer);

            // maxFeatures (1.1.0) / count (2.0.0)
            Assert.Equal(2, client.GetFeature(layer, 2).Rows.Count);
            // Only "name" is requested, so the other fields are not asked for. The box is passed
            // in the axis order the version expects.
            var table = client.GetFeature(layer, bbox: new[] { x1, y1, x2, y2 }, propertyName: new[] { "name" });
            Assert.Equal("Озёрки", table.Rows.Cast<System.Data.DataRow>().Single()["name"]);
            // The table keeps only the requested property as a column. The identifier and geometry
            // columns are not added here.
            Assert.Equal(new[] { "name" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void ThreeOrdinatePositionsKeepTheirFirstTwo()
        {
            // Высота - третье значение каждой позиции; srsDimension у posList (так пишет MapServer) или у полигона.
            const string gml = "xmlns:gml=\"http://www.opengis.net/gml\"";
            // With srsDimension 3, the six numbers form two positions: (59.5, 30.25, 10) and
            // (59.5, 30.5, 12).
            var line = (LineStringType)Read(typeof(LineStringType),
                "<gml:LineString " + gml + "><gml:posList srsDimension=\"3\">59.5 30.25 10 59.5 30.5 12</gml:posList></gml:LineString>");
            var polygon = (PolygonType)Read(typeof(PolygonType),
                "<gml:Polygon " + gml + " srsDimension=\"3\"><gml:exterior><gml:LinearRing>" +
                "<gml:posList>59 30 1 59.25 30 2 59.25 30.25 3 59 30 1</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon>");

            Primitive road = CylevoHelper.ToPrimitive(line, 4326);
            // Six values divided by three gives two points. The second point is (59.5, 30.5), and
            // its height 12 is dropped.
            Assert.Equal(2, road[0].Count);
            Assert.Equal(new PointD(59.5, 30.5), road[0][1]);
            Primitive lake = CylevoHelper.ToPrimitive(polygon, 4326);
            // On the polygon, the dimension comes from the Polygon element. Twelve values make
            // four points. The third point is (59.25, 30.25), and its height 3 is dropped.
            Assert.Equal(4, lake[0].Count);
            Assert.Equal(new PointD(59.25, 30.25), lake[0][2]);
        }

        [Fact]
        public void SavedProviderKeepsPasswordAndAddressWithSeparators()
        {
            // Конструктор поставщика проверяет лицензию; сохранение и загрузка идут через InitString.
            var provider = (WfsProvider)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WfsProvider));
            // The URL contains ';' and ','. The password contains ';', ',' and a quote. The round
            // trip checks that these separators survive Serialize and Deserialize.
            provider.Url = _server.Url + "?map=a.map;layers=roads,lakes";
            provider.User = "gis";
            provider.Password = "p;a,s\"s";
            var loaded = (WfsProvider)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WfsProvider));
            // The second provider is also created without its constructor. Deserialize fills it
            // only from the string that provider.Serialize returned.
            loaded.Deserialize(provider.Serialize());

            Assert.Equal(provider.Url, loaded.Url);
            Assert.Equal("gis", loaded.User);
            Assert.Equal("p;a,s\"s", loaded.Password);
        }

        [Fact]
        public void FieldWithInlineTypeTakesItsRestrictionBase()
        {
            // Так описывают строковые поля с длиной многие WFS-серверы: тип задан внутри элемента.
            var layer = new WfsLayer(WfsVersion.WFS_1_1_0) { Feature = new FeatureTypeType { Name = "ms:roads" } };
            // The name element has no type attribute, so its type comes from the restriction base
            // "string". The integer "lanes" maps to long. The geometry element becomes
            // SpatialField.
            layer.LoadFields(System.Xml.Linq.XDocument.Parse(
                "<schema xmlns=\"http://www.w3.org/2001/XMLSchema\"><element name=\"roads\" type=\"ms:roadsType\" substitutionGroup=\"gml:_Feature\"/>" +
                "<complexType name=\"roadsType\"><sequence><element name=\"msGeometry\" type=\"gml:LineStringPropertyType\"/>" +
                "<element name=\"name\"><simpleType><restriction base=\"string\"><maxLength value=\"80\"/></restriction></simpleType></element>" +
                "<element name=\"lanes\" type=\"integer\"/></sequence></complexType></schema>"));

            Assert.True(layer.IsFieldsReady);
            Assert.Equal(typeof(string), layer.NestedFields["name"]);
            Assert.Equal(typeof(long), layer.NestedFields["lanes"]);
            Assert.Equal("msGeometry", layer.SpatialField);
        }

        /// <summary>
        /// Deserializes a GML fragment straight into the given GML type, with no server call. The
        /// StringReader is disposed after reading.
        /// </summary>
        private static object Read(System.Type type, string xml)
        {
            using (var reader = new System.IO.StringReader(xml))
                return new System.Xml.Serialization.XmlSerializer(type).Deserialize(reader);
        }

        [Fact]
        public void ServerErrorIsReportedWithStatus()
        {
            // Replacing "mapserv" in the URL points to a path the server does not serve, so the
            // request fails. Assert.Throws needs exactly System.Exception, not a subclass, and its
            // message must name the NotFound status.
            var client = new WfsClient(_server.Url.Replace("mapserv", "missing"), WfsVersion.WFS_1_1_0);

            var e = Assert.Throws<System.Exception>(() => client.GetCapabilities());
            Assert.Contains("Ответ сервера - NotFound", e.Message);
        }
    }
}
