/*
 * Signals that two objects use coordinate systems that cannot be combined, with or without the two
 * system codes shown in the message.
 */
using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    /// <summary>
    /// Объекты заданы в несовместимых системах координат.
    /// </summary>
    [Serializable]
    public class IncompatibleCoordinateSystemsException : Exception
    {
        public IncompatibleCoordinateSystemsException() : base("Несовместимые системы координат") { }

        /// <summary>
        /// Both codes are only formatted into the message, in the order given; neither is stored.
        /// </summary>
        public IncompatibleCoordinateSystemsException(int firstCoordinateSystemCode, int secondCoordinateSystemCode)
            : base(string.Format("Несовместимые системы координат ({0} и {1})", firstCoordinateSystemCode, secondCoordinateSystemCode))
        {
        }
    }
}
