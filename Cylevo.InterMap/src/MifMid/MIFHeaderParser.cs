namespace Cylevo.InterMap.MifMid
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Geometry;
    using ProjectionEngine;

    /// <summary>
    /// Разбор конфигурации карты для схемы Mif.
    /// </summary>
    internal class MIFHeaderParser
    {
        // Название геодезической системы координат, используемая по умолчанию
        public const string DEFAULT_GEODETIC_CS = "WGS 1984";

        // Ключевые слова заголовка
        private const string CHARSET = "CHARSET";
        private const string COLUMNS = "COLUMNS";
        private const string COORDSYS = "COORDSYS";
        private const string DELIMITER = "DELIMITER";
        private const string INDEX = "INDEX";
        private const string TRANSFORM = "TRANSFORM";
        private const string UNIQUE = "UNIQUE";
        private const string VERSION = "VERSION";

        /// <summary>
        /// Класс реализующий механизм чтения бинарных данных из файла.
        /// </summary>
        private readonly BinaryReader _BinaryReader;

        /// <summary>
        /// Конфигурация числовой карты.
        /// </summary>
        private readonly MIFHeader _MIFHeader;

        /// <summary>
        /// Конструктор парсера.
        /// </summary>
        /// <param name="binaryReader">Ридер.</param>
        public MIFHeaderParser(BinaryReader binaryReader)
        {
            // Инициализация
            this._BinaryReader = binaryReader;
            this._MIFHeader = new MIFHeader();

            // Чтение заголовка карты
            var lexemes = this._ReadNextLine();

            // Версия
            this._ParseVersion(lexemes, out this._MIFHeader.Version);

            // Кодировка
            lexemes = this._ReadNextLine();
            // VERSION and CHARSET are required, in this order, as the first two non-blank lines.
            // Either one missing throws.
            this._ParseCharset(lexemes, out this._MIFHeader.Charset);
            // nextFlag tracks whether the current lexemes were consumed. An optional clause that
            // does not match leaves its line in place for the next parser, so DELIMITER, UNIQUE,
            // INDEX, COORDSYS and TRANSFORM can each be absent but must appear in this order.
            var nextFlag = true;
            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Разделитель
            if (!this._ParseDelimiter(lexemes, out this._MIFHeader.Delimeter))
            {
                nextFlag = false;
            }
            else
            {
                nextFlag = true;
            }

            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Уникальные колонки
            if (!this._ParseUnique(lexemes, out this._MIFHeader.Uniques))
            {
                nextFlag = false;
            }
            else
            {
                nextFlag = true;
            }

            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Индексированные колонки
            if (!this._ParseIndex(lexemes, out this._MIFHeader.Indexes))
            {
                nextFlag = false;
            }
            else
            {
                nextFlag = true;
            }

            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Система координат
            if (!this._ParseCoordSys(lexemes, out this._MIFHeader.CoordSys))
            {
                nextFlag = false;
            }
            else
            {
                nextFlag = true;
            }

            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Трансформация
            if (!this._ParseTransform(lexemes, out this._MIFHeader.Transformation))
            {
                nextFlag = false;
            }
            else
            {
                nextFlag = true;
            }

            if (nextFlag)
            {
                lexemes = this._ReadNextLine();
            }

            // Колонки таблицы с семантикой
            var numColumns = this._ParseNumColumns(lexemes, out this._MIFHeader.Columns);
            for (var i = 0; i < numColumns; ++i)
            {
                lexemes = this._ReadNextLine();
                // Each of the numColumns lines must be "name type". A duplicate column name throws
                // from Dictionary.Add.
                this._ParseColumn(lexemes, this._MIFHeader.Columns);
            }
        }

        /// <summary>
        /// Конфигурация числовой карты.
        /// </summary>
        public MIFHeader MIFHeader => this._MIFHeader;

        /// <summary>
        /// Типы данных, используемые в таблице.
        /// </summary>
        private enum ColumnTypes
        {
            /// <summary>
            /// string
            /// </summary>
            Char,

            /// <summary>
            /// int
            /// </summary>
            Integer,

            /// <summary>
            /// int
            /// </summary>
            Smallint,

            /// <summary>
            /// decimal
            /// </summary>
            Decimal,

            /// <summary>
            /// double
            /// </summary>
            Float,

            /// <summary>
            /// DateTime
            /// </summary>
            Date,

            /// <summary>
            /// bool
            /// </summary>
            Logical
        }

        /// <summary>
        /// Чтение кодировки, используемой в заголовке.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="charset">Кодировка.</param>
        private void _ParseCharset(string[] lexemes, out string charset)
        {
            var msg = "Ошибка при чтении чарсета файла";
            if (lexemes.Length != 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != CHARSET)
            {
                throw new Exception(msg);
            }

            charset = lexemes[1];
        }

        /// <summary>
        /// Чтение таблицы с семантикой в соотвествии с указанной структурой.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="dictionary">Коллекция для заполнения.</param>
        private void _ParseColumn(string[] lexemes, Dictionary<string, Type> dictionary)
        {
            var msg = "Ошибка при чтении типов колонок таблицы с семантикой";
            if (lexemes.Length < 2)
            {
                throw new Exception(msg);
            }

            // Tokens after the type, such as the width in "Char(20)", are ignored, because
            // parentheses are split off as separators.
            dictionary.Add(lexemes[0], this._ParseColumnTypes(lexemes[1]));
        }

        /// <summary>
        /// Чтение типа данных колонки.
        /// </summary>
        /// <param name="columnType">Тип.</param>
        /// <returns>Удачные чтения типа данных.</returns>
        private Type _ParseColumnTypes(string columnType)
        {
            // Enum.Parse ignores case here and throws for a name outside ColumnTypes. Because the
            // input is a string, a numeric one such as "3" is accepted as the value 3.
            var parseType = (ColumnTypes)Enum.Parse(typeof(ColumnTypes), columnType, true);
            switch (parseType)
            {
                case ColumnTypes.Char:
                    return typeof(string);

                case ColumnTypes.Date:
                    return typeof(DateTime);

                case ColumnTypes.Decimal:
                    return typeof(decimal);

                case ColumnTypes.Float:
                    return typeof(double);

                case ColumnTypes.Integer:
                    return typeof(int);

                case ColumnTypes.Logical:
                    return typeof(bool);

                case ColumnTypes.Smallint:
                    return typeof(int);

                default:
                    throw new Exception("Неизвестный тип данных в таблице с семантикой");
            }
        }

        /// <summary>
        /// Чтение системы координат из таблицы.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="spatialObject">Соответствующая геодезическая система.</param>
        /// <returns>Удачное чтение.</returns>
        private bool _ParseCoordSys(string[] lexemes, out SpatialObject spatialObject)
        {
            var msg = "Ошибка при чтении системы координат";
            // The default is assigned first, so a false return or a NonEarth, Layout, Table or
            // Window system still leaves WGS 1984.
            spatialObject = ProjectEngine.GeodeticCSDictionary.GetByName(DEFAULT_GEODETIC_CS);
            MICoordSys coordSys = null;

            // A line with fewer than two tokens throws even when it is not a COORDSYS clause, so
            // in this position a one-token line cannot pass through.
            if (lexemes.Length < 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != COORDSYS)
            {
                return false;
            }

            switch (lexemes[1].ToUpper())
            {
                case "EARTH":
                    // An "Earth" clause must have "Projection" as its third token. With only two
                    // tokens, the index access throws IndexOutOfRangeException instead of the
                    // parser's own message.
                    if (lexemes[2].ToUpper() != "PROJECTION")
                    {
                        throw new Exception(msg);
                    }

                    break;

                case "NONEARTH":
                    return true;

                case "LAYOUT":
                    return true;

                case "TABLE":
                    return true;

                case "WINDOW":
                    return true;

                default:
                    throw new Exception(msg);
            }

            coordSys = new MICoordSys(MICoordSys.Variant.Earth);

            // Константа картографической проекции
            int.TryParse(lexemes[3], out coordSys.ProjectionCode);

            // Для Geographic и Latitude Longitude
            if (coordSys.ProjectionCode == 1)
            {
                // Код геодезической основы
                int.TryParse(lexemes[4], out coordSys.DatumCode);
            }

            // Для проекции Gauss-Kruger
            else if (coordSys.ProjectionCode == 8)
            {
                // Код геодезической основы
                int.TryParse(lexemes[4], out coordSys.DatumCode);

                // Единица измерения
                var distUnit = lexemes[5].Replace("\"", string.Empty);
                coordSys.Unit = this._ParseDistanceUnit(distUnit);

                coordSys.OriginLongitude = this._ParseDouble(lexemes[6]);
                coordSys.OriginLatitude = this._ParseDouble(lexemes[7]);
                coordSys.ScaleFactor = this._ParseDouble(lexemes[8]);
                coordSys.FalseEasting = this._ParseDouble(lexemes[9]);
                coordSys.FalseNorthing = this._ParseDouble(lexemes[10]);
            }
            else
            {
                throw new Exception("Неподдерживаемый тип проекции");
            }

            // Поиск соответствутюей геодезической системы
            spatialObject = ConvertorUtility.ConvertCoordSys(coordSys);

            // Если соответствующая геодезическая система не найдена, то используется общепринятая.
            if (spatialObject == null)
            {
                spatialObject = ProjectEngine.GeodeticCSDictionary.GetByName(DEFAULT_GEODETIC_CS);
            }

            return true;
        }

        /// <summary>
        /// Чтение разделителя.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="delimeter">Разделитель.</param>
        /// <returns>Удачное чтение разделителя.</returns>
        private bool _ParseDelimiter(string[] lexemes, out string delimeter)
        {
            delimeter = MIFHeader.DefaultDelimiter;
            var msg = "Ошибка при чтении разделителя";
            // An empty line, or a DELIMITER clause with a token count other than two, throws.
            // Any other line is left for the next parser.
            if (lexemes.Length == 0 || (lexemes.Length != 2 && lexemes[0].ToUpper() == DELIMITER))
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != DELIMITER)
            {
                return false;
            }

            // Quotes are removed from the delimiter, for example "\",\"" becomes ",". A quoted
            // space or tab is lost, because the header tokenizer splits on spaces and then drops
            // empty tokens.
            delimeter = lexemes[1].Replace("\"", string.Empty);
            return true;
        }

        /// <summary>
        /// Чтение единицы измерения из строкового представления.
        /// </summary>
        /// <param name="distUnit">Строковое представление единицы измерения.</param>
        /// <returns>Единица измерения.</returns>
        private DistanceUnit _ParseDistanceUnit(string distUnit)
        {
            // Any unit starting with "survey", whatever its case, maps to SurveyFt. All other
            // names must match a DistanceUnit member, ignoring case, or Enum.Parse throws.
            if (distUnit.ToUpper().StartsWith("SURVEY"))
            {
                return DistanceUnit.SurveyFt;
            }

            return (DistanceUnit)Enum.Parse(typeof(DistanceUnit), distUnit, true);
        }

        /// <summary>
        /// Преобразование строки в число типа double.
        /// </summary>
        /// <param name="number">Строковое представление числа.</param>
        /// <returns>Число.</returns>
        private double _ParseDouble(string number)
        {
            var res = 0.0;

            var format = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo
                .Clone();

            // Only the decimal separator is fixed. Group separators still come from the current
            // culture, and unparsable text becomes 0.
            format.NumberDecimalSeparator = ".";

            double.TryParse(number, System.Globalization.NumberStyles.Number, format, out res);

            return res;
        }

        /// <summary>
        /// Чтение колонок с индексами
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="indexes">Индексированные колонки заголовка.</param>
        /// <returns>Удачное чтение индексированных колонок.</returns>
        private bool _ParseIndex(string[] lexemes, out int[] indexes)
        {
            var msg = "Ошибка при чтении набора индексированных столбцов";
            indexes = new int[0];
            // Fewer than two tokens throws even for a non-INDEX line.
            if (lexemes.Length < 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != INDEX)
            {
                return false;
            }

            // Every token after the keyword is one column number. For example, "Index 1 3" gives
            // {1, 3}.
            var numIndexes = lexemes.Length - 1;
            indexes = new int[numIndexes];
            for (var i = 1; i < lexemes.Length; ++i)
            {
                if (!int.TryParse(lexemes[i], out indexes[i - 1]))
                {
                    throw new Exception(msg);
                }
            }

            return true;
        }

        /// <summary>
        /// Чтение количества колонок таблицы с семантикой.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="dictionary">Коллекция для заполнения.</param>
        /// <returns>Удачное чтение количества колонок.</returns>
        private int _ParseNumColumns(string[] lexemes, out Dictionary<string, Type> dictionary)
        {
            var msg = "Ошибка при чтении количества колонок таблицы с семантикой";
            if (lexemes.Length != 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != COLUMNS)
            {
                throw new Exception(msg);
            }

            // A count that fails to parse becomes 0, so no column lines are read.
            int.TryParse(lexemes[1], out var numColumns);
            dictionary = new Dictionary<string, Type>(numColumns);
            return numColumns;
        }

        /// <summary>
        /// Трансформация системы координат объектов карты.
        /// </summary>
        /// <param name="lexemes">Список лексем</param>
        /// <param name="transform">система трансформации координат Mif</param>
        /// <returns>Отработало ли преобразование</returns>
        private bool _ParseTransform(string[] lexemes, out MIFHeader.Transform transform)
        {
            transform = new MIFHeader.Transform(1, 1, 0, 0);
            // TRANSFORM is the only optional clause here that returns false for a short line
            // instead of throwing. Any line with fewer than five tokens is left for the COLUMNS
            // parser.
            if (lexemes.Length < 5)
            {
                return false;
            }

            if (lexemes[0].ToUpper() != TRANSFORM)
            {
                return false;
            }

            // Values that fail to parse become 0 here, not the identity values, so a bad
            // multiplier gives 0.
            transform.XMultiplier = this._ParseDouble(lexemes[1]);
            transform.YMultiplier = this._ParseDouble(lexemes[2]);
            transform.XDisplacement = this._ParseDouble(lexemes[3]);
            transform.YDisplacement = this._ParseDouble(lexemes[4]);

            return true;
        }

        /// <summary>
        /// Чтение уникальных колонок
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="uniques">Уникальные колонки заголовка.</param>
        /// <returns>Удачное чтение уникальных колонок.</returns>
        private bool _ParseUnique(string[] lexemes, out int[] uniques)
        {
            var msg = "Ошибка при чтении набора уникальных столбцов";
            uniques = new int[0];
            // The same rule as for INDEX applies: a line with one token throws even when it is not
            // UNIQUE.
            if (lexemes.Length < 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != UNIQUE)
            {
                return false;
            }

            var numuniques = lexemes.Length - 1;
            uniques = new int[numuniques];
            for (var i = 1; i < lexemes.Length; ++i)
            {
                if (!int.TryParse(lexemes[i], out uniques[i - 1]))
                {
                    throw new Exception(msg);
                }
            }

            return true;
        }

        /// <summary>
        /// Чтение версии заголовка.
        /// </summary>
        /// <param name="lexemes">Лексемы заголовка.</param>
        /// <param name="version">Данные о версии заголовка.</param>
        private void _ParseVersion(string[] lexemes, out int version)
        {
            var msg = "Ошибка при чтении версии файла";
            if (lexemes.Length != 2)
            {
                throw new Exception(msg);
            }

            if (lexemes[0].ToUpper() != VERSION)
            {
                throw new Exception(msg);
            }

            // The keyword is checked, but a version that fails to parse becomes 0 without error.
            int.TryParse(lexemes[1], out version);
        }

        /// <summary>
        /// Чтение строки из буфера файла до символа конца строки.
        /// </summary>
        /// <returns>Строка</returns>
        private string _ReadLineFromChars()
        {
            var sb = new StringBuilder();
            var curChar = this._BinaryReader.ReadChar();
            while (curChar != '\r' && curChar != '\n')
            {
                sb.Append(curChar);
                curChar = this._BinaryReader.ReadChar();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Чтение строки, разделенной на лексемы.
        /// </summary>
        /// <returns>Лексема</returns>
        private string[] _ReadNextLine()
        {
            // Unlike the data parser, no offsets are kept here. The header reader shares the
            // stream, so after this constructor the stream sits just after the last column line.
            while (this._BinaryReader.BaseStream.Position < this._BinaryReader.BaseStream.Length)
            {
                string line;
                try
                {
                    line = this._ReadLineFromChars();
                }
                catch (EndOfStreamException ex)
                {
                    ex.Ignore("Конец файла");
                    return new string[0];
                }

                if (line.Trim() != string.Empty)
                {
                    // Commas and parentheses split tokens here too. For example, "CoordSys Earth
                    // Projection 8, 1001" gives separate tokens, and an argument like "Char(20)"
                    // gives "Char" and "20".
                    return StringUtility.Split(line, ' ', ',', '(', ')');
                }
            }

            return new string[0];
        }
    }
}
