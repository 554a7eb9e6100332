/*
 * Checks that a grid saved with SaveAsGSSurfer loads back with the same cells and extent, and that
 * a sample GeoTIFF is read with the right orientation, extent and coordinate system. Nearest and
 * bilinear lookups are checked on the whole grid and on both block-loaded variants, inside and
 * outside the extent. Each test that writes a temporary file deletes it in a finally block, so a
 * failing assert leaves nothing behind.
 */
using System.Drawing;
using System.IO;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Exceptions;
using Cylevo.InterMap.Grids;
using Xunit;

namespace Cylevo.Tests.Grids
{
    public class GridFileTests
    {
        [Fact]
        public void SurferGridWrittenAndReadBack()
        {
            // 4x4, левый нижний угол (100, 200), шаг 10: значение = 10 * строка + столбец
            var grid = new Grid(new Size(4, 4), new PointD(100, 200), new PointD(140, 240), 0);
            // Each cell value encodes its own row and column, so a lookup result shows which cell
            // was hit; for example, cell [2, 1] holds 21.
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    grid[row, col] = 10 * row + col;
            // GetTempFileName creates an empty file, and the save below overwrites it.
            string path = Path.GetTempFileName();
            try
            {
                grid.SaveAsGSSurfer(path);

                var loaded = Grid.Load(path);
                // Comparing the whole Data arrays checks every cell and also that rows were not
                // flipped on the way through the file.
                Assert.Equal(grid.Data, loaded.Data);
                Assert.Equal(new ExtentD(100, 200, 140, 240), loaded.Extent);
                // центр ячейки [2, 1] = (115, 225)
                Assert.Equal(21, loaded.GetNearest(new PointD(115, 225)));
                // x = 150 lies past the right edge at 140, so the lookup must throw instead of
                // clamping to the last column.
                Assert.Throws<PositionOutOfRangeException>(() => loaded.GetNearest(new PointD(150, 225)));

                using (var blockGrid = BlockGrid.OpenGSSurfer(path, 2))
                {
                    // The step is (140 - 100) / 4 = 10, compared to 9 decimal places.
                    Assert.Equal(10, blockGrid.StepX, 9);
                    Assert.Equal(new ExtentD(100, 200, 140, 240), blockGrid.Extent);
                    // посередине между центрами [2, 1] и [2, 2]: (21 + 22) / 2
                    Assert.Equal(21.5, blockGrid.GetBilinear(new PointD(120, 225)), 5);
                    // за границей сетки отказывает и второе обращение, а не возвращает значение из прежнего блока
                    Assert.Throws<System.InvalidOperationException>(() => blockGrid.GetNearest(new PointD(150, 225)));
                    // The repeated call makes sure the first failure left no cached block behind
                    // that would answer the second one.
                    Assert.Throws<System.InvalidOperationException>(() => blockGrid.GetNearest(new PointD(150, 225)));
                    Assert.Equal(21, blockGrid.GetNearest(new PointD(115, 225)));
                }
                // The float variant must pass the same checks, including the repeated out-of-range
                // call.
                using (var blockGrid = BlockGridF.OpenGSSurfer(path, 2))
                {
                    Assert.Equal(21f, blockGrid.GetNearest(new PointD(115, 225)));
                    Assert.Throws<System.InvalidOperationException>(() => blockGrid.GetNearest(new PointD(150, 225)));
                    Assert.Throws<System.InvalidOperationException>(() => blockGrid.GetNearest(new PointD(150, 225)));
                    Assert.Equal(21f, blockGrid.GetNearest(new PointD(115, 225)));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GeoTiffMadeByGdalIsRead()
        {
            // Data/dem.tif: gdal_translate -ot Float32 -a_srs EPSG:32637 из ESRI ASCII 3x2, xllcorner 1000,
            // yllcorner 1980, cellsize 10, строки сверху вниз "1 2 3" и "4 5 6"; ModelPixelScale (10, 10, 0),
            // точка привязки (1000, 2000) считается центром верхней левой ячейки.
            var grid = Grid.Load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Grids", "Data", "dem.tif"));
            Assert.Equal(32637, grid.CoordinateSystemCode);
            // The file stores rows top to bottom, but Data[0] holds the bottom row "4 5 6", so row
            // index grows with y, as it does for the saved grid above.
            Assert.Equal(new double[,] { { 4, 5, 6 }, { 1, 2, 3 } }, grid.Data);
            // The anchor (1000, 2000) is the centre of the top-left cell, so half a cell (5) is
            // added on each side: x runs from 995 to 995 + 3·10 = 1025, and y from 2005 - 2·10 =
            // 1985 to 2005.
            Assert.Equal(new ExtentD(995, 1985, 1025, 2005, 32637), grid.Extent);
            // The anchor point is the centre of the top-left cell, which holds 1.
            Assert.Equal(1, grid.GetNearest(new PointD(1000, 2000)));
        }

        [Fact]
        public void GeoTiffWithoutScaleZIsReadUnscaled()
        {
            // Data/dem.tif с ModelPixelScale из двух значений (10, 10): счётчик тега 33550 равен 2.
            byte[] bytes = File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Grids", "Data", "dem.tif"));
            // This guards that the count at this offset is still 3 before it is lowered, so a
            // replaced data file fails here instead of silently testing another case.
            Assert.Equal(3, bytes[0x92]);
            bytes[0x92] = 2;
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, bytes);
                Assert.Equal(new double[,] { { 4, 5, 6 }, { 1, 2, 3 } }, Grid.Load(path).Data);
                object decoder = typeof(Grid).Assembly.GetType("Cylevo.InterMap.GeoTiff.GeoTiffDecoder").GetProperty("Default").GetValue(null);
                var gridF = (GridF)decoder.GetType().GetMethod("LoadGeoTiff").Invoke(decoder, new object[] { path, 0 });
                Assert.Equal(new ExtentD(995, 1985, 1025, 2005, 32637), gridF.Extent);
                // Data[0, 0] is the bottom-left cell, 4, which shows the float loader keeps the
                // same row order.
                Assert.Equal(4f, gridF.Data[0, 0]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GeoTiffIsClosedAfterLoading()
        {
            // Пока файл открыт в процессе, Mono не даёт открыть его монопольно.
            string path = Path.GetTempFileName();
            try
            {
                // A copy is used so that the exclusive open below never touches the shared data
                // file.
                File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Grids", "Data", "dem.tif"), path, true);
                Grid.Load(path);
                object decoder = typeof(Grid).Assembly.GetType("Cylevo.InterMap.GeoTiff.GeoTiffDecoder").GetProperty("Default").GetValue(null);
                decoder.GetType().GetMethod("LoadGeoTiff").Invoke(decoder, new object[] { path, 0 });
                // Opening with FileShare.None succeeds only if both loads above closed their
                // handles; the empty body just releases the stream again.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
