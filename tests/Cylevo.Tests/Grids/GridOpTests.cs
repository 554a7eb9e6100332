using System.Drawing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;
using Cylevo.InterMap.Rasterization;
using Xunit;

namespace Cylevo.Tests.Grids
{
    public class GridOpTests
    {
        [Fact]
        public void ArithmeticOnGrids()
        {
            var a = new Grid(new double[,] { { 1, 2 }, { 3, 4 } });
            var b = new Grid(new double[,] { { 10, 20 }, { 30, 40 } });
            GridOp.Add(a, b);      // 11 22 / 33 44
            GridOp.Mul(a, 2);      // 22 44 / 66 88
            GridOp.Sub(a, 2);      // 20 42 / 64 86
            Assert.Equal(new double[,] { { 20, 42 }, { 64, 86 } }, a.Data);
            Assert.Equal(20, GridOp.Min(a));
            Assert.Equal(86, GridOp.Max(a));
            Assert.Throws<System.ArgumentException>(() => GridOp.Sub(a, new Grid(new Size(3, 2))));
        }

        [Fact]
        public void ResampleBilinearAndNearest()
        {
            // 2x2 -> 4x4: шаг вдвое меньше, сглаживания нет (радиус 0.25);
            // [0,1]: x=0.5 -> 0 + (10-0)*0.5 = 5; [0,3]: x=1.5 сдвигается к x0=0 -> 10*1.5 = 15; [2,2] -> 30
            var grid = new Grid(new double[,] { { 0, 10 }, { 20, 30 } }, new PointD(0, 0), 2, 2);
            GridOp.Resample(grid, new Size(4, 4), GridResampleMethod.Bilinear);
            Assert.Equal(1, grid.StepX);
            Assert.Equal(5, grid[0, 1], 9);
            Assert.Equal(15, grid[0, 3], 9);
            Assert.Equal(30, grid[2, 2], 9);

            // 4x4 -> 2x2 ближайшим соседом берет ячейки [0,0], [0,2], [2,0], [2,2]
            GridOp.Resample(grid, new Size(2, 2), GridResampleMethod.NearestNeighbour);
            Assert.Equal(new double[,] { { 0, 10 }, { 20, 30 } }, grid.Data);
            Assert.Equal(2, grid.StepY);
        }

        [Fact]
        public void BilinearSamplingClampsAtEdgesAndIsNullOutside()
        {
            // центры ячеек (5,5)=0, (15,5)=10, (5,15)=20, (15,15)=30
            var grid = new GridF(new float[,] { { 0, 10 }, { 20, 30 } }, new PointD(0, 0), 10, 10);
            Assert.Equal(15f, grid.TryGetBilinear(new PointD(10, 10)));
            Assert.Equal(10f, grid.TryGetBilinear(new PointD(19, 1)));   // угол: крайняя ячейка
            Assert.Null(grid.TryGetBilinear(new PointD(21, 5)));
            Assert.Null(grid.TryGet(2, 0));
        }

        [Fact]
        public void RasterizedPolygonSumAreaAndSet()
        {
            // Квадрат 2x2 со сдвигом на полклетки: угловые клетки покрыты на 0.25, боковые на 0.5, центральная целиком
            var grid = new Grid(new Size(4, 4));
            GridOp.Set(grid, 2.0);
            var square = PrimitiveFactory.Rectangle(new ExtentD(0.5, 0.5, 2.5, 2.5));
            Assert.Equal(8, GridOp.Sum(grid, square), 5);

            var builder = new GridMaskBuilder();
            builder.Begin(grid);
            Assert.Equal(4, builder.CalcArea(square), 5);
            builder.SetValueInPrimitive(square, 6.0);
            builder.End();
            Assert.Equal(6, grid[1, 1], 5);
            Assert.Equal(2 * 0.75 + 6 * 0.25, grid[0, 0], 5);
            Assert.Equal(2, grid[3, 3], 5);

            // бинарные режимы: боковые клетки (покрытие 0.5, значение 4) входят, угловые (0.25, значение 3) - только при пороге 25%
            Assert.Equal(4, GridOp.Min(grid, square), 5);
            Assert.Equal(3, GridOp.Min(grid, square, RasterizationFlags.Threshold25), 5);
            Assert.Throws<System.ArgumentException>(() => GridOp.Min(grid, square, RasterizationFlags.Fractional));

            // отрезок длиной 0.3 внутри клетки [1, 1] не набирает порога, но остается в морфологическом режиме
            var stroke = new Primitive(GeometryType.Polyline);
            stroke.AddPart(new[] { new PointD(1.4, 1.5), new PointD(1.7, 1.5) });
            Assert.Equal(6, GridOp.Max(grid, stroke), 5);
            Assert.True(double.IsNaN(GridOp.Max(grid, stroke, RasterizationFlags.Threshold50)));
        }

        [Fact]
        public void SmoothOfGridNarrowerThanKernel()
        {
            // Радиус 1.5 дает полуширину ядра 3 клетки: сетка 2x2 уже полуширины, 5x5 - уже двух полуширин.
            // Веса на краях перенормируются, так что постоянное поле не меняется.
            var small = new Grid(new double[,] { { 7, 7 }, { 7, 7 } });
            GridOp.Smooth(small, 1.5, 1.5);
            Assert.Equal(new double[,] { { 7, 7 }, { 7, 7 } }, small.Data);

            var grid = new Grid(new Size(5, 5));
            GridOp.Set(grid, 3.0);
            GridOp.Smooth(grid, 1.5, 1.5);
            for (int row = 0; row < 5; row++)
                for (int col = 0; col < 5; col++)
                    Assert.Equal(3, grid[row, col], 5);
        }

        [Fact]
        public void TruncateKeepsAllCellsAboveThreshold()
        {
            // Сетка 6 строк x 3 столбца, выше порога 1 только клетки [3, 1] = 5 и [4, 1] = 6
            var grid = new Grid(new Size(3, 6));
            grid[3, 1] = 5;
            grid[4, 1] = 6;
            var cut = GridOp.Truncate(grid, 1);
            Assert.Equal(new double[,] { { 5 }, { 6 } }, cut.Data);
        }
    }
}
