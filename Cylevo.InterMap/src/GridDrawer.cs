using System;
using System.Drawing;
using Cylevo.InterMap.Grids;
using GridRenderer = Cylevo.InterMap.Grids.Utilities.GridRenderer;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Раскраска грида в растровое изображение.
    /// </summary>
    internal static class GridDrawer
    {
        /// <summary>
        /// Раскрашивает грид линейной шкалой цветов от minValue до maxValue.
        /// </summary>
        public static Bitmap Render(Grid grid, double minValue, double maxValue, Color[] colors)
        {
            return GridRenderer.Render(grid, minValue, maxValue, colors);
        }

        /// <summary>
        /// Раскрашивает грид логарифмической шкалой: значение v окрашивается по lg(v / unit) на
        /// шкале от minLog до maxLog; неположительные значения получают цвет minLog.
        /// </summary>
        public static Bitmap RenderLog(Grid grid, double unit, double minLog, double maxLog, Color[] colors)
        {
            double[,] data = new double[grid.Height, grid.Width];
            for (int row = 0; row < grid.Height; row++)
            {
                for (int col = 0; col < grid.Width; col++)
                {
                    double value = grid[row, col];
                    data[row, col] = value > 0 ? Math.Log10(value / unit) : minLog;
                }
            }
            return GridRenderer.Render(new Grid(data), minLog, maxLog, colors);
        }
    }
}
