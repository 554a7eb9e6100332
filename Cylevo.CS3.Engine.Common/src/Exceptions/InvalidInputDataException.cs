/*
 * Base input-data error. Only the four-argument constructor fills ParamName and Value; the other
 * two carry just a message and, optionally, an inner exception. InputDataOutOfRangeException
 * builds on the four-argument form.
 */
using System;

namespace Cylevo.CS3.Engine.Common.Exceptions
{
    /// <summary>
    /// Некорректные входные данные.
    /// </summary>
    public class InvalidInputDataException : Exception
    {
        public string ParamName { get; set; }
        public object Value { get; set; }

        public InvalidInputDataException(string message = "Некорректные входные данные") :
            base(message)
        { }

        public InvalidInputDataException(string message = "Некорректные входные данные", Exception innerException = null) :
            base(message, innerException)
        { }

        public InvalidInputDataException(string message = "Некорректные входные данные", string paramName = null, object value = null, Exception innerException = null) :
            base(message, innerException)
        {
            ParamName = paramName;
            Value = value;
        }
    }
}
