/*
 * A named result zone with WKT geometry, an optional value with units, an optional date, a group
 * and an integer ZOrder that defaults to 0.
 */
using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    public class Zone
    {
        public DateTime? DateTime { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public string Units { get; set; }
        public double? Value { get; set; }
        public string Wkt { get; set; }
        public int ZOrder { get; set; }
    }
}
