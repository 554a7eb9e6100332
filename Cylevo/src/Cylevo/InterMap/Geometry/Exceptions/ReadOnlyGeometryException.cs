/*
 * Declares a serializable NotSupportedException subtype, so handlers for NotSupportedException
 * also catch it; the parameterless constructor supplies a default message.
 */
using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    [Serializable]
    public class ReadOnlyGeometryException : NotSupportedException
    {
        public ReadOnlyGeometryException(string message) : base(message) { }

        public ReadOnlyGeometryException() : this("Геометрия доступна только для чтения") { }
    }
}
