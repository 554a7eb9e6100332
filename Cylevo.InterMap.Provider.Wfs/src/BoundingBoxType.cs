/*
 * Holds an OWS bounding box for XmlSerializer: a coordinate reference URI, an optional dimension
 * count and two corner positions. The serializer sees only the string properties, which convert to
 * and from the typed values kept in the private fields. The XmlIgnore'd properties expose those
 * same fields to code, so both views read and change one shared state.
 */
using System;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/ows")]
    public class BoundingBoxType {
        
        private uint? _dimensions;

        private PositionType _LowerCorner;

        private PositionType _UpperCorner;
        
        /// <summary>
        /// Both corners are created here because the XML setters parse into the existing
        /// PositionType instances instead of creating new ones.
        /// </summary>
        public BoundingBoxType() {
            this._LowerCorner = new PositionType();
            this._UpperCorner = new PositionType();
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string crs { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("dimension", DataType="positiveInteger")]
        public string XMLdimensions
        {
            get
            {
                // An unset dimension yields null, which XmlSerializer writes as no attribute at
                // all.
                return this._dimensions?.ToString();
            }
            set
            {
                // uint.Parse throws on text that is not a non-negative whole number, so a
                // malformed dimension attribute makes deserialization fail.
                this._dimensions = uint.Parse(value);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LowerCorner")]
        public string XMLLowerCorner
        {
            get
            {
                return this._LowerCorner.ToString();
            }
            set
            {
                this._LowerCorner.Parse(value);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("UpperCorner")]
        public string XMLUpperCorner
        {
            get
            {
                return this._UpperCorner.ToString();
            }
            set
            {
                this._UpperCorner.Parse(value);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public uint? dimensions
        {
            get
            {
                return this._dimensions;
            }
            set
            {
                this._dimensions = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PositionType LowerCorner
        {
            get
            {
                return this._LowerCorner;
            }
            set
            {
                this._LowerCorner = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PositionType UpperCorner
        {
            get
            {
                return this._UpperCorner;
            }
            set
            {
                this._UpperCorner = value;
            }
        }
    }
}
