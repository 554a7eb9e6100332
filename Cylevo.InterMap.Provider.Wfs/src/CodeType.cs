/*
 * Maps an OWS code value for XmlSerializer: the element text goes to Content and its optional
 * codeSpace URI attribute goes to codeSpace.
 */
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.opengis.net/ows")]
    public class CodeType
    {

        [System.Xml.Serialization.XmlAttributeAttribute("codeSpace", DataType = "anyURI")]
        public string codeSpace { get; set; }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Content { get; set; }
    }
}
