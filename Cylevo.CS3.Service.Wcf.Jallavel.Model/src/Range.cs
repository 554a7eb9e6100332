/*
 * An interval of doubles with flags saying whether each end is included. Contains tests a value
 * against the interval, and ToString prints it as text. The parameterless constructor creates the
 * whole real line with both ends included.
 */
using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class Range
    {
        /// <summary>
        /// With both ends infinite and included, Contains returns true for every value except NaN,
        /// because comparisons with NaN are false.
        /// </summary>
        public Range()
            : this(double.NegativeInfinity, double.PositiveInfinity, true, true)
        {
        }

        /// <summary>
        /// The limits are not checked. If lowerLimit is greater than upperLimit, Contains returns
        /// false for every value.
        /// </summary>
        public Range(double lowerLimit, double upperLimit, bool includeLowerLimit, bool includeUpperLimit)
        {
            this.UpperLimit = upperLimit;
            this.LowerLimit = lowerLimit;
            this.IncludeUpperLimit = includeUpperLimit;
            this.IncludeLowerLimit = includeLowerLimit;
        }

        /// <summary>
        /// The text depends only on which limits are finite; the inclusion flags are ignored. For
        /// example, limits 1.5 and 3 give "1.50 - 3.00", and a finite lower limit of 2 with an
        /// infinite upper limit gives "свыше 2.00".
        /// </summary>
        public override string ToString()
        {
            string str;
            if (!double.IsNegativeInfinity(this.LowerLimit) && !double.IsPositiveInfinity(this.UpperLimit))
            {
                str = string.Format("{0:F2} - {1:F2}", this.LowerLimit, this.UpperLimit);
            }
            else if (!double.IsNegativeInfinity(this.LowerLimit))
            {
                str = string.Format("свыше {0:F2}", this.LowerLimit);
            }
            else if (!double.IsPositiveInfinity(this.UpperLimit) && this.UpperLimit > 0)
            {
                // This form is used only when the upper limit is positive. An infinite lower limit
                // with an upper limit of -5, or with both limits infinite, falls through to "0".
                str = string.Format("до {0:F2}", this.UpperLimit);
            }
            else
            {
                str = "0";
            }
            return str;
        }


        /// <summary>
        /// One comparison is chosen per flag pair. For example, Range(0, 10, true, false) gives
        /// Contains(0) true and Contains(10) false. A NaN value always returns false.
        /// </summary>
        public bool Contains(double value)
        {
            if (this.IncludeLowerLimit && this.IncludeUpperLimit)
            {
                return (value >= this.LowerLimit) && (value <= this.UpperLimit);
            }
            if (this.IncludeLowerLimit)
            {
                return (value >= this.LowerLimit) && (value < this.UpperLimit);
            }
            if (this.IncludeUpperLimit)
            {
                return (value > this.LowerLimit) && (value <= this.UpperLimit);
            }
            return (value > this.LowerLimit) && (value < this.UpperLimit);
        }

        /// <summary>
        /// Neither flag is serialized. A deserialized Range skips the constructor, so both flags
        /// are false and Contains treats it as open at both ends.
        /// </summary>
        public bool IncludeLowerLimit { get; protected set; }

        public bool IncludeUpperLimit { get; protected set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double LowerLimit { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double UpperLimit { get; set; }


    }
}
