/*
 * Maps an XML time-zone lookup reply onto typed properties: XmlSerializer matches the root
 * TimeZoneResponse and each snake_case child element to the property below it.
 */
using System.Xml.Serialization;

namespace Cylevo.CS3.Model.Common
{
    [XmlRoot("TimeZoneResponse")]
    public class TimeZoneResponse
    {
        [XmlElement("status")]
        public string Status { get; set; }

        [XmlElement("raw_offset")]
        public double RawOffset { get; set; }

        [XmlElement("dst_offset")]
        public double DstOffset { get; set; }

        [XmlElement("time_zone_id")]
        public string TimeZoneId { get; set; }

        [XmlElement("time_zone_name")]
        public string TimeZoneName { get; set; }

        /// <summary>
        /// With IsNullable set, a null message is written as an element marked xsi:nil rather than
        /// left out, and such an element reads back as null.
        /// </summary>
        [XmlElement("error_message", IsNullable = true)]
        public string ErrorMessage { get; set; }
    }
}
