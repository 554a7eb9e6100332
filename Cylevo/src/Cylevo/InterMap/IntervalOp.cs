using System;
using System.Collections.Generic;

namespace Cylevo.InterMap
{
    public static class IntervalOp
    {
        /// <summary>
        /// The intervals must be sorted by Start. The method yields the uncovered pieces of bounds
        /// in order, and yields nothing for empty bounds.
        /// </summary>
        public static IEnumerable<IntervalF> GetGaps(
            IEnumerable<IntervalF> orderedIntervals, IntervalF bounds)
        {
            if (bounds.IsEmpty) {
                yield break;
            }
            using (IEnumerator<IntervalF> enumerator = orderedIntervals.GetEnumerator()) {
                Single position = bounds.Start;
                while (enumerator.MoveNext()) {
                    // Stretches that were already covered are skipped, so overlapping input does
                    // not produce negative gaps.
                    if (enumerator.Current.End <= position) {
                        // Интервал пуст или находится целиком до текущей позиции
                        // на оси, переходим к следующему интервалу
                        continue;
                    }
                    if (enumerator.Current.IsEmpty) {
                        // Интервал пуст.
                        // Переходим к следующему интервалу.
                        continue;
                    }
                    // Empty entries have Start 0, which is why they are filtered out above before
                    // this comparison.
                    if (enumerator.Current.Start > position) {
                        // Интервалы отделены промежутком
                        if (enumerator.Current.Start > bounds.End) {
                            // И интервал расположен за пределами оси
                            // Прерываем итерацию
                            break;
                        } else {
                            // Возвращаем текущий промежуток
                            yield return new IntervalF(position, enumerator.Current.Start);
                        }
                    }
                    // Текущие позиция на оси теперь находится в конце текущего интервала
                    position = enumerator.Current.End;
                } // while
                // The final gap runs from the last covered end up to the end of bounds.
                if (position < bounds.End) {
                    // Добавляем последний промежуток
                    yield return new IntervalF(position, bounds.End);
                }
            } // using
        } // GetGaps
    } // class IntervalOp
} // namespace Cylevo.InterMap
