using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs.GML32 {
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( AngleType ) )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( SpeedType ) )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( VolumeType ) )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( AreaType ) )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( GridLengthType ) )]
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "xsd", "4.6.1055.0" )]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.opengis.net/gml/3.2" )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( TimeType ) )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( ScaleType ) )]
    [System.Xml.Serialization.XmlRootAttribute( "value", Namespace = "http://www.opengis.net/gml/3.2", IsNullable = false )]
    [System.Xml.Serialization.XmlIncludeAttribute( typeof( LengthType ) )]
    public class MeasureType {
        private string uomField;
        private double valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uom {
            get {
                return this.uomField;
            }
            set {
                this.uomField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
