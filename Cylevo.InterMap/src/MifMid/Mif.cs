/*
 * Reads MIF geometry by random access, using a binary MIX index that sits next to the MIF file.
 * Open finds the MIF file and parses its header, builds the MIX file when it is missing or stale,
 * reads the MIX header, and creates a Mid over the MID attribute file. The MIX file holds a
 * 37-byte header, one int32 offset per MIF object and, when a MID file exists, one per MID row, so
 * any record can be reached with one seek. GetPrimitive picks a loader from the geometry type in
 * the MIX header; each loader seeks with _FindOffset and reads text lines with _ReadLineFromChars.
 * Open must run before GetPrimitive or Mid is used, and Close releases the readers and disposes
 * Mid together with the shared DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using Cylevo.InterMap.Geometry;
using static Cylevo.ExceptionLoggingExtensions;

namespace Cylevo.InterMap.MifMid
{
    /// <summary>
    /// Работа с Mif-файлом
    /// </summary>
    public class Mif : IDisposable
    {
        #region Константы
        /// <summary>
        /// This uppercase extension is used when Open and CreateMixFile build the MIF name from a
        /// base name, alongside the uppercase .MIX and .MID names built beside it.
        /// </summary>
        public const string EXT_MIF = "MIF";

        /// <summary>
        /// Предельное значение координаты точки
        /// </summary>
        private const double MAX_COORD_VALUE = double.MaxValue / 2;
        #endregion

        #region Enums
        /// <summary>
        /// Типы объектов, расположенных в mif-файле
        /// </summary>
        public enum MifGeometryType : byte
        {
            /// <summary>
            /// _WriteMixFile stores these values as a single byte in the MIX header, so renumbering
            /// them would make older MIX files be read as the wrong type.
            /// </summary>
            None = 0,
            Point = 1,
            Line = 2,
            Pline = 3,
            Region = 4,
            /// <summary>
            /// Open rejects Arc, Text, Rect, RoundRect and Ellipse, so GetPrimitive only loads
            /// Point, Line, Pline and Region.
            /// </summary>
            Arc = 5,
            Text = 6,
            Rect = 7,
            RoundRect = 8,
            Ellipse = 9
        }
        #endregion

        #region Поля

        /// <summary>
        /// Признак - полностью считать Mif-файл в память
        /// </summary>
        private readonly bool _memoryMode;

        /// <summary>
        /// Буфер для Mif-файла (вариант - файл в память)
        /// </summary>
        private byte[] _mifBuffer;

        /// <summary>
        /// Считыватель из Mif-файла
        /// </summary>
        private BinaryReader _mifReader;

        /// <summary>
        /// Заголовок Mif-файла
        /// </summary>
        private MIFHeader _mifHeader = new MIFHeader();

        /// <summary>
        /// Поток для Mif-файла
        /// </summary>
        private Stream _mifStream;

        /// <summary>
        /// Буфер для Mix-файла (вариант - файл в память)
        /// </summary>
        private byte[] _mixBuffer;

        /// <summary>
        /// Считыватель из Mix-файла
        /// </summary>
        private BinaryReader _mixReader;

        /// <summary>
        /// Заголовок Mix-файла
        /// </summary>
        private MIXHeader _mixHeader = new MIXHeader();

        /// <summary>
        /// Поток для Mix-файла
        /// </summary>
        private Stream _mixStream;
        #endregion

        #region Конструкторы/деструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public Mif()
        {
            // Open hands this one DataTable to Mid, which adds the attribute columns to it, and
            // Mid.Dispose disposes it when Close runs.
            DataTable = new DataTable();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="memoryMode">Признак способа считывания данных</param>
        public Mif(bool memoryMode)
            : this()
        {
            // When true, Open copies the whole MIF and MIX files into byte arrays and reads them
            // from MemoryStreams; otherwise it keeps FileStreams with an 8000-byte buffer open
            // until Close.
            _memoryMode = memoryMode;
        }
        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Создание Mix-файла
        /// </summary>
        /// <param name="mixFileName">Имя Mix-файла</param>
        private void _CreateMixFile(string mixFileName)
        {
            // Open calls this after reading the MIF header through _mifReader, so the reader
            // passed on is already past the header.
            _WriteMixFile(mixFileName, _mifReader);
        }

        /// <summary>
        /// Поиск файла
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="folder">Начальная папка</param>
        /// <returns></returns>
        private string _FindFile(string fileName, string folder)
        {
            // If folder does not exist, GetFiles throws DirectoryNotFoundException.
            DirectoryInfo directoryInfo = new DirectoryInfo(folder);

            // ищем в папках
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                // Names are compared without extension and ignoring case, so a request for a.mif
                // also matches A.MIF, or a file of the same base name with any extension. Files in
                // a folder are tried before its subfolders, and subfolders are searched depth
                // first.
                if (Path.GetFileNameWithoutExtension(fileInfo.FullName).ToLower() == Path.GetFileNameWithoutExtension(fileName).ToLower())
                    return fileInfo.FullName;
            }

            // ищем в подпапках рекурсивно
            foreach (DirectoryInfo childDirectoryInfo in directoryInfo.GetDirectories())
            {
                string result = _FindFile(fileName, childDirectoryInfo.FullName);
                // An empty result means a subfolder had no match, so the search moves on to the
                // next sibling; string.Empty is returned when nothing is found anywhere.
                if (result != string.Empty)
                    return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Ищем_offset_записи_в_MIF
        /// </summary>
        /// <param name="recordNumber"></param>
        private bool _FindOffset(long recordNumber)
        {
            // Record numbers here start at 1, and any number above NumRecords throws.
            if (recordNumber > _mixHeader.NumRecords)
                throw new IndexOutOfRangeException(string.Format("Записи под номером {0} не существует!", recordNumber));

            // Смещение в mix-файле (37 - заголовок mix-файла + индекс записи*4 в mix-файле)
            long offsetInMixFile = 37 + (recordNumber - 1) * 4;
            // Example: record 3 reads the int32 at 37 + 2 * 4 = 45, where 37 is the 4 + 1 + 4 * 8
            // bytes of count, type and extent that _WriteMixFile writes first. An entry past the
            // end of the MIX stream returns false, and the loaders turn that into a null
            // primitive.
            if (offsetInMixFile >= _mixReader.BaseStream.Length)
                return false;

            // _mixReader is shared with Mid, which also moves it, so its position is set here on
            // every call instead of being assumed.
            _mixReader.BaseStream.Position = offsetInMixFile;

            // This leaves _mifReader at the stored offset of the object, and each loader's first
            // _ReadLineFromChars call starts reading there.
            _mifReader.BaseStream.Position = _mixReader.ReadInt32();
            return true;
        }

        /// <summary>
        /// Загрузка линии из файла
        /// </summary>
        /// <param name="recordNum">Номер записи</param>
        /// <returns></returns>
        private PrimitiveD _LoadLine(int recordNum)
        {
            PrimitiveD primitive = null;

            if (_FindOffset(recordNum))
            {
                string fileLine;
                try
                {
                    // An EndOfStreamException from reading past the end of the stream is passed to
                    // Ignore and turned into a null result instead of propagating.
                    fileLine = _ReadLineFromChars(_mifReader);
                }
                catch (EndOfStreamException eofex)
                {
                    eofex.Ignore("Конец файла");
                    return null;
                }
                // A line record must have exactly five tokens: the keyword, then x1 y1 x2 y2. Any
                // other count returns null.
                string[] splittedLine = StringUtility.Split(fileLine, ' ');

                if (splittedLine.Length != 5)
                    return null;

                double x1, y1, x2, y2;
                // If a number fails to parse, TryParse leaves 0 in it, so a malformed coordinate
                // becomes 0 instead of an error. The invariant culture makes the dot the decimal
                // separator on every machine.
                double.TryParse(splittedLine[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out x1);
                double.TryParse(splittedLine[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y1);
                double.TryParse(splittedLine[3], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out x2);
                double.TryParse(splittedLine[4], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y2);

                primitive = new PrimitiveD(GeometryType.Polyline);
                var part = new PartD();
                part.BeginEdit(PartType.Path);
                part.AddPoint(x1, y1);
                part.AddPoint(x2, y2);
                part.EndEdit();
                primitive.BeginEdit();
                primitive.AddPart(part);
                primitive.EndEdit();
                throw new NotImplementedException("Ошибка возникает в связи с удалением свойства PrimitiveD.DataRow");
            }

            return primitive;
        }

        /// <summary>
        /// Загрузка_точки_из_файла
        /// </summary>
        /// <param name="recordNum"></param>
        /// <returns></returns>
        private PrimitiveD _LoadPoint(int recordNum)
        {
            PrimitiveD primitive = null;

            if (_FindOffset(recordNum))
            {
                string fileLine;
                try
                {
                    fileLine = _ReadLineFromChars(_mifReader);
                }
                catch (EndOfStreamException eofex)
                {
                    eofex.Ignore("Конец файла");
                    return null;
                }
                // A point record must have exactly three tokens: the keyword, then x and y.
                string[] splittedLine = StringUtility.Split(fileLine, ' ');
                if (splittedLine.Length != 3)
                    return null;

                double x, y;
                double.TryParse(splittedLine[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out x);
                double.TryParse(splittedLine[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y);
                primitive = new PrimitiveD(GeometryType.Point);
                var part = new PartD();
                part.BeginEdit(PartType.Point);
                var point = new PointD(x, y);
                // A coordinate beyond plus or minus double.MaxValue / 2 makes the whole record
                // return null; a coordinate that failed to parse is already 0 and passes this
                // check.
                if (point.X < -MAX_COORD_VALUE || point.X > MAX_COORD_VALUE || point.Y < -MAX_COORD_VALUE || point.Y > MAX_COORD_VALUE)
                    return null;
                else
                {
                    part.AddPoint(point);
                }
                part.EndEdit();
                primitive.BeginEdit();
                primitive.AddPart(part);
                primitive.EndEdit();
                throw new NotImplementedException("Ошибка возникает в связи с удалением свойства PrimitiveD.DataRow");
            }

            return primitive;
        }

        /// <summary>
        /// Загрузка_полилинии_из_файла
        /// </summary>
        /// <param name="recordNum"></param>
        /// <returns></returns>
        private PrimitiveD _LoadPolyLine(int recordNum)
        {
            PrimitiveD primitive = null;

            if (_FindOffset(recordNum))
            {
                // partsCount starts at 1, so a two-token header runs the part loop once, using the
                // point count taken from the header itself.
                int partsCount = 1; // количество частей полилинии
                int pointsCount = 0; // количество точек в полилинии
                string fileLine;
                string[] splittedLine;

                bool parts = false;
                try
                {
                    fileLine = _ReadLineFromChars(_mifReader);
                    splittedLine = StringUtility.Split(fileLine, ' ');
                    // A three-token header gives the part count in its third token, and each part
                    // then starts with its own point-count line. Example: a header ending in 2,
                    // then a line with 3 and three coordinate lines, then a line with 2 and two
                    // coordinate lines, gives parts of 3 and 2 points.
                    if (splittedLine.Length == 3)
                    {
                        // если Pline multiple N - определение количества частей
                        int.TryParse(splittedLine[2], out partsCount);
                        parts = true;
                    }
                    else if (splittedLine.Length == 2)
                        // определение количества точек
                        int.TryParse(splittedLine[1], out pointsCount);
                    else
                        return null;

                    primitive = new PrimitiveD(GeometryType.Polyline);
                    primitive.BeginEdit();

                    for (int i = 0; i < partsCount; i++)
                    {
                        if (parts)
                        {
                            // если несколько объектов в полилинии (из-за multiple)
                            fileLine = _ReadLineFromChars(_mifReader);
                            // If the count line does not parse, TryParse gives 0, and that part
                            // becomes empty.
                            int.TryParse(fileLine, out pointsCount);
                        }
                        List<PointD> points = new List<PointD>();
                        for (int j = 0; j < pointsCount; j++)
                        {
                            // непосредственно считывание точек
                            fileLine = _ReadLineFromChars(_mifReader);
                            // Coordinate lines are split with string.Split on single spaces, so
                            // each must give exactly two tokens; any other count abandons the
                            // whole object with null.
                            splittedLine = fileLine.Split(' ');
                            if (splittedLine.Length != 2)
                                return null;

                            double x;
                            double.TryParse(splittedLine[0], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out x);
                            double y;
                            double.TryParse(splittedLine[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y);

                            PointD point = new PointD(x, y); // точка
                            //точки для этой части объекта
                            points.Add(point);
                        }
                        // Parts with fewer than two points are dropped, so if every part is that
                        // short the primitive has no parts and null is returned below.
                        PartD part = new PartD(points.ToArray());
                        // добавляем эту часть в объект
                        if (part.Count > 1)
                            primitive.AddPart(part);
                    }
                }
                catch (EndOfStreamException eofex)
                {
                    eofex.Ignore("Конец файла");
                    return null;
                }
                // EndEdit runs only after every part has been read; the early returns leave the
                // half-built primitive unused.
                primitive.EndEdit();
            }

            // A record whose offset lies outside the MIX file, or a polyline left with no parts,
            // gives null.
            if (primitive != null && primitive.Count > 0)
                return primitive;

            return null;
        }

        /// <summary>
        /// Загрузка региона из файла
        /// </summary>
        /// <param name="recordNum"></param>
        /// <returns></returns>
        private PrimitiveD _LoadRegion(int recordNum)
        {
            PrimitiveD primitive = null;

            if (_FindOffset(recordNum))
            {
                try
                {
                    string fileLine = _ReadLineFromChars(_mifReader);
                    string[] splittedLine = StringUtility.Split(fileLine, ' ');

                    // The region header must have exactly two tokens: the keyword and the polygon
                    // count.
                    if (splittedLine.Length != 2)
                        return null;

                    // количество объектов
                    int objsCount;
                    // If the count does not parse, it stays 0, and the empty polygon primitive is
                    // still returned below.
                    int.TryParse(splittedLine[1], out objsCount);
                    primitive = new PrimitiveD(GeometryType.Polygon);
                    primitive.BeginEdit();

                    for (int i = 0; i < objsCount; i++)
                    {
                        int pointsCount; // Количество точек
                        // Each polygon starts with a line that holds only its point count.
                        int.TryParse(_ReadLineFromChars(_mifReader), out pointsCount);
                        List<PointD> points = new List<PointD>(); // Точки объекта

                        for (int j = 0; j < pointsCount; j++)
                        {
                            fileLine = _ReadLineFromChars(_mifReader);
                            splittedLine = fileLine.Split(' ');

                            if (splittedLine.Length != 2)
                                return null;

                            double x;
                            double.TryParse(splittedLine[0], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out x);
                            double y;
                            double.TryParse(splittedLine[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out y);

                            PointD point = new PointD(x, y); // точка
                            // добавляем точку в список
                            points.Add(point);
                        }

                        // создаем объект и добавляем его в примитив 
                        PartD part = new PartD(points.ToArray());
                        // Polygons with fewer than two points are skipped.
                        if (part.Count > 1)
                            primitive.AddPart(part);
                    }
                }
                catch (EndOfStreamException eofex)
                {
                    eofex.Ignore("Конец файла");
                    return null;
                }
                finally
                {
                    // The finally block ends edit mode on every exit after BeginEdit, including
                    // the early null returns and the end-of-stream catch.
                    if (primitive != null && primitive.IsEditMode)
                        primitive.EndEdit();

                }
            }


            return primitive;
        }

        /// <summary>
        /// Метод для считывания строки (последовательности символов (char.Parse(binaryReader.ReadString()))
        /// </summary>
        /// <param name="reader">Поток для файла</param>
        /// <returns></returns>
        private string _ReadLineFromChars(BinaryReader reader)
        {
            // The LF of a CRLF pair ending the previous line is skipped, so a record of several
            // lines reads the same from CRLF and LF files.
            StringBuilder stringBuilder = new StringBuilder();

            // The first ReadChar throws EndOfStreamException when the stream is already at its
            // end, and the callers catch it. The CR or LF that stops reading is consumed but not
            // returned.
            char sym = reader.ReadChar();
            if (sym == '\n')
                sym = reader.ReadChar();
            while (sym != '\r' && sym != '\n')
            {
                stringBuilder.Append(sym);
                // Checking the position before the next ReadChar lets a last line with no
                // terminator end normally instead of throwing.
                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    break;
                sym = reader.ReadChar();
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Чтение заголовка MIF-файла
        /// </summary>
        /// <param name="reader">Считыватель данных</param>
        /// <returns></returns>
        private static MIFHeader _ReadMifHeader(BinaryReader reader)
        {
            // Building the parser reads the header through reader and advances it, so callers read
            // whatever follows from that position.
            var headerParser = new MIFHeaderParser(reader);
            return headerParser.MIFHeader;
        }

        /// <summary>
        /// Чтение Mix-файла
        /// </summary>
        /// <param name="reader">Считыватель данных</param>
        /// <returns></returns>
        private static MIXHeader _ReadMixHeader(BinaryReader reader)
        {
            // Open calls this on a freshly opened MIX stream, so it reads from offset 0. The
            // loaders later seek to absolute positions and do not rely on where this leaves the
            // reader.
            var mixHeaderParser = new MIXHeaderParser(reader);
            return mixHeaderParser.MIXHeader;
        }
        #endregion

        #region Сохранение данных

        /// <summary>
        /// Создание Mix-файла
        /// </summary>
        /// <param name="mixFileName">Имя Mix-файла</param>
        /// <param name="mifReader">Считыватель Mif-файла</param>
        private static void _WriteMixFile(string mixFileName, BinaryReader mifReader)
        {
            FileStream mixStream = null;
            BinaryWriter mixWriter = null;

            FileStream midStream = null;
            BinaryReader midReader = null;

            // The MID name is built from the folder and base name of the MIX file, with an
            // uppercase extension.
            string midFileName = System.IO.Path.GetDirectoryName(mixFileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(mixFileName) + ".MID";
            try
            {
                // The parser is built on the caller's reader and supplies the object offsets,
                // geometry type and extent that are written below.
                MIFDataParser mifParser = new MIFDataParser(mifReader);

                //создаем файл Mix и записываем в него данные
                mixStream = File.Create(mixFileName);
                mixWriter = new BinaryWriter(mixStream);
                // Header layout: int32 object count, one type byte, then XMin, YMin, XMax, YMax as
                // doubles, for 4 + 1 + 32 = 37 bytes. The offset arithmetic in both
                // Mif._FindOffset and Mid starts from these 37 bytes.
                mixWriter.Write(mifParser.Offsets.Count);
                mixWriter.Write((byte)mifParser.MifType);
                mixWriter.Write(mifParser.Extent.XMin);
                mixWriter.Write(mifParser.Extent.YMin);
                mixWriter.Write(mifParser.Extent.XMax);
                mixWriter.Write(mifParser.Extent.YMax);

                // записываем смещения в Mix-файл
                foreach (long offset in mifParser.Offsets)
                {
                    // Each offset is stored as a 4-byte int32, which is why the index advances 4
                    // bytes per record.
                    mixWriter.Write((int)offset);
                }

                //проверяем наличие Mid-файла с данными
                if (File.Exists(midFileName))
                {
                    // MID row offsets follow directly after the MIF offsets, so Mid reads row i at
                    // 37 + (i + NumRecords) * 4. Example: with 10 objects, row 0 is at 77. Without
                    // a MID file, the MIX file ends after the MIF offsets.
                    midStream = File.OpenRead(midFileName);
                    midReader = new BinaryReader(midStream, Encoding.Default);

                    MIDDataParser midParser = new MIDDataParser(midReader);

                    // записываем смещения Mid-файла в Mix-файл
                    foreach (long offset in midParser.Offsets)
                    {
                        mixWriter.Write((int) offset);
                    }
                }

            }
            finally
            {
                // Each reader is closed before its stream, and the writer before the MIX stream,
                // on every exit; any that were never created are still null and are skipped.
                if (midReader != null)
                    midReader.Close();

                if (midStream != null)
                    midStream.Close();

                if (mixWriter != null)
                    mixWriter.Close();

                if (mixStream != null)
                    mixStream.Close();
            }
        }
        #endregion

        #region Открытие/закрытие файлов

        /// <summary>
        /// Закрытие Mif-файла
        /// </summary>
        public void Close()
        {
            // Mid.Dispose closes the MID reader and disposes DataTable, which this object shares
            // with Mid. _mixReader is closed here because Mif created it, even though Mid reads
            // through it.
            if (Mid != null)
                Mid.Dispose();

            // Open may have failed or never run, so readers and streams it did not create are skipped.
            _mifReader?.Close();
            _mixReader?.Close();

            _mifStream?.Close();
            _mixStream?.Close();
        }


        /// <summary>
        /// Создание Mix-файла
        /// </summary>
        /// <param name="mixFileName">Имя Mix-файла</param>
        public static void CreateMixFile(string mixFileName)
        {
            byte[] buffer = null; // Буфер
            Stream stream = null; // Поток
            BinaryReader reader = null; // Считыватель

            MIFHeader mifHeader = new MIFHeader(); // Заголовок Mif-файла

            // The MIF name is derived from the folder and base name of the MIX file, so the two
            // files must sit side by side.
            string mifFileName = System.IO.Path.GetDirectoryName(mixFileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(mixFileName) + '.' + Mif.EXT_MIF;
            try
            {
                #region Открытие mif-файла
                // The whole MIF file is copied into a buffer, and the file handle is released
                // before parsing starts.
                using (FileStream fileStream = new FileStream(mifFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    buffer = new byte[fileStream.Length];
                    fileStream.Read(buffer, 0, buffer.Length);
                }
                #endregion

                #region Чтение заголовка Mif-файла
                stream = new MemoryStream(buffer);
                reader = new BinaryReader(stream);
                // Reading the header first leaves the reader past it before _WriteMixFile hands
                // the same reader to the data parser, the same order Open uses.
                mifHeader = _ReadMifHeader(reader);
                #endregion

                // Запись данных в mix-файл
                _WriteMixFile(mixFileName, reader);

            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (stream != null)
                    stream.Close();
            }
        }


        /// <summary>
        /// Освобождение неуправляемых ресурсов
        /// </summary>
        public void Dispose()
        {
            Close();
        }


        /// <summary>
        /// Получение кисти из таблицы
        /// </summary>
        /// <param name="mifFileName">Имя файла</param>
        /// <returns></returns>
        public static MIBrush GetMIBrushFromTable(string mifFileName)
        {
            BinaryReader reader = null; // Считыватель
            FileStream fileStream = null; // Поток

            try
            {
                fileStream = new FileStream(mifFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
                reader = new BinaryReader(fileStream);
                // The header result is not used here; reading it advances the reader, and the data
                // parser then runs over the rest, from which the brush is taken.
                MIFHeader mifHeader = _ReadMifHeader(reader);
                MIFDataParser parser = new MIFDataParser(reader);

                return parser.MIBrush;
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Получение пера из таблицы
        /// </summary>
        /// <param name="mifFileName">Имя файла</param>
        /// <returns></returns>
        public static MIPen GetMIPenFromTable(string mifFileName)
        {
            BinaryReader reader = null; // Считыватель
            FileStream fileStream = null; // Поток

            try
            {
                fileStream = new FileStream(mifFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
                reader = new BinaryReader(fileStream);
                // Same sequence as GetMIBrushFromTable: header, then data parser, returning the
                // pen instead.
                MIFHeader mifHeader = _ReadMifHeader(reader);
                MIFDataParser parser = new MIFDataParser(reader);

                return parser.MIPen;
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Получение символа из таблицы
        /// </summary>
        /// <param name="mifFileName">Имя файла</param>
        /// <returns></returns>
        public static MISymbol GetMISymbolFromTable(string mifFileName)
        {
            BinaryReader reader = null; // Считыватель
            FileStream fileStream = null; // Поток

            try
            {
                fileStream = new FileStream(mifFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
                reader = new BinaryReader(fileStream);
                // Same sequence as GetMIBrushFromTable, returning the symbol instead.
                MIFHeader mifHeader = _ReadMifHeader(reader);
                MIFDataParser parser = new MIFDataParser(reader);

                return parser.MISymbol;
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Получение_объекта_по_номеру_записи
        /// </summary>
        /// <param name="recordNumber"></param>
        /// <returns></returns>
        public PrimitiveD GetPrimitive(int recordNumber)
        {
            PrimitiveD primitive = null; // Геометрический объект
            // The loader is chosen from the type in the MIX header, so every record of one file is
            // read as the same geometry kind. recordNumber starts at 1, as _FindOffset expects.
            switch (_mixHeader.MifType)
            {
                case MifGeometryType.Point:
                    primitive = _LoadPoint(recordNumber);
                    break;

                case MifGeometryType.Line:
                    primitive = _LoadLine(recordNumber);
                    break;

                case MifGeometryType.Pline:
                    primitive = _LoadPolyLine(recordNumber);
                    break;

                case MifGeometryType.Region:
                    primitive = _LoadRegion(recordNumber);
                    break;

                // None returns null without touching the files.
                case MifGeometryType.None:
                    primitive = null;
                    break;

                // Arc, Text, Rect, RoundRect and Ellipse end here, though Open already rejects
                // them.
                default:
                    throw new NotSupportedException();
            }

            return primitive;
        }


        /// <summary>
        /// Открытие Mif-файла
        /// </summary>
        /// <param name="fileName">Имя Mif-файла</param>
        public void Open(string fileName, bool mifId)
        {
            string separator = Path.DirectorySeparatorChar.ToString(); //  Разделитель (для построения имени mid-файла в дальнейшем)
            string filePath = string.Empty; //  Имя Mif-файла

            // получение имени файла и проверка его существования
            if (File.Exists(fileName))
                filePath = fileName;
            else
            {
                // When the given path does not exist, its folder is searched recursively for any
                // file with the same base name. Only the folder and base name of the match are
                // kept below, so a match on a .MID or .MIX file still leads to the .MIF beside it.
                filePath = _FindFile(fileName, System.IO.Path.GetDirectoryName(fileName));
                if (filePath == string.Empty)
                    throw new FileNotFoundException(string.Empty, fileName);
            }

            string mapInfoFileName = System.IO.Path.GetDirectoryName(filePath) + separator + System.IO.Path.GetFileNameWithoutExtension(filePath); // Имя файла MapInfo

            //формирование имен файлов с учетом регистра (действует для case-sensitive файловой системы)
            string MifFileName = mapInfoFileName + '.' + EXT_MIF;
            string mixFileName = mapInfoFileName + ".MIX";
            string midFileName = mapInfoFileName + ".MID";

            #region Открытие_mif-файла
            // In memory mode the file handle is closed right after the copy, so only the byte
            // array stays held.
            if (_memoryMode)
            {
                // полная загрузка файла в память
                using (FileStream mifFileStream = new FileStream(MifFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _mifBuffer = new byte[mifFileStream.Length];
                    mifFileStream.Read(_mifBuffer, 0, _mifBuffer.Length);
                }
                _mifStream = new MemoryStream(_mifBuffer);
            }
            else
                _mifStream = new FileStream(MifFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);

            // No encoding is passed, so characters are decoded as UTF-8, whereas Mid reads the MID
            // file with Encoding.Default.
            _mifReader = new BinaryReader(_mifStream);

            // Reading the header through _mifReader leaves that reader past the header for
            // _CreateMixFile below.
            _mifHeader = _ReadMifHeader(_mifReader);
            #endregion

            #region Проверка ремя модификации_файлов_mif_и_mif_-_если_mif-файл_новее - создание_новых_Mix/Mid-файлов
            // A missing MIX file is built first, so the FileInfo timestamps below refer to a file
            // that exists.
            if (!File.Exists(mixFileName))
                _CreateMixFile(mixFileName);

            FileInfo fileMifInfo = new FileInfo(MifFileName); // Информация о Mif-файле
            FileInfo fileMixInfo = new FileInfo(mixFileName); // Информация о Mix-файле
            FileInfo fileMidInfo = new FileInfo(midFileName); // Информация о Mid-файле

            // The MIX file is rebuilt when the MIF file, or an existing MID file, was written
            // after it, because its stored offsets may no longer match them.
            if (fileMifInfo.LastWriteTime > fileMixInfo.LastWriteTime)
                _CreateMixFile(mixFileName);
            else if (fileMidInfo.Exists && fileMidInfo.LastWriteTime > fileMixInfo.LastWriteTime)
                _CreateMixFile(mixFileName);
            #endregion

            #region Открытия_mix-файла
            if (_memoryMode)
            {
                // полная загрузка файла в память
                using (FileStream mixFileStream = new FileStream(mixFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _mixBuffer = new byte[mixFileStream.Length];
                    mixFileStream.Read(_mixBuffer, 0, _mixBuffer.Length);
                }

                _mixStream = new MemoryStream(_mixBuffer);
            }
            else
                _mixStream = new FileStream(mixFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);

            _mixReader = new BinaryReader(_mixStream);

            // The MIX header must be read before Mid is created, because Mid takes NumRecords from
            // it and reads MID offsets through this same reader.
            _mixHeader = _ReadMixHeader(_mixReader);
            #endregion

            // Проверка на то, объекты каких типов расположены в данном файле
            if (_mixHeader.MifType == MifGeometryType.Arc || _mixHeader.MifType == MifGeometryType.Ellipse || _mixHeader.MifType == MifGeometryType.Rect || _mixHeader.MifType == MifGeometryType.RoundRect || _mixHeader.MifType == MifGeometryType.Text)
                throw new Exception("Данный тип объектов не поддерживается!");

            // создание объекта Mid
            Mid = new Mid(DataTable, _mifHeader.Columns, midFileName, _mixReader, mifId)
                      {
                          Delimiter = _mifHeader.Delimeter,
                          NumRecords = _mixHeader.NumRecords
                      };
        }

        /// <summary>
        /// Открытие Mif-файла
        /// </summary>
        /// <param name="fileName">Имя Mif-файла</param>
        public void Open(string fileName)
        {
            // No MIF_ID column is added to DataTable, because Mid only adds one when the flag is
            // true.
            Open(fileName, false);
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Координатная система
        /// </summary>
        public SpatialObject CoordSys
        {
            get
            {
                if (_mifHeader != null)
                    return _mifHeader.CoordSys;

                throw new Exception("Mif-файл еще не открыт!");
            }
        }

        /// <summary>
        /// Количество записей в данном файле
        /// </summary>
        public int Count
        {
            get
            {
                // This is the count that _WriteMixFile writes as the number of MIF objects; it is
                // also the highest record number GetPrimitive accepts.
                if (_mixHeader != null)
                    return _mixHeader.NumRecords;

                throw new Exception("Mif-файл еще не открыт!");
            }
        }

        /// <summary>
        /// Таблица с данными по объектам
        /// </summary>
        public DataTable DataTable { get; }

        /// <summary>
        /// Граница mif-файла
        /// </summary>
        public ExtentD Extent
        {
            get
            {
                // The extent comes from the MIX header written by _WriteMixFile, not from a fresh
                // scan of the MIF file during Open.
                if (_mixHeader != null)
                    return _mixHeader.Extent;

                throw new Exception("Mif-файл еще не открыт!");
            }
        }

        /// <summary>
        /// Работа с Mid-файлом
        /// </summary>
        public Mid Mid { get; private set; }

        /// <summary>
        /// Тип объектов
        /// </summary>
        public MifGeometryType MifType
        {
            get
            {
                // GetPrimitive chooses its loader from this same header value.
                if (_mixHeader != null)
                    return _mixHeader.MifType;

                throw new Exception("Mif-файл еще не открыт!");
            }
        }
        #endregion
    }
}
