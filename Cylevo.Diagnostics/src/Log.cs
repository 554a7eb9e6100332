using System;
using System.Diagnostics;

namespace Cylevo.Diagnostics
{
    /// <summary>
    /// Журнал приложения. Сообщения пишутся через <see cref="System.Diagnostics.Trace"/>,
    /// то есть попадают в слушатели, заданные в разделе system.diagnostics файла конфигурации.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Возвращает именованный журнал: его сообщения помечаются именем <paramref name="name"/>.
        /// </summary>
        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        /// <summary>
        /// Отладочное сообщение.
        /// </summary>
        public static void Debug(string message)
        {
            Write(TraceEventType.Verbose, null, null, message, null);
        }

        /// <summary>
        /// Предупреждение; при наличии <paramref name="args"/> сообщение форматируется как в <see cref="string.Format(string, object[])"/>.
        /// </summary>
        public static void Warn(string format, params object[] args)
        {
            Write(TraceEventType.Warning, null, null, format, args);
        }

        /// <summary>
        /// Предупреждение об исключении <paramref name="exception"/>.
        /// </summary>
        public static void Warn(Exception exception, string format, params object[] args)
        {
            Write(TraceEventType.Warning, null, exception, format, args);
        }

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public static void Error(string message)
        {
            Write(TraceEventType.Error, null, null, message, null);
        }

        /// <summary>
        /// Сообщение об ошибке, вызванной исключением <paramref name="exception"/>.
        /// </summary>
        public static void Error(Exception exception, string format, params object[] args)
        {
            Write(TraceEventType.Error, null, exception, format, args);
        }

        /// <summary>
        /// Трассировочное сообщение об исключении <paramref name="exception"/>, которое было перехвачено и пропущено.
        /// </summary>
        public static void Trace(Exception exception, string format, params object[] args)
        {
            Write(TraceEventType.Verbose, null, exception, format, args);
        }

        /// <summary>
        /// Составляет текст сообщения и передаёт его слушателям трассировки.
        /// Ошибки и предупреждения идут через TraceError/TraceWarning, остальное через WriteLine.
        /// </summary>
        internal static void Write(TraceEventType type, string name, Exception exception, string format, object[] args)
        {
            string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            if (exception != null)
            {
                message = string.IsNullOrEmpty(message)
                    ? exception.ToString()
                    : message + Environment.NewLine + exception;
            }
            if (!string.IsNullOrEmpty(name))
            {
                message = name + ": " + message;
            }

            switch (type)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    System.Diagnostics.Trace.TraceError(message);
                    break;
                case TraceEventType.Warning:
                    System.Diagnostics.Trace.TraceWarning(message);
                    break;
                default:
                    System.Diagnostics.Trace.WriteLine(message);
                    break;
            }
        }
    }
}
