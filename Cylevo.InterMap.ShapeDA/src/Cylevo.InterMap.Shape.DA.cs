using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Data;

namespace Cylevo.InterMap.ShapeDA
{
    public class Dbf : IDisposable
    {
        /// <summary>Фаил DBF</summary>
        private FileStream fileStream;

        /// <summary>Интерпретирует примитивные типы как двоичные значения, а также поддерживает чтение строк в указанной кодировке. </summary>
        private BinaryReader m_BinaryReader;

        /// <summary>Заголовок DBF файла</summary>
        private DBFHeader m_DBFHeader = new DBFHeader();

        /// <summary>Таблица с данными</summary>
        private DataTable m_Data;
        private Encoding _encoding;



        /// <summary>
        /// Maps the language driver byte at header offset 29 to a text encoding. Only string
        /// columns are decoded with it; numeric and date text is read with Encoding.Default.
        /// </summary>
        private static Dictionary<int, Encoding> CODEPAGE_TABLE = new Dictionary<int, Encoding>
        {
            { 0, Encoding.UTF8 },  //Undefined
            { 1, GetEncoding(437) }, //U.S. MS-DOS
            { 2, GetEncoding(850) }, //International MS-DOS
            { 3, GetEncoding(1252) }, //Windows ANSI
            { 4, GetEncoding(10000) }, //Standard Macintosh
            { 8, GetEncoding(865) }, //Danish OEM
            { 9, GetEncoding(437) }, //Dutch OEM
            { 10, GetEncoding(850) }, //Dutch OEM*
            { 11, GetEncoding(437) }, //Finnish OEM
            { 13, GetEncoding(437) }, //French OEM
            { 14, GetEncoding(850) }, //French OEM*
            { 15, GetEncoding(437) }, //German OEM
            { 16, GetEncoding(850) }, //German OEM*
            { 17, GetEncoding(437) }, //Italian OEM
            { 18, GetEncoding(850) }, //Italian OEM*
            { 19, GetEncoding(932) }, //Japanese Shift-JIS
            { 20, GetEncoding(850) }, //Spanish OEM*
            { 21, GetEncoding(437) }, //Swedish OEM
            { 22, GetEncoding(850) }, // Swedish OEM*
            { 23, GetEncoding(865) }, //Norwegian OEM
            { 24, GetEncoding(437) }, //Spanish OEM
            { 25, GetEncoding(437) }, //English OEM (Britain)
            { 26, GetEncoding(850) }, //English OEM (Britain)*
            { 27, GetEncoding(437) }, //English OEM (U.S.)
            { 28, GetEncoding(863) }, //French OEM (Canada)
            { 29, GetEncoding(850) }, //French OEM*
            { 31, GetEncoding(852) }, //Czech OEM
            { 34, GetEncoding(852) }, //Hungarian OEM
            { 35, GetEncoding(852) }, //Polish OEM
            { 36, GetEncoding(860) }, //Portuguese OEM
            { 37, GetEncoding(850) }, //Portuguese OEM*
            { 38, GetEncoding(866) }, //Russian OEM
            { 55, GetEncoding(850) }, //English OEM (U.S.)*
            { 64, GetEncoding(852) }, //Romanian OEM
            { 77, GetEncoding(936) }, //Chinese GBK (PRC)
            { 78, GetEncoding(949) }, //Korean (ANSI/OEM)
            { 79, GetEncoding(950) }, //Chinese Big 5 (Taiwan)
            { 80, GetEncoding(874) }, //Thai (ANSI/OEM)
            { 87, Encoding.Default },  //ANSI
            { 88, GetEncoding(1252) }, //Western European ANSI
            { 89, GetEncoding(1252) }, //Spanish ANSI
            { 100, GetEncoding(852) }, //Eastern European MS-DOS
            { 101, GetEncoding(866) }, //Russian MS-DOS
            { 102, GetEncoding(865) }, //Nordic MS-DOS
            { 103, GetEncoding(861) }, //Icelandic MS-DOS
            { 106, GetEncoding(737) }, //Greek MS-DOS (437G)
            { 107, GetEncoding(857) }, //Turkish MS-DOS
            { 108, GetEncoding(863) }, //French-Canadian MS-DOS
            { 120, GetEncoding(950) }, //Taiwan Big 5
            { 121, GetEncoding(949) }, //Hangul (Wansung)
            { 122, GetEncoding(936) }, //PRC GBK
            { 123, GetEncoding(932) }, //Japanese Shift-JIS
            { 124, GetEncoding(874) }, //Thai Windows/MS-DOS
            { 134, GetEncoding(737) }, //Greek OEM
            { 135, GetEncoding(852) }, //Slovenian OEM
            { 136, GetEncoding(857) }, //Turkish OEM
            { 150, GetEncoding(10007) }, //Russian Macintosh
            { 151, GetEncoding(10029) }, //Eastern European Macintosh
            { 152, GetEncoding(10006) }, //Greek Macintosh
            { 200, GetEncoding(1250) }, //Eastern European Windows
            { 201, GetEncoding(1251) }, //Russian Windows
            { 202, GetEncoding(1254) }, //Turkish Windows
            { 203, GetEncoding(1253) }, //Greek Windows
            { 204, GetEncoding(1257) }, //Baltic Windows
            { 254, Encoding.UTF8 }, //LDID/87
        };

        /// <summary>
        /// Returns Encoding.Default when the platform lacks the requested code page, so building
        /// the static table never fails on a missing code page.
        /// </summary>
        private static Encoding GetEncoding(int encoding)
        {
            Encoding encod = Encoding.Default;
            try
            {
                encod = Encoding.GetEncoding(encoding);
            }
            catch { }
            return encod;
        }

        /// <summary>Информация о поле</summary>
        private class DBFField
        {
            /// <summary>Имя поля</summary>
            public string Name;

            /// <summary>Тип поля</summary>
            public string Type;

            /// <summary>Адрес поля</summary>
            public int Address;

            /// <summary>Длина поля</summary>
            public byte Length;

            /// <summary>Количество десятичных знаков</summary>
            public byte Decimal;

            /// <summary>Не используется</summary>
            public short Reserved1;

            /// <summary>Рабочая зона</summary>
            public byte WorkArea;

            /// <summary>Не используется</summary>
            public short Reserved2;
            /// <summary>Не используется</summary>
            public byte SetFieldsFlag;
            /// <summary>Не используется</summary>
            public long Reserved3;
        }

        /// <summary>Коллекция полей DBF файла</summary>
        private class DBFFieldCollection : System.Collections.CollectionBase
        {
            /// <summary>Возвращает true, если поле есть в коллекции</summary>
            /// <param name="value">Имя поля</param>
            /// <returns></returns>
            public bool Contains(string value)
            {
                foreach (DBFField Obj in base.List)
                    if (Obj.Name.ToLower() == value.ToLower())
                        return true;

                return false;
            }

            /// <summary>Добавляет поле</summary>
            /// <param name="Obj">Поле</param>
            public void Add(DBFField Obj)
            {
                base.List.Add(Obj);
            }

            /// <summary>Возвращает значение индекса</summary>
            /// <param name="Index">Индекс</param>
            /// <returns></returns>
            public DBFField Items(int Index)
            {
                return (DBFField)base.List[Index];
            }

            /// <summary>Возвращает и устанавливает значения индекса</summary>
            /// <param name="Index">Индекс</param>
            /// <returns></returns>
            public DBFField this[int Index]
            {
                get { return (DBFField)base.List[Index]; }
                set { base.List[Index] = value; }
            }
        }

        /// <summary>Заголовок DBF файла</summary>
        private class DBFHeader
        {
            /// <summary>Коллекция полей</summary>
            private DBFFieldCollection m_DBFFieldCollection;

            /// <summary>Конструктор по умолчанию</summary>
            public DBFHeader()
            {
                m_DBFFieldCollection = new DBFFieldCollection();
            }

            /// <summary>Возвращает коллекцию полей DBF файла</summary>
            public DBFFieldCollection DBFFields
            {
                get { return m_DBFFieldCollection; }
            }

            /// <summary>Режим доступа к DBF файлу. 8Н - только для чтения </summary>
            public byte File;

            /// <summary>Дата создания таблицы: стоит заметить что признак корректно сформированного DBF-файла следующий:
            /// текущий год не должен быть менее 1999 либо менее чем год создания файла
            /// месяц создания находится в пределах от 1 до 12
            /// день создания устанавливается в диапазоне от 1 до 31
            /// фактическое кол-во байт в файле соответствует вычисляемому кол-ву байт, исходя из заявленных данных по кол-ву записей и атрибутов.
            /// </summary>
            public string Date;

            /// <summary>Количество записей</summary>
            public int RecordNum;

            /// <summary>Длина заголовка</summary>
            public short HeaderLength;

            /// <summary>Длина записи</summary>
            public short RecordLength;

            /// <summary>Зарезервированно, равно 0</summary>
            public byte[] Reserved1 = new byte[3];

            /// <summary>Зарезервированно, равно 0</summary>
            public byte[] Reserved2 = new byte[13];

            /// <summary>Кодировка таблицы</summary>
            public byte CodePage
            {
                get; internal set;
            }

            /// <summary>Зарезервированно, равно 0</summary>
            public byte[] Reserved3 = new byte[4];
        }

        /// <summary>Конструктор</summary>
        /// <param name="FileName">Имя файла</param>
        /// <param name="makeIndex">признак генерации поля SHAPE_ID</param>
        /// <param name="encoding">Переопределить кодировку.</param>
        public Dbf(DataTable dataTable, string FileName, bool makeIndex, Encoding encoding = null)
        {
            // This must be set before the columns are built, because ReadDataRow uses it to decide
            // the column offset.
            m_isMakeIndex = makeIndex;

            //  Открываем файл
            fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
            m_BinaryReader = new BinaryReader(fileStream);

            // The caller's table is used directly, and columns are added to it. Passing the same
            // table to two readers adds duplicate column names and throws.
            m_Data = dataTable;
            //  Читаем заголовок
            _ReadDBFHeader();

            // An explicit encoding wins over the header byte. A code page byte that is absent from
            // the table throws KeyNotFoundException here, which ends construction with the file
            // still open.
            _encoding = encoding ?? CODEPAGE_TABLE[m_DBFHeader.CodePage];
            // SHAPE_ID is added before the field columns so that it is column 0. ReadDataRow
            // relies on this when it places the record number first and shifts every field by one.
            // If the passed table already has columns, the shift no longer matches.
            if (m_isMakeIndex &&!dataTable.Columns.Contains("SHAPE_ID"))
            {
                m_Data.Columns.Add("SHAPE_ID", typeof (int));
            }

            //  Формируем таблицу с данными для чтения
            for (int i = 0; i < m_DBFHeader.DBFFields.Count; i++)
            {
                Type fieldType = null;
                DBFField FieldStruct = m_DBFHeader.DBFFields[i];
                switch (FieldStruct.Type)
                {
                    // A numeric field with no decimals and at most 9 digits fits in int (the
                    // largest int is 2,147,483,647, which has 10 digits). Wider integer fields go
                    // to decimal, and fields with decimals go to double.
                    case "N":
                        if (FieldStruct.Decimal == 0)
                            if (FieldStruct.Length <= 9)
                                fieldType = typeof(int);
                            else fieldType = typeof(decimal);
                        else fieldType = typeof(double);
                        m_Data.Columns.Add(FieldStruct.Name, fieldType);
                        break;

                    case "F":
                        //Типы F (с десятичной точкой до 9 10^9) добавляем в тип int т.к. 2 147 483 647 - 2,1474837 * 10^9
                        //остальные типы F добавляем в double
                        if (FieldStruct.Decimal == 0)
                            if (FieldStruct.Length <= 9)
                                fieldType = typeof(int);
                            else fieldType = typeof(decimal);
                        else
                                fieldType = typeof(double);
                        m_Data.Columns.Add(FieldStruct.Name, fieldType);
                        break;

                    // A character field named "time" in any case becomes a DateTime column.
                    // ReadDataRow parses it with the current culture and stores DBNull when the
                    // text is blank or unparsable.
                    case "C":
                        // старый способ определения формата datetime для shp файлов
                        if (FieldStruct.Name.Equals("time", StringComparison.InvariantCultureIgnoreCase))
                            fieldType = typeof(System.DateTime);
                        else
                            fieldType = typeof(string);

                        m_Data.Columns.Add(FieldStruct.Name, fieldType);
                        break;

                    // Date fields stay as text, limited to the field length (8 for YYYYMMDD).
                    // Field types other than N, F, C and D get a plain string column, so that
                    // columns chosen by position in ReadDataRow stay aligned with the fields.
                    case "D":
                        fieldType = typeof(string);
                        m_Data.Columns.Add(FieldStruct.Name, fieldType).MaxLength = FieldStruct.Length;
                        break;

                    default:
                        fieldType = typeof(string);
                        m_Data.Columns.Add(FieldStruct.Name, fieldType);
                        break;
                }
            }

        }

        /// <summary>Переводит байтовый массив в строку</summary>
        /// <param name="ch">Байтовый массив</param>
        /// <returns>Строка</returns>
        private string _CharToStr(byte[] ch)
        {
            // Text ends at the first zero byte. With no zero, End stays at Length - 1, so the
            // final byte is dropped: 11 name bytes without a zero yield 10 characters.
            int End = ch.Length - 1;
            for (int i = 0; i < ch.Length; i++)
            {
                if (ch[i] == 0)
                {
                    End = i;
                    break;
                }
            }
            return System.Text.Encoding.Default.GetString(ch, 0, End); ;
        }

        /// <summary>Читает заголовок DBF файла</summary>
        private void _ReadDBFHeader()
        {
            m_DBFHeader.File = m_BinaryReader.ReadByte();
            m_DBFHeader.Date = _CharToStr(m_BinaryReader.ReadBytes(3));
            m_DBFHeader.RecordNum = m_BinaryReader.ReadInt32();
            m_DBFHeader.HeaderLength = m_BinaryReader.ReadInt16();
            m_DBFHeader.RecordLength = m_BinaryReader.ReadInt16();
            m_DBFHeader.Reserved1 = m_BinaryReader.ReadBytes(3);
            m_DBFHeader.Reserved2 = m_BinaryReader.ReadBytes(14);
            //Кодовая страница DBF файла
            m_DBFHeader.CodePage = m_BinaryReader.ReadByte();
            m_DBFHeader.Reserved3 = m_BinaryReader.ReadBytes(2);

            // Each field descriptor is 32 bytes (11+1+4+1+1+2+1+2+1+8), and the header ends with a
            // one-byte terminator, so descriptors are read until the position reaches HeaderLength
            // - 1.
            while (m_BinaryReader.BaseStream.Position < m_DBFHeader.HeaderLength - 1)
            {
                DBFField Field = _ReadDBFField();
                var suffix = 1;
                // Field names are compared case-insensitively, and a duplicate gets a growing
                // suffix appended to the already suffixed name: a third "NAME" becomes "NAME1"
                // then "NAME12". DataTable column names must be unique, so adding a duplicate
                // would throw.
                while(m_DBFHeader.DBFFields.Contains(Field.Name))
                {
                    Field.Name = Field.Name + suffix;
                    suffix++;
                }
                m_DBFHeader.DBFFields.Add(Field);
            }
            // This consumes the header terminator. When RecordNum is non-zero, one more byte is
            // read. ReadDataRow always repositions the stream, so this leaves no lasting effect on
            // record reads.
            byte Terminator = m_BinaryReader.ReadByte();
            if (m_DBFHeader.RecordNum != 0)
            {
                Terminator = m_BinaryReader.ReadByte();
            }
        }

        /// <summary>Читает поле DBF файла</summary>
        /// <returns>Структуру DBFField</returns>
        private DBFField _ReadDBFField()
        {
            DBFField Field = new DBFField();	//Объявляем экземпляр структуры
            Field.Name = _CharToStr(m_BinaryReader.ReadBytes(11)); //Читаем название поля
            Field.Type = m_BinaryReader.ReadChar().ToString();// Char
            Field.Address = m_BinaryReader.ReadInt32(); // Address
            Field.Length = m_BinaryReader.ReadByte(); // Length
            Field.Decimal = m_BinaryReader.ReadByte(); // Decimal
            Field.Reserved1 = m_BinaryReader.ReadInt16(); // Reserved
            Field.WorkArea = m_BinaryReader.ReadByte(); // WorkArea
            Field.Reserved2 = m_BinaryReader.ReadInt16();  //Reserved
            Field.SetFieldsFlag = m_BinaryReader.ReadByte(); // SetFieldsFlag
            Field.Reserved3 = m_BinaryReader.ReadInt64();  //Reserved
            return Field;
        }

        /// <summary>Чтение всех записей из DBF-файла в таблицу m_Data</summary>
        /// <param name="FileName">Имя файла</param>
        private void _ReadDBF(string FileName)
        {
            // This creates a new table and reopens the file, which replaces the stream opened by
            // the constructor without closing it. All values are stored as trimmed Default-encoded
            // strings, and DataTable converts them to the column types.
            m_Data = new DataTable();

            //  Открываем файл
            fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
            m_BinaryReader = new BinaryReader(fileStream);

            //  Читаем заголовок
            _ReadDBFHeader();

            //  Формируем таблицу с данными для чтения
            for (int i = 0; i < m_DBFHeader.DBFFields.Count; i++)
            {
                Type Tip = null;
                DBFField FieldStruct = m_DBFHeader.DBFFields[i];
                switch (FieldStruct.Type)
                {
                    case "N":
                        if (FieldStruct.Decimal == 0)
                            Tip = typeof(Int32);
                        else Tip = typeof(Double);
                        m_Data.Columns.Add(FieldStruct.Name, Tip);
                        break;

                    case "C":
                        Tip = typeof(String);
                        m_Data.Columns.Add(FieldStruct.Name, Tip).MaxLength = FieldStruct.Length;
                        break;
                }
            }

            //  Заполняем таблицу данными из DBF
            for (int i = 0; i < m_DBFHeader.RecordNum; i++)
            {
                object[] Record = new object[m_DBFHeader.DBFFields.Count];

                for (int j = 0; j < m_DBFHeader.DBFFields.Count; j++)
                {
                    int length = m_DBFHeader.DBFFields[j].Length;
                    byte[] bytes = m_BinaryReader.ReadBytes(length);
                    Record[j] = Encoding.Default.GetString(bytes, 0, length).Trim();
                }

                byte Terminator = m_BinaryReader.ReadByte(); //Терминатор записи
                m_Data.Rows.Add(Record);
            }

            //  Закрываем потоки
            m_BinaryReader.Close();
            fileStream.Close();
        }

        /// <summary>Закрытие потоков</summary>
        public void Dispose()
        {
            // Only the stream is closed. The BinaryReader wraps this same stream, so it needs no
            // separate close.
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }

        /// <summary>Чтение указанной записи</summary>
        /// <param name="index">Индекс записи</param>
        /// <returns></returns>
        public DataRow ReadDataRow(int index)
        {
            try
            {
                // Separator is computed but never used. Numbers are parsed with the invariant
                // culture, so '.' is the expected decimal mark.
                char Separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

                // Only the upper bound is checked. A negative index gives a negative offset, and
                // setting Position then throws; the catch below wraps that error too.
                if (index >= m_DBFHeader.RecordNum)
                    throw new IndexOutOfRangeException("Записи под номером " + index + " не существует!");

                object[] Record = null;

                // Records start at HeaderLength; the extra 1 skips the one-byte deletion flag that
                // precedes each record's field data. Example: HeaderLength 97, RecordLength 20,
                // index 3 gives 97 + 60 + 1 = 158.
                int offset = m_DBFHeader.HeaderLength + index * m_DBFHeader.RecordLength + 1;
                // Setting the FileStream position directly is valid because BinaryReader does not
                // keep a read-ahead buffer of raw bytes for ReadBytes.
                fileStream.Position = offset;

                if (m_isMakeIndex)
                {
                    Record = new Object[m_DBFHeader.DBFFields.Count + 1];
                    Record[0] = index;
                }
                else
                {
                    Record = new Object[m_DBFHeader.DBFFields.Count];
                }

                for (int j = 0; j < m_DBFHeader.DBFFields.Count; j++)
                {
                    int length = m_DBFHeader.DBFFields[j].Length;
                    byte[] bytes = m_BinaryReader.ReadBytes(length);

                    // Asterisks, which mark numeric overflow in dBASE, and zero bytes are removed.
                    // Blank numeric values become 0 rather than DBNull.
                    string val = Encoding.Default.GetString(bytes, 0, length).Trim();
                    val = val.Replace("*", string.Empty);
                    val = val.Replace("\0", string.Empty);

                    int colIndex = j;
                    if (m_isMakeIndex)
                    {
                        colIndex = j + 1;
                    }

                    if (m_Data.Columns[colIndex].DataType == typeof(Double))
                    {
                        if (val.Trim() == string.Empty)
                            Record[colIndex] = 0.0;
                        else
                            Record[colIndex] = Double.Parse(val, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                    }

                    if (m_Data.Columns[colIndex].DataType == typeof(decimal))
                    {
                        if (val.Trim() == string.Empty)
                            Record[colIndex] = decimal.Zero;
                        else
                            Record[colIndex] = decimal.Parse(val, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                    }

                    if (m_Data.Columns[colIndex].DataType == typeof(Int32))
                    {
                        if (val.Trim() == string.Empty)
                            Record[colIndex] = 0;
                        else
                            Record[colIndex] = Int32.Parse(val, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                    }

                    if (m_Data.Columns[colIndex].DataType == typeof(System.DateTime))
                    {
                        if (val.Trim()==string.Empty)
                            Record[colIndex] = DBNull.Value;
                        else
                        {
                            DateTime dateTime;
                            if (DateTime.TryParse(val, out dateTime))
                            {
                                Record[colIndex] = dateTime;
                            }
                            else
                            {
                                Record[colIndex] = DBNull.Value;
                            }
                        }
                    }
                    if (m_Data.Columns[colIndex].DataType == typeof(String))
                    {
                        // Strings are decoded again from the raw bytes with the detected code
                        // page, because the Default-decoded val above may be wrong for other code
                        // pages. Only trailing spaces are trimmed, so leading spaces are kept.
                        Record[colIndex] = _encoding.GetString(bytes).TrimEnd();
                    }
                }

                DataRow newRow = m_Data.NewRow();
                newRow.ItemArray = Record;

                // Every call appends a new row, so reading the same index twice produces two
                // identical rows in Data.
                m_Data.Rows.Add(newRow);

                return newRow;
            }
            catch (Exception ex)
            {
                // The original exception type and stack are lost; callers see only a plain
                // Exception with the record number and message.
                throw new Exception("Ошибка при чтении DBF (строка " + index + ") (" + ex.Message + ")");
            }
        }

        /// <summary>Записывает таблицу в DBF-файл (dBASE III): числа - поля N, даты - поля D, остальное - поля C</summary>
        /// <param name="dataTable">Таблица с данными</param>
        /// <param name="FileName">Имя файла</param>
        /// <param name="encoding">Кодировка строк; её код пишется в заголовок</param>
        public static void Write(DataTable dataTable, string FileName, Encoding encoding)
        {
            int fieldCount = dataTable.Columns.Count;
            int recordCount = dataTable.Rows.Count;
            DBFField[] fields = new DBFField[fieldCount];
            string[,] texts = new string[recordCount, fieldCount];

            //  Значения полей в виде текста, длина поля - по самому длинному значению
            for (int j = 0; j < fieldCount; j++)
            {
                Type type = dataTable.Columns[j].DataType;
                bool isReal = type == typeof(double) || type == typeof(float) || type == typeof(decimal);
                bool isNumber = isReal || type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte);
                string name = dataTable.Columns[j].ColumnName;
                DBFField Field = new DBFField();
                Field.Name = name.Length > 10 ? name.Substring(0, 10) : name;
                Field.Type = isNumber ? "N" : type == typeof(DateTime) ? "D" : "C";
                Field.Length = 1;
                Field.Decimal = (byte)(isReal ? 1 : 0);
                for (int i = 0; i < recordCount; i++)
                {
                    object value = dataTable.Rows[i][j];
                    string text = string.Empty;
                    if (value != DBNull.Value)
                    {
                        if (isReal)
                            text = Convert.ToDouble(value).ToString("0.###############", NumberFormatInfo.InvariantInfo);
                        else if (type == typeof(DateTime))
                            text = ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                        else
                            text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    int length = Math.Min(Field.Type == "C" ? encoding.GetByteCount(text) : text.Length, 254);
                    Field.Length = (byte)Math.Max(Field.Length, length);
                    // Число знаков после точки - наибольшее среди значений
                    if (isReal && text.IndexOf('.') >= 0)
                        Field.Decimal = (byte)Math.Max(Field.Decimal, text.Length - text.IndexOf('.') - 1);
                    texts[i, j] = text;
                }
                if (isReal)
                    Field.Length = (byte)Math.Max(Field.Length, Field.Decimal + 2);
                fields[j] = Field;
            }

            using (BinaryWriter writer = new BinaryWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write)))
            {
                //  Заголовок: версия, дата изменения, количество записей, длины заголовка и записи, кодовая страница
                DateTime today = DateTime.Today;
                writer.Write((byte)3);
                writer.Write(new byte[] { (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
                writer.Write(recordCount);
                writer.Write((short)(32 + 32 * fieldCount + 1));
                short recordLength = 1;
                foreach (DBFField Field in fields)
                    recordLength += Field.Length;
                writer.Write(recordLength);
                writer.Write(new byte[17]);
                byte codePage = 0;
                foreach (KeyValuePair<int, Encoding> pair in CODEPAGE_TABLE)
                {
                    if (pair.Value.CodePage == encoding.CodePage)
                    {
                        codePage = (byte)pair.Key;
                        break;
                    }
                }
                writer.Write(codePage);
                writer.Write(new byte[2]);

                //  Описания полей
                foreach (DBFField Field in fields)
                {
                    byte[] name = new byte[11];
                    encoding.GetBytes(Field.Name, 0, Field.Name.Length, name, 0);
                    writer.Write(name);
                    writer.Write((byte)Field.Type[0]);
                    writer.Write(0);
                    writer.Write(Field.Length);
                    writer.Write(Field.Decimal);
                    writer.Write(new byte[14]);
                }
                writer.Write((byte)0x0D);

                //  Записи: признак удаления, затем значения полей (строки - влево, числа - вправо, дополнение пробелами)
                for (int i = 0; i < recordCount; i++)
                {
                    writer.Write((byte)' ');
                    for (int j = 0; j < fieldCount; j++)
                    {
                        byte[] bytes = encoding.GetBytes(fields[j].Type == "N" ? texts[i, j].PadLeft(fields[j].Length) : texts[i, j]);
                        byte[] field = new byte[fields[j].Length];
                        for (int k = 0; k < field.Length; k++)
                            field[k] = k < bytes.Length ? bytes[k] : (byte)' ';
                        writer.Write(field);
                    }
                }
                writer.Write((byte)0x1A);
            }
        }

        /// <summary>Количество записей</summary>
        public int Count
        {
            get { return m_DBFHeader.RecordNum; }
        }

        /// <summary>Таблица с данными</summary>
        public System.Data.DataTable Data
        {
            get { return m_Data; }
        }

        private bool m_isMakeIndex;
    }
}
