namespace Cylevo.InterMap.MifMid
{
    using System;
    using System.Collections.Generic;

    using Geometry;

    /// <summary>
    /// Представление МИФ-заголовка
    /// </summary>
    internal class MIFHeader
    {
        /// <summary>
        /// Разделитель по умолчанию.
        /// </summary>
        public const string DefaultDelimiter = " ";

        /// <summary>
        /// Кодировка, используемая в заголовке.
        /// </summary>
        public string Charset;

        /// <summary>
        /// Колонки таблицы с семантикой (имя - тип данных).
        /// </summary>
        public Dictionary<string, Type> Columns;

        /// <summary>
        /// Система координат.
        /// </summary>
        public SpatialObject CoordSys;

        /// <summary>
        /// Разделитель посимвольно.
        /// </summary>
        public string Delimeter;

        /// <summary>
        /// Индексированные колонки (нумерация с 1).
        /// </summary>
        public int[] Indexes;

        /// <summary>
        /// Трансформация координат.
        /// </summary>
        public Transform Transformation;

        /// <summary>
        /// Уникальные колонки (нумерация с 1).
        /// </summary>
        public int[] Uniques;

        /// <summary>
        /// Версия MIF-формата.
        /// </summary>
        public int Version;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MIFHeader()
        {
            // These defaults keep every field valid when an optional clause is absent: the
            // delimiter is a space, no unique or indexed columns are set, and the transform is
            // identity.
            this.Delimeter = DefaultDelimiter;
            this.Uniques = new int[0];
            this.Indexes = new int[0];
            this.Columns = new Dictionary<string, Type>();
            // The arguments are xMultiplier, yMultiplier, xDisplacement and yDisplacement. This is
            // the identity transform: both multipliers are 1 and both displacements are 0.
            this.Transformation = new Transform(1, 1, 0, 0);
        }

        /// <summary>
        /// Трансформация координат объектов.
        /// </summary>
        public struct Transform
        {
            /// <summary>
            /// Смещение по X.
            /// </summary>
            public double XDisplacement;

            /// <summary>
            /// Множитель по X.
            /// </summary>
            public double XMultiplier;

            /// <summary>
            /// Смещение по Y.
            /// </summary>
            public double YDisplacement;

            /// <summary>
            /// Множитель по Y.
            /// </summary>
            public double YMultiplier;

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="xMultiplier">Множитель по X.</param>
            /// <param name="yMultiplier">Множитель по Y.</param>
            /// <param name="xDisplacement">Смещение по X.</param>
            /// <param name="yDisplacement">Смещение по Y.</param>
            public Transform(double xMultiplier, double yMultiplier, double xDisplacement, double yDisplacement)
            {
                this.XMultiplier = xMultiplier;
                this.YMultiplier = yMultiplier;
                this.XDisplacement = xDisplacement;
                this.YDisplacement = yDisplacement;
            }
        }
    }
}
