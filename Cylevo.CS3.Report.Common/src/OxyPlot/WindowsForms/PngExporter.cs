/*
 * Renders an OxyPlot model to a PNG image through System.Drawing, either into a file or onto a
 * stream. The file overload creates the file and passes the stream on. The stream overload fills
 * an optional background, scales drawing by resolution divided by 96, then updates and renders the
 * model before saving the bitmap.
 */
using System.IO;

namespace OxyPlot.WindowsForms
{
    internal static class PngExporter
    {
        private const double BASE_RESOLUTION = 96.0;

        public static void Export(IPlotModel model, string fileName, int width, int height, double resolution = BASE_RESOLUTION, System.Drawing.Brush background = null)
        {
            using (Stream s = File.Create(fileName))
            {
                Export(model, s, width, height, resolution, background);
            }
        }

        public static void Export(IPlotModel model, Stream stream, int width, int height, double resolution = BASE_RESOLUTION, System.Drawing.Brush background = null)
        {
            // At 192 dpi the scale is 2, so an 800-pixel-wide image lays out the plot in 400 units
            // and draws it twice as large.
            float scale = (float)(resolution / BASE_RESOLUTION);
            using (var bmp = new System.Drawing.Bitmap(width, height))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bmp))
                {
                    // The fill runs before ScaleTransform, so it covers the whole bitmap in pixel
                    // units.
                    if (background != null)
                        graphics.FillRectangle(background, 0, 0, width, height);
                    graphics.ScaleTransform(scale, scale);
                    var rc = new GraphicsRenderContext { RendersToScreen = false };
                    rc.SetGraphicsTarget(graphics);
                    // The model is updated before rendering so its data and axes are current for
                    // the layout.
                    model.Update(true);
                    model.Render(rc, new OxyRect(0, 0, width / scale, height / scale));
                    bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }
    }
}
