namespace Cylevo.InterMap
{
    /// <summary>
    /// Результат размещения подписи полигонального объекта.
    /// </summary>
    public enum PolygonLabelType
    {
        /// <summary>Подпись не размещена.</summary>
        None = 0,

        /// <summary>Подпись не размещена (то же, что None).</summary>
        NotPlaced = None,

        /// <summary>Первый вариант подписи внутри полигона.</summary>
        FirstInside = 1,

        /// <summary>Первый вариант подписи в центре полигона.</summary>
        FirstOnCenter,

        /// <summary>Первый вариант подписи у края полигона.</summary>
        FirstOnEdge,

        /// <summary>Второй вариант подписи внутри полигона.</summary>
        SecondInside
    }
}
