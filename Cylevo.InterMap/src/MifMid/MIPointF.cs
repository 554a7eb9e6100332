namespace Cylevo.InterMap.MifMid
{
    using System.Globalization;

    /// <summary>
    /// Представление структуры, описывающей точку в двумерном пространстве.
    /// </summary>
    internal class MIPointF
    {
        // координаты точки
        private double _X;

        private double _Y;

        /// <summary>
        /// Конструктор MIPointF, получающий координаты точки в виде строки
        /// </summary>
        /// <param name="init">Координаты точки</param>
        public MIPointF(string init)
        {
            // Only the two-value form "x y" with a single space is accepted. Other input leaves
            // both coordinates at 0.
            var strings = init.Split(new char[] { ' ' });

            // выход, если в строке недостаточно элементов
            if (strings.Length != 2)
            {
                return;
            }

            // установка формата (разделитель - точка)
            var format = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            // The decimal separator is forced to '.', whatever the current culture. Values that
            // fail to parse stay 0.
            format.NumberDecimalSeparator = ".";

            // парсинг строки
            double.TryParse(strings[0], NumberStyles.Number, format, out this._X);
            double.TryParse(strings[1], NumberStyles.Number, format, out this._Y);
        }

        /// <summary>
        /// Конструктор MIPointF
        /// </summary>
        /// <param name="x">Значение координаты X</param>
        /// <param name="y">Значение координаты Y</param>
        public MIPointF(double x, double y)
        {
            this._X = x;
            this._Y = y;
        }

        /// <summary>
        /// Координата X
        /// </summary>
        public double X => this._X;

        /// <summary>
        /// Координата Y
        /// </summary>
        public double Y => this._Y;
    }
}
