using System;
using System.Drawing;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Преобразование мировых координат в координаты вида (пикселы) и обратно.
    /// </summary>
    public interface IViewTransform
    {
        /// <summary>Знаменатель масштаба.</summary>
        double Scale { get; }

        /// <summary>Видимая область в мировых координатах.</summary>
        ExtentD WorldRect { get; }

        /// <summary>Область вида в пикселах.</summary>
        ExtentD ViewRect { get; }

        PointF WorldToPixel(PointF point);

        RectangleF WorldToPixel(RectangleF rect);

        Primitive WorldToPixel(Primitive primitive);

        PointF PixelToWorld(PointF point);

        Primitive PixelToWorld(Primitive primitive);
    }

    /// <summary>
    /// Тождественное преобразование: мировые координаты совпадают с пикселами вида заданного
    /// размера (для предпросмотра символов).
    /// </summary>
    public class TrivialViewTransform : ViewTransform
    {
        public TrivialViewTransform(int width, int height)
        {
            ExtentD rect = new ExtentD(0, 0, width, height);
            SetViewRect(rect);
            ZoomToExtent(rect);
        }
    }
}
