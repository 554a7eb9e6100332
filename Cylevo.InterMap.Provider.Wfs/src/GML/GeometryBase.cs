using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs.GML {
    /// <summary>
    /// Adds no members to AbstractGeometryType. PointType, AbstractCurveType and
    /// AbstractSurfaceType derive from it, so code can treat single geometries apart from the Multi
    /// aggregates.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public abstract class AbstractGeometricPrimitiveType : AbstractGeometryType {
    }

    /// <summary>
    /// Ring base used by AbstractRingPropertyType. LinearRingType derives from it and is the
    /// concrete class that property maps.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public abstract class AbstractRingType : AbstractGeometryType {
    }

    /// <summary>
    /// Common base of the Multi geometry classes. MultiGeometryPropertyType holds one value through
    /// this type.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public abstract class AbstractGeometricAggregateType : AbstractGeometryType {
    }

    /// <summary>
    /// Curve base that LineStringType extends. CurvePropertyType and CurveArrayPropertyType store
    /// curves through it, mapping only the LineString element.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public abstract class AbstractCurveType : AbstractGeometricPrimitiveType {
    }

    /// <summary>
    /// Wraps one ring for a polygon's exterior or interior element.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class AbstractRingPropertyType {
        private AbstractRingType __Ring;

        /// <summary>
        /// The property name never appears in XML; the element name comes from the runtime type.
        /// Writing a ring that is not a LinearRingType makes XmlSerializer throw, and when reading,
        /// only a LinearRing child is bound here.
        /// </summary>
        [XmlElement( "LinearRing", typeof( LinearRingType ) )]
        public AbstractRingType _Ring {
            get { return __Ring; }
            set { __Ring = value; }
        }
    }

    /// <summary>
    /// Unlike the other base classes here, this one is not abstract. PolygonType and SurfaceType
    /// extend it, and SurfacePropertyType maps only Polygon onto it.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class AbstractSurfaceType : AbstractGeometricPrimitiveType {
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "Point", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class PointType : AbstractGeometricPrimitiveType {
        /// <summary>
        /// Set in the constructor, so it stays non-null unless the pos setter is given null; both
        /// XMLpos accessors dereference it without a check.
        /// </summary>
        private doubleList _pos;

        /// <summary>
        /// XmlSerializer creates objects through this parameterless constructor, so the list
        /// already exists when the XMLpos setter parses into it.
        /// </summary>
        public PointType() {
            _pos = new doubleList();
        }

        /// <summary>
        /// Hidden from XML; the coordinates travel only through XMLpos as text.
        /// </summary>
        [XmlIgnore]
        public doubleList pos {
            get { return _pos; }
            set { _pos = value; }
        }

        [XmlElement( "pos" )]
        public string XMLpos {
            get {
                // Writes whatever text doubleList's ToString produces for the current coordinates.
                return _pos.ToString();
            }
            set {
                // Parses into the existing list instead of assigning a new one; doubleList's Parse
                // decides whether values already held are kept.
                _pos.Parse( value );
            }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "LineString", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class LineStringType : AbstractCurveType {
        /// <summary>
        /// Created in the constructor; the XMLposList getter and setter both use it without a null
        /// check.
        /// </summary>
        private doubleList _posList;

        /// <summary>
        /// Gives XmlSerializer a ready list to parse into when it reads a posList element.
        /// </summary>
        public LineStringType() {
            _posList = new doubleList();
        }

        /// <summary>
        /// Not serialized itself; code edits coordinates here, and XMLposList exposes them to XML.
        /// </summary>
        [XmlIgnore]
        public doubleList posList {
            get { return _posList; }
            set { _posList = value; }
        }

        /// <summary>
        /// This element is the only serialized form of the coordinates. The setter fills the list
        /// that already exists, so posList must stay non-null before deserializing. An srsDimension
        /// given on posList becomes the line's own.
        /// </summary>
        [XmlElement( "posList" )]
        public DirectPositionListType XMLposList {
            get {
                // A new DirectPositionListType is built on every call with only Value filled, so
                // changes made to the returned object do not reach this line.
                return new DirectPositionListType { Value = _posList.ToString() };
            }
            set {
                // A null value fails here on value.Value before any parsing happens.
                _posList.Parse( value.Value );
                // When posList has no srsDimension, XMLsrsDimension keeps whatever it held before.
                if ( value.srsDimension != null )
                    XMLsrsDimension = value.srsDimension;
            }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "LinearRing", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class LinearRingType : AbstractRingType {
        /// <summary>
        /// Same role as in LineStringType: created in the constructor, and the XMLposList accessors
        /// dereference it directly.
        /// </summary>
        private doubleList _posList;

        public LinearRingType() {
            _posList = new doubleList();
        }

        [XmlIgnore]
        public doubleList posList {
            get { return _posList; }
            set { _posList = value; }
        }

        /// <summary>
        /// Serialized form of the ring coordinates. As in LineStringType, the setter parses into
        /// the current list, which must not be null, and takes over an srsDimension given on posList.
        /// </summary>
        [XmlElement( "posList" )]
        public DirectPositionListType XMLposList {
            get {
                // Builds a fresh wrapper each time from the list's text; editing the returned
                // object does not change the ring.
                return new DirectPositionListType { Value = _posList.ToString() };
            }
            set {
                // Parsing happens before the srsDimension copy, so a parse that throws leaves
                // XMLsrsDimension unchanged.
                _posList.Parse( value.Value );
                if ( value.srsDimension != null )
                    XMLsrsDimension = value.srsDimension;
            }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "Polygon", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class PolygonType : AbstractSurfaceType {
        /// <summary>
        /// Neither ring field is initialised by the class; a polygon built in code has a null
        /// exterior and null interior until they are set.
        /// </summary>
        private AbstractRingPropertyType _exterior;
        /// <summary>
        /// Holds holes in document order; each interior element read is one entry.
        /// </summary>
        private List<AbstractRingPropertyType> _interior;

        [XmlElement( "exterior", typeof( AbstractRingPropertyType ) )]
        public AbstractRingPropertyType exterior {
            get { return _exterior; }
            set { _exterior = value; }
        }

        /// <summary>
        /// A list with XmlElement is written as repeated interior elements with no wrapping
        /// element, one per ring.
        /// </summary>
        [XmlElement( "interior", typeof( AbstractRingPropertyType ) )]
        public List<AbstractRingPropertyType> interior {
            get { return _interior; }
            set { _interior = value; }
        }
    }

    /// <summary>
    /// Has no members of its own. None of the XmlElement choices in these classes name it, so a
    /// Surface element is bound to it only as a document root.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "Surface", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class SurfaceType : AbstractSurfaceType {
    }

    /// <summary>
    /// The XmlRoot attributes on this and the other property wrappers let each be serialized on its
    /// own, with the lower-case GML property name as the root element.
    /// </summary>
    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "pointProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class PointPropertyType {
        private PointType _Point;

        /// <summary>
        /// The only accepted child is Point; a null Point is left out when writing.
        /// </summary>
        [XmlElement( "Point" )]
        public PointType Point {
            get { return _Point; }
            set { _Point = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "lineStringProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class LineStringPropertyType {
        private LineStringType _LineString;

        /// <summary>
        /// Holds exactly one LineString child, read into LineStringType.
        /// </summary>
        [XmlElement( "LineString" )]
        public LineStringType LineString {
            get { return _LineString; }
            set { _LineString = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "curveProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class CurvePropertyType {
        private AbstractCurveType __Curve;

        /// <summary>
        /// LineString is the sole curve mapped, so another AbstractCurveType subclass in _Curve
        /// cannot be written.
        /// </summary>
        [XmlElement( "LineString", typeof( LineStringType ) )]
        public AbstractCurveType _Curve {
            get { return __Curve; }
            set { __Curve = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "linearRingProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class LinearRingPropertyType {
        private LinearRingType _LinearRing;

        /// <summary>
        /// Holds one LinearRing; unlike AbstractRingPropertyType, the property is typed to the
        /// concrete class.
        /// </summary>
        [XmlElement( "LinearRing" )]
        public LinearRingType LinearRing {
            get { return _LinearRing; }
            set { _LinearRing = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "polygonProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class PolygonPropertyType {
        private PolygonType _Polygon;

        /// <summary>
        /// Holds one Polygon child.
        /// </summary>
        [XmlElement( "Polygon" )]
        public PolygonType Polygon {
            get { return _Polygon; }
            set { _Polygon = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "surfaceProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class SurfacePropertyType {
        private AbstractSurfaceType __Surface;

        /// <summary>
        /// Polygon is the only surface mapped, even though the field is typed by
        /// AbstractSurfaceType.
        /// </summary>
        [XmlElement( "Polygon", typeof( PolygonType ) )]
        public AbstractSurfaceType _Surface {
            get { return __Surface; }
            set { __Surface = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class GeometryPropertyType {
        private AbstractGeometryType __Geometry;

        /// <summary>
        /// Ten element names map onto one field; reading picks the class from the element name, and
        /// writing picks the element name from the runtime type. For example, a MultiPolygonType
        /// value is written as MultiPolygon.
        /// </summary>
        [XmlElement( "Point", typeof( PointType ) )]
        [XmlElement( "LineString", typeof( LineStringType ) )]
        [XmlElement( "Polygon", typeof( PolygonType ) )]
        [XmlElement( "LinearRing", typeof( LinearRingType ) )]
        [XmlElement( "MultiGeometry", typeof( MultiGeometryType ) )]
        [XmlElement( "MultiPoint", typeof( MultiPointType ) )]
        [XmlElement( "MultiLineString", typeof( MultiLineStringType ) )]
        [XmlElement( "MultiCurve", typeof( MultiCurveType ) )]
        [XmlElement( "MultiSurface", typeof( MultiSurfaceType ) )]
        [XmlElement( "MultiPolygon", typeof( MultiPolygonType ) )]
        public AbstractGeometryType _Geometry {
            get { return __Geometry; }
            set { __Geometry = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class PointArrayPropertyType {
        /// <summary>
        /// Repeated Point children with no wrapper per point, unlike PointPropertyType.
        /// </summary>
        private System.Collections.Generic.List<PointType> _Point;

        [XmlElement( "Point" )]
        public System.Collections.Generic.List<PointType> Point {
            get { return _Point; }
            set { _Point = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class CurveArrayPropertyType {
        private System.Collections.Generic.List<AbstractCurveType> __Curve;

        /// <summary>
        /// Each list item is written as a LineString element; other curve classes are not mapped.
        /// </summary>
        [XmlElement( "LineString", typeof( LineStringType ) )]
        public System.Collections.Generic.List<AbstractCurveType> _Curve {
            get { return __Curve; }
            set { __Curve = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class SurfaceArrayPropertyType {
        private System.Collections.Generic.List<AbstractSurfaceType> __Surface;

        /// <summary>
        /// Each list item is written as a Polygon element.
        /// </summary>
        [XmlElement( "Polygon", typeof( PolygonType ) )]
        public System.Collections.Generic.List<AbstractSurfaceType> _Surface {
            get { return __Surface; }
            set { __Surface = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class GeometryArrayPropertyType {
        private System.Collections.Generic.List<AbstractGeometryType> __Geometry;

        /// <summary>
        /// Seven choices: unlike GeometryPropertyType, LinearRing, MultiLineString and MultiPolygon
        /// are not mapped here, so those elements are not bound into this list.
        /// </summary>
        [XmlElement( "MultiGeometry", typeof( MultiGeometryType ) )]
        [XmlElement( "MultiPoint", typeof( MultiPointType ) )]
        [XmlElement( "MultiCurve", typeof( MultiCurveType ) )]
        [XmlElement( "MultiSurface", typeof( MultiSurfaceType ) )]
        [XmlElement( "Point", typeof( PointType ) )]
        [XmlElement( "LineString", typeof( LineStringType ) )]
        [XmlElement( "Polygon", typeof( PolygonType ) )]
        public System.Collections.Generic.List<AbstractGeometryType> _Geometry {
            get { return __Geometry; }
            set { __Geometry = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiPoint", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiPointType : AbstractGeometricAggregateType {
        /// <summary>
        /// Repeated pointMember elements, each wrapping one point.
        /// </summary>
        private System.Collections.Generic.List<PointPropertyType> _pointMember;
        /// <summary>
        /// A single pointMembers element holding many points; it is kept separately from
        /// pointMember, and nothing here merges the two.
        /// </summary>
        private PointArrayPropertyType _pointMembers;

        [XmlElement( "pointMember" )]
        public System.Collections.Generic.List<PointPropertyType> pointMember {
            get { return _pointMember; }
            set { _pointMember = value; }
        }

        [XmlElement( "pointMembers" )]
        public PointArrayPropertyType pointMembers {
            get { return _pointMembers; }
            set { _pointMembers = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiLineString", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiLineStringType : AbstractGeometricAggregateType {
        /// <summary>
        /// Repeated lineStringMember elements, one LineString each.
        /// </summary>
        private System.Collections.Generic.List<LineStringPropertyType> _lineStringMember;

        [XmlElement( "lineStringMember" )]
        public System.Collections.Generic.List<LineStringPropertyType> lineStringMember {
            get { return _lineStringMember; }
            set { _lineStringMember = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiCurve", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiCurveType : AbstractGeometricAggregateType {
        /// <summary>
        /// One curve per curveMember element, kept apart from curveMembers.
        /// </summary>
        private System.Collections.Generic.List<CurvePropertyType> _curveMember;
        /// <summary>
        /// Curves listed under a single curveMembers element.
        /// </summary>
        private CurveArrayPropertyType _curveMembers;

        [XmlElement( "curveMember" )]
        public System.Collections.Generic.List<CurvePropertyType> curveMember {
            get { return _curveMember; }
            set { _curveMember = value; }
        }

        [XmlElement( "curveMembers" )]
        public CurveArrayPropertyType curveMembers {
            get { return _curveMembers; }
            set { _curveMembers = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiPolygon", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiPolygonType : AbstractGeometricAggregateType {
        /// <summary>
        /// Repeated polygonMember elements, one Polygon each.
        /// </summary>
        private System.Collections.Generic.List<PolygonPropertyType> _polygonMember;

        [XmlElement( "polygonMember" )]
        public System.Collections.Generic.List<PolygonPropertyType> polygonMember {
            get { return _polygonMember; }
            set { _polygonMember = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiSurface", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiSurfaceType : AbstractGeometricAggregateType {
        /// <summary>
        /// One surface per surfaceMember element; only Polygon is mapped inside.
        /// </summary>
        private System.Collections.Generic.List<SurfacePropertyType> _surfaceMember;
        /// <summary>
        /// Surfaces under a single surfaceMembers element, kept apart from surfaceMember.
        /// </summary>
        private SurfaceArrayPropertyType _surfaceMembers;

        [XmlElement( "surfaceMember" )]
        public System.Collections.Generic.List<SurfacePropertyType> surfaceMember {
            get { return _surfaceMember; }
            set { _surfaceMember = value; }
        }

        [XmlElement( "surfaceMembers" )]
        public SurfaceArrayPropertyType surfaceMembers {
            get { return _surfaceMembers; }
            set { _surfaceMembers = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "MultiGeometry", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiGeometryType : AbstractGeometricAggregateType {
        /// <summary>
        /// Each geometryMember element wraps one geometry and accepts any of GeometryPropertyType's
        /// ten element choices, including nested aggregates.
        /// </summary>
        private System.Collections.Generic.List<GeometryPropertyType> _geometryMember;
        private GeometryArrayPropertyType _geometryMembers;

        [XmlElement( "geometryMember" )]
        public System.Collections.Generic.List<GeometryPropertyType> geometryMember {
            get { return _geometryMember; }
            set { _geometryMember = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "multiPointProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiPointPropertyType {
        /// <summary>
        /// Holds one MultiPoint child.
        /// </summary>
        private MultiPointType _MultiPoint;

        [XmlElement( "MultiPoint" )]
        public MultiPointType MultiPoint {
            get { return _MultiPoint; }
            set { _MultiPoint = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class MultiLineStringPropertyType {
        /// <summary>
        /// Holds one MultiLineString child.
        /// </summary>
        private MultiLineStringType _MultiLineString;

        [XmlElement( "MultiLineString" )]
        public MultiLineStringType MultiLineString {
            get { return _MultiLineString; }
            set { _MultiLineString = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "multiCurveProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiCurvePropertyType {
        /// <summary>
        /// Holds one MultiCurve child.
        /// </summary>
        private MultiCurveType _MultiCurve;

        [XmlElement( "MultiCurve" )]
        public MultiCurveType MultiCurve {
            get { return _MultiCurve; }
            set { _MultiCurve = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    public class MultiPolygonPropertyType {
        /// <summary>
        /// Holds one MultiPolygon child.
        /// </summary>
        private MultiPolygonType _MultiPolygon;

        [XmlElement( "MultiPolygon" )]
        public MultiPolygonType MultiPolygon {
            get { return _MultiPolygon; }
            set { _MultiPolygon = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "multiSurfaceProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiSurfacePropertyType {
        /// <summary>
        /// Holds one MultiSurface child.
        /// </summary>
        private MultiSurfaceType _MultiSurface;

        [XmlElement( "MultiSurface" )]
        public MultiSurfaceType MultiSurface {
            get { return _MultiSurface; }
            set { _MultiSurface = value; }
        }
    }

    [Serializable]
    [XmlType( Namespace = "http://www.opengis.net/gml" )]
    [XmlRoot( "multiGeometryProperty", Namespace = "http://www.opengis.net/gml", IsNullable = false )]
    public class MultiGeometryPropertyType {
        private AbstractGeometricAggregateType __GeometricAggregate;

        /// <summary>
        /// Four aggregate choices only; a MultiLineStringType or MultiPolygonType value cannot be
        /// written through this property.
        /// </summary>
        [XmlElement( "MultiGeometry", typeof( MultiGeometryType ) )]
        [XmlElement( "MultiPoint", typeof( MultiPointType ) )]
        [XmlElement( "MultiCurve", typeof( MultiCurveType ) )]
        [XmlElement( "MultiSurface", typeof( MultiSurfaceType ) )]
        public AbstractGeometricAggregateType _GeometricAggregate {
            get { return __GeometricAggregate; }
            set { __GeometricAggregate = value; }
        }
    }
}
