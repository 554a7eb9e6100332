// Заменитель GraphicsRenderContext пакета OxyPlot.WindowsForms (пакет не поставляется): контекст отрисовки
// OxyPlot.Core 2.2 поверх System.Drawing.Graphics — линии, многоугольники, текст, его размер и отсечение.
// Прямоугольники и эллипсы базовый класс рисует многоугольниками, изображения в графиках отчётов не встречаются.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace OxyPlot.WindowsForms
{
    public class GraphicsRenderContext : ClippingRenderContext
    {
        private Graphics _Graphics;

        /// <summary>
        /// Задать поверхность, на которой рисуется модель
        /// </summary>
        public void SetGraphicsTarget(Graphics graphics)
        {
            _Graphics = graphics;
            _Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            _Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        /// <summary>
        /// edgeRenderingMode is ignored here and in DrawPolygon, so smoothing stays the
        /// anti-aliasing set by SetGraphicsTarget. The OxyPlot render contexts switch anti-aliasing
        /// on or off per call from this mode.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (stroke.IsInvisible() || thickness <= 0 || points.Count < 2)
                return;
            using (Pen pen = _CreatePen(stroke, thickness, dashArray, lineJoin))
                _Graphics.DrawLines(pen, _ToPoints(points));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count < 2)
                return;
            PointF[] pts = _ToPoints(points);
            if (fill.IsVisible())
            {
                using (var brush = new SolidBrush(_ToColor(fill)))
                    _Graphics.FillPolygon(brush, pts);
            }
            if (stroke.IsVisible() && thickness > 0)
            {
                using (Pen pen = _CreatePen(stroke, thickness, dashArray, lineJoin))
                    _Graphics.DrawPolygon(pen, pts);
            }
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || fill.IsInvisible())
                return;
            using (Font font = _CreateFont(fontFamily, fontSize, fontWeight))
            using (var brush = new SolidBrush(_ToColor(fill)))
            {
                SizeF size = _Graphics.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                if (maxSize.HasValue)
                    size = new SizeF((float)Math.Min(size.Width, maxSize.Value.Width), (float)Math.Min(size.Height, maxSize.Value.Height));
                // Точка привязки задаётся выравниванием: смещение от левого верхнего угла текста.
                float dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
                float dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
                GraphicsState state = _Graphics.Save();
                _Graphics.TranslateTransform((float)p.X, (float)p.Y);
                _Graphics.RotateTransform((float)rotation);
                _Graphics.DrawString(text, font, brush, new RectangleF(dx, dy, size.Width, size.Height), StringFormat.GenericTypographic);
                _Graphics.Restore(state);
            }
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            using (Font font = _CreateFont(fontFamily, fontSize, fontWeight))
            {
                SizeF size = _Graphics.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                return new OxySize(size.Width, size.Height);
            }
        }

        protected override void SetClip(OxyRect clippingRectangle)
        {
            _Graphics.SetClip(new RectangleF((float)clippingRectangle.Left, (float)clippingRectangle.Top, (float)clippingRectangle.Width, (float)clippingRectangle.Height));
        }

        protected override void ResetClip()
        {
            _Graphics.ResetClip();
        }

        private static Font _CreateFont(string fontFamily, double fontSize, double fontWeight)
        {
            // Размер шрифта OxyPlot задан в единицах устройства (1/96 дюйма), как пиксели.
            FontStyle style = fontWeight >= FontWeights.Bold ? FontStyle.Bold : FontStyle.Regular;
            return new Font(string.IsNullOrEmpty(fontFamily) ? FontFamily.GenericSansSerif.Name : fontFamily, (float)fontSize, style, GraphicsUnit.Pixel);
        }

        private static Pen _CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            var pen = new Pen(_ToColor(stroke), (float)thickness);
            if (dashArray != null && dashArray.Length > 1)
                pen.DashPattern = dashArray.Select(dash => (float)Math.Max(dash, 0.1)).ToArray();
            pen.LineJoin = lineJoin == LineJoin.Round ? System.Drawing.Drawing2D.LineJoin.Round : lineJoin == LineJoin.Bevel ? System.Drawing.Drawing2D.LineJoin.Bevel : System.Drawing.Drawing2D.LineJoin.Miter;
            return pen;
        }

        private static Color _ToColor(OxyColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static PointF[] _ToPoints(IList<ScreenPoint> points)
        {
            return points.Select(point => new PointF((float)point.X, (float)point.Y)).ToArray();
        }
    }
}
