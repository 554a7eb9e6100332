using System.Drawing;
using System.Threading;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Контекст отрисовки объектов карты: графический объект, расстановщик подписей,
    /// преобразование координат и цвета маски и подсветки.
    /// </summary>
    public class RenderContext
    {
        private readonly Graphics _Graphics;
        private readonly IPlacer _Placer;
        private readonly IViewTransform _ViewTransform;
        private Color _MaskColor;
        private Color _HighlightColor;

        /// <summary>
        /// Создаёт контекст отрисовки.
        /// </summary>
        /// <param name="graphics">Графический объект для отрисовки.</param>
        /// <param name="maskColor">Цвет маски.</param>
        /// <param name="placer">Расстановщик подписей (может отсутствовать).</param>
        /// <param name="viewTransform">Преобразование координат (может отсутствовать).</param>
        public RenderContext(Graphics graphics, Color maskColor, IPlacer placer, IViewTransform viewTransform)
        {
            _Graphics = graphics;
            _MaskColor = maskColor;
            _Placer = placer;
            _ViewTransform = viewTransform;
            // Быстрая подсветка рисуется тем же цветом, что и итоговая подсветка высокого качества.
            _HighlightColor = Color.Magenta;
        }

        /// <summary>
        /// Преобразование мировых координат в координаты изображения.
        /// </summary>
        public IViewTransform ViewTransform
        {
            get { return _ViewTransform; }
        }

        /// <summary>
        /// Расстановщик подписей.
        /// </summary>
        public IPlacer Placer
        {
            get { return _Placer; }
        }

        /// <summary>
        /// Цвет маски (режимы Mask и MaskSmoothed).
        /// </summary>
        public Color MaskColor
        {
            get { return _MaskColor; }
        }

        /// <summary>
        /// Цвет подсветки (режим Highlight).
        /// </summary>
        public Color HighlightColor
        {
            get { return _HighlightColor; }
        }

        public void SetMaskColor(Color maskColor)
        {
            _MaskColor = maskColor;
        }

        public void SetHighlightColor(Color highlightColor)
        {
            _HighlightColor = highlightColor;
        }

        /// <summary>
        /// Захватывает графический объект для указанного режима: маску расстановщика для
        /// режима PlacerMask, иначе графический объект контекста.
        /// </summary>
        public Graphics LockGraphics(DrawMode drawMode)
        {
            if (drawMode == DrawMode.PlacerMask)
                return _Placer.LockGraphics();

            Monitor.Enter(_Graphics);
            return _Graphics;
        }

        /// <summary>
        /// Освобождает графический объект, полученный из <see cref="LockGraphics"/>.
        /// </summary>
        public void UnlockGraphics(Graphics graphics, DrawMode drawMode)
        {
            if (drawMode == DrawMode.PlacerMask)
            {
                _Placer.UnlockGraphics(graphics);
                return;
            }

            Monitor.Exit(_Graphics);
        }
    }
}
