using System;
using System.Diagnostics;
using System.IO;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.ShapeDA;
using Xunit;

namespace Cylevo.Tests.ShapeDA
{
    /// <summary>
    /// Shape-файлы пишет ogr2ogr (запись самого Shape проверяет ShapeImport), читает Shape и Dbf.
    /// Исходные данные - GeoJSON тестового WFS-сервера (Wfs/Data).
    /// </summary>
    public class ShapeTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cylevo-shp-" + Guid.NewGuid().ToString("N"));

        public ShapeTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string MakeShape(string layer, string encoding, string src = null)
        {
            src = src ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wfs", "Data", layer + ".geojson");
            string dst = Path.Combine(_dir, layer + ".shp");
            var psi = new ProcessStartInfo("ogr2ogr", $"-f \"ESRI Shapefile\" -lco ENCODING={encoding} \"{dst}\" \"{src}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = Process.Start(psi))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
            }
            return dst;
        }

        [Fact]
        public void PointsWithDbfInCp1251AreRead()
        {
            string path = MakeShape("settlements", "CP1251");
            // ogr2ogr указывает кодировку в .cpg; в заголовок DBF (байт 29) пишем код 201 - Russian Windows,
            // как в DBF, сохранённых русскими ГИС
            using (var dbf = File.OpenWrite(Path.ChangeExtension(path, "dbf")))
            {
                dbf.Position = 29;
                dbf.WriteByte(201);
            }
            using (var shape = new Shape())
            {
                shape.Open(path);

                Assert.Equal(Shape.ShapeFileType.TypePoint, shape.ShapeType);
                Assert.Equal(3, shape.Count);
                // точки (30.25 59.5), (30.75 59.25), (30.5 59.75)
                Assert.Equal(new ExtentD(30.25, 59.25, 30.75, 59.75), shape.Extent);

                PrimitiveD point = shape.GetPrimitive(2);
                Assert.Equal(GeometryType.Point, point.GeometryType);
                Assert.Equal(1, point.Count);
                Assert.Equal("Берёзово", point.DataRow["name"]);
                Assert.Equal(350, point.DataRow["population"]);
                Assert.Equal(7.25, point.DataRow["height"]);
            }
        }

        [Fact]
        public void PolygonWithHoleIsReadInMemoryModeWithShapeId()
        {
            MakeShape("lakes", "UTF-8");
            using (var shape = new Shape(true))
            {
                // без расширения: файл ищется по имени в каталоге
                shape.Open(Path.Combine(_dir, "lakes"), true);

                Assert.Equal(Shape.ShapeFileType.TypePolygon, shape.ShapeType);
                PrimitiveD lake = shape.GetPrimitive(1);
                Assert.Equal(GeometryType.Polygon, lake.GeometryType);
                // внешний контур и дырка
                Assert.Equal(2, lake.Count);
                // SHAPE_ID - номер записи с нуля
                Assert.Equal(0, lake.DataRow["SHAPE_ID"]);
                Assert.Equal("Круглое", lake.DataRow["name"]);
                Assert.Equal(4.5, lake.DataRow["depth"]);
            }
        }

        [Fact]
        public void LogicalFieldGetsItsOwnColumn()
        {
            string src = Path.Combine(_dir, "wells-src.geojson");
            File.WriteAllText(src, "{\"type\": \"FeatureCollection\", \"features\": [{\"type\": \"Feature\", " +
                "\"properties\": {\"active\": true, \"name\": \"Колодец\"}, \"geometry\": {\"type\": \"Point\", \"coordinates\": [30.25, 59.5]}}]}");
            string path = MakeShape("wells", "UTF-8", src);
            // ogr2ogr пишет логическое значение числом N(1); делаем поле логическим (тип L, значение T),
            // как в DBF других ГИС. Поле active - первое: описание с байта 32, данные - после флага записи.
            byte[] dbf = File.ReadAllBytes(Path.ChangeExtension(path, "dbf"));
            dbf[32 + 11] = (byte)'L';
            dbf[BitConverter.ToInt16(dbf, 8) + 1] = (byte)'T';
            File.WriteAllBytes(Path.ChangeExtension(path, "dbf"), dbf);

            using (var shape = new Shape())
            {
                shape.Open(path);
                PrimitiveD well = shape.GetPrimitive(1);
                Assert.Equal("T", well.DataRow["active"]);
                Assert.Equal("Колодец", well.DataRow["name"]);
            }
        }

        [Fact]
        public void WrittenShapeClosedTwiceKeepsItsHeader()
        {
            string path = Path.Combine(_dir, "wells.shp");
            using (var shape = new Shape())
            {
                shape.Create(path);
                shape.ShapeType = Shape.ShapeFileType.TypePoint;
                shape.putXYPoint(new Shape.ShpPoint { ShapeType = Shape.ShapeFileType.TypePoint, thePoint = new Shape.Point { X = 30.25, Y = 59.5 } });
                // Close, затем Dispose в конце using: заголовки уже дописаны, второе закрытие ничего не пишет
                shape.Close();
            }
            // длина файла в заголовке (байты 24-27, big-endian) - в 16-битных словах
            byte[] shp = File.ReadAllBytes(path);
            Assert.Equal(shp.Length / 2, (shp[24] << 24) | (shp[25] << 16) | (shp[26] << 8) | shp[27]);
        }
    }
}
