using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using static Cylevo.ExceptionLoggingExtensions;

namespace Cylevo.InterMap.MifMid
{
    /// <summary>
    /// Класс, выполняющий сбор информации по данным в MID-файле
    /// </summary>
    internal class MIDDataParser
    {
        private readonly BinaryReader _BinaryReader;
        private long _PrevPosition; // Позиция начала последней считанной строки

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="binaryReader">Считыватель MID-файла</param>
        public MIDDataParser(BinaryReader binaryReader)
        {
            _BinaryReader = binaryReader;
            Offsets = new List<long>();

            // Читаем данные, двигаемся по смещениям и считываем заголовки (записей может не быть)
            string line = _ReadLine();
            // The loop ends at the first empty result, which covers both end of file and a read
            // error. Blank lines are skipped inside _ReadLine, so they never end the scan early.
            while (line != string.Empty)
            {
                Offsets.Add(_PrevPosition);
                line = _ReadLine();
            }
        }

        private string _ReadLine()
        {
            while (_BinaryReader.BaseStream.Position < _BinaryReader.BaseStream.Length)
            {
                // The offset is taken before each attempt, so after skipped blank lines it points
                // at the non-blank line actually returned.
                _PrevPosition = _BinaryReader.BaseStream.Position;
                string line;
                try
                {
                    // Trim makes whitespace-only lines count as blank, and it also consumes the LF
                    // of a CRLF pair on the next pass.
                    line = _ReadLineFromChars().Trim();
                }
                catch (EndOfStreamException eofex)
                {
                    // End of stream in the middle of a character ends the scan.
                    eofex.Ignore("Конец файла");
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
        /// Метод для считывания строки (последовательности символов (char.Parse(binaryReader.ReadString()))
        /// </summary>
        /// <returns></returns>
        private string _ReadLineFromChars()
        {
            StringBuilder stringBuilder = new StringBuilder();

            var sym = _BinaryReader.ReadChar();
            while (sym != '\r' && sym != '\n')
            {
                stringBuilder.Append(sym);
                if (_BinaryReader.BaseStream.Position >= _BinaryReader.BaseStream.Length)
                    break;
                sym = _BinaryReader.ReadChar();
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Таблица смещений
        /// </summary>
        public List<long> Offsets { get; }
    }
}
