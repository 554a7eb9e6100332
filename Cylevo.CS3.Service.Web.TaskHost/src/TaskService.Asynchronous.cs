/*
 * Runs a task on its own background thread and keeps that thread, with its start and end times, in
 * a static dictionary keyed by the lowercased task identifier. ExecuteAsynchronous works out the
 * identifier, stores the entry before starting the thread, and returns the identifier at once.
 * CancelTask and GetTaskLog look the entry up by the same lowercased key. CancelTask aborts a live
 * thread, and GetTaskLog uses the recorded times to narrow a query against the trace listener.
 * GetTraceLevel maps a record's level name onto a TraceLevel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    /// <summary>
    /// Асинхронное выполнение задач: задача выполняется (Execute) в отдельном потоке, результат
    /// сохраняется под ее идентификатором (GetTask), выполнение можно прервать и получить журнал.
    /// </summary>
    public partial class TaskService
    {
        /// <summary>
        /// Запущенные асинхронно задачи по идентификатору (без учета регистра, как в хранилище задач).
        /// </summary>
        private static readonly ConcurrentDictionary<string, AsynchronousTask> _asynchronousTasks = new ConcurrentDictionary<string, AsynchronousTask>();

        /// <summary>
        /// One entry per started task. EndTime stays null while the thread runs. The thread's
        /// finally block sets it whether the task finished, threw or was aborted.
        /// </summary>
        private class AsynchronousTask
        {
            public Thread Thread { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime? EndTime { get; set; }
        }

        /// <summary>
        /// Returns null for a null task and throws a fault when no identifier comes back. Otherwise
        /// it returns the identifier as soon as the thread is started, before the task has done any
        /// work.
        /// </summary>
        public string ExecuteAsynchronous(object task)
        {
            if (task == null)
            {
                Trace.TraceWarning("Экземпляр задачи пустой или не известен тип задачи");
                return null;
            }

            // This is the configuration entry whose TaskType equals the task's exact runtime type,
            // or null when none matches. It is passed to GetId together with the task.
            var configElement = CommonSettings.Instance.DynamicTasks.Cast<DynamicTaskElement>()
                .FirstOrDefault(t => task.GetType() == t.TaskType);
            var taskId = GetId(task, configElement);
            if (string.IsNullOrEmpty(taskId))
            {
                throw new FaultException(new FaultReason("У задачи нет идентификатора, результат асинхронного выполнения не сохранить."), new FaultCode("1"));
            }

            // StartTime is taken before the thread exists, so the lower bound in GetTaskLog cannot
            // fall after the task's first log record.
            var asynchronousTask = new AsynchronousTask { StartTime = DateTime.Now };
            asynchronousTask.Thread = new Thread(() =>
            {
                try
                {
                    Execute(task);
                }
                catch (ThreadAbortException)
                {
                    Trace.TraceWarning($"Выполнение задачи '{taskId}' прервано.");
                    // This cancels the pending abort, so the exception is not rethrown when the
                    // catch ends and the thread exits normally through the finally block.
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    // Errors are only traced. The caller already holds the identifier and can
                    // learn of the failure only through GetTaskLog.
                    Trace.TraceError($"Ошибка асинхронного выполнения задачи '{taskId}': {ex.Message}");
                }
                finally
                {
                    asynchronousTask.EndTime = DateTime.Now;
                }
            }) { IsBackground = true, Name = "Task " + taskId };

            // The entry is stored before Start, so CancelTask or GetTaskLog called right after
            // this method returns will find it. Starting the same identifier again, in any letter
            // case, overwrites the earlier entry.
            _asynchronousTasks[taskId.ToLower()] = asynchronousTask;
            asynchronousTask.Thread.Start();
            Trace.TraceInformation($"Задача '{taskId}' запущена асинхронно.");
            return taskId;
        }

        /// <summary>
        /// Returns false for a null or unknown identifier or for a thread that has already ended.
        /// Otherwise it requests an abort and returns true without waiting for the thread to stop.
        /// </summary>
        public bool CancelTask(string taskId)
        {
            if (taskId == null || !_asynchronousTasks.TryGetValue(taskId.ToLower(), out var asynchronousTask) || !asynchronousTask.Thread.IsAlive)
            {
                Trace.TraceWarning($"Задача '{taskId}' не выполняется.");
                return false;
            }

            asynchronousTask.Thread.Abort();
            return true;
        }

        /// <summary>
        /// Записи журнала за время выполнения задачи (в пределах startTime - endTime), не подробнее logLevel.
        /// </summary>
        public List<string> GetTaskLog(string taskId, DateTime startTime, DateTime endTime, TraceLevel logLevel = TraceLevel.Verbose)
        {
            // A null or unknown identifier gives an empty list, not null. The lower bound is the
            // later of startTime and the task's start, so passing default(DateTime) as startTime
            // reads from the task's own start.
            if (taskId == null || !_asynchronousTasks.TryGetValue(taskId.ToLower(), out var asynchronousTask))
            {
                Trace.TraceWarning($"Задача '{taskId}' не запускалась асинхронно.");
                return new List<string>();
            }

            // Нижняя граница выборки журнала не включается, поэтому начало сдвинуто на такт раньше.
            var from = new[] { startTime, asynchronousTask.StartTime.AddTicks(-1) }.Max();
            // The upper bound is clipped to the task's end. For example, with endTime left at
            // default and a task that ended at 10:00:05, "to" becomes MaxValue and then 10:00:05.
            // A still-running task keeps MaxValue.
            var to = endTime == default(DateTime) ? DateTime.MaxValue : endTime;
            if (asynchronousTask.EndTime.HasValue && asynchronousTask.EndTime.Value < to)
            {
                to = asynchronousTask.EndTime.Value;
            }

            // The level filter is passed to the listener by name. Each record becomes one line:
            // the time with milliseconds, then the level and the message.
            return _traceListner.GetRecords(from, to, logLevel.ToString())
                .Select(record => $"{record.Time:yyyy-MM-dd HH:mm:ss.fff} {record.Level}: {record.Message}")
                .ToList();
        }

        /// <summary>
        /// Уровень записи журнала: TraceEventType записи или "Trace" (Write/WriteLine, подробный).
        /// </summary>
        internal static TraceLevel GetTraceLevel(string level)
        {
            // Critical is folded into Error. Verbose, the activity types such as Start and Stop,
            // and any other name all fall through to Verbose.
            switch (level)
            {
                case nameof(TraceEventType.Critical):
                case nameof(TraceEventType.Error):
                    return TraceLevel.Error;
                case nameof(TraceEventType.Warning):
                    return TraceLevel.Warning;
                case nameof(TraceEventType.Information):
                    return TraceLevel.Info;
                default:
                    return TraceLevel.Verbose;
            }
        }
    }
}
