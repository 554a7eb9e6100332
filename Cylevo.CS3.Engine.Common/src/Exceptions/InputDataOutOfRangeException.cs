/*
 * Out-of-range input error that also records the allowed bounds, FromValue and ToValue, as untyped
 * objects. Both constructors end in the InvalidInputDataException constructor that stores the
 * parameter name and the offending value.
 */
using System;

namespace Cylevo.CS3.Engine.Common.Exceptions
{
    /// <summary>
    /// Данные выходят из допустимого диапазона.
    /// </summary>
    public class InputDataOutOfRangeException : InvalidInputDataException
    {
        public object FromValue { get; set; }
        public object ToValue { get; set; }

        public InputDataOutOfRangeException(string message, string paramName, Exception innerException, object value = null, object fromValue = null, object toValue = null) :
            base(message, paramName, value, innerException)
        {
            FromValue = fromValue;
            ToValue = toValue;
        }

        /// <summary>
        /// Every argument is optional here, and the inner exception is passed on as null.
        /// </summary>
        public InputDataOutOfRangeException(string message = "Параметр во входных данных выходит за допустимые пределы", string paramName = null, object value = null, object fromValue = null, object toValue = null) :
            this(message, paramName, null, value, fromValue, toValue) { }
    }
}
