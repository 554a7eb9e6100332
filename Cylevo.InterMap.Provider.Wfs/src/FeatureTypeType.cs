using System;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// One FeatureType entry from the WFS capabilities document. Keywords and WGS84BoundingBox are
    /// in the OWS namespace and the other elements are in the WFS namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/wfs")]
    [System.Xml.Serialization.XmlRootAttribute("FeatureType")]
    public class FeatureTypeType {
        
        private List<KeywordsType> _Keywords;

        private OperationsType _Operations;

        private OutputFormatListType _OutputFormats;

        private BoundingBoxType _WGS84BoundingBox;

        private MetadataURLType _MetadataURL;

        /// <summary>
        /// Every nested object starts non-null, so consumers can read sub-properties of absent
        /// elements without null checks. An empty bounding box has empty corners, and ToExtentF
        /// would then fail on it.
        /// </summary>
        public FeatureTypeType() {
            this._Keywords = new List<KeywordsType>();
            this._Operations = new OperationsType();
            this._OutputFormats = new OutputFormatListType();
            this._WGS84BoundingBox = new BoundingBoxType();
            this._MetadataURL = new MetadataURLType();
        }
        
        /// <summary>
        /// Имя набора объектов / типа объектов.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Отображаемое наименование набора объектов / типа объектов.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Title", DataType="string")]
        public string Title { get; set; }

        /// <summary>
        /// Краткое резюме набора объектов / типа объектов.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Abstract", DataType="string")]
        public string Abstract { get; set; }

        /// <summary>
        /// Объявлены с этим элементом связанные ключевые слова.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Keywords", Namespace="http://www.opengis.net/ows")]
        public List<KeywordsType> Keywords
        {
            get
            {
                return this._Keywords;
            }
            set
            {
                this._Keywords = value;
            }
        }

        /// <summary>
        /// Для набора объектов / типа объектов указаны настройки системы пространственной ссылки.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DefaultSRS", DataType="string")]
        public string DefaultSRS { get; set; }

        /// <summary>
        /// Набор объектов с этим контентом / тип объектов указал поддерживаемые Универсальные Операции WFS.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Operations")]
        public OperationsType Operations
        {
            get
            {
                return this._Operations;
            }
            set
            {
                this._Operations = value;
            }
        }

        /// <summary>
        /// Набор объектов с этим контентом / тип объектов указал поддерживаемые выходные форматы GetFeature.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OutputFormats")]
        public OutputFormatListType OutputFormats
        {
            get
            {
                return this._OutputFormats;
            }
            set
            {
                this._OutputFormats = value;
            }
        }

        /// <summary>
        /// Набор объектов / тип объектов WGS84 ограничительную рамку, координатную систему долготы / широты.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("WGS84BoundingBox", Namespace="http://www.opengis.net/ows")]
        public BoundingBoxType WGS84BoundingBox
        {
            get
            {
                return this._WGS84BoundingBox;
            }
            set
            {
                this._WGS84BoundingBox = value;
            }
        }

        /// <summary>
        /// Включите более дополнительные специфические метаданные.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("MetadataURL")]
        public MetadataURLType MetadataURL
        {
            get
            {
                return this._MetadataURL;
            }
            set
            {
                this._MetadataURL = value;
            }
        }
    }
}
