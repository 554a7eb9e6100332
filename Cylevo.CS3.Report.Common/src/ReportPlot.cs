/*
 * Renders a chart to a PNG stream for reports. The Bitmap property returns a stream set from
 * outside, or, when none was set, renders the plot model from GetPlotModel with OxyPlot. The image
 * size comes from the configured centimeters and dots per inch. GetPlotModel returns null here, so
 * without an override or a set stream there is no image.
 */
using System;
using System.Drawing;
using System.IO;
using OxyPlot;
using OxyPlot.WindowsForms;

namespace Cylevo.CS3.Report.Common
{
    public class ReportPlot
    {
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Dots per inch
        /// </summary>
        public int Resolution { get; set; }
        /// <summary>
        /// Centemeters in inch
        /// </summary>
        private const double CENTIMETERS_PER_INCH = 2.54;
        private Stream? _BitmapStream;

        public string? Title { get; set; }

        public Stream? Bitmap
        {
            get
            {
                // A rendered stream is not stored, so each read without a set stream renders a new
                // stream.
                if (_BitmapStream == null)
                {
                    return RenderPlot();
                }
                else
                {
                    return _BitmapStream;
                }
            }
            set
            {
                _BitmapStream = value;
            }
        }

        public ReportPlot()
        {
            Width = 16;
            Height = 12;
            Resolution = 300;
        }

        public void Save(string fileName)
        {
            var bitmap = Bitmap;
            if (bitmap == null)
            {
                // When there is no image, any existing file with that name is deleted instead of
                // an empty one being written.
                File.Delete(fileName);
            }
            else
            {
                using (var fileStream = File.Create(fileName))
                {
                    // CopyTo starts at the stream's current position; rendered streams are rewound
                    // before being returned.
                    bitmap.CopyTo(fileStream);
                }
            }
        }

        protected virtual Stream? RenderPlot()
        {
            var plot = GetPlotModel();
            if (plot is null)
            {
                return null;
            }

            // With the defaults of 16 by 12 cm at 300 dpi this gives 1890 by 1417 pixels.
            int widthPx = (int)Math.Round(_CentimetersToPixels(Width, Resolution));
            int heigthPx = (int)Math.Round(_CentimetersToPixels(Height, Resolution));
            MemoryStream stream = new MemoryStream();

            PngExporter.Export(plot, stream, widthPx, heigthPx, Resolution, null);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        protected virtual PlotModel? GetPlotModel()
        {
            return null;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Title))
            {
                return base.ToString();
            }
            return Title;
        }

        private double _CentimetersToPixels(double centimeters, double dpi)
        {
            return (centimeters / CENTIMETERS_PER_INCH) * dpi;
        }
    }
}
