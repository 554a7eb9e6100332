using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;

namespace Cylevo.InterMap.MifMid
{
    /// <summary>
    /// Работа с MID-файлом
    /// </summary>
    public class Mid : IDisposable
    {
        #region Поля
        /// <summary>
        /// Поток для mid-файла
        /// </summary>
        private readonly FileStream _fileStream;

        /// <summary>
        /// Признак того, что нужно делать индексирование
        /// </summary>
        private readonly bool _isMakeIndex;

        /// <summary>
        /// Признак существования mid-файла
        /// </summary>
        private readonly bool _isMidFileExist;

        /// <summary>
        /// Имя файла с данными
        /// </summary>
        private readonly string _midFileName;

        /// <summary>
        /// Считыватель из mid-файла
        /// </summary>
        private readonly BinaryReader _midReader;

        /// <summary>
        /// Считыватель из mix-файла (вспомогательного файла вычисленных смещений)
        /// </summary>
        private readonly BinaryReader _mixReader;

        /// <summary>
        /// Количество колонок в таблице данных
        /// </summary>
        private readonly int _numColumns;
        #endregion

        #region Конструкторы/деструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dataTable">Таблица данных</param>
        /// <param name="columns">Список колонок таблицы</param>
        /// <param name="fileName">Имя файла-источника</param>
        /// <param name="mixReader">Считыватель из mix-файла</param>
        /// <param name="makeIndex">Признак создания поля с идентификатором</param>
        public Mid(DataTable dataTable, Dictionary<string, Type> columns, string fileName, BinaryReader mixReader, bool makeIndex)
        {
            // The mix reader is shared with the owning Mif; every read here moves its position.
            _midFileName = fileName;
            _mixReader = mixReader;
            _isMakeIndex = makeIndex;

            // With no data file the table still gets its columns, and rows are filled with
            // per-type defaults.
            if (File.Exists(fileName))
            {
                // создаем поток для чтения
                _fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
                _midReader = new BinaryReader(_fileStream, Encoding.Default);
                _isMidFileExist = true;
            }
            else
                _isMidFileExist = false;

            Data = dataTable;
            _numColumns = columns.Count;

            // MIF_ID goes first, so file field i lands in column i + 1; ReadDataRow relies on this
            // order.
            if (_isMakeIndex)
            {
                // Only the id column is guarded against duplicates; adding the file columns to a
                // table that already has them throws.
                if (!dataTable.Columns.Contains("MIF_ID"))
                    Data.Columns.Add("MIF_ID", typeof(int));
            }

            // создаем структуру для колонок
            foreach (string columnName in columns.Keys)
                Data.Columns.Add(columnName, columns[columnName]);
        }
        #endregion

        #region Вспомогательные методы
        /// <summary>
        /// Поиск смещения
        /// </summary>
        /// <param name="index">Смещение по таблице данных</param>
        private void _FindOffset(long index)
        {
            // вычисляем смещение в mix-файле (для этого Magic = 37 - заголовок mix-файла, + (индекс записи + общее количество записей) * 4)
            var offsetInMixFile = 37 + (index + NumRecords) * 4L;

            // если смещение оказалось за пределами - выкидываем exception
            if (offsetInMixFile >= _mixReader.BaseStream.Length)
            {
                // получение имени файла MIX
                string midFileName = Path.GetDirectoryName(_midFileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(_midFileName) + ".MIX";
                // The name is built with the .MIX extension, though the variable is called
                // midFileName.
                throw new Exception(string.Format("Файл {0} не корректен !", midFileName));
            }

            // The stored offset is a 32-bit int, so positions in data files of 2 GB or more cannot
            // be addressed.
            _mixReader.BaseStream.Position = offsetInMixFile;

            // считываем позицию записи в mid-файле
            _midReader.BaseStream.Position = _mixReader.ReadInt32();
        }

        /// <summary>
        /// Считываем строку из потока (из 1 mid-файла)
        /// </summary>
        /// <returns></returns>
        private string _ReadLine()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Stops at the first CR or LF and does not consume the partner of a CRLF pair; that is
            // harmless here because each read seeks first.
            char sym = _midReader.ReadChar();

            // пока не дошли до разделителя - заполняем строку
            while (sym != '\r' && sym != '\n')
            {
                stringBuilder.Append(sym);
                if (_midReader.BaseStream.Position >= _midReader.BaseStream.Length)
                    break;
                sym = _midReader.ReadChar();
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Пропуск строки в mid-файле
        /// </summary>
        private void _SkipLine()
        {
            // Stops only on '\r', so a file with LF-only line ends reads to its end and throws.
            char sym = _midReader.ReadChar();

            // пока не дошли до разделителя - пропускаем символы
            while (sym != '\r')
                sym = _midReader.ReadChar();
        }
        #endregion

        #region Реализация IDisposable
        /// <summary>
        /// Also disposes Data, which is the DataTable owned by Mif, so that table is unusable after
        /// the Mid is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_midReader != null)
                _midReader.Close();

            if (_fileStream != null)
                _fileStream.Close();

            if (Data != null)
                Data.Dispose();
        }

        #endregion

        #region Чтение данных
        /// <summary>
        /// Считывание записи из таблицы, начиная с определенного индекса
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DataRow ReadDataRow(int index)
        {
            // Every failure is rewrapped as a plain Exception carrying only the message, so the
            // original type and stack are lost.
            try
            {
                // Index is zero-based; negative values are not rejected here and go on to a bad
                // mix offset.
                if (index >= NumRecords)
                    throw new IndexOutOfRangeException("Записи под номером " + index + " не существует!");

                object[] values;

                // массив полей, считанных из mid-файла
                string[] fileLine = null;

                // Extra fields beyond the column count are ignored; fewer fields is an error.
                if (_isMidFileExist)
                {
                    // ищем offset в mix-файле
                    _FindOffset(index);

                    // считываем строку
                    string line = _ReadLine();

                    // делим считанную строку на поля по разделителю
                    fileLine = StringUtility.Split(line, Delimiter[0]);

                    // если в файле данных строке соответствует меньшее количество полей - выкидываем exception
                    if (_numColumns > fileLine.Length)
                        throw new Exception("Неправильный формат записи под номером " + index);
                }

                // создаем массив
                if (_isMakeIndex)
                {
                    // если будем делать индексирование - на 1 ячейку в массиве больше (для id)
                    values = new object[_numColumns + 1];
                    // The id is the requested zero-based index, not a value read from the file.
                    values[0] = index;
                }
                else
                    values = new object[_numColumns];

                // заполняем массив из файла
                for (int i = 0; i < _numColumns; i++)
                {
                    // в зависимости от признака индексирования - получаем начальный индекс массива
                    int j = i;
                    if (_isMakeIndex)
                        j = i + 1;

                    string field = string.Empty;

                    // если файл существует - берем значение из считанного массива
                    if (_isMidFileExist)
                        field = fileLine[i];

                    // в зависимоти от типа данных у ячейки заполняем массив
                    if (Data.Columns[j].DataType == typeof(double))
                    {
                        // NumberStyles.Any with the invariant culture accepts signs, thousands
                        // commas and currency symbols; an empty field throws.
                        if (_isMidFileExist)
                            values[j] = double.Parse(field, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                        else
                            values[j] = 0.0;
                    }

                    if (Data.Columns[j].DataType == typeof(decimal))
                    {
                        if (_isMidFileExist)
                            values[j] = decimal.Parse(field, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                        else
                            values[j] = 0.0m;
                    }

                    if (Data.Columns[j].DataType == typeof(int))
                    {
                        if (_isMidFileExist)
                            values[j] = int.Parse(field, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
                        else
                            values[j] = 0;
                    }

                    if (Data.Columns[j].DataType == typeof(bool))
                    {
                        // bool.Parse takes only "True"/"False" in any case, surrounded by
                        // whitespace; anything else throws.
                        if (_isMidFileExist)
                            values[j] = bool.Parse(field);
                        else
                            values[j] = false;
                    }

                    if (Data.Columns[j].DataType == typeof(DateTime))
                    {
                        if (_isMidFileExist)
                            values[j] = DateTime.Parse(field, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                        else
                            values[j] = DateTime.MinValue;

                    }

                    if (Data.Columns[j].DataType == typeof(string))
                    {
                        // Strips all double quotes, including any inside the value.
                        if (_isMidFileExist)
                            values[j] = field.Replace("\"", string.Empty);
                        else
                            values[j] = string.Empty;

                    }
                }

                // создаем строку данных и добавляем ее в таблицу
                DataRow dataRow = Data.NewRow();
                dataRow.ItemArray = values;
                // Each call appends a new row, so reading the same index twice gives two rows.
                Data.Rows.Add(dataRow);

                return dataRow;
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при чтении MID (строка " + index + ") (" + ex.Message + ")");
            }
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Таблица с данными по объектам
        /// </summary>
        public DataTable Data { get; }

        /// <summary>
        /// Символ-разделитель
        /// </summary>
        public string Delimiter { get; set; }

        /// <summary>
        /// Количество записей в данном файле
        /// </summary>
        public int NumRecords { get; set; }
        #endregion
    }
}
