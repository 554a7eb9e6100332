using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Cylevo.InterMap;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Счётчик производительности
    /// </summary>
    public static class PerformanceCounter
    {
        #region Public properties
        
        /// <summary>
        /// Получить массив счётчиков
        /// </summary>
        public static Counter[] Counters
        {
            get
            {
                // Builds a new array on each read, so callers cannot change the dictionary through
                // it; the Counter objects in it are the same instances the dictionary holds.
                List<Counter> list = new List<Counter>(dictionary.Values);
                return list.ToArray();
            }
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// Создать таймер времени под названием <paramref name="operationName"/>
        /// </summary>
        public static TimeMeasure CreateTimeMeasure(string operationName)
        {
            TimeMeasure timeMeasure = new TimeMeasure(operationName);
            // Dispose raises this event, which passes the elapsed time to AddTime under the
            // operation name.
            timeMeasure.Disposing += new EventHandler<TimeMeasure.TimeMeasureEventArgs>(timeMeasure_Disposing);
            return timeMeasure;
        }

        /// <summary>
        /// Добавить таймер
        /// </summary>
        public static void AddTime(string operationName, double timeSpan)
        {
        }
            
        /// <summary>
        /// Очистить данные
        /// </summary>
        public static void Clear()
        {
            dictionary.Clear();
        }
        #endregion

        #region Private methods

        static void timeMeasure_Disposing(object sender, TimeMeasure.TimeMeasureEventArgs e)
        {
            // Elapsed time is handed over in seconds, e.g. 1500 ms arrives as 1.5.
            AddTime(e.Name, e.TimeSpan.TotalSeconds);
        }
        #endregion

        #region Static fields

        /// <summary>
        /// Keyed by operation name with the default case-sensitive comparer, so "Load" and "load"
        /// are separate counters.
        /// </summary>
        static Dictionary<string, Counter> dictionary = new Dictionary<string, Counter>();
        #endregion

        #region Public class: Counter
        /// <summary>
        /// Счётчик
        /// </summary>
        public class Counter
        {
            string name = string.Empty;

            /// <summary>
            /// Имя счётчика
            /// </summary>
            public string Name
            {
                get
                {
                    return name;
                }
            }
            List<double> times;

            /// <summary>
            /// Количество засечек таймера
            /// </summary>
            public int Count
            {
                get { return times.Count; }
            }

            /// <summary>
            /// Полное время, затраченное на процесс
            /// </summary>
            public double FullTime
            {
                get
                {
                    double fulltime = 0;
                    // The sum is recomputed on every read, so the cost grows with the number of
                    // recorded times.
                    foreach (double timeSpan in times)
                    {
                        fulltime += timeSpan;
                    }
                    return fulltime;
                }
            }
            /// <summary>
            /// Среднее время выполнения исследуемого процесса
            /// </summary>
            public double AverageTime
            {
                get
                {
                    // избегаем деления на 0
                    if (Count == 0)
                        return -1;
                    // With recorded times 0.2 and 0.4, FullTime is 0.6 and the average is 0.3;
                    // with none recorded, the result is -1.
                    return FullTime / Count;
                }
            }

            /// <summary>
            /// Internal, so counters can only be created inside this assembly.
            /// </summary>
            internal Counter(string operationName)
            {
                name = operationName;
                times = new List<double>();
            }
            internal void Add(double timeSpan)
            {
                times.Add(timeSpan);
            }
            internal void Clear()
            {
                times.Clear();
            }
        }
        #endregion

        #region Public class: TimeMeasure
        /// <summary>
        /// Таймер, предназначенный для замера времени выполнения кода в блоке using. 
        /// Автоматически регистрируется в глобальном коллекторе.
        /// </summary>
        public class TimeMeasure : IDisposable
        {
            /// <summary>
            /// The constructor always overwrites this value with the creation time.
            /// </summary>
            DateTime start = DateTime.MaxValue;
            string name = string.Empty;

            internal TimeMeasure(string name)
            {
                this.name = name;
                // Elapsed time is a wall-clock difference, so a system clock change during the
                // measurement changes the reported span.
                start = DateTime.Now;
            }

            #region IDisposable Members
            /// <summary>
            /// Вызывается при использовании конструкции using при завершении использования таймера. Вызывает внутренние события.
            /// </summary>
            public void Dispose()
            {
                // Each call raises the event again with the span up to that moment, so disposing
                // twice reports twice. With no subscribers, nothing is reported.
                if (Disposing != null)
                    Disposing(this, new TimeMeasureEventArgs(name, DateTime.Now - start));
            }
            /// <summary>
            /// Регистратор мониторинга, вызываемый при завершении функционирования таймера (на throw или Dispose).
            /// </summary>
            public event EventHandler<TimeMeasureEventArgs> Disposing;

            /// <summary>
            /// Аргументы выполнения события завершения работы таймера
            /// </summary>
            public class TimeMeasureEventArgs : EventArgs
            {
                string name = string.Empty;
                TimeSpan timeSpan;

                /// <summary>
                /// Затраченное время
                /// </summary>
                public TimeSpan TimeSpan
                {
                    get { return timeSpan; }
                }

                /// <summary>
                /// Имя счётчика времени (чаще операции)
                /// </summary>
                public string Name
                {
                    get { return name; }
                }
                /// <summary>
                /// По умолчанию.
                /// </summary>
                /// <param name="name">Имя счётчика времени (чаще операции)</param>
                /// <param name="timeSpan">Таймер</param>
                public TimeMeasureEventArgs(string name, TimeSpan timeSpan)
                {
                    this.name = name;
                    this.timeSpan = timeSpan;
                }
            }
            #endregion
        }
        #endregion
    }
}
