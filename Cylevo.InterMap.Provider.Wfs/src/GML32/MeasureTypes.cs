/*
 * Declares eight GML 3.2 measure types as empty subclasses of MeasureType, so each carries exactly
 * the base content. The Serializable and XmlType attributes let XmlSerializer write and read each
 * one under its own class name in the GML 3.2 namespace.
 */
namespace Cylevo.InterMap.Provider.Wfs.GML32 {
    // Величины GML 3.2, производные от MeasureType (значение с единицей измерения uom).

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class AngleType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class AreaType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class GridLengthType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class LengthType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class ScaleType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class SpeedType : MeasureType {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class TimeType : MeasureType {
    }

    /// <summary>
    /// A member added to one of these classes changes only that type's XML form, since the eight
    /// classes share nothing but the base class.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    public class VolumeType : MeasureType {
    }
}
