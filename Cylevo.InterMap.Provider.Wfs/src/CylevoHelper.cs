/*
 * Converts deserialized GML geometry objects into the map library's Primitive, whose parts are
 * flat point lists. ToPrimitive classifies the input through GetCylevoGeometryType, creates a
 * Primitive of that kind and hands the GML object to the AddPart overloads. The object overload
 * dispatches on runtime type: property wrappers are unwrapped to their geometry, and aggregates
 * and arrays are walked member by member. Each point, line string and ring ends in CreatePart,
 * which adds one Part per coordinate list. A polygon therefore becomes one part for its exterior
 * ring plus one part per interior ring.
 */
using System;
using System.Linq;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wfs.GML;

namespace Cylevo.InterMap.Provider.Wfs
{
    internal static class CylevoHelper
    {
    	/// <summary>
    	/// A point's pos is read with a fixed stride of two, so its first two values form the
    	/// single vertex of the part.
    	/// </summary>
    	private static void AddPart(this Primitive primitive, PointType source)
    	{
    	    primitive.AddPart(CreatePart(source.pos, 2));
    	}

        private static void AddPart(this Primitive primitive, LineStringType source)
        {
            // When srsDimension is present it sets the stride through posList; without it,
            // coordinates are read as pairs.
            primitive.AddPart(CreatePart(source.posList, (int)(source.srsDimension ?? 2)));
        }

        private static void AddPart(this Primitive primitive, LinearRingType source)
        {
            primitive.AddPart(CreatePart(source.posList, (int)(source.srsDimension ?? 2)));
        }

        private static void AddPart(this Primitive primitive, PolygonType source)
        {
            // Only LinearRing boundaries are converted, and a boundary of any other ring type is
            // skipped without error. A ring without its own srsDimension takes the polygon's, and
            // then defaults to 2.
            if (source.exterior._Ring is LinearRingType ring)
                primitive.AddPart(CreatePart(ring.posList, (int)(ring.srsDimension ?? source.srsDimension ?? 2)));

            if (source.interior != null)
                foreach (AbstractRingPropertyType item in source.interior)
                    if (item._Ring is LinearRingType linearRing)
                        primitive.AddPart(CreatePart(linearRing.posList, (int)(linearRing.srsDimension ?? source.srsDimension ?? 2)));
        }

        private static void AddPart(this Primitive primitive, PointArrayPropertyType source)
        {
            if (source.Point != null)
                foreach (PointType item in source.Point)
                    primitive.AddPart(item);
        }

        private static void AddPart(this Primitive primitive, CurveArrayPropertyType source)
        {
            // Each item is typed as an abstract curve, so the call binds to the object overload,
            // where a curve matching none of its cases throws ArgumentException.
            if (source._Curve != null)
                foreach (AbstractCurveType item in source._Curve)
                    primitive.AddPart(item);
        }

        private static void AddPart(this Primitive primitive, SurfaceArrayPropertyType source)
        {
            if (source._Surface != null)
                foreach (AbstractSurfaceType item in source._Surface)
                    primitive.AddPart((object)item);
        }

        private static void AddPart(this Primitive primitive, GeometryArrayPropertyType source)
        {
            if (source._Geometry != null)
                foreach (AbstractGeometryType item in source._Geometry)
                    primitive.AddPart(item);
        }

        private static void AddPart(this Primitive primitive, MultiPointType source)
        {
            // The member list is used when it has entries. The pointMembers array form is read
            // only when that list is null or empty, so a document that has both converts only the
            // list.
            if (source.pointMember != null && source.pointMember.Count > 0)
            {
                foreach (PointPropertyType item in source.pointMember)
                    primitive.AddPart(item);
            }
            else if (source.pointMembers != null)
            {
                primitive.AddPart(source.pointMembers);
            }
        }

        private static void AddPart(this Primitive primitive, MultiLineStringType source)
        {
            if (source.lineStringMember != null)
                foreach (LineStringPropertyType item in source.lineStringMember)
                    primitive.AddPart(item);
        }

        private static void AddPart(this Primitive primitive, MultiCurveType source)
        {
            // Same precedence as for points: curveMember first, curveMembers only as a fallback.
            if (source.curveMember != null && source.curveMember.Count > 0)
            {
                foreach (CurvePropertyType item in source.curveMember)
                    primitive.AddPart(item);
            }
            else if (source.curveMembers != null)
            {
                primitive.AddPart(source.curveMembers);
            }
        }

        private static void AddPart(this Primitive primitive, MultiPolygonType source)
        {
            if (source.polygonMember != null)
                foreach (PolygonPropertyType item in source.polygonMember)
                    primitive.AddPart(item);
        }

        private static void AddPart(this Primitive primitive, MultiSurfaceType source)
        {
            // Same precedence: surfaceMember first, surfaceMembers only when that list is null or
            // empty.
            if (source.surfaceMember != null && source.surfaceMember.Count > 0)
            {
                foreach (SurfacePropertyType item in source.surfaceMember)
                    primitive.AddPart(item);
            }
            else if (source.surfaceMembers != null)
            {
                primitive.AddPart(source.surfaceMembers);
            }
        }

        private static void AddPart(this Primitive primitive, MultiGeometryType source)
        {
            // Only the geometryMember list is read here; each member goes through the object
            // overload to be unwrapped.
            if (source.geometryMember != null && source.geometryMember.Count > 0)
            {
                foreach (GeometryPropertyType item in source.geometryMember)
                    primitive.AddPart(item);
            }
        }

        /// <summary>
        /// Central dispatcher. Property wrappers are matched before the geometry types they hold,
        /// and each case calls the overload for the unwrapped or concrete value. Values whose
        /// static type is abstract are cast to object so that they come back through this switch
        /// and are matched by their runtime type. A type with no case throws ArgumentException
        /// carrying its ToString text.
        /// </summary>
        private static void AddPart(this Primitive primitive, object source)
        {
            switch (source)
            {
                case PointPropertyType pointProperty:
                    primitive.AddPart(pointProperty.Point);
                    break;
                case LineStringPropertyType lineStringProperty:
                    primitive.AddPart(lineStringProperty.LineString);
                    break;
                case CurvePropertyType curveProperty:
                    primitive.AddPart((object)curveProperty._Curve);
                    break;
                case LinearRingPropertyType linearRingProperty:
                    primitive.AddPart(linearRingProperty.LinearRing);
                    break;
                case PolygonPropertyType polygonProperty:
                    primitive.AddPart(polygonProperty.Polygon);
                    break;
                case SurfacePropertyType surfaceProperty:
                    primitive.AddPart((object)surfaceProperty._Surface);
                    break;
                case GeometryPropertyType geometryProperty:
                    primitive.AddPart((object)geometryProperty._Geometry);
                    break;
                case MultiPointPropertyType multiPointProperty:
                    primitive.AddPart(multiPointProperty.MultiPoint);
                    break;
                case MultiLineStringPropertyType multiLineStringProperty:
                    primitive.AddPart(multiLineStringProperty.MultiLineString);
                    break;
                case MultiCurvePropertyType multiCurveProperty:
                    primitive.AddPart(multiCurveProperty.MultiCurve);
                    break;
                case MultiPolygonPropertyType multiPolygonProperty:
                    primitive.AddPart(multiPolygonProperty.MultiPolygon);
                    break;
                case MultiSurfacePropertyType multiSurfaceProperty:
                    primitive.AddPart(multiSurfaceProperty.MultiSurface);
                    break;
                case MultiGeometryPropertyType multiGeometryProperty:
                    primitive.AddPart((object)multiGeometryProperty._GeometricAggregate);
                    break;
                case PointType pointType:
                    primitive.AddPart(pointType);
                    break;
                case LineStringType lineString:
                    primitive.AddPart(lineString);
                    break;
                case LinearRingType linearRing:
                    primitive.AddPart(linearRing);
                    break;
                case PolygonType polygon:
                    primitive.AddPart(polygon);
                    break;
                case MultiPointType multiPoint:
                    primitive.AddPart(multiPoint);
                    break;
                case MultiLineStringType multiLineString:
                    primitive.AddPart(multiLineString);
                    break;
                case MultiCurveType multiCurve:
                    primitive.AddPart(multiCurve);
                    break;
                case MultiPolygonType multiPolygon:
                    primitive.AddPart(multiPolygon);
                    break;
                case MultiSurfaceType multiSurface:
                    primitive.AddPart(multiSurface);
                    break;
                case MultiGeometryType multiGeometry:
                    primitive.AddPart(multiGeometry);
                    break;
                default:
                    throw new ArgumentException(source.ToString());
            }
        }

        /// <summary>
        /// Reads source as consecutive records of dimension values and keeps the first two values
        /// of each record as a float x,y vertex. With dimension 3 and seven values, recordCount is
        /// 7 / 3 = 2, so the vertices come from indices 0,1 and 3,4, and the trailing value is
        /// dropped.
        /// </summary>
        private static Part CreatePart(doubleList source, int dimension = 2)
    	{
    		// A zero dimension would divide by zero below, and a negative one would give a
    		// negative record count.
    		if (dimension < 1)
    			throw new ArgumentException(nameof(dimension));

    		Part result = new Part();
    		int recordCount = source.Count / dimension;
    		
    		for (int i = 0; i < recordCount; i++)
    		{
    			result.AddPoint(
    				(float)source[i*dimension], 
    				(float)source[i*dimension+1]);
    		}
    		
    		return result;
        }

        /// <summary>
        /// Compares exact types, so a subclass of a listed type maps to Undefined, as do the
        /// LinearRing types. Curves count as lines, surfaces count as polygons, and each multi type
        /// joins the category of its members. The generic geometry wrapper and MultiGeometry map to
        /// Multi.
        /// </summary>
        public static GeometryType GetCylevoGeometryType(Type type)
        {
            if (type == typeof(PointPropertyType) || type == typeof(MultiPointPropertyType) || type == typeof(PointType) || type == typeof(MultiPointType))
                return GeometryType.Point;
            if (type == typeof(LineStringPropertyType) || type == typeof(CurvePropertyType) || type == typeof(MultiLineStringPropertyType) || type == typeof(MultiCurvePropertyType) || type == typeof(LineStringType) || type == typeof(MultiLineStringType) || type == typeof(MultiCurveType))
                return GeometryType.Line;
            if (type == typeof(PolygonPropertyType) || type == typeof(SurfacePropertyType) || type == typeof(MultiPolygonPropertyType) || type == typeof(MultiSurfacePropertyType) || type == typeof(PolygonType) || type == typeof(MultiPolygonType) || type == typeof(MultiSurfaceType))
                return GeometryType.Polygon;
            if (type == typeof(GeometryPropertyType) || type == typeof(MultiGeometryPropertyType) || type == typeof(MultiGeometryType))
                return GeometryType.Multi;
            return GeometryType.Undefined;
        }

        /// <summary>
        /// Takes values 0 and 1 of the lower and upper corners in turn. A corner with fewer than
        /// two values throws ArgumentOutOfRangeException from the list indexer, and any further
        /// values, such as heights, are ignored.
        /// </summary>
        public static ExtentF ToExtentF(this BoundingBoxType box, int coordSystemCode)
        {
            return new ExtentF((float)box.LowerCorner[0], (float)box.LowerCorner[1], (float)box.UpperCorner[0], (float)box.UpperCorner[1], coordSystemCode);
        }

        public static Primitive ToPrimitive(this object gml, int epsgCode)
        {
            // A generic geometry wrapper is classified by the geometry it holds, so a wrapper
            // around a Polygon yields Polygon rather than Multi.
            var gmlType = gml.GetType() == typeof(GeometryPropertyType) ? ((GeometryPropertyType)gml)._Geometry.GetType() : gml.GetType();
            GeometryType geometryType = GetCylevoGeometryType(gmlType);

            // A MultiGeometry becomes a primitive of a single kind. The first polygon-class member
            // is taken, or else the first line member, or else the first point member, and only
            // that member is converted. For members line, polygon, polygon, the result is a
            // polygon primitive built from the second member alone.
            if (geometryType == GeometryType.Multi)
            {
                if (((GeometryPropertyType)gml)._Geometry is MultiGeometryType multi && multi.geometryMember != null)
                {
                    var multiPoly = multi.geometryMember.FirstOrDefault(g => GetCylevoGeometryType(g._Geometry.GetType()) == GeometryType.Polygon);
                    if (multiPoly != null)
                    {
                        geometryType = GeometryType.Polygon;
                        gml = multiPoly;
                    }
                    else
                    {
                        var multiLine = multi.geometryMember.FirstOrDefault(g => GetCylevoGeometryType(g._Geometry.GetType()) == GeometryType.Line);
                        if (multiLine != null)
                        {
                            geometryType = GeometryType.Line;
                            gml = multiLine;
                        }
                        else
                        {
                            var multiPoint = multi.geometryMember.FirstOrDefault(g => GetCylevoGeometryType(g._Geometry.GetType()) == GeometryType.Point);
                            if (multiPoint != null)
                            {
                                geometryType = GeometryType.Point;
                                gml = multiPoint;
                            }
                            else
                                geometryType = GeometryType.Undefined;
                        }
                    }
                }
            }

            // An Undefined type, including a LinearRing or a multi-geometry with no matching
            // member, gives null instead of a primitive.
            if (geometryType != GeometryType.Undefined)
            {
                var geom = new Primitive(geometryType, 0)
                {
                    CoordinateSystemCode = epsgCode
                };

                geom.AddPart(gml);

                return geom;
            }
            return null;
        }
    }
}
