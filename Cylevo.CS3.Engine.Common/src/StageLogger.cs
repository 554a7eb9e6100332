/*
 * Times a piece of work from construction. When given a stage name, it traces the start and, on
 * Dispose, the end with the seconds spent, so a using block brackets the timed work.
 */
using System;
using System.Diagnostics;

namespace Cylevo.CS3.Engine.Common
{
    public class StageLogger : IDisposable
    {
        readonly string _stage;
        readonly Stopwatch _sw;

        /// <summary>
        /// Начинает логироваться этап.
        /// </summary>
        /// <param name="stage">Если null или пустая, то логируется только время.</param>
        public StageLogger(string stage)
        {
            _stage = stage;
            if (!string.IsNullOrEmpty(stage))
                Trace.TraceInformation("Начало этапа '{0}'.", _stage);
            // The stopwatch starts after the start trace, and Dispose does not stop it, so
            // Ellapsed keeps growing after disposal.
            _sw = Stopwatch.StartNew();
        }

        public StageLogger() : this(null) { }

        public void Dispose()
        {
            if (!string.IsNullOrEmpty(_stage))
                Trace.TraceInformation("Завершение этапа '{0}'. Затрачено {1:F1} сек.", _stage, _sw.Elapsed.TotalSeconds);
        }

        public TimeSpan Ellapsed { get { return _sw.Elapsed; } }
    }
}
