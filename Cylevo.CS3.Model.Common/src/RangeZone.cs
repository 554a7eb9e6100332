/*
 * A Zone that also carries a Range, which holds whatever is assigned and is null by default.
 */
using System;

namespace Cylevo.CS3.Model.Common
{
    public class RangeZone : Zone
    {
        private Range _range;

        public RangeZone()
            : base()
        {            
        }

        public Range Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
            }
        }
    }
}
