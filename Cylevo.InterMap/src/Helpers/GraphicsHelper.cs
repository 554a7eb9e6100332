using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Настройка качества отрисовки графического объекта под режим рисования.
    /// </summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// Настраивает графический объект для обычной отрисовки карты.
        /// </summary>
        public static void TuneGraphics(this Graphics graphics)
        {
            TuneGraphics(graphics, DrawMode.Standard);
        }

        /// <summary>
        /// Настраивает графический объект для режима рисования: маски рисуются без сглаживания
        /// и с интерполяцией по ближайшему соседу, остальные режимы — со сглаживанием.
        /// </summary>
        public static void TuneGraphics(this Graphics graphics, DrawMode drawMode)
        {
            if (drawMode == DrawMode.Mask || drawMode == DrawMode.PlacerMask)
            {
                graphics.SmoothingMode = SmoothingMode.None;
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.None;
                graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
            }
            else
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
        }
    }
}
