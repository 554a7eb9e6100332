/*
 * Named control point, serialized to XML with a Location child element and a Name attribute.
 */
using System.Xml.Serialization;
using C = Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Weather
{
	public class ControlPoint
	{
		[XmlElement("Location")]
		public C.GeoPoint Location { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }
	}
}
