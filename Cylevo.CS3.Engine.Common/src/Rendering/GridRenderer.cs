/*
 * Turns a grid of doubles into a 32-bit ARGB bitmap by blending linearly across a color palette,
 * and can encode the result as PNG bytes. The helper extensions build a LinearGridRenderer from
 * their arguments, call RenderGrid and save the bitmap. RenderGrid settles the value range,
 * filling any unset bound from the grid's own minimum or maximum. It then passes the range and a
 * palette, reversed when the range runs downward, to a pixel loop that writes straight into locked
 * bitmap memory. NaN cells get NaNColor, and values outside the range get the nearer end color.
 */
using Cylevo.InterMap.Grids;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Cylevo.CS3.Engine.Common.Rendering
{
    /// <summary>
    /// Базовый класс для растеризации сеток.
    /// </summary>
    public abstract class GridRenderer
    {
        /// <summary>
        /// Палитра цветов "радуга".
        /// </summary>
        public static readonly Color[] RainbowPalette = new Color[] { Color.Magenta, Color.Blue, Color.Cyan, Color.ForestGreen, Color.Yellow, Color.OrangeRed, Color.Red };

        /// <summary>
        /// Палитра цветов "радуга", начинающаяся с прозрачного цвета.
        /// </summary>
        public static readonly Color[] RainbowFromTransparentPalette = new Color[] { Color.FromArgb(0, Color.Magenta), Color.Magenta, Color.Blue, Color.Cyan, Color.ForestGreen, Color.Yellow, Color.OrangeRed, Color.Red };
        /// <summary>
        /// Растеризует сетку.
        /// </summary>
        public abstract Bitmap RenderGrid(IGrid grid);
    }

    /// <summary>
    /// PNG-producing extensions for IGrid. The shorter overloads fill in
    /// RainbowFromTransparentPalette and a transparent NaN color, and all of them end in the
    /// four-argument overload.
    /// </summary>
    public static class GridRenderHelper
    {
        public static byte[] RenderLinearGridToPng(this IGrid grid, double fromValue, double toValue)
        {
            return grid.RenderLinearGridToPng(fromValue, toValue, GridRenderer.RainbowFromTransparentPalette, Color.Transparent);
        }
        public static byte[] RenderLinearGridToPng(this IGrid grid, double fromValue, double toValue, Color[] palette)
        {
            return grid.RenderLinearGridToPng(fromValue, toValue, palette, Color.Transparent);
        }
        /// <summary>
        /// The returned array is a copy of the stream content, so it stays valid after the stream
        /// is disposed.
        /// </summary>
        public static byte[] RenderLinearGridToPng(this IGrid grid, double fromValue, double toValue, Color[] palette, Color nanColor)
        {
            // Both the bitmap and the stream are disposed here.
            using (var bitmap = new LinearGridRenderer() { FromValue = fromValue, ToValue = toValue, Palette = palette, NaNColor = nanColor }.RenderGrid(grid))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// Класс для растеризации сеток с линейной палитрой цветов.
    /// </summary>
    public class LinearGridRenderer : GridRenderer
    {
        /// <summary>
        /// Значение сетки, начиная с которого ставится первый цвет в палитре Palette.
        /// </summary>
        public double? FromValue { get; set; }

        /// <summary>
        /// Значение сетки, вплоть до которого ставится последний цвет в палитре Palette.
        /// </summary>
        public double? ToValue { get; set; }

        /// <summary>
        /// Растеризует сетку.
        /// </summary>
        public override Bitmap RenderGrid(IGrid grid)
        {
            // At least two colors are needed because every in-range value is blended between a
            // pair of neighbouring palette entries.
            if (Palette.Length < 2) throw new InvalidOperationException();

            double fromValue;
            double toValue;

            // The local names are crossed: toValue holds FromValue and fromValue holds ToValue,
            // and the comparison further down sorts them into a lower and an upper bound. An unset
            // bound becomes NaN as a marker for the grid scan.
            if (FromValue.HasValue)
            {
                if (double.IsNaN(FromValue.Value) || double.IsInfinity(FromValue.Value))
                    throw new InvalidOperationException("Значение FromValue должно быть конечным");
                toValue = FromValue.Value;
            }
            else
                toValue = double.NaN;

            if (ToValue.HasValue)
            {
                if (double.IsNaN(ToValue.Value) || double.IsInfinity(ToValue.Value))
                    throw new InvalidOperationException("Значение ToValue должно быть конечным");
                fromValue = ToValue.Value;
            }
            else
                fromValue = double.NaN;

            // When either bound is missing the grid is scanned. For example, FromValue = 5 with
            // ToValue unset on a grid spanning 0..10 gives toValue 5 and fromValue 10. If the scan
            // finds no usable range, both bounds become 0 and 1, replacing a bound that was given.
            if (double.IsNaN(toValue) || double.IsNaN(fromValue))
            {
                double minValue;
                double maxValue;
                if (_GetRange(grid, out minValue, out maxValue))
                {
                    if (double.IsNaN(toValue))
                        toValue = minValue;
                    if (double.IsNaN(fromValue))
                        fromValue = maxValue;
                }
                else
                {
                    toValue = 0;
                    fromValue = 1;
                }
            }

            // Width is the column count and height the row count, so grid rows map to bitmap rows
            // from the top.
            var res = new Bitmap(grid.EndCol - grid.StartCol, grid.EndRow - grid.StartRow);

            // When FromValue is below ToValue the palette runs in order from the lower bound.
            // Otherwise a reversed copy spans the ascending range, so the first palette color
            // marks FromValue either way. With equal bounds the else branch runs and every non-NaN
            // cell gets one of the two end colors.
            if (toValue < fromValue)
                _RenderToBitmap(res, grid, Palette, toValue, fromValue);
            else
            {
                // Cloning keeps the caller's Palette array in its original order.
                var revPalette = (Color[])Palette.Clone();
                Array.Reverse(revPalette);
                _RenderToBitmap(res, grid, revPalette, fromValue, toValue);
            }

            return res;
        }

        /// <summary>
        /// Expects fromValue to be the lower or equal bound and a bitmap sized to the grid. Every
        /// pixel is written through a raw pointer, so the size check below guards the pointer
        /// arithmetic.
        /// </summary>
        unsafe void _RenderToBitmap(Bitmap bitmap, IGrid grid, Color[] palette, double fromValue, double toValue)
        {
            var startRow = grid.StartRow;
            var startCol = grid.StartCol;
            var endRow = grid.EndRow;
            var endCol = grid.EndCol;

            if (bitmap.Width != endCol - startCol || bitmap.Height != endRow - startRow)
                throw new ArgumentException("bitmap");

            var nanArgb = NaNColor.ToArgb();
            var fromArgb = palette.First().ToArgb();
            var toArgb = palette.Last().ToArgb();

            double scale;
            double step;

            // scale turns a value offset into palette-index units, and step is the value width of
            // one palette segment. For example, 7 colors over 0..12 give scale 0.5 and step 2, so
            // the value 5 falls in segment floor(2.5) = 2, spanning 4..6 between colors 2 and 3.
            // With equal bounds, the placeholders 1 and 1 are never used for blending.
            if (fromValue != toValue)
            {
                scale = (double)(palette.Length - 1) / (toValue - fromValue);
                step = 1 / scale;
            }
            else
            {
                scale = 1;
                step = 1;
            }

            // Cached bounds of the last palette segment. Starting with palEnd below palStart
            // forces the first in-range value to miss the cache, because any number is either
            // below 0 or above -1. The channel values below are placeholders until then.
            var palStart = 0.0;
            var palEnd = -1.0;

            int a0 = 255, r0 = 0, g0 = 0, b0 = 255, a1 = 255, r1 = 0, g1 = 0, b1 = 255;

            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Format32bppArgb lets each pixel be written as one int holding its ARGB value.
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int i = startRow; i < endRow; i++)
            {
                // Each row is located from Scan0 by Stride, the byte length of one bitmap row.
                var dataPtr = (int*)((byte*)data.Scan0 + (i - startRow) * data.Stride);
                for (int j = startCol; j < endCol; j++)
                {
                    int argb;
                    var val = grid[i, j];
                    // NaN is tested first because it fails every comparison and would otherwise
                    // fall into the blending branch.
                    if (double.IsNaN(val))
                        argb = nanArgb;
                    else if (val <= fromValue)
                        argb = fromArgb;
                    else if (val >= toValue)
                        argb = toArgb;
                    else
                    {
                        int a, r, g, b;

                        // Neighbouring pixels often share a segment, so the two end colors are
                        // looked up again only when val leaves the cached [palStart, palEnd] span.
                        if (val < palStart || val > palEnd)
                        {
                            var idx = (int)Math.Floor((val - fromValue) * scale);
                            palStart = fromValue + idx * step;
                            palEnd = palStart + step;

                            // Clamping keeps idx and idx + 1 inside the palette even if
                            // floating-point rounding pushes the floor outside 0..Length - 2;
                            // palStart and palEnd still come from the unclamped index.
                            if (idx < 0)
                                idx = 0;
                            else if (idx > palette.Length - 2)
                                idx = palette.Length - 2;

                            var clr0 = palette[idx];
                            var clr1 = palette[idx + 1];

                            a0 = clr0.A;
                            r0 = clr0.R;
                            g0 = clr0.G;
                            b0 = clr0.B;

                            a1 = clr1.A;
                            r1 = clr1.R;
                            g1 = clr1.G;
                            b1 = clr1.B;
                        }

                        // The weight is the position inside the segment, scaled to 0..256. Each
                        // channel is blended in fixed point with 8 fractional bits and masked to
                        // its integer part, which sits in bits 8..15. For example, weight 128
                        // turns red 0 to 255 into (255 * 128) & 0xFF00 = 0x7F00, that is 127.
                        var wUint = (int)Math.Round(256 * ((val - palStart) * scale)); // усиленный вес из диапазона [0 - 255]
                        a = ((a0 << 8) + (a1 - a0) * wUint) & (255 << 8);
                        r = ((r0 << 8) + (r1 - r0) * wUint) & (255 << 8);
                        g = ((g0 << 8) + (g1 - g0) * wUint) & (255 << 8);
                        b = ((b0 << 8) + (b1 - b0) * wUint) & (255 << 8);
                        // Alpha moves from bits 8..15 to 24..31 and red to 16..23, green already
                        // sits in 8..15, and blue is shifted down to 0..7.
                        argb = (a << 16) | (r << 8) | g | (b >> 8); // сдвиг проводим в конце, чтобы избежать ошибок округления
                    }

                    // Column j lands at offset j - StartCol within the row.
                    dataPtr[j - startCol] = argb;
                }
            }

            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// Scans every cell for the smallest and largest value; NaN cells drop out because every
        /// comparison with NaN is false. Returns false when the grid is empty, all NaN or constant,
        /// since then the minimum is not below the maximum.
        /// </summary>
        bool _GetRange(IGrid grid, out double minValue, out double maxValue)
        {
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int endRow = grid.EndRow;
            int endCol = grid.EndCol;

            var fromValue = double.PositiveInfinity;
            var toValue = double.NegativeInfinity;

            for (int i = startRow; i < endRow; ++i)
                for (int j = startCol; j < endCol; ++j)
                {
                    var val = grid[i, j];

                    if (val < fromValue)
                        fromValue = val;
                    if (val > toValue)
                        toValue = val;
                }

            if (fromValue < toValue)
            {
                minValue = fromValue;
                maxValue = toValue;
                return true;
            }

            minValue = double.NaN;
            maxValue = double.NaN;
            return false;
        }

        /// <summary>
        /// Палитра цветов для растеризации.
        /// </summary>
        public Color[] Palette { get; set; } = RainbowPalette;

        /// <summary>
        /// Цвет для точек, которые содержат в себе NaN.
        /// </summary>
        public Color NaNColor { get; set; } = Color.Black;
    }
}
