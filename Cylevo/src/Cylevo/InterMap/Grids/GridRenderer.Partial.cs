/*
 * Forwards both rendering calls unchanged to the GridRenderer in Cylevo.InterMap.Grids.Utilities
 * and returns its bitmap; the Obsolete attribute makes every use warn and point to that class.
 */
using System;
using System.Drawing;

namespace Cylevo.InterMap.Grids
{
    [Obsolete("Использовать класс GridRenderer из пространства имён Cylevo.InterMap.Grid.Utilities")]
    public static class GridRenderer
    {
        public static Bitmap Render(Grid grid, double minValue, double maxValue, params Color[] colors)
        {
            return Cylevo.InterMap.Grids.Utilities.GridRenderer.Render(grid, minValue, maxValue, colors);
        }

        public static Bitmap Render3D(Grid grid, double minValue, double maxValue, double slopeScale, params Color[] colors)
        {
            return Cylevo.InterMap.Grids.Utilities.GridRenderer.Render3D(grid, minValue, maxValue, slopeScale, colors);
        }
    }
}
