namespace Cylevo.CS3.Model.Hydrology
{
    using System;
    using System.Globalization;

    using InterMap.Geometry;

    /// <summary>
    /// Представляет данные измерения заданного числового параметра в заданной точке плоскости.
    /// </summary>
    public class NumericMeasurementInPoint
    {
        #region Properties

        /// <summary>
        /// Координаты.
        /// </summary>
        public PointD Point
        {
            get;
            set;
        }

        /// <summary>
        /// Код системы координат.
        /// </summary>
        public int CoordinateSystemCode
        {
            get;
            set;
        }

        /// <summary>
        /// Дата и время.
        /// </summary>
        public DateTime? Time
        {
            get;
            set;
        }

        /// <summary>
        /// Измеренное значение параметра, например, температура, расход, скорость, соленость, плотность льда,
        /// толщина льда, содержание карбонат-иона.
        /// </summary>
        public double Value
        {
            get;
            set;
        }

        /// <summary>
        /// Размерность числового параметра (например: K, m3/s, psu, kg/m3) или пустое
        /// значение, если в этом нет необходимости.
        /// </summary>
        public string Units
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Возвращает строку, представляющую текущий объект.
        /// </summary>
        /// <returns>
        /// Строка, представляющая текущий объект.
        /// </returns>
        public override string ToString()
        {
            // Coordinates are formatted with the invariant culture so the decimal separator is
            // always a dot, whatever the current culture is.
            var result = string.Format(CultureInfo.InvariantCulture, "X: {0}; Y: {1}; ", Point.X, Point.Y);
            if (CoordinateSystemCode != 0)
            {
                // This format call and the date below use the current culture, so the text can
                // differ between machines; a code of zero is treated as unset and left out.
                result += string.Format("EPSG:{0}; ", CoordinateSystemCode);
            }

            if (Time.HasValue)
            {
                result += string.Format("{0:G}; ", Time.Value);
            }

            // Units are appended with no separator, so a value of 12.5 with units "m3/s" reads
            // "12.5m3/s".
            result += Value.ToString(CultureInfo.InvariantCulture);

            if (Units != null)
            {
                result += Units;
            }

            return result;
        }

        #endregion
    }
}
