/*
 * Declares a serializable exception for badly formed geometry; the parameterless constructor
 * passes a fixed default message to the string constructor.
 */
using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    [Serializable]
    public class InvalidGeometryFormatException : Exception
    {
        public InvalidGeometryFormatException() : this("Ошибка в формате геометрии") { }
        public InvalidGeometryFormatException(string message) : base(message) { }
    }
}
