using System;
using System.IO;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Provider.Relief.File;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Providers
{
    public class FileReliefServiceTests
    {
        [Fact]
        public void SurferGridGivesHeightsAndBlockGrid()
        {
            // Surfer 6 (DSBB) 32x32 (меньше 32 ячеек поставщик блоков 32x32 отбрасывает): центры крайних ячеек 5 и 315,
            // то есть экстент 0..320 с шагом 10; высота - плоскость z = 100 + 0,5x + 0,25y, которую билинейная
            // интерполяция воспроизводит точно: z(100, 200) = 100 + 50 + 50 = 200.
            string path = Engines.FloodZoneTests.WriteGrid(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".grd"), 10,
                (row, col) => 100 + 0.5 * (5 + 10 * col) + 0.25 * (5 + 10 * row));
            try
            {
                var relief = new FileReliefService(path, 3857);
                Assert.Equal(3857, relief.CoordSystemCode);
                Assert.Equal(10, relief.GridStep, 9);
                Assert.Equal(new ExtentD(0, 0, 320, 320), relief.GetExtent());
                Assert.Equal(200, relief.ReliefPointAsync(new PointD(100, 200)).Result, 4);
                Assert.True(double.IsNaN(relief.ReliefPointAsync(new PointD(400, 200)).Result));

                // Ячейка [строка 2, столбец 3] (центр (35, 25)) вырезки 40x40 м от (20, 10).
                var matrix = relief.ReliefMatrixAsync(new SpatialMatrixProperties(new ExtentD(20, 10, 60, 50), 4, 4)).Result;
                Assert.Equal(4, matrix.Width);
                Assert.Equal(100 + 0.5 * 55 + 0.25 * 35, matrix[2, 3], 4);

                var blockGrid = relief.GetReliefBlockGrid();
                Assert.Equal(200, blockGrid.GetBilinear(new PointD(100, 200)), 3);
                Assert.Equal(100 + 0.5 * 315 + 0.25 * 5, blockGrid[0, 31], 3);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void XyzPointsGiveGridWithTheirStep()
        {
            // Точки 41x41 с шагом 10 м от (0, 0) до (400, 400), высота - плоскость z = 100 + 0,5x + 0,25y.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xyz");
            var xyz = new System.Text.StringBuilder();
            for (int y = 0; y <= 400; y += 10)
                for (int x = 0; x <= 400; x += 10)
                    xyz.AppendLine(FormattableString.Invariant($"{x},{y},{100 + 0.5 * x + 0.25 * y}"));
            File.WriteAllText(path, xyz.ToString());
            try
            {
                // Каждая точка - в своей ячейке сетки 41x41: ни одна не затёрта и ни одна ячейка не пуста.
                var relief = new FileReliefService(path, 3857);
                var matrix = relief.ReliefMatrixAsync(new SpatialMatrixProperties(relief.GetExtent(), 41, 41)).Result;
                Assert.Equal(41, matrix.Width);
                Assert.Equal(41, matrix.Height);
                for (int row = 0; row <= 40; row++)
                    for (int col = 0; col <= 40; col++)
                        Assert.Equal(100 + 0.5 * 10 * col + 0.25 * 10 * row, matrix[row, col], 4);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
