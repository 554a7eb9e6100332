using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Область видимости параллелизации. После выхода из нее по Dispose будут дожданы все запущенные задачи.
    /// </summary>
    public struct ParallelScope : IDisposable
    {
        /// <summary>
        /// Запускаемые задачи
        /// </summary>
        private ConcurrentBag<Task> _RunningTasks;

        /// <summary>
        /// Запуск задачи и отслеживание её по Using
        /// </summary>
        /// <param name="action">Действие</param>
        /// <returns>Задача</returns>
        public Task Run(Action action)
        {
            // The struct starts with a null bag. CompareExchange makes one bag win if Run races
            // with itself on the same instance.
            if (_RunningTasks == null)
            {
                var concurrentBag = new ConcurrentBag<Task>();
                Interlocked.CompareExchange(ref _RunningTasks, concurrentBag, null);
            }
            // Because ParallelScope is a struct, copies made before the bag exists do not share
            // it. Use one variable, for example in a using block.
            var task = Task.Run(action);
            _RunningTasks.Add(task);
            return task;
        }
        /// <summary>
        /// Запуск задачи и отслеживание её по Using
        /// </summary>
        /// <typeparam name="TResult">Тип результата задачи</typeparam>
        /// <param name="func">Функция, возвращающая результат</param>
        /// <returns>Задача</returns>
        public Task<TResult> Run<TResult>(Func<TResult> func)
        {
            if (_RunningTasks == null)
            {
                var concurrentBag = new ConcurrentBag<Task>();
                Interlocked.CompareExchange(ref _RunningTasks, concurrentBag, null);
            }
            var task = Task.Run(func);
            _RunningTasks.Add(task);
            return task;
        }
        /// <summary>
        /// Добавить задачу в scope. Не вызывает исключение, если задача уже завершена в момент добавления.
        /// </summary>
        /// <param name="task">Добавляемая задача</param>
        /// <exception cref="ArgumentNullException">task равна null</exception>
        public void AddTask(Task task)
        {
            // A null task could not be waited on in WaitAll.
            if (task == null)
            {
                throw new ArgumentNullException();
            }

            if (_RunningTasks == null)
            {
                var concurrentBag = new ConcurrentBag<Task>();
                Interlocked.CompareExchange(ref _RunningTasks, concurrentBag, null);
            }
            _RunningTasks.Add(task);
        }
        /// <summary>
        /// Ожидание завершения задач
        /// </summary>
        public void WaitAll()
        {
            if (_RunningTasks == null)
            {
                return;
            }
            Task task;
            // Taking tasks while waiting also picks up tasks added during the wait. A faulted task
            // throws AggregateException here, and the remaining tasks are left unwaited.
            while (_RunningTasks.TryTake(out task))
            {
                task.Wait();
            }
        }

        /// <summary>
        /// Explicit implementation: a using block waits for all tasks when it leaves.
        /// </summary>
        void IDisposable.Dispose()
        {
            WaitAll();
        }
    }
}
