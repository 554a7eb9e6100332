/*
 * A single required valve position for one dam and valve at a point in time. It serves both as
 * input history and as the positions to set in a result.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class ValveRecord
    {
        [DataMember(IsRequired = true)]
        public string DamId { get; set; }
        [DataMember(IsRequired = true)]
        public string ValveId { get; set; }
        [DataMember(IsRequired = true)]
        public DateTime DateTime { get; set; }
        [DataMember(IsRequired = true)]
        public double Position { get; set; }

        public override string ToString()
        {
            // Position prints with up to four decimals in invariant culture, so 0.5 prints as 0.5.
            return $"{DateTime:s} {DamId} {ValveId} {Position.ToString("0.####", CultureInfo.InvariantCulture)}";
        }
    }
}
