using System;
using System.Collections.Generic;
using System.IO;

namespace Cylevo.CS3.Model.Common.GeoTimeZone
{
    /// <summary>
    /// Читает индекс часовых поясов (встроенный ресурс GeoTimeZone.TZ.dat): строки отсортированы
    /// по 5-символьному геохешу ('-' в позиции — любой символ), за хешем — номер строки
    /// с названием пояса в GeoTimeZone.TZL.dat. Нумерация строк с 1.
    /// </summary>
    /// <remarks>
    /// Индекс покрывает территорию России ячейками геохеша длиной до 4 знаков; пояс ячейки взят
    /// по данным пакета npm @photostructure/tz-lookup 11.7.0 (границы timezone-boundary-builder).
    /// Вне индекса TimeZoneLookup определяет пояс по долготе.
    /// </remarks>
    public static class TimezoneFileReader
    {
        private const string TIMEZONE_INDEX_FILE = "GeoTimeZone.TZ.dat";

        /// <summary>
        /// Returned for line numbers outside the index, so that the neighbour walk in
        /// TimeZoneLookup stops at either end.
        /// </summary>
        private const string NO_LINE = "     ";

        private static readonly Lazy<string[]> Lines = new Lazy<string[]>(_LoadLines);

        public static long Count => Lines.Value.Length;

        public static string GetLine(long line)
        {
            var lines = Lines.Value;
            return line >= 1 && line <= lines.Length ? lines[line - 1] : NO_LINE;
        }

        private static string[] _LoadLines()
        {
            var asm = typeof(TimezoneFileReader).Assembly;
            using (var stream = asm.GetManifestResourceStream(asm.GetName().Name + "." + TIMEZONE_INDEX_FILE))
            {
                if (stream == null)
                    throw new InvalidOperationException();

                var result = new List<string>();
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length > 5)
                            result.Add(line);
                    }
                }
                return result.ToArray();
            }
        }
    }
}
