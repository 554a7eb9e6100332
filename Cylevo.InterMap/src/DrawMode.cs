namespace Cylevo.InterMap
{
    /// <summary>
    /// Режим отрисовки объекта карты.
    /// </summary>
    public enum DrawMode
    {
        /// <summary>Обычная отрисовка карты.</summary>
        Standard,

        /// <summary>Выделение объекта цветом подсветки контекста.</summary>
        Highlight,

        /// <summary>Маска объекта (цвет маски контекста, без сглаживания).</summary>
        Mask,

        /// <summary>Сглаженная маска объекта (цвет маски контекста).</summary>
        MaskSmoothed,

        /// <summary>Отрисовка в маску расстановщика подписей (цвет тематического слоя).</summary>
        PlacerMask,

        /// <summary>Предварительный просмотр символа.</summary>
        Preview,

        /// <summary>Отрисовка для web-клиента.</summary>
        Web
    }
}
