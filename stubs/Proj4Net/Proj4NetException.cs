// Заменитель библиотеки Proj4Net: исключение, которым Proj4Net сообщает об ошибке
// (неизвестный код, неверная строка proj4, сбой преобразования). 039 перехватывает его как Proj4Net.Proj4NetException.
using System;

namespace Proj4Net
{
    /// <summary>
    /// Ошибка построения системы координат или преобразования координат
    /// </summary>
    public class Proj4NetException : Exception
    {
        public Proj4NetException(string message) : base(message)
        {
        }

        public Proj4NetException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
