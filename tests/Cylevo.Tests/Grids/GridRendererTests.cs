/*
 * Tests that GridRenderer.Render draws a grid as a bitmap of the same size, with column as x and
 * row as y. Each value is placed linearly between two colors over the given range, and values
 * outside the range take the nearer end color. The second test covers a range whose minimum equals
 * its maximum.
 */
using System.Drawing;
using Cylevo.InterMap.Grids;
using GridRenderer = Cylevo.InterMap.Grids.Utilities.GridRenderer;
using Xunit;

namespace Cylevo.Tests.Grids
{
    public class GridRendererTests
    {
        [Fact]
        public void GridIsDrawnWithInterpolatedColors()
        {
            // Пиксель (x, y) = ячейка [y, x]; 0 -> черный, 10 -> белый, 5 -> середина (127), -1 и 20 - за пределами диапазона
            var grid = new Grid(new double[,] { { 0, 5, 10 }, { -1, 20, 2.5 } });
            // The range is 0 to 10. A value of 5 gives t = 0.5 and 2.5 gives t = 0.25, so each
            // channel is 127.5 and 63.75. The expected 127 and 63 show the channel value is cut
            // down to an integer, not rounded.
            using (var image = GridRenderer.Render(grid, 0, 10, Color.Black, Color.White))
            {
                Assert.Equal(new Size(3, 2), image.Size);
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), image.GetPixel(1, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 0).ToArgb());
                // The value -1 is below the range, so it is clamped to the first color.
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(0, 1).ToArgb());
                // The value 20 is above the range, so it is clamped to the last color.
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.FromArgb(63, 63, 63).ToArgb(), image.GetPixel(2, 1).ToArgb());
            }
        }

        [Fact]
        public void UniformGridIsDrawnWhenRangeIsEmpty()
        {
            // Диапазон 5..5: значение 5 - первый цвет, 6 - выше диапазона, последний цвет
            var grid = new Grid(new double[,] { { 5, 6 } });
            // With min equal to max there is no span to divide by: a value at the bound takes the
            // first color and anything above takes the last.
            using (var image = GridRenderer.Render(grid, 5, 5, Color.Black, Color.White))
            {
                Assert.Equal(Color.Black.ToArgb(), image.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(1, 0).ToArgb());
            }
        }
    }
}
