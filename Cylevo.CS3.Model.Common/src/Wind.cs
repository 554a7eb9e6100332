namespace Cylevo.CS3.Model.Common
{
    using System;

    /// <summary>
    /// Class Ветер.
    /// </summary>
    public class Wind : NotifyPropertyChangedBase
    {
        #region Private Fields

        /// <summary>
        /// Скорость ветра.
        /// </summary>
        private double? _speed;

        /// <summary>
        /// Направление ветра.
        /// </summary>
        private int? _direction;

        /// <summary>
        /// Названия сторон света.
        /// </summary>
        private readonly string[] _windDirectionNames =
            { "неизвестно", "северный", "северо-восточный", "восточный", "юго-восточный", "южный", "юго-западный", "западный", "северо-западный" };

        /// <summary>
        /// Сокращения сторон света.
        /// </summary>
        private readonly string[] _windDirectionShortNames =
            { "?", "С", "С-В", "В", "Ю-В", "Ю", "Ю-З", "З", "С-З" };

        #endregion

        #region  Constructors  Destructors

        /// <summary>
        /// Создает новый экземпляр класса <see cref="Wind" />. 
        /// </summary>
        public Wind()
        {
           
        }

        #endregion

        #region

        /// <summary>
        /// Скорость ветра, в м/с.
        /// </summary>
        public double? Speed
        {
            get => _speed;

            set
            {
                // Negative speeds are clamped to 0, so Speed is never negative. Null stays null.
                _speed = value.HasValue && value.Value < 0 ? 0.0 : value;

                OnPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// Скорость порыва, в м/с.
        /// </summary>
        public double? Gust { get; set; }

        /// <summary>
        /// Направление ветра, в градусах. 
        /// </summary>
        public int? Direction
        {
            get => _direction;

            set
            {
                // C# remainder keeps the sign of the dividend: 400 becomes 40, but -30 stays -30,
                // which Side then shows as unknown.
                _direction = value.HasValue ? value % 360 : value;

                OnPropertyChanged(nameof(Direction));
                OnPropertyChanged(nameof(Side));
                OnPropertyChanged(nameof(ShortSide));
            }
        }

        /// <summary>
        /// Сторона света, с которой дует ветер. 
        /// </summary>
        public string Side
        {
            get
            {
                // One sector per 45°, shifted by 1 because index 0 is "unknown". Examples: 0 gives
                // 1 (north), 90 gives 3 (east), 350 rounds to 8 and becomes 9.
                int iDirection = Direction == null || Direction < 0 ? 0 : (int)Math.Round(Direction.Value / 45f) + 1;

                // 9 and above wrap back to north, which covers headings near 360°.
                int index = iDirection >= _windDirectionNames.Length ? 1 : iDirection;

                return _windDirectionNames[index];
            }
        }

        /// <summary>
        /// Сокращенное обозначение стороны света, с которой дует ветер.
        /// </summary>
        public string ShortSide
        {
            get
            {
                int iDirection = Direction == null || Direction < 0 ? 0 : (int)Math.Round(Direction.Value / 45f) + 1;

                // Same sector mapping as Side, so both arrays must stay aligned and of equal
                // length.
                int index = iDirection >= _windDirectionShortNames.Length ? 1 : iDirection;

                return _windDirectionShortNames[index];
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Возвращает строку, которая представляет текущий объект.
        /// </summary>
        /// <returns>
        /// Строка, представляющая текущий объект.
        /// </returns>
        public override string ToString()
        {
            // A null Speed formats as an empty string, giving just " м/с".
            string toString = $"{Speed:0.#}";

            if (Gust.HasValue)
                toString += $"(порывы {Gust:0.#}) м/с";
            else
                toString += " м/с";

            if (Direction.HasValue)
                toString += $"; {Side}; {Direction:0}°";

            return toString;
        }

        #endregion
    }
}
