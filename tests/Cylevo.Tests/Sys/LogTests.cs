/*
 * Routes Trace output into a StringWriter while calling the static Log methods and a named logger.
 * It then checks the level prefix, the formatted message followed by the exception on the next
 * line, the logger name before the exception, and that a message without arguments is kept
 * literally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cylevo.Diagnostics;
using Xunit;

namespace Cylevo.Tests.Sys
{
    public class LogTests
    {
        [Fact]
        public void LogWritesTraceLines()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                Log.Warn(new InvalidOperationException("сбой"), "Слой '{0}' не отрисован", "Реки");
                Log.GetLogger("WordReportGenerator").Error(new ArgumentException("поле"));
                // Без аргументов строка не форматируется: фигурные скобки остаются как есть.
                Log.Debug("{не формат}");
                // Flushed before the listener is removed so all buffered text is in the writer.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            string text = writer.ToString();
            Assert.Contains("Warning: 0 : Слой 'Реки' не отрисован" + Environment.NewLine + "System.InvalidOperationException: сбой", text);
            Assert.Contains("Error: 0 : WordReportGenerator: System.ArgumentException: поле", text);
            Assert.Contains("{не формат}", text);
        }
    }
}
