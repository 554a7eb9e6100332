using System;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Набор методов расширения для однородных рядов.
    /// </summary>
    public static class SeriesExtensions
    {
        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="action">
        /// Действие. Параметром является индекс в ряде.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, Action<Int32> action)
        {
            int n = series.Count;
            for (int i = 0; i < n; i++)
            {
                action(i);
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, Action<Int32, Double> action)
        {
            int n = series.Count;
            double step = series.Step;
            double x = series.Start;
            for (int i = 0; i < n; i++)
            {
                action(i, x);
                // The position is built up by adding the step, so rounding error grows with the
                // index; starting at i0 uses Start + i0 * step.
                x += step;
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса, третий - значение в позиции.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, Action<Int32, Double, Single> action)
        {
            int n = series.Count;

            double x = series.Start;
            // data must hold at least Count elements.
            float[] data = series.Data;
            double step = series.Step;
            for (int i = 0; i < n; i++)
            {
                action(i, x, data[i]);

                x += step;
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="indexInterval">
        /// Интервал индексов.
        /// </param>
        /// <param name="action">
        /// Действие. Параметром является индекс в ряде.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, IntervalI indexInterval, Action<Int32> action)
        {
            // The interval is clipped to 0..Count, so an out-of-range interval is safe and an
            // empty one does nothing.
            int n = Math.Min(indexInterval.End, series.Count);

            int i = Math.Max(indexInterval.Start, 0), e = n;
            for (; i < e; i++)
            {
                action(i);
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="indexInterval">
        /// Интервал индеков.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, IntervalI indexInterval, Action<Int32, Double> action)
        {
            int i = Math.Max(indexInterval.Start, 0);
            int n = Math.Min(indexInterval.End, series.Count);
            double step = series.Step;
            double x = series.Start + (i * step);
            for (; i < n; i++)
            {
                action(i, x);
                x += step;
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="indexInterval">
        /// Интервал индексов.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса, третий - значение в позиции.
        /// </param>
        public static void ForEachIndexDo(this SeriesF series, IntervalI indexInterval, Action<Int32, Double, Single> action)
        {
            int i = Math.Max(indexInterval.Start, 0);
            int n = Math.Min(indexInterval.End, series.Count);
            double step = series.Step;
            double x = series.Start + (i * step);
            float[] data = series.Data;
            for (; i < n; i++)
            {
                action(i, x, data[i]);
                x += step;
            }
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="positionInterval">
        /// Интервал позиций.
        /// </param>
        /// <param name="action">
        /// Действие. Параметром является индекс в ряде.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, IntervalD positionInterval, Action<Int32> action)
        {
            IntervalI iInterval = series.GetIndexInterval(positionInterval);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="positionInterval">
        /// Интервал позиций.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, IntervalD positionInterval, Action<Int32, Double> action)
        {
            IntervalI iInterval = series.GetIndexInterval(positionInterval);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="positionInterval">
        /// Интервал позиций.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса, третий - значение в позиции.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, IntervalD positionInterval, Action<Int32, Double, Single> action)
        {
            IntervalI iInterval = series.GetIndexInterval(positionInterval);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="startPosition">
        /// Начальная позиция интервала.
        /// </param>
        /// <param name="endPosition">
        /// Конечная позиция интервала.
        /// </param>
        /// <param name="action">
        /// Действие. Параметром является индекс в ряде.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, double startPosition, double endPosition, Action<Int32> action)
        {
            IntervalI iInterval = series.GetIndexInterval(startPosition, endPosition);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="startPosition">
        /// Начальная позиция интервала.
        /// </param>
        /// <param name="endPosition">
        /// Конечная позиция интервала.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, double startPosition, double endPosition, Action<Int32, Double> action)
        {
            IntervalI iInterval = series.GetIndexInterval(startPosition, endPosition);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Выполняет действие для каждого индекса ряда, попадающего в интервал позиций.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="startPosition">
        /// Начальная позиция интервала.
        /// </param>
        /// <param name="endPosition">
        /// Конечная позиция интервала.
        /// </param>
        /// <param name="action">
        /// Действие. Первый параметр - индекс, второй - позиция индекса, третий - значение в позиции.
        /// </param>
        public static void ForEachPositionDo(this SeriesF series, double startPosition, double endPosition, Action<Int32, Double, Single> action)
        {
            IntervalI iInterval = series.GetIndexInterval(startPosition, endPosition);
            series.ForEachIndexDo(iInterval, action);
        }

        /// <summary>
        /// Возвращает интервал индексов элементов, позиции которых попадают между двумя заданными.
        /// </summary>
        /// <param name="series">
        /// Целевой ряд.
        /// </param>
        /// <param name="startPosition">
        /// Начальная позиция интервала.
        /// </param>
        /// <param name="endPosition">
        /// Конечная позиция интервала.
        /// </param>
        /// <param name="epsilon">
        /// Дополняет интервал таким образом, что начальная и конечная точки вычисляются с этой точностью.
        /// </param>
        /// <returns>
        /// <b>IntervalI</b> - интервал индексов позиций.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Если начальная позиция больше конечной.
        /// </exception>
        public static IntervalI GetIndexInterval(
            this SeriesF series,
            double startPosition,
            double endPosition,
            double epsilon = 0.001)
        {
            if (startPosition > endPosition)
            {
                throw new ArgumentException();
            }

            // The start is rounded up and the end rounded down, plus 1 to make it exclusive, with
            // epsilon allowing for rounding. E.g. Start 0, step 0.5, positions 1..2 give iS = 2
            // and iE = 5, so indices 2, 3 and 4.
            int iS = (int)Math.Ceiling(((startPosition - series.Start) * series.InvStep) - epsilon);
            int iE = (int)Math.Floor(((endPosition - series.Start) * series.InvStep) + epsilon) + 1;

            if (iS < 0)
            {
                iS = 0;
            }

            if (iE > series.Count)
            {
                iE = series.Count;
            }

            // Ranges that are reversed after clipping, or that miss the series, come back as
            // IntervalI.Empty.
            if (iE > iS)
            {
                return new IntervalI(iS, iE);
            }

            return IntervalI.Empty;
        }

        /// <summary>
        /// Возвращает интервал индексов элементов, позиции которых попадают между двумя заданными.
        /// </summary>
        /// <param name="series">
        /// Исходный ряд.
        /// </param>
        /// <param name="positionInterval">
        /// Интервал.
        /// </param>
        /// <param name="epsilon">
        /// Дополняет интервал таким образом, что начальная и конечная точки вычисляются с этой точностью.
        /// </param>
        /// <returns>
        /// <b>IntervalI</b> - интервал индексов позиций.
        /// </returns>
        public static IntervalI GetIndexInterval(this SeriesF series, IntervalD positionInterval, double epsilon = 0.001)
        {
            // Unlike the overload taking two positions, a reversed range here gives an empty
            // result instead of throwing.
            if (positionInterval.IsEmpty)
            {
                return IntervalI.Empty;
            }

            int iS = (int)Math.Ceiling(((positionInterval.Start - series.Start) * series.InvStep) - epsilon);
            int iE = (int)Math.Floor(((positionInterval.End - series.Start) * series.InvStep) + epsilon) + 1;

            if (iS < 0)
            {
                iS = 0;
            }

            if (iE > series.Count)
            {
                iE = series.Count;
            }

            if (iE > iS)
            {
                return new IntervalI(iS, iE);
            }

            return IntervalI.Empty;
        }
    }
}
