namespace Cylevo.InterMap
{
    /// <summary>
    /// Результат размещения подписи полигонального объекта.
    /// </summary>
    public enum PolygonLabelType
    {
        /// <summary>Размещение не выполнялось.</summary>
        None,

        /// <summary>Подпись не размещена.</summary>
        NotPlaced,

        /// <summary>Первый вариант подписи внутри полигона.</summary>
        FirstInside,

        /// <summary>Первый вариант подписи в центре полигона.</summary>
        FirstOnCenter,

        /// <summary>Первый вариант подписи у края полигона.</summary>
        FirstOnEdge,

        /// <summary>Второй вариант подписи внутри полигона.</summary>
        SecondInside
    }
}
