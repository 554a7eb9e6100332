using System;
using System.Diagnostics;

namespace Cylevo.Diagnostics
{
    /// <summary>
    /// Именованный журнал: сообщения помечаются именем журнала и пишутся через <see cref="Log"/>.
    /// Создаётся методом <see cref="Log.GetLogger(string)"/>.
    /// </summary>
    public class Logger
    {
        private readonly string _Name;

        internal Logger(string name)
        {
            _Name = name;
        }

        /// <summary>
        /// Отладочное сообщение.
        /// </summary>
        public void Debug(string message)
        {
            Log.Write(TraceEventType.Verbose, _Name, null, message, null);
        }

        /// <summary>
        /// Сообщение об ошибке, вызванной исключением <paramref name="exception"/>.
        /// </summary>
        public void Error(Exception exception)
        {
            Log.Write(TraceEventType.Error, _Name, exception, null, null);
        }
    }
}
