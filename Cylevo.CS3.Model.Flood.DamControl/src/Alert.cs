/*
 * Base alert record with an optional timestamp, message text and source label.
 */
using System;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    public class Alert
    {
        public DateTime? DateTime { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
    }
}
