using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    /// <summary>
    /// Геометрия не соответствует своему типу.
    /// </summary>
    [Serializable]
    public class InvalidGeometryException : Exception
    {
        public InvalidGeometryException() : base("Недопустимая геометрия") { }
    }
}
