/*
 * Signals that a path segment names neither a public property nor a dictionary key.
 */
using System;

namespace Cylevo.CS3
{
    [Serializable]
    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException() : base() { }
        public PropertyNotFoundException(string message) : base(message) { }
    }
}
