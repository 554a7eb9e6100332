/*
 * Maps an OWS keyword group for XmlSerializer. Each repeated Keyword element becomes one string in
 * Content, and the optional Type element holds a code with its code space.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/ows")]
    public class KeywordsType {
        
        private List<string> _Keyword;

        private CodeType _Type;

        /// <summary>
        /// Both members are created here, so reading them needs no null check until a caller
        /// assigns null.
        /// </summary>
        public KeywordsType() {
            this._Keyword = new List<string>();
            this._Type = new CodeType();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Keyword")]
        public List<string> Content
        {
            get
            {
                return this._Keyword;
            }
            set
            {
                this._Keyword = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Type")]
        public CodeType Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this._Type = value;
            }
        }
    }
}
