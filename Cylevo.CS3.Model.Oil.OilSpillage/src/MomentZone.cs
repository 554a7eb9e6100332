/*
 * Ties a zone to one moment of the spread: elapsed Time and an optional DateTime.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    [DataContract]
    public class MomentZone : Common.Zone
    {
        [DataMember]
        public TimeSpan Time { get; set; }
        [DataMember]
        public DateTime? DateTime { get; set; }
        /// <summary>
        /// The hh format drops whole days, so a Time of 25:30 prints as 01:30.
        /// </summary>
        public override string ToString()
        {
            if (this.IsEmpty)
            {
                return string.Format("{0} - {1:hh\\:mm}: ч: EMPTY", this.Title, this.Time);   
            }
            else
            {
                // At most 30 WKT characters are shown; Math.Min keeps Substring in range for
                // shorter text.
                string wkt = this.Wkt.Substring(0, Math.Min(30, this.Wkt.Length));
                return string.Format("{0} - {1:hh\\:mm}: {2}", this.Title, this.Time, wkt);
            }
        }
    }
}
