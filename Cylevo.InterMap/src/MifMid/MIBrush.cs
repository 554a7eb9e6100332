namespace Cylevo.InterMap.MifMid
{
    using System.Drawing;

    /// <summary>
    /// Объект Brush - Кисть.
    /// Задает графическое описание области.
    /// </summary>
    public class MIBrush
    {
        /// <summary>
        /// Цвет фона.
        /// </summary>
        private Color _BackGroundColor;

        /// <summary>
        /// Цвет переднего плана.
        /// </summary>
        private Color _ForeGroundColor;

        /// <summary>
        /// Стиль кисти.
        /// </summary>
        private int _Pattern;

        /// <summary>
        /// Конструктор MIBrush с заданием цвета объекта в строковом представлении из Mif-файла.
        /// </summary>
        /// <param name="init">
        /// Описание кисти в mif-файле без ключевого слова.
        /// Аргументы, разделенные пробелами:
        ///     Pattern     – код стиля кисти. При значении 1 цвет переднего плана становится прозрачным.
        ///     Foreground  – цвет переднего плана.
        ///     Background  – цвет фона (необязательный аргумент, при отсутствии фон прозрачный).
        /// </param>
        public MIBrush(string init)
        {
            var strings = init.Split(new char[] { ' ' });
            // Two tokens means no background. Any other count leaves pattern 0 and empty colours.
            if ((strings.Length != 3) && (strings.Length != 2))
            {
                return;
            }

            int.TryParse(strings[0], out this._Pattern);
            this._ForeGroundColor = this._GetColor(strings[1]);
            // Pattern 1 hides only the foreground. The background is still set below.
            if (this._Pattern == 1)
            {
                this._ForeGroundColor = Color.FromArgb(0, this._ForeGroundColor);
            }

            if (strings.Length == 2)
            {
                // Color.FromArgb(0) has alpha 0, so the missing background is fully transparent
                // black.
                this._BackGroundColor = Color.FromArgb(0);
            }
            else
            {
                this._BackGroundColor = this._GetColor(strings[2]);
            }
        }

        /// <summary>
        /// Конструктор MIBrush с заданием цвета объекта в виде объекта класса Color
        /// </summary>
        /// <param name="pattern">Стиль кисти</param>
        /// <param name="fgColor">Цвет</param>
        /// <param name="bgColor">Цвет фона</param>
        public MIBrush(int pattern, Color fgColor, Color bgColor)
        {
            this._Pattern = pattern;
            this._ForeGroundColor = fgColor;
            this._BackGroundColor = bgColor;
            if (pattern == 1)
            {
                this._ForeGroundColor = Color.FromArgb(0, this._ForeGroundColor);
            }
        }

        /// <summary>
        /// Цвет фона.
        /// </summary>
        public Color BackGroundColor => this._BackGroundColor;

        /// <summary>
        /// Цвет переднего плана.
        /// </summary>
        public Color ForeGroundColor => this._ForeGroundColor;

        /// <summary>
        /// Стиль кисти.
        /// </summary>
        public int Pattern => this._Pattern;

        /// <summary>
        /// Конвертация цвета.
        /// </summary>
        /// <param name="color">Цвет.</param>
        /// <returns>Результирующий цвет.</returns>
        private Color _GetColor(string color)
        {
            if (int.TryParse(color, out var nColor))
            {
                // Alpha is forced to 255, so numeric colours are opaque even when the value has no
                // alpha byte.
                return Color.FromArgb(255, Color.FromArgb(nColor));
            }

            return Color.FromName(color);
        }
    }
}
