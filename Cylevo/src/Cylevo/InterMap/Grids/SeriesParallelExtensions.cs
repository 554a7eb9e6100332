using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Параллельно выполняемые по диапазонам алгоритмы для распространенных структур данных.
    /// Эти алгоритмы используют несколько потоков.
    /// </summary>
    public static class SeriesParallelExtensions
    {
        /// <summary>
        /// <para> Выполняет действие для каждого отсчета ряда, входящего в диапазон. </para>
        /// <para> Действие выполняется в несколько потоков, то есть порядок его выполнения не определен.
        /// Поэтому действие не должно иметь побочных эффектов. </para>
        /// </summary>
        /// <param name="series">Ряд</param>
        /// <param name="positionInterval">Диапазон</param>
        /// <param name="action">Действие, получающее индекс отсчета и его позицию.</param>
        public static void ForEachPositionDoInParallel(this SeriesF series, IntervalD positionInterval, Action<int, double> action)
        {
            int sharedIndex;

            var indexInterval = series.GetIndexInterval(positionInterval, 0.001);
            if (indexInterval.IsEmpty) return;

            var jobs = new List<Task>();

            try
            {
                // Interlocked.Increment returns the incremented value, so starting one below Start
                // hands out Start first. Each index is handed out exactly once across all threads.
                sharedIndex = indexInterval.Start - 1;

                // The calling thread also works, so jobCount - 1 tasks are started. No more
                // workers are started than there are indices.
                int jobCount = Math.Min(Environment.ProcessorCount, indexInterval.Size);

                for (int i = 1; i < jobCount; i++)
                {
                    var j = Task.Run(() =>
                    {
                        while (true)
                        {
                            int locidx = System.Threading.Interlocked.Increment(ref sharedIndex);
                            if (locidx >= indexInterval.End) break;

                            action(locidx, series.GetPosition(locidx));
                        }
                    });

                    jobs.Add(j);
                }

                // The caller processes indices too, instead of only waiting for the tasks.
                while (true)
                {
                    int locidx = System.Threading.Interlocked.Increment(ref sharedIndex);
                    if (locidx >= indexInterval.End) break;

                    action(locidx, series.GetPosition(locidx));
                }
            }
            finally
            {
                // Every task is waited on even if the caller's loop throws, so no worker outlives
                // the call. Exceptions from a task surface from Wait as an AggregateException.
                foreach (var j in jobs)
                    j.Wait();
            }
        }
    }
}
