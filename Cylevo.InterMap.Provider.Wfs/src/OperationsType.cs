/*
 * Holds the WFS operation names for XmlSerializer, one string per repeated Operation element. The
 * constructor starts with an empty list, so an absent element still leaves a usable list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/wfs")]
    public class OperationsType {
        
        private List<string> _content;

        public OperationsType() {
            this._content = new List<string>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Operation")]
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
