using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    /// <summary>
    /// Тип геометрии не подходит для операции.
    /// </summary>
    [Serializable]
    public class InvalidGeometryTypeException : Exception
    {
        public InvalidGeometryTypeException() : this("Недопустимый тип геометрии") { }
        public InvalidGeometryTypeException(string message) : base(message) { }
    }
}
