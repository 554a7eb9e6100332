/*
 * XML root for provider settings with two byte attributes, so each ranges from 0 to 255.
 */
using System.Xml.Serialization;

namespace Cylevo.CS3.Model.Weather
{
	[XmlRoot("Settings")]
	public class Settings
	{
		[XmlAttribute("DataUpdatePeriod")]
		public byte DataUpdatePeriod { get; set; }

		[XmlAttribute("AvailabilityForecast")]
		public byte AvailabilityForecast { get; set; }
	}
}
