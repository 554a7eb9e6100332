namespace Cylevo.InterMap.MifMid
{
    using System.Drawing;

    /// <summary>
    /// Объект Pen (Ручка). Задает описание линии.
    /// </summary>
    public class MIPen
    {
        /// <summary>
        /// Цвет.
        /// </summary>
        private Color _Color;

        /// <summary>
        /// Стиль линии.
        /// </summary>
        private int _Pattern;

        /// <summary>
        /// Ширина линии.
        /// </summary>
        private int _Width;

        /// <summary>
        /// Конструктор MIPen с заданием цвета объекта в строковом представлении из Mif-файла.
        /// </summary>
        /// <param name="init">
        /// Описание ручки в mif-файле без ключевого слова: ширина, стиль линии и цвет, разделенные пробелами.
        /// При ширине 0 или стиле 1 цвет становится прозрачным.
        /// Ширина от 11 и выше пересчитывается из десятых долей пункта.
        /// </param>
        public MIPen(string init)
        {
            // Anything other than three space-separated tokens leaves the defaults: width 0,
            // pattern 0 and an empty Color.
            var strings = init.Split(new char[] { ' ' });
            if (strings.Length != 3)
            {
                return;
            }

            int.TryParse(strings[0], out this._Width);
            int.TryParse(strings[1], out this._Pattern);
            this._Color = this._GetColor(strings[2]);
            // This check runs on the raw width, before the scaling below. The pen is made
            // invisible by setting alpha 0 and keeping the RGB values.
            if (this._Width == 0 || this._Pattern == 1)
            {
                this._Color = Color.FromArgb(0, this._Color);
            }

            if (this._Width >= 11)
            {
                // Widths from 11 up count tenths of a point, offset by 10, and are rounded to
                // whole points. For example, 35 becomes round(2.5), which is 2 under banker's
                // rounding, and 11 becomes 0.
                this._Width = (int)System.Math.Round((this._Width - 10) / 10d);
            }
        }

        /// <summary>
        /// Конструктор MIPen с заданием цвета объекта в виде объекта класса Color
        /// </summary>
        /// <param name="width">Ширина линии</param>
        /// <param name="pattern">Стиль линии</param>
        /// <param name="color">Цвет</param>
        public MIPen(int width, int pattern, Color color)
        {
            this._Width = width;
            this._Pattern = pattern;
            this._Color = color;
            if (width == 0 || pattern == 1)
            {
                this._Color = Color.FromArgb(0, this._Color);
            }
        }

        /// <summary>
        /// Цвет.
        /// </summary>
        public Color Color => this._Color;

        /// <summary>
        /// Стиль линии.
        /// </summary>
        public int Pattern => this._Pattern;

        /// <summary>
        /// Ширина линии.
        /// </summary>
        public int Width => this._Width;

        /// <summary>
        /// Конвертация цвета.
        /// </summary>
        /// <param name="color">Цвет.</param>
        /// <returns>Преобразованный цвет.</returns>
        private Color _GetColor(string color)
        {
            if (int.TryParse(color, out var nColor))
            {
                // Color.FromArgb(int) takes the high byte as alpha, so alpha is forced to 255 to
                // keep plain 0xRRGGBB values opaque. Non-numeric text is taken as a known colour
                // name. An unknown name gives a colour whose ARGB is 0.
                return Color.FromArgb(255, Color.FromArgb(nColor));
            }

            return Color.FromName(color);
        }
    }
}
