/*
 * Models a half-open integer interval [Start, End) with union, intersection, offset, inflate and
 * containment tests. The constructor turns every zero-length interval into (0, 0), so any empty
 * result equals Empty and IsEmpty only needs to test for zeros. Offset and Inflate first try
 * checked Int32 arithmetic; on overflow they repeat it in Int64 and clamp through FromLong. The
 * Contains overloads for IntervalF and IntervalD compare those intervals' inclusive End against
 * this exclusive End.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Представляет примитивный интервал на оси, ограниченный минимальным и максимальным значениями.
    /// Интервал считается открытым справа: [Start, End)
    /// </summary>
    /// <remarks>
    /// Распространённые имена: Range, Segment.
    /// </remarks>
    public struct IntervalI
    {
        /// <summary>
        /// Пустой интервал.
        /// </summary>
        public static readonly IntervalI Empty = new IntervalI();

        /// <summary>
        /// The full axis range [Int32.MinValue, Int32.MaxValue).
        /// </summary>
        public static readonly IntervalI MaxInterval = new IntervalI(Int32.MinValue, Int32.MaxValue);

        public static IntervalI Union(IntervalI first, IntervalI second)
        {
            // An empty side returns the other unchanged; otherwise the hull is formed, e.g. [0, 2)
            // and [5, 7) give [0, 7).
            if (first.IsEmpty) {
                return second;
            }
            if (second.IsEmpty) {
                return first;
            }
            return new IntervalI(
                Math.Min(first.Start, second.Start),
                Math.Max(first.End, second.End));
        } // Union

        public static IntervalI Intersection(IntervalI first, IntervalI second)
        {
            if (first.IsEmpty || second.IsEmpty) {
                return Empty;
            }
            // The overlap of [0, 5) and [3, 8) is start 3, end 5, giving [3, 5).
            Int32 start = (first.Start > second.Start) ? first.Start : second.Start;
            Int32 end = (first.End < second.End) ? first.End : second.End;
            // Touching intervals such as [0, 2) and [2, 4) give start = end = 2 and pass this
            // test, and the constructor then normalises them to Empty.
            if (start > end) {
                return Empty;
            }
            return new IntervalI(start, end);
        } // Intersection

        public static IntervalI Union(params IntervalI[] intervals)
        {
            // The cast selects the IEnumerable overload rather than recursing into this params
            // one.
            return Union((IEnumerable<IntervalI>)intervals);
        }

        public static IntervalI Intersection(params IntervalI[] intervals)
        {
            return Intersection((IEnumerable<IntervalI>)intervals);
        }

        public static IntervalI Union(IEnumerable<IntervalI> intervals)
        {
            // Inverted extreme seeds are overwritten by the first non-empty interval.
            Int32 start = Int32.MaxValue;
            Int32 end = Int32.MinValue;
            foreach (IntervalI interval in intervals) {
                if (interval.IsEmpty) {
                    continue;
                }
                if (interval.Start < start) {
                    start = interval.Start;
                }
                if (interval.End > end) {
                    end = interval.End;
                }
            }
            // Only possible when every item was empty or the sequence had none.
            if (start > end) {
                return Empty;
            }
            return new IntervalI(start, end);
        } // Union

        public static IntervalI Intersection(IEnumerable<IntervalI> intervals)
        {
            // The seed is [Int32.MinValue, Int32.MaxValue), so an empty sequence returns that full
            // range.
            Int32 start = Int32.MinValue;
            Int32 end = Int32.MaxValue;
            foreach (IntervalI interval in intervals) {
                if (interval.IsEmpty) {
                    return Empty;
                }
                if (interval.Start > start) {
                    start = interval.Start;
                }
                if (interval.End < end) {
                    end = interval.End;
                }
            }
            // Crossed bounds mean disjoint members; equal bounds fall through and become Empty in
            // the constructor.
            if (start > end) {
                return Empty;
            }
            return new IntervalI(start, end);
        } // Intersection

        /// <summary>
        /// Because End is exclusive, the largest number is stored as end + 1: {3, 7, 5} gives [3,
        /// 8).
        /// </summary>
        public static IntervalI FromNumbers(IEnumerable<Int32> numbers)
        {
            Int32 start = Int32.MaxValue;
            Int32 end = Int32.MinValue;
            foreach (Int32 number in numbers) {
                if (number < start) {
                    start = number;
                }
                if (number > end) {
                    end = number;
                }
            }
            // end + 1 would overflow here, so End stays at Int32.MaxValue.
            if (end == Int32.MaxValue) {
                return new IntervalI(start, Int32.MaxValue);
            }
            if (start <= end) {
                return new IntervalI(start, end + 1);
            }
            // Reached for an empty sequence, where start is still Int32.MaxValue and end is
            // Int32.MinValue.
            return Empty;
        } // FromNumbers

        /// <summary>
        /// Clamps each Int64 bound into Int32 range, e.g. Int32.MaxValue + 5 becomes
        /// Int32.MaxValue; if both clamp to the same limit, the constructor yields Empty.
        /// </summary>
        internal static IntervalI FromLong(Int64 start, Int64 end)
        {
            if (start < Int32.MinValue) {
                start = Int32.MinValue;
            } else if (start > Int32.MaxValue) {
                start = Int32.MaxValue;
            }
            if (end < Int32.MinValue) {
                end = Int32.MinValue;
            } else if (end > Int32.MaxValue) {
                end = Int32.MaxValue;
            }
            // After clamping, both casts are lossless, and the clamping keeps start ≤ end whenever
            // the input had it.
            return new IntervalI((Int32)start, (Int32)end);
        }

        /// <summary>
        /// Начало интервала.
        /// </summary>
        public Int32 Start { get; set; }

        /// <summary>
        /// Конец интервала.
        /// </summary>
        /// <remarks>
        /// Конец интервала не включается в размер интервала, т.е. !Contains(End) &amp;&amp; Contains(End-1)
        /// </remarks>
        public Int32 End { get; set; }

        /// <summary>
        /// True, если интервал пуст.
        /// </summary>
        public Boolean IsEmpty
        {
            // The constructor maps every zero-length interval to zeros, so this test catches each
            // empty interval.
            get { return this.Start == 0 && this.End == 0; }
        }

        /// <summary>
        /// Ширина интервала. Значение равно End - Start.
        /// </summary>
        /// <value>Ширина интервала.</value>
        public Int32 Size
        {
            // Counts the integers covered: [2, 7) has size 5, covering 2 through 6, and Empty has
            // size 0.
            get { return this.End - this.Start; }
        }


        public IntervalI(Int32 start, Int32 end)
        {
            // Equal bounds are accepted here and only reversed bounds throw.
            if (end < start) {
                throw new ArgumentException();
            }
            // A zero-length interval such as (5, 5) is stored as (0, 0), making it equal to Empty.
            if (start == end) {
                this.Start = 0;
                this.End = 0;
            } else {
                this.Start = start;
                this.End = end;
            }
        } // IntervalI()

        public Boolean IntersectsWith(IntervalI otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty) {
                return false;
            }
            // This returns false when the intervals only share the exclusive end point, such
            // as [0, 2) and [2, 4).
            return otherInterval.Start < this.End && this.Start < otherInterval.End;
        } // IntersectsWith

        /// <summary>
        /// Сдвигает интервал на заданное расстояние.
        /// </summary>
        /// <param name="offset">Сдвиг интервала.</param>
        public IntervalI Offset(Int32 offset)
        {
            if (Double.IsNaN(offset) || Double.IsInfinity(offset)) {
                throw new ArgumentException();
            }
            // Shifting Empty keeps it Empty, because (0, 0) must not move to a non-zero point.
            if (this.IsEmpty) {
                return Empty;
            }
            try {
                // checked makes the additions throw OverflowException instead of wrapping, which
                // hands control to the catch block.
                return checked(new IntervalI(this.Start + offset, this.End + offset));
            } catch {
                // The sums are redone in Int64 and clamped: [2147483640, 2147483647) shifted by 10
                // gives two values above Int32.MaxValue, both clamp to it, and the result is
                // Empty.
                return IntervalI.FromLong((Int64)this.Start + offset, (Int64)this.End + offset);
            }
        } // Offset

        /// <summary>
        /// Возвращает интервал с увеличенными границами.
        /// Если дельта отрицательная, а модуль дельты не меньше половины Size, 
        /// то возвращается Empty.
        /// При попытке выполнить Inflate для Empty вылетает InvalidOperationException.
        /// </summary>
        /// <param name="delta">Значение, на которое следует уменьшить или увеличить интервал.</param>
        public IntervalI Inflate(Int32 delta)
        {
            // The catch block below catches every exception, including the
            // InvalidOperationException thrown here, so it repeats the emptiness test to raise it
            // again.
            try {
                if (this.IsEmpty) {
                    throw new InvalidOperationException();
                }
                // Shrinking must leave a positive size: [0, 10) with delta -5 gives Empty, and
                // with -4 gives [4, 6). checked sends delta = Int32.MinValue, whose negation
                // overflows, to the Int64 path.
                if (delta < 0 && this.Size <= checked((0 - delta) * 2)) {
                    return Empty;
                }
                return checked(new IntervalI(this.Start-delta, this.End+delta));
            } catch {
                if (this.IsEmpty) {
                    throw new InvalidOperationException();
                }
                // In Int64 the doubled magnitude cannot overflow; for delta = Int32.MinValue it is
                // 2^32, which exceeds any Int32 size, so the result is Empty.
                if (delta < 0 && this.Size <= -(Int64)delta * 2) {
                    return Empty;
                }
                // Overflowing bounds clamp to the Int32 limits: [0, 10) grown by Int32.MaxValue
                // gives [-2147483647, 2147483647).
                return IntervalI.FromLong((Int64)this.Start-delta, (Int64)this.End+delta);
            }
        } // Inflate

        public IntervalI UnionWith(Int32 start, Int32 end)
        {
            // The constructor throws on end < start and turns equal bounds into Empty, which the
            // union then skips.
            return Union(this, new IntervalI(start, end));
        } // UnionWith

        public IntervalI IntersectBy(Int32 start, Int32 end)
        {
            // Equal bounds become Empty in the constructor, so the intersection is then Empty.
            return Intersection(this, new IntervalI(start, end));
        } // IntersectBy

        public IntervalI UnionWith(IntervalI otherInterval)
        {
            return Union(this, otherInterval);
        } // UnionWith

        public IntervalI IntersectBy(IntervalI otherInterval)
        {
            return Intersection(this, otherInterval);
        } // IntersectBy

        public Boolean Contains(IntervalI otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty) {
                return false;
            }
            // With both ends exclusive, !(End > this.End) is the same as End ≤ this.End, so [2, 5)
            // lies within [0, 5).
            return otherInterval.Start >= this.Start && !(otherInterval.End > this.End);
        } // Contains

        public Boolean Contains(IntervalF otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty) {
                return false;
            }
            // The other interval's End is compared with <= against this exclusive End, so the
            // closed [0, 10] is reported as inside [0, 10).
            return otherInterval.Start >= this.Start && otherInterval.End <= this.End;
        } // Contains

        public Boolean Contains(IntervalD otherInterval)
        {
            if (this.IsEmpty || otherInterval.IsEmpty) {
                return false;
            }
            // Same comparison as the IntervalF overload, with Int32 bounds widened to Double.
            return otherInterval.Start >= this.Start && otherInterval.End <= this.End;
        } // Contains

        public Boolean Contains(Int32 number)
        {
            if (this.IsEmpty) {
                return false;
            }
            // End is excluded: [0, 5) holds 0 through 4.
            return number >= this.Start && number < this.End;
        } // Contains

        public Boolean Contains(Double number)
        {
            if (this.IsEmpty) {
                return false;
            }
            // The same half-open test for fractional values: 4.5 is inside [0, 5) and 5.0 is not.
            return number >= this.Start && number < this.End;
        } // Contains

        public override String ToString()
        {
            // Formats with the current culture, e.g. "0..5".
            return String.Format("{0}..{1}", this.Start, this.End);
        } // ToString
    } // class IntervalI
} // namespace Cylevo.InterMap
