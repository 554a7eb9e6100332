/*
 * Holds the output format names that a WFS feature type declares, one string per repeated Format
 * element. It starts as an empty list, so a missing element leaves Content empty rather than null.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/wfs")]
    public class OutputFormatListType {
        
        private List<string> _content;

        public OutputFormatListType() {
            this._content = new List<string>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Format")]
        public List<string> Content
        {
            get
            {
                return this._content;
            }
            set
            {
                this._content = value;
            }
        }
    }
}
