using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.MapCore;

namespace Cylevo.InterMap.CustomDraw
{
    /// <summary>
    /// Аргументы события запроса перерисовки пользовательского этапа.
    /// </summary>
    public class UpdateRequiredEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Пользовательский этап отрисовки карты, рисуемый поверх слоёв карты.
    /// </summary>
    public abstract class CustomDrawStage
    {
        private bool _IsVisible = true;
        private bool _IsUpdateRequired;

        /// <summary>Видим ли этап.</summary>
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible == value)
                    return;
                _IsVisible = value;
                RequireUpdate();
            }
        }

        /// <summary>Требуется ли перерисовка этапа.</summary>
        public bool IsUpdateRequired
        {
            get { return _IsUpdateRequired; }
        }

        /// <summary>Возникает при запросе перерисовки этапа.</summary>
        public event EventHandler<UpdateRequiredEventArgs> UpdateRequired;

        /// <summary>
        /// Запрашивает перерисовку этапа.
        /// </summary>
        public void RequireUpdate()
        {
            _IsUpdateRequired = true;
            UpdateRequired?.Invoke(this, new UpdateRequiredEventArgs());
        }

        /// <summary>
        /// Сбрасывает признак необходимости перерисовки (после отрисовки этапа).
        /// </summary>
        public void ResetUpdateRequired()
        {
            _IsUpdateRequired = false;
        }

        /// <summary>
        /// Рисует этап.
        /// </summary>
        public abstract void Draw(MultistageCustomDrawContext context);
    }

    /// <summary>
    /// Упорядоченный набор пользовательских этапов отрисовки.
    /// </summary>
    public class CustomDrawStages
    {
        private readonly List<CustomDrawStage> _Stages = new List<CustomDrawStage>();

        /// <summary>Возникает при изменении состава этапов.</summary>
        public event EventHandler Changed;

        /// <summary>Возникает, когда один из этапов требует перерисовки.</summary>
        public event EventHandler<UpdateRequiredEventArgs> UpdateRequired;

        public int Count
        {
            get { return _Stages.Count; }
        }

        public CustomDrawStage this[int index]
        {
            get { return _Stages[index]; }
        }

        /// <summary>
        /// Добавляет этап в конец набора.
        /// </summary>
        public void Add(CustomDrawStage stage)
        {
            _Stages.Add(stage);
            stage.UpdateRequired += _Stage_UpdateRequired;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void _Stage_UpdateRequired(object sender, UpdateRequiredEventArgs e)
        {
            UpdateRequired?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Контекст отрисовки пользовательских этапов в буфере карты: графический объект этапа
    /// "Custom", преобразование координат и тематическая карта.
    /// </summary>
    public class MultistageCustomDrawContext : IDisposable
    {
        private readonly MultistageRenderBuffer _Buffer;
        private Graphics _Graphics;

        public MultistageCustomDrawContext(MultistageRenderBuffer buffer, IViewTransform viewTransform, ThematicMap thematicMap, Size viewSize)
        {
            _Buffer = buffer;
            ViewTransform = viewTransform;
            ThematicMap = thematicMap;
            ViewSize = viewSize;
        }

        /// <summary>Преобразование координат вида.</summary>
        public IViewTransform ViewTransform { get; private set; }

        /// <summary>Отрисовываемая тематическая карта.</summary>
        public ThematicMap ThematicMap { get; private set; }

        /// <summary>Размер изображения в пикселах.</summary>
        public Size ViewSize { get; private set; }

        /// <summary>
        /// Графический объект этапа (захватывается при первом обращении, освобождается в Dispose).
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                if (_Graphics == null)
                    _Graphics = _Buffer.LockGraphics();
                return _Graphics;
            }
        }

        public void Dispose()
        {
            if (_Graphics != null)
                _Buffer.UnlockGraphics(ref _Graphics);
        }
    }
}
