namespace Cylevo.InterMap.MifMid
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Geometry;
    using ProjectionEngine;

    /// <summary>
    /// Разбор данных, содержащихся в *.mif-файле
    /// </summary>
    internal class MIFDataParser
    {
        // Названия графических объектов
        private const string ARC = "ARC";
        private const string BRUSH = "BRUSH";
        private const string ELLIPSE = "ELLIPSE";
        private const string LINE = "LINE";
        private const string NONE = "NONE";
        private const string PEN = "PEN";
        private const string PLINE = "PLINE";
        private const string POINT = "POINT";
        private const string RECT = "RECT";
        private const string REGION = "REGION";
        private const string ROUNDRECT = "ROUNDRECT";
        private const string SYMBOL = "SYMBOL";
        private const string TEXT = "TEXT";

        /// <summary>
        /// Класс реализующий механизм чтения бинарных данных из файла.
        /// </summary>
        private readonly BinaryReader _BinaryReader;

        // Переменные покоординатного размера набора графических объектов
        private ExtentD _Extent;

        // графический объект МИ – BRUSH
        private MIBrush _MIBrush;

        // графический объект МИ – PEN
        private MIPen _MIPen;

        // графический объект МИ – SYMBOL
        private MISymbol _MISymbol;

        // предыдущая позиция считывания с потока
        private long _prevPosition;

        /// <summary>
        /// Конструктор парсера
        /// </summary>
        public MIFDataParser(BinaryReader binaryReader)
        {
            // Инициализация
            this._BinaryReader = binaryReader;
            // Each entry is the stream position where the object's keyword line begins, because
            // _ReadNextLine stores that position in _prevPosition before reading the line.
            this.Offsets = new List<long>();
            var pointCount = 0;
            var lineCount = 0;
            var plineCount = 0;
            var regionCount = 0;
            // The extent starts inverted (min at double.MaxValue, max at double.MinValue), so the
            // first coordinate sets all four bounds. If no coordinate is read, it stays inverted.
            this._Extent.XMin = double.MaxValue;
            this._Extent.XMax = double.MinValue;
            this._Extent.YMin = double.MaxValue;
            this._Extent.YMax = double.MinValue;

            // Разбор строки до конца файла
            for (var lexemes = this._ReadNextLine(); lexemes.Length != 0; lexemes = this._ReadNextLine())
            {
                // Keywords are matched case-insensitively. Lines that begin with an unknown
                // keyword, and coordinate lines not consumed by a parser, are ignored.
                switch (lexemes[0].ToUpper())
                {
                    // графический объект - NONE
                    case NONE:
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // графический объект - POINT
                    case POINT:
                        this.Offsets.Add(this._prevPosition);
                        this._ParsePoint(lexemes);
                        ++pointCount;
                        break;

                    // графический объект - LINE
                    case LINE:
                        this.Offsets.Add(this._prevPosition);
                        this._ParseLine(lexemes);
                        ++lineCount;
                        break;

                    // графический объект - PLINE
                    case PLINE:
                        this.Offsets.Add(this._prevPosition);
                        this._ParsePolyLine(lexemes);
                        ++plineCount;
                        break;

                    // графический объект - REGION
                    case REGION:
                        this.Offsets.Add(this._prevPosition);
                        this._ParseRegion(lexemes);
                        ++regionCount;
                        break;

                    // графический объект - ARC
                    case ARC:
                        // ARC, TEXT, RECT, ROUNDRECT and ELLIPSE only get an offset recorded.
                        // Their coordinates do not change the extent, and they add nothing to the
                        // geometry-type counts.
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // графический объект - TEXT
                    case TEXT:
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // графический объект - RECT
                    case RECT:
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // графический объект - ROUNDRECT
                    case ROUNDRECT:
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // графический объект - ELLIPSE
                    case ELLIPSE:
                        this.Offsets.Add(this._prevPosition);
                        break;

                    // Разбор MapInfo - SYMBOL
                    case SYMBOL:
                        // Only the first SYMBOL, PEN and BRUSH clauses in the file are kept, so
                        // these become the file's default styles.
                        this._ParseSymbol(lexemes);
                        break;

                    // Разбор MapInfo - PEN
                    case PEN:
                        this._ParsePen(lexemes);
                        break;

                    // Разбор MapInfo - BRUSH
                    case BRUSH:
                        this._ParseBrush(lexemes);
                        break;
                }
            }

            // Определение типа объекта
            if (pointCount > 0)
            {
                this.MifType = Mif.MifGeometryType.Point;
            }

            if (lineCount > 0)
            {
                this.MifType = Mif.MifGeometryType.Line;
            }

            if (plineCount > 0)
            {
                this.MifType = Mif.MifGeometryType.Pline;
            }

            if (regionCount > 0)
            {
                this.MifType = Mif.MifGeometryType.Region;
            }
        }

        /// <summary>
        /// Размер графического объекта.
        /// </summary>
        public ExtentD Extent => this._Extent;

        /// <summary>
        /// Графический объект - BRUSH.
        /// </summary>
        public MIBrush MIBrush => this._MIBrush;

        /// <summary>
        /// Тип графических объектов.
        /// </summary>
        public Mif.MifGeometryType MifType { get; }

        /// <summary>
        /// Графический объект - Pen
        /// </summary>
        public MIPen MIPen => this._MIPen;

        /// <summary>
        /// Графический объект – SYMBOL
        /// </summary>
        public MISymbol MISymbol => this._MISymbol;

        /// <summary>
        /// Позиция графического объекта в файле
        /// </summary>
        public List<long> Offsets { get; }

        /// <summary>
        /// Разбор MapInfo - BRUSH
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParseBrush(string[] lexemes)
        {
            // прерывание разбора, если читаемый объект уже разобран
            if (this._MIBrush != null)
            {
                // Later BRUSH clauses are ignored so the first one stays the default.
                return;
            }

            // Формирование строки из лексем
            var init = this._UniteStrings(lexemes);

            // Создание объекта
            this._MIBrush = new MIBrush(init);
        }

        /// <summary>
        /// Разбор графических объектов типа Line.
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParseLine(string[] lexemes)
        {
            // Выход, если в строке недостаточно лексем
            if (lexemes.Length != 5)
            {
                return;
            }

            // Парсинг координат линии
            double.TryParse(
                lexemes[1],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var x1);
            double.TryParse(
                lexemes[2],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var y1);
            double.TryParse(
                lexemes[3],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var x2);
            double.TryParse(
                lexemes[4],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var y2);

            // Пересчет экстента
            this._UpdateExtent(x1, y1);
            this._UpdateExtent(x2, y2);
        }

        /// <summary>
        /// Разбор графических объектов типа Pen
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParsePen(string[] lexemes)
        {
            // прерывание разбора, если читаемый объект уже разобран
            if (this._MIPen != null)
            {
                return;
            }

            // Формирование строки из лексем
            var init = this._UniteStrings(lexemes);

            // Создание объекта
            this._MIPen = new MIPen(init);
        }

        /// <summary>
        /// Разбор графических объектов типа Point.
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParsePoint(string[] lexemes)
        {
            // Выход, если в строке недостаточно лексем
            if (lexemes.Length != 3)
            {
                return;
            }

            // Вычисление координат точки
            double.TryParse(
                lexemes[1],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var x);
            double.TryParse(
                lexemes[2],
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out var y);

            // Пересчет экстента
            this._UpdateExtent(x, y);
        }

        /// <summary>
        /// Разбор графических объектов типа PLine.
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParsePolyLine(string[] lexemes)
        {
            // Вычисление количества полилиний и точек в линии
            var numPolyLine = 1;
            var numPoints = 0;
            var containsParts = false;
            // "PLINE MULTIPLE n" has three tokens, and each of its n sections starts with its own
            // point-count line. "PLINE n" has two tokens and holds one section of n points. The
            // bare "PLINE" form, with the count on the next line, is not read, so no points from
            // it reach the extent.
            if (lexemes.Length == 3)
            {
                int.TryParse(lexemes[2], out numPolyLine);
                containsParts = true;
            }
            else if (lexemes.Length == 2)
            {
                int.TryParse(lexemes[1], out numPoints);
            }
            else
            {
                return;
            }

            // Вычисление координат полилинии
            for (var i = 0; i < numPolyLine; ++i)
            {
                if (containsParts)
                {
                    // The section point count is a line of its own. A count that fails to parse
                    // becomes 0, and the section's point lines are then left unread.
                    int.TryParse(this._ReadLine(), out numPoints);
                }

                for (var j = 0; j < numPoints; ++j)
                {
                    // Coordinate lines are split on single spaces, so a line holding two spaces
                    // between values, or a trailing tab, fails the two-token check.
                    lexemes = this._ReadLine().Split(' ');

                    // Выход, если в строке недостаточно лексем
                    if (lexemes.Length != 2)
                    {
                        // A malformed point line stops parsing of this whole object. Point lines
                        // not yet read are then seen by the main loop, which ignores them because
                        // their first token matches no keyword.
                        return;
                    }

                    // Парсинг координат точки
                    double.TryParse(
                        lexemes[0],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out var x);
                    double.TryParse(
                        lexemes[1],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out var y);

                    // Пересчет экстента
                    this._UpdateExtent(x, y);
                }
            }
        }

        /// <summary>
        /// Разбор графических объектов типа Region.
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParseRegion(string[] lexemes)
        {
            // Чтение количества полигонов в зоне и количетсва точек (колец) в полигоне
            var numPolygons = 1;
            var numPounts = 0;

            // Выход, если в строке недостаточно лексем
            if (lexemes.Length != 2)
            {
                return;
            }

            // Парсинг количества полигонов
            int.TryParse(lexemes[1], out numPolygons);
            for (var i = 0; i < numPolygons; ++i)
            {
                // Парсинг количества точек
                int.TryParse(this._ReadLine(), out numPounts);
                for (var j = 0; j < numPounts; ++j)
                {
                    lexemes = this._ReadLine().Split(' ');

                    // Выход, если в строке недостаточно лексем
                    if (lexemes.Length != 2)
                    {
                        return;
                    }

                    // Вычисление координат точки
                    double.TryParse(
                        lexemes[0],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out var x);
                    double.TryParse(
                        lexemes[1],
                        System.Globalization.NumberStyles.Any,
                        System.Globalization.NumberFormatInfo.InvariantInfo,
                        out var y);

                    // Пересчет экстента
                    this._UpdateExtent(x, y);
                }
            }
        }

        /// <summary>
        /// Разбор графических объектов типа Symbol
        /// </summary>
        /// <param name="lexemes">Набор лексем</param>
        private void _ParseSymbol(string[] lexemes)
        {
            // Прерывание разбора, если читаемый объект уже разобран
            if (this._MISymbol != null)
            {
                return;
            }

            // Формирование строки из лексем
            var init = this._UniteStrings(lexemes);

            // Создание объекта
            this._MISymbol = new MISymbol(init);
        }

        /// <summary>
        /// Чтение строки файла целиком.
        /// </summary>
        /// <returns>Строка</returns>
        private string _ReadLine()
        {
            // Unlike _ReadNextLine, this trims the line and returns it whole, unsplit. It also
            // updates _prevPosition, so after a multi-line object is read, the offset marks that
            // object's last line and not the next keyword.
            while (this._BinaryReader.BaseStream.Position < this._BinaryReader.BaseStream.Length)
            {
                // The position is taken before the read, so it points at the first character of
                // the returned line, or at the line ending before it when blank lines are skipped.
                this._prevPosition = this._BinaryReader.BaseStream.Position;
                string line;
                try
                {
                    line = this._ReadLineFromChars().Trim();
                }
                catch (EndOfStreamException ex)
                {
                    ex.Ignore("Конец файла");
                    return string.Empty;
                }

                if (line != string.Empty)
                {
                    return line;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Чтение строки из буфера файла до символа конца строки.
        /// </summary>
        /// <returns>Строка</returns>
        private string _ReadLineFromChars()
        {
            var sb = new StringBuilder();
            // A "\r\n" pair ends a line at the '\r'. The '\n' then reads as an empty line, which
            // the callers skip. Characters are decoded with the reader's encoding, so the stream
            // position advances by bytes, not by characters.
            var curChar = this._BinaryReader.ReadChar();
            while (curChar != '\r' && curChar != '\n')
            {
                sb.Append(curChar);
                if (this._BinaryReader.BaseStream.Position >= this._BinaryReader.BaseStream.Length)
                    break;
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
            while (this._BinaryReader.BaseStream.Position < this._BinaryReader.BaseStream.Length)
            {
                this._prevPosition = this._BinaryReader.BaseStream.Position;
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
                    // Unlike the header reader, only spaces split tokens here. Parentheses and
                    // commas stay attached and are removed later by _UniteStrings.
                    return StringUtility.Split(line, ' ');
                }
            }

            return new string[0];
        }

        /// <summary>
        /// Конкатенация строк.
        /// </summary>
        /// <param name="lexemes">Лексемы файла</param>
        /// <returns>Строка из лексем</returns>
        private string _UniteStrings(string[] lexemes)
        {
            // The keyword is dropped. For example, the tokens "PEN", "(1,2,0)" give "1 2 0".
            if (lexemes.Length <= 1)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (var i = 1; i < lexemes.Length; ++i)
            {
                // The comma becomes a space, so one lexeme like "(1,2,0)" already yields three
                // space-separated values.
                var trimmedLexeme = lexemes[i].Replace("(", string.Empty).Replace(")", string.Empty)
                    .Replace(",", " ").Trim();
                if (trimmedLexeme == string.Empty)
                {
                    continue;
                }

                // The separator depends on i, not on the output length. If the first lexeme trims
                // to empty, the next one gets a leading space, and the style constructors then get
                // an extra empty token from Split and fail their count check.
                if (i != 1)
                {
                    sb.Append(' ');
                }

                sb.Append(trimmedLexeme);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Перерасчет экстента.
        /// </summary>
        /// <param name="x">X - координата.</param>
        /// <param name="y">Y - координата.</param>
        private void _UpdateExtent(double x, double y)
        {
            // The four bounds are checked independently, so one point can set both min and max.
            // That happens on the first point, because the extent starts inverted.
            if (x < this._Extent.XMin)
            {
                this._Extent.XMin = x;
            }

            if (x > this._Extent.XMax)
            {
                this._Extent.XMax = x;
            }

            if (y < this._Extent.YMin)
            {
                this._Extent.YMin = y;
            }

            if (y > this._Extent.YMax)
            {
                this._Extent.YMax = y;
            }
        }
    }
}
