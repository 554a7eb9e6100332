/*
 * A single required level reading for one dam at a point in time.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class DamLevelMeasurement
    {
        [DataMember(IsRequired = true)]
        public DateTime DateTime { get; set; }
        [DataMember(IsRequired = true)]
        public double Level { get; set; }
        [DataMember(IsRequired = true)]
        public string DamId { get; set; }

        public override string ToString()
        {
            // Formats as a sortable date-time, the dam id and the level with up to two decimals in
            // invariant culture, so 123.456 prints as 123.46.
            return $"{DateTime:s} {DamId} {Level.ToString("0.##", CultureInfo.InvariantCulture)}";
        }
    }
}
