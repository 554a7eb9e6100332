/*
 * Models a closed interval of Single values with the same operations as IntervalD and the same
 * encoding of Empty as both bounds zero. Unions skip empty inputs, intersections collapse to Empty
 * on any empty input, and only the constructor checks for NaN and reversed bounds. Transform works
 * in Double and narrows the new bounds back to Single. The Contains overloads accept IntervalD and
 * Double arguments as well, comparing them against the widened Single bounds.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Представляет примитивный интервал на оси, ограниченный минимальным и максимальным значениями.
    /// </summary>
    public struct IntervalF
    {
        /// <summary>
        /// Пустой интервал.
        /// </summary>
        public static readonly IntervalF Empty = new IntervalF();

        /// <summary>
        /// Бесконечный интервал [-∞; +∞].
        /// </summary>
        public static readonly IntervalF Infinite = new IntervalF(Single.NegativeInfinity, Single.PositiveInfinity);

        /// <summary>
        /// Returns the other argument when one is empty, otherwise the hull of both, e.g. [0, 1]
        /// and [4, 5] give [0, 5].
        /// </summary>
        public static IntervalF Union(IntervalF first, IntervalF second)
        {
            if (first.IsEmpty)
            {
                return second;
            }
            if (second.IsEmpty)
            {
                return first;
            }
            return new IntervalF(Math.Min(first.Start, second.Start), Math.Max(first.End, second.End));
        } // Union

        public static IntervalF Intersection(IntervalF first, IntervalF second)
        {
            if (first.IsEmpty || second.IsEmpty)
            {
                return Empty;
            }
            // The overlap runs from the larger Start to the smaller End; [0, 3] and [2, 5] give
            // [2, 3].
            Single start = Math.Max(first.Start, second.Start);
            Single end = Math.Min(first.End, second.End);
            // Disjoint inputs would make the constructor throw, so they are mapped to Empty here;
            // touching inputs give a point.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalF(start, end);
        } // Intersection

        public static IntervalF Union(params IntervalF[] intervals)
        {
            // The cast routes the call to the IEnumerable overload instead of back into this
            // params method.
            return Union((IEnumerable<IntervalF>)intervals);
        }

        public static IntervalF Intersection(params IntervalF[] intervals)
        {
            return Intersection((IEnumerable<IntervalF>)intervals);
        }

        public static IntervalF Union(IEnumerable<IntervalF> intervals)
        {
            // The inverted infinite seed is replaced by the first non-empty interval's bounds.
            Single start = Single.PositiveInfinity;
            Single end = Single.NegativeInfinity;
            foreach (IntervalF interval in intervals)
            {
                if (interval.IsEmpty)
                {
                    continue;
                }
                if (interval.Start < start)
                {
                    start = interval.Start;
                }
                if (interval.End > end)
                {
                    end = interval.End;
                }
            }
            // Still inverted only if every item was empty or the sequence had none.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalF(start, end);
        } // Union

        public static IntervalF Intersection(IEnumerable<IntervalF> intervals)
        {
            // Starts from the Infinite bounds, so an empty sequence yields Infinite.
            Single start = Single.NegativeInfinity;
            Single end = Single.PositiveInfinity;
            foreach (IntervalF interval in intervals)
            {
                // Any empty member ends the scan with Empty.
                if (interval.IsEmpty)
                {
                    return Empty;
                }
                if (interval.Start > start)
                {
                    start = interval.Start;
                }
                if (interval.End < end)
                {
                    end = interval.End;
                }
            }
            // Crossed bounds mean two members do not overlap, e.g. [0, 1] and [2, 3].
            if (start > end)
            {
                return Empty;
            }
            return new IntervalF(start, end);
        } // Intersection

        /// <summary>
        /// Builds the tightest closed interval over the numbers, e.g. {2, 7, 4} gives [2, 7]; NaN
        /// fails both comparisons and is skipped.
        /// </summary>
        public static IntervalF FromNumbers(IEnumerable<Single> numbers)
        {
            Single start = Single.PositiveInfinity;
            Single end = Single.NegativeInfinity;
            foreach (Single number in numbers)
            {
                if (number < start)
                {
                    start = number;
                }
                if (number > end)
                {
                    end = number;
                }
            }
            // No number set the bounds, so the input was empty or held only NaN.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalF(start, end);
        } // FromNumbers

        /// <summary>
        /// Начало интервала.
        /// </summary>
        public Single Start { get; set; }

        /// <summary>
        /// Конец интервала.
        /// </summary>
        public Single End { get; set; }

        /// <summary>
        /// True, если интервал пуст.
        /// </summary>
        public Boolean IsEmpty
        {
            // Zero for both bounds marks emptiness, so the point [0, 0] reads as Empty.
            get { return this.Start == 0 && this.End == 0; }
        }

        /// <summary>
        /// True, если интервал конечен.
        /// </summary>
        public Boolean IsFinite
        {
            // Empty counts as finite; a half-infinite interval is neither finite nor infinite.
            get { return this.Start > Single.NegativeInfinity && this.End < Single.PositiveInfinity; }
        }

        /// <summary>
        /// True, если интервал бесконечен.
        /// </summary>
        public Boolean IsInfinite
        {
            get { return this.Start == Single.NegativeInfinity && this.End == Single.PositiveInfinity; }
        }

        /// <summary>
        /// Ширина интервала. Значение равно End - Start.
        /// </summary>
        /// <value>Ширина интервала.</value>
        public Single Size
        {
            // Computed in Single; Infinite gives +∞, and Empty or a point gives 0.
            get { return this.End - this.Start; }
        }

        public IntervalF(Single start, Single end)
        {
            // NaN would defeat every comparison used elsewhere, so it is rejected.
            if (Single.IsNaN(start))
            {
                throw new ArgumentException();
            }
            if (Single.IsNaN(end))
            {
                throw new ArgumentException();
            }
            // Equal bounds are allowed and form a single point.
            if (end < start)
            {
                throw new ArgumentException();
            }
            this.Start = start;
            this.End = end;
        } // IntervalF()

        public Boolean IntersectsWith(IntervalF otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty)
            {
                return false;
            }
            // Closed bounds make touching intervals such as [0, 2] and [2, 4] count as
            // intersecting.
            return otherInterval.Start <= this.End && this.Start <= otherInterval.End;
        } // IntersectsWith

        /// <summary>
        /// The float bounds are promoted to Double for x * scale + offset, and each result is cast
        /// back to Single, so it may round, e.g. 0.1 becomes the nearest Single, or become an
        /// infinity when out of range.
        /// </summary>
        public IntervalF Transform(Double scale, Double offset)
        {
            // The offset is tested first, so a NaN or infinite offset throws even for Empty.
            if (Double.IsNaN(offset) || Double.IsInfinity(offset))
            {
                throw new ArgumentException();
            }
            if (this.IsEmpty)
            {
                return Empty;
            }
            if (scale > 0)
            {
                return new IntervalF((Single)(this.Start * scale + offset), (Single)(this.End * scale + offset));
            }
            if (scale < 0)
            {
                // A negative scale flips order, so the bounds are swapped; [1, 3] with scale -2
                // and offset 1 gives [-5, -1].
                return new IntervalF((Single)(this.End * scale + offset), (Single)(this.Start * scale + offset));
            }
            // A zero scale ends here, and so does a NaN scale, since it passes neither test.
            throw new ArgumentException();
        } // Transform

        /// <summary>
        /// Возвращает интервал с увеличенными границами.
        /// Если дельта отрицательная, а модуль дельты не меньше половины Size, 
        /// то возвращается Empty.
        /// При попытке выполнить Inflate для Empty вылетает InvalidOperationException.
        /// </summary>
        /// <param name="delta">Значение, на которое следует уменьшить или увеличить интервал.</param>
        public IntervalF Inflate(Single delta)
        {
            if (this.IsEmpty)
            {
                throw new InvalidOperationException();
            }
            // Negative delta shrinks from both sides and must leave a positive size: [0, 10] with
            // delta -4 gives [4, 6], while delta -5 gives Empty.
            if (delta >= 0 || this.Size > -delta * 2)
            {
                return new IntervalF(this.Start - delta, this.End + delta);
            }
            return Empty;
        } // Inflate

        public IntervalF UnionWith(Single start, Single end)
        {
            // Invalid bounds throw in the constructor before the union runs.
            return Union(this, new IntervalF(start, end));
        } // UnionWith

        public IntervalF IntersectBy(Single start, Single end)
        {
            // Invalid bounds throw in the constructor before the intersection runs.
            return Intersection(this, new IntervalF(start, end));
        } // IntersectBy

        public IntervalF UnionWith(IntervalF otherInterval)
        {
            return Union(this, otherInterval);
        } // UnionWith

        public IntervalF IntersectBy(IntervalF otherInterval)
        {
            return Intersection(this, otherInterval);
        } // IntersectBy

        public Boolean Contains(IntervalF otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty)
            {
                return false;
            }
            // Closed on both sides, so equal intervals and shared endpoints count as contained.
            return otherInterval.Start >= this.Start && otherInterval.End <= this.End;
        } // Contains

        public Boolean Contains(IntervalD otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty)
            {
                return false;
            }
            // The Single bounds widen exactly to Double, so [0, 1] does not contain [0,
            // 1.0000001].
            return otherInterval.Start >= this.Start && otherInterval.End <= this.End;
        } // Contains

        public Boolean Contains(Double number)
        {
            if (this.IsEmpty)
            {
                return false;
            }
            // Both endpoints are inside; the number is compared against the widened bounds.
            return number >= this.Start && number <= this.End;
        } // Contains

        public override String ToString()
        {
            // The invariant culture keeps a period as the decimal separator in the output.
            return FormattableString.Invariant($"{this.Start}..{this.End}");
        } // ToString
    } // class IntervalF
} // namespace Cylevo.InterMap
