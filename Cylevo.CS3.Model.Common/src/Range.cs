/*
 * A numeric interval whose ends can each be inclusive or exclusive, with an infinite limit
 * standing for an unbounded side. Contains tests a value against the limits and flags, and
 * ToString formats the limits.
 */
using System;

namespace Cylevo.CS3.Model.Common
{
    public class Range 
    {
        /// <summary>
        /// The default range is unbounded and closed, so Contains is true for every number except
        /// NaN.
        /// </summary>
        public Range()
            : this(Double.NegativeInfinity, Double.PositiveInfinity, true, true)
        {
            
        }
        
        public Range(double lowerLimit, double upperLimit)
            : this(lowerLimit, upperLimit, true, true)
        {
        }

        /// <summary>
        /// There is no check that lower &lt;= upper, and with lower above upper, Contains is always
        /// false.
        /// </summary>
        public Range(double lowerLimit, double upperLimit, bool includeLowerLimit, bool includeUpperLimit)
        {
            UpperLimit = upperLimit;
            LowerLimit = lowerLimit;
            IncludeUpperLimit = includeUpperLimit;
            IncludeLowerLimit = includeLowerLimit;
        }

        /// <summary>
        /// Formats with two decimals: (1, 5) gives "1.00 - 5.00", (2, +∞) gives "свыше 2.00", and
        /// (-∞, -3) or a fully unbounded range gives "0". The inclusion flags are never shown.
        /// </summary>
        public override string ToString()
        {
            string txt = string.Empty;
            if (!double.IsNegativeInfinity(LowerLimit) && !double.IsPositiveInfinity(UpperLimit))
            {
                txt = string.Format("{0:F2} - {1:F2}", LowerLimit, UpperLimit); ;
            }
            else if (!double.IsNegativeInfinity(LowerLimit))
            {
                txt = string.Format("свыше {0:F2}", LowerLimit);
            }
            else if (!Double.IsPositiveInfinity(UpperLimit) && UpperLimit > 0)
            {
                txt = string.Format("до {0:F2}", UpperLimit);
            }
            else
            {
                txt = "0";
            }
            return txt;
        }
        
        public double UpperLimit { get; set; }

        public double LowerLimit { get; set; }

        /// <summary>
        /// The setters are protected, so only the constructor or a subclass can change
        /// inclusiveness.
        /// </summary>
        public bool IncludeUpperLimit { get; protected set; }

        public bool IncludeLowerLimit { get; protected set; }
        
        /// <summary>
        /// Example: Range(0, 10, true, false) contains 0 but not 10.
        /// </summary>
        public bool Contains(double value)
        {
            if (IncludeLowerLimit && IncludeUpperLimit)
            {
                return value >= LowerLimit && value <= UpperLimit;
            }
            
            if (IncludeLowerLimit)
            {
                return value >= LowerLimit && value < UpperLimit;
            }

            if (IncludeUpperLimit)
            {
                return value > LowerLimit && value <= UpperLimit;
            }

            return value > LowerLimit && value < UpperLimit;
        }
    }
}
