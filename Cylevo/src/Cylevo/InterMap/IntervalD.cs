/*
 * Models a closed interval of doubles on one axis, together with union, intersection, scaling and
 * containment tests. The default value, with both bounds zero, serves as Empty, and every
 * operation tests IsEmpty first: unions skip empty inputs, and intersections return Empty when any
 * input is empty. Only the constructor validates bounds, rejecting NaN and End < Start, while the
 * auto-property setters store whatever they are given. Conversion to IntervalF narrows each bound
 * to Single, and the reverse conversion is implicit and widens them.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Представляет примитивный интервал на оси, ограниченный минимальным и максимальным значениями.
    /// Интервал считается закрытым слева и справа: [Start, End]
    /// </summary>
    /// <remarks>
    /// Распространённые имена: Range, Segment.
    /// </remarks>
    public struct IntervalD
    {
        /// <summary>
        /// Пустой интервал.
        /// </summary>
        public static readonly IntervalD Empty = new IntervalD();

        /// <summary>
        /// Бесконечный интервал [-∞; +∞].
        /// </summary>
        public static readonly IntervalD Infinite = new IntervalD(Double.NegativeInfinity, Double.PositiveInfinity);

        /// <summary>
        /// Each bound is cast to Single, so precision may be lost and a magnitude beyond Single's
        /// range becomes an infinity; the result then passes through the IntervalF constructor
        /// checks.
        /// </summary>
        public static explicit operator IntervalF(IntervalD intervalD)
        {
            return new IntervalF((Single)intervalD.Start, (Single)intervalD.End);
        }

        /// <summary>
        /// Widening Single to Double is exact, so no bound changes and the conversion can stay
        /// implicit.
        /// </summary>
        public static implicit operator IntervalD(IntervalF intervalF)
        {
            return new IntervalD(intervalF.Start, intervalF.End);
        } // implicit operator IntervalD

        /// <summary>
        /// An empty argument returns the other one unchanged; otherwise the result is the hull
        /// spanning both, gap included, e.g. [0, 1] and [5, 6] give [0, 6].
        /// </summary>
        public static IntervalD Union(IntervalD first, IntervalD second)
        {
            if (first.IsEmpty)
            {
                return second;
            }
            if (second.IsEmpty)
            {
                return first;
            }
            return new IntervalD(Math.Min(first.Start, second.Start), Math.Max(first.End, second.End));
        } // Union

        public static IntervalD Intersection(IntervalD first, IntervalD second)
        {
            if (first.IsEmpty || second.IsEmpty)
            {
                return Empty;
            }
            // The overlap runs from the larger Start to the smaller End; for [0, 3] and [2, 5]
            // that is [2, 3].
            Double start = Math.Max(first.Start, second.Start);
            Double end = Math.Min(first.End, second.End);
            // Disjoint inputs give start > end, which the constructor would reject; touching
            // inputs such as [0, 2] and [2, 4] pass and give the single point [2, 2].
            if (start > end)
            {
                return Empty;
            }
            return new IntervalD(start, end);
        } // Intersection

        public static IntervalD Union(params IntervalD[] intervals)
        {
            // The cast selects the IEnumerable overload; without it the call would bind back to
            // this params overload, since the array matches it exactly.
            return Union((IEnumerable<IntervalD>)intervals);
        }

        public static IntervalD Intersection(params IntervalD[] intervals)
        {
            return Intersection((IEnumerable<IntervalD>)intervals);
        }

        public static IntervalD Union(IEnumerable<IntervalD> intervals)
        {
            // Seeding with +∞ and −∞ lets the first non-empty interval set both bounds.
            Double start = Double.PositiveInfinity;
            Double end = Double.NegativeInfinity;
            foreach (IntervalD interval in intervals)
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
            // The bounds are still inverted only when no non-empty item was seen, including an
            // empty sequence, so the result is Empty.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalD(start, end);
        } // Union

        public static IntervalD Intersection(IEnumerable<IntervalD> intervals)
        {
            // The seed is the Infinite interval, so an empty sequence yields Infinite rather than
            // Empty.
            Double start = Double.NegativeInfinity;
            Double end = Double.PositiveInfinity;
            foreach (IntervalD interval in intervals)
            {
                // A single empty member makes the whole intersection empty, so the scan stops
                // there.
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
            // Crossed bounds mean some two members do not overlap, e.g. [0, 1] and [2, 3] give
            // start 2 > end 1.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalD(start, end);
        } // Intersection

        /// <summary>
        /// Returns the smallest closed interval holding every number, e.g. {3, -1, 2} gives [-1,
        /// 3]; NaN compares false both ways and is skipped.
        /// </summary>
        public static IntervalD FromNumbers(IEnumerable<Double> numbers)
        {
            Double start = Double.PositiveInfinity;
            Double end = Double.NegativeInfinity;
            foreach (Double number in numbers)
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
            // Nothing set the bounds, so the input was empty or held only NaN.
            if (start > end)
            {
                return Empty;
            }
            return new IntervalD(start, end);
        } // FromNumbers

        /// <summary>
        /// Начало интервала.
        /// </summary>
        public Double Start { get; set; }

        /// <summary>
        /// Конец интервала.
        /// </summary>
        public Double End { get; set; }

        /// <summary>
        /// True, если интервал пуст.
        /// </summary>
        public Boolean IsEmpty
        {
            // Emptiness is encoded as both bounds equal to zero, which matches the default struct,
            // so the point interval [0, 0] reads as Empty.
            get { return this.Start == 0 && this.End == 0; }
        }

        /// <summary>
        /// True, если интервал конечен.
        /// </summary>
        public Boolean IsFinite
        {
            // Empty counts as finite here; an interval with only one infinite bound is neither
            // finite nor infinite.
            get { return this.Start > Double.NegativeInfinity && this.End < Double.PositiveInfinity; }
        }

        /// <summary>
        /// True, если интервал бесконечен.
        /// </summary>
        public Boolean IsInfinite
        {
            get { return this.Start == Double.NegativeInfinity && this.End == Double.PositiveInfinity; }
        }

        /// <summary>
        /// Ширина интервала. Значение равно End - Start.
        /// </summary>
        /// <value>Ширина интервала.</value>
        public Double Width
        {
            // Infinite gives +∞, and Empty or any point interval gives 0.
            get { return this.End - this.Start; }
        }

        public IntervalD(Double start, Double end)
        {
            // NaN would make every comparison in the other members false, so it is rejected up
            // front.
            if (Double.IsNaN(start))
            {
                throw new ArgumentException();
            }
            if (Double.IsNaN(end))
            {
                throw new ArgumentException();
            }
            // Equal bounds are accepted and form a closed single-point interval.
            if (end < start)
            {
                throw new ArgumentException();
            }
            this.Start = start;
            this.End = end;
        } // IntervalD()

        public Boolean IntersectsWith(IntervalD otherInterval)
        {
            // An empty interval never intersects anything, not even itself.
            if (this.IsEmpty || otherInterval.IsEmpty)
            {
                return false;
            }
            // Both bounds are inclusive, so intervals that only touch, such as [0, 2] and [2, 4],
            // do intersect.
            return otherInterval.Start <= this.End && this.Start <= otherInterval.End;
        } // IntersectsWith

        public IntervalD Transform(Double scale, Double offset)
        {
            // The offset is checked before the emptiness test, so an offset of NaN or ±∞ throws
            // even on Empty.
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
                return new IntervalD(this.Start * scale + offset, this.End * scale + offset);
            }
            // A negative scale reverses order, so the bounds are swapped to keep Start ≤ End; [1,
            // 3] with scale -2 and offset 1 gives [-5, -1].
            if (scale < 0)
            {
                return new IntervalD(this.End * scale + offset, this.Start * scale + offset);
            }
            // Reached for a zero scale, and also for a NaN scale, which fails both comparisons
            // above.
            throw new ArgumentException();
        } // Transform

        /// <summary>
        /// Возвращает интервал с увеличенными границами.
        /// Если дельта отрицательная, а модуль дельты не меньше половины Width, 
        /// то возвращается Empty.
        /// При попытке выполнить Inflate для Empty вылетает InvalidOperationException.
        /// </summary>
        /// <param name="delta">Значение, на которое следует уменьшить или увеличить интервал.</param>
        public IntervalD Inflate(Double delta)
        {
            if (this.IsEmpty)
            {
                throw new InvalidOperationException();
            }
            // Growth always succeeds; shrinking succeeds only while the width stays positive. For
            // [0, 10], delta -4 gives [4, 6], while delta -5 needs 10 > 10, fails, and returns
            // Empty.
            if (delta >= 0 || this.Width > -delta * 2)
            {
                return new IntervalD(this.Start - delta, this.End + delta);
            }
            return Empty;
        } // Inflate

        public IntervalD UnionWith(Double start, Double end)
        {
            // The bounds go through the constructor first, so NaN or end < start throws before any
            // union is formed.
            return Union(this, new IntervalD(start, end));
        } // UnionWith

        public IntervalD IntersectBy(Double start, Double end)
        {
            // As with UnionWith, invalid bounds throw in the constructor before the intersection
            // is taken.
            return Intersection(this, new IntervalD(start, end));
        } // IntersectBy

        public IntervalD UnionWith(IntervalD otherInterval)
        {
            return Union(this, otherInterval);
        } // UnionWith

        public IntervalD IntersectBy(IntervalD otherInterval)
        {
            return Intersection(this, otherInterval);
        } // IntersectBy

        /// <summary>
        /// An empty interval on either side gives false.
        /// </summary>
        public Boolean Contains(IntervalD otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty)
            {
                return false;
            }
            // Both intervals are closed, so an equal interval or one sharing an endpoint counts as
            // contained.
            return otherInterval.Start >= this.Start && otherInterval.End <= this.End;
        } // Contains

        public Boolean Contains(Double number)
        {
            if (this.IsEmpty)
            {
                return false;
            }
            // Both endpoints count as inside, e.g. 3 is in [1, 3].
            return number >= this.Start && number <= this.End;
        } // Contains

        public IntervalF ToIntervalF()
        {
            // Narrows each bound to Single, the same way as the explicit conversion operator.
            return new IntervalF((Single)this.Start, (Single)this.End);
        } // ToIntervalF()

        public override String ToString()
        {
            // The invariant culture keeps a period as the decimal separator, e.g. "1.5..2",
            // whatever the thread's culture.
            return FormattableString.Invariant($"{this.Start}..{this.End}");
        } // ToString
    } // class IntervalD
} // namespace Cylevo.InterMap
