using System;

namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Исключение, вызываемое при ошибка в <see cref="WfsClient"/>
    /// </summary>
    internal class WfsClientException : Exception
    {
        /// <summary>
        /// Thrown for WfsClient errors; the constructors pass straight through to Exception.
        /// </summary>
        public WfsClientException()
        { }

        public WfsClientException(string message) : base(message)
        { }

        public WfsClientException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
