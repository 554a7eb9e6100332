/*
 * Base classes for GML objects read and written by XmlSerializer: any GML object carries an id
 * attribute, and geometries add srsName and srsDimension.
 */
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs.GML {

    [XmlType(Namespace = "http://www.opengis.net/gml"), System.Serializable]
    public abstract class AbstractGMLType {
        [XmlAttribute("id", DataType = "ID")]
        public string id {
            get;
            set;
        }
    }

    [XmlType(Namespace = "http://www.opengis.net/gml"), System.Serializable]
    public abstract class AbstractGeometryType : AbstractGMLType {
        public AbstractGeometryType() { }
        private uint? _srsDimension;

        [XmlIgnore]
        public uint? srsDimension {
            get => _srsDimension;
            set => _srsDimension = value;
        }

        [XmlAttribute(DataType = "anyURI")]
        public string srsName {
            get;
            set;
        }

        /// <summary>
        /// The serializer sees srsDimension only through this text property. A null value makes the
        /// getter return null, so the attribute is left out. The setter uses uint.Parse, so
        /// non-numeric or negative text throws.
        /// </summary>
        [XmlAttribute("srsDimension", DataType = "positiveInteger")]
        public string XMLsrsDimension {
            get => _srsDimension == null ? null : _srsDimension.Value.ToString();
            set => _srsDimension = uint.Parse(value);
        }
    }
}
