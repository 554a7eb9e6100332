/*
 * Serializable record of a code, name and expiry date, all written as XML attributes; the expiry
 * date defaults to DateTime.MaxValue, and AreaWKT is never serialized.
 */
using System;
using System.Xml.Serialization;

namespace Cylevo.Sys.Protect
{
	[Serializable]
	public  class Component
	{
		public Component()
		{
			ExpiredDate = System.DateTime.MaxValue;
		}

		[XmlAttribute]
		public string Code{get;set;}

		[XmlAttribute(DataType = "date")]
		public System.DateTime ExpiredDate { get; set; }

		[XmlAttribute]
		public string Name{get;set;}

		[XmlIgnore]
		public string AreaWKT{get;set;}
	}
}
