using System;
using System.Diagnostics;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Обертка метода для получения внутреннего исключения
    /// </summary>
    public static class ExceptionExtension
    {
        #region Methods

        /// <summary>
        /// Метод извлечения внутреннего исключения
        /// </summary>
        /// <param name="exception">Обернутое исключение</param>
        /// <returns>Извлеченное исключение</returns>
        public static Exception GetInnerException(this Exception exception)
        {
            // Unwraps to the innermost exception; the exception itself is returned when nothing is
            // nested.
            if (exception.InnerException == null)
            {
                return exception;
            }
            
            // Each inner level is written to the trace on the way down, so deep chains log one
            // line per level.
            Trace.TraceError("{0} '{1}' {2}", 
                exception.InnerException.GetType().Name, 
                exception.InnerException.Message, 
                exception.InnerException.StackTrace);

            return GetInnerException(exception.InnerException);
        }

        #endregion
    }
}
