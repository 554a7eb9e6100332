using System;
using System.Xml.Serialization;
namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Reference to additional metadata for a feature type. The text holds the reference and the
    /// attributes hold its kind and format.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.opengis.net/wfs")]
    public class MetadataURLType {
        /// <summary>
        /// Тип предоставляемого URL описания или ссылка на другое описание.
        /// URL ИЛИ строка для других типов на основе указанного типа
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Content { get; set; }

        /// <summary>
        /// Тип предоставляемого описания или ссылка на другое описание.
        /// Определено пять стандартных типов и других типов, устанавливая значения до тех пор, пока любой согласованный тип не является сервер.
        /// Описание стандартных типов выглядит следующим образом:
        ///    XML    => http://xml.org/schema    => Schema метаданных XML.
        ///    TC211  => http://www.isotc211.org => Метаданные, совместимые с ИСО 19115
        ///    FGDC   => http://www.fgdc.gov    => Метаданные, совместимые с FGDC
        ///    MTL    => http://www.ietf.org    => Язык метаданных
        ///    OWS    => http://schemas.opengis.net => Общие схемы спецификации OGC Web
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public string type { get; set; }

        /// <summary>
        /// используя 5 стандартных типов MIME Типы и MIME Содержание
        ///       XML   => "текст / XML"
        ///       TC211 => Текст / XML
        ///       FGDC  => Текст / XML
        ///       MTL   => Текст / MttL
        ///       OWS   => Текст / XML
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("format")]
        public string format { get; set; }
    }
}
