/*
 * Runs ShapeDownloader.Download against the shared WFS fixture server over WFS 2.0.0 for three
 * prefixed layers and checks the shape files it writes into a temporary folder. Each file is
 * reopened with Shape to check geometry type, feature count, extent and DBF attributes, and
 * lakes.shp is also read by the external ogrinfo tool through Run. A version file next to the
 * layers must hold a timestamp-shaped stamp, and Dispose removes the whole temporary tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cylevo.CS3.Engine.ShapeImport;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wfs;
using Cylevo.InterMap.ShapeDA;
using Cylevo.Tests.Wfs;
using Xunit;

namespace Cylevo.Tests.ShapeImport
{
    /// <summary>
    /// Импорт слоёв тестового WFS-сервера (Wfs/Data/*.geojson) в shape-файлы: то, что DownloadFromConfig делает
    /// после проверки лицензии поставщиком WFS. Записанное читают Shape/Dbf и, независимо, ogrinfo (gdal-bin).
    /// </summary>
    public class ShapeDownloaderTests : IClassFixture<WfsServerFixture>, IDisposable
    {
        private readonly WfsServerFixture _server;
        /// <summary>
        /// The layers go into a "wfs" subfolder of a GUID-named temp folder, and Dispose deletes
        /// that parent, so the unique folder goes with it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cylevo-import-" + Guid.NewGuid().ToString("N"), "wfs");

        public ShapeDownloaderTests(WfsServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(_dir), true);
        }

        [Fact]
        public void LayersAreSavedAsShapeFilesWithVersion()
        {
            // WFS 2.0.0: слои с префиксом "ms:", файлы - без него
            ShapeDownloader.Download(new WfsClient(_server.Url, WfsVersion.WFS_2_0_0), new[] { "ms:settlements", "ms:roads", "ms:lakes" }, _dir);

            using (var shape = new Shape())
            {
                shape.Open(Path.Combine(_dir, "settlements.shp"));
                Assert.Equal(Shape.ShapeFileType.TypePoint, shape.ShapeType);
                Assert.Equal(3, shape.Count);
                // точки (30.25 59.5), (30.75 59.25), (30.5 59.75): X - долгота, хотя WFS отдал широту первой
                Assert.Equal(new ExtentD(30.25, 59.25, 30.75, 59.75), shape.Extent);
                // Shape records are numbered from 1: the lakes layer has one feature and is read
                // as GetPrimitive(1), so index 2 is the second settlement.
                PrimitiveD point = shape.GetPrimitive(2);
                Assert.Equal("settlements.2", point.DataRow[WfsLayer.COLUMN_ID]);
                Assert.Equal("Берёзово", point.DataRow["name"]);
                // population N(4,0) -> int, height N(4,2) -> double (значения 12.5, 7.25, 3)
                Assert.Equal(350, point.DataRow["population"]);
                Assert.Equal(7.25, point.DataRow["height"]);
            }
            using (var shape = new Shape())
            {
                shape.Open(Path.Combine(_dir, "roads.shp"));
                Assert.Equal(Shape.ShapeFileType.TypePolyline, shape.ShapeType);
                Assert.Equal(2, shape.Count);
                Assert.Equal(new ExtentD(30.25, 59.25, 30.75, 59.75), shape.Extent);
                PrimitiveD road = shape.GetPrimitive(1);
                Assert.Equal(GeometryType.Polyline, road.GeometryType);
                Assert.Equal("Р-21", road.DataRow["name"]);
                Assert.Equal(4, road.DataRow["lanes"]);
            }
            using (var shape = new Shape())
            {
                shape.Open(Path.Combine(_dir, "lakes.shp"));
                PrimitiveD lake = shape.GetPrimitive(1);
                Assert.Equal(GeometryType.Polygon, lake.GeometryType);
                // внешний контур и дырка
                Assert.Equal(2, lake.Count);
                Assert.Equal("Круглое", lake.DataRow["name"]);
                Assert.Equal(4.5, lake.DataRow["depth"]);
            }
            // GDAL читает те же файлы: координаты контуров, кодировка DBF из заголовка (201 - Windows-1251).
            // Обход контуров - как у сервера (его shape-файл сделан ogr2ogr: внешний контур по часовой стрелке)
            string lakes = Run("ogrinfo", $"-ro -al -q \"{Path.Combine(_dir, "lakes.shp")}\"");
            Assert.Contains("name (String) = Круглое", lakes);
            // The exterior ring is written X first, (30 59), (30 59.25), (30.25 59.25), while
            // WfsClientTests reads the same ring as (59, 30), (59.25, 30), so the saved files have
            // longitude and latitude swapped back.
            Assert.Contains("POLYGON ((30 59,30.0 59.25,30.25 59.25,30.25 59.0,30 59),(30.0625 59.0625,30.125 59.0625,30.125 59.125,30.0625 59.125,30.0625 59.0625))", lakes);

            // In .NET regex $ also matches before one trailing newline, so the file may end with a
            // line break.
            Assert.Matches(@"^\d{8}\.\d{6}$", File.ReadAllText(Path.Combine(_dir, "version")));
        }

        private static string Run(string program, string arguments)
        {
            // Output is read to the end before WaitForExit so a full pipe cannot stall the child;
            // the exit code is not checked, and a failing run shows up as missing text in the
            // Contains assertions.
            var psi = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
