/*
 * Converts a Primitive to WKT by choosing a WKT geometry type from its GeometryType and part
 * counts, then driving a WktBuilder. Encode clears the builder, writes through the _Write* helpers
 * and returns GetWkt, all under a lock on the one builder the encoder owns. Calls on the same
 * encoder therefore run one after another. Complex primitives and unknown geometry types throw.
 */
using System;

namespace Cylevo.InterMap.Geometry.Utilities
{
    class WktPrimitiveEncoder
    {
        /// <summary>
        /// Created on first access; the setter lets another encoder replace it.
        /// </summary>
        static WktPrimitiveEncoder _Default;
        public static WktPrimitiveEncoder Default
        {
            get
            {
                if (_Default == null)
                {
                    _Default = new WktPrimitiveEncoder();
                }
                return _Default;
            }
            set { _Default = value; }
        }

        public string Encode(Primitive primitive)
        {
            // The builder is shared across calls, so it is locked and cleared before every write.
            lock (_WktBuilder)
            {
                _WktBuilder.Clear();
                _WriteGeometry(primitive, _WktBuilder);
                return _WktBuilder.GetWkt();
            }
        }


        WktBuilder _WktBuilder = new WktBuilder();

        private void _WriteGeometry(Primitive primitive, WktBuilder wktBuilder)
        {
            if (primitive.GeometryType == GeometryType.Point)
            {
                // One part holding one point is written as POINT. Other point primitives become
                // MULTIPOINT or POINT EMPTY.
                if (primitive.Count == 1 && primitive[0].Count == 1)
                {
                    _WritePoint(primitive[0][0], wktBuilder);
                }
                else
                {
                    // With one part, all of its points go into the MULTIPOINT. With several parts,
                    // each part must hold exactly one point.
                    if (primitive.IsEmpty) _WritePointEmpty(wktBuilder);
                    else if (primitive.Count == 1) _WriteMultiPoint(primitive[0], wktBuilder);
                    else if (primitive.Count == 0) _WriteMultiPoint((Part)null, wktBuilder);
                    else _WriteMultiPoint(primitive, wktBuilder);
                }
            }
            else if (primitive.GeometryType == GeometryType.Polyline)
            {
                // One part is written as LINESTRING, no parts give LINESTRING EMPTY, and more
                // parts give MULTILINESTRING.
                if (primitive.Count == 1) _WriteLineString(primitive[0], wktBuilder);
                else if (primitive.Count == 0) _WriteLineString(null, wktBuilder);
                else _WriteMultiLineString(primitive, wktBuilder);
            }
            else if (primitive.GeometryType == GeometryType.Polygon)
            {
                if (PrimitiveUtils.IsMultiPolygon(primitive))
                {
                    _WriteMultiPolygon(primitive, wktBuilder);
                }
                else
                {
                    // Every part becomes a ring of one POLYGON.
                    _WritePolygon(primitive, wktBuilder);
                }
            }
            else if (primitive.GeometryType == GeometryType.Complex)
            {
                throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
            }
            else throw new Exceptions.InvalidGeometryTypeException();
        }

        private void _WritePoint(PointD point, WktBuilder wktBuilder)
        {
            wktBuilder.AddPoint(point);
        }

        private void _WritePointEmpty(WktBuilder wktBuilder)
        {
            wktBuilder.BeginPoint();
            wktBuilder.End();
        }

        private void _WriteLineString(Part part, WktBuilder wktBuilder)
        {
            wktBuilder.BeginLineString();
            // A null part leaves the level empty, so End writes "LINESTRING EMPTY".
            if (part != null) wktBuilder.AddPoints(part);
            wktBuilder.End();
        }

        private void _WritePolygon(Primitive primitive, WktBuilder wktBuilder)
        {
            wktBuilder.BeginPolygon();
            foreach (Part part in primitive)
            {
                // With a Polygon open, AddPart writes the part as a ring and closes it if its last
                // point differs from its first.
                wktBuilder.AddPart(part);
            }
            wktBuilder.End();
        }


        private void _WriteMultiPoint(Part part, WktBuilder wktBuilder)
        {
            wktBuilder.BeginMultiPoint();
            if (part != null) wktBuilder.AddPoints(part);
            wktBuilder.End();
        }

        private void _WriteMultiPoint(Primitive primitive, WktBuilder wktBuilder)
        {
            wktBuilder.BeginMultiPoint();
            foreach (Part part in primitive)
            {
                if (part.Count != 1) throw new Exceptions.InvalidGeometryException();
                // A single point added inside MULTIPOINT is written as its own "(x y)" member.
                wktBuilder.AddPoints(part[0]);
            }
            wktBuilder.End();
        }

        private void _WriteMultiLineString(Primitive primitive, WktBuilder wktBuilder)
        {
            wktBuilder.BeginMultiLineString();
            foreach (Part part in primitive)
            {
                wktBuilder.AddLineString(part);
            }
            wktBuilder.End();
        }

        private void _WriteMultiPolygon(Primitive primitive, WktBuilder wktBuilder)
        {
            wktBuilder.BeginMultiPolygon();

            // The first part's IsOuterRing result, computed with false, fixes the isCcw flag used
            // to classify every part.
            bool isCcw = (PrimitiveUtils.IsOuterRing(primitive[0], false) == false);

            bool isPolygonStarted = false;
            foreach (Part part in primitive)
            {
                // The first part always opens a polygon. After that, each part judged outer closes
                // the current polygon and opens the next, and other parts become holes of the
                // current one. Parts outer, hole, outer give "MULTIPOLYGON (((outer), (hole)),
                // ((outer)))".
                if (PrimitiveUtils.IsOuterRing(part, isCcw) || isPolygonStarted == false)
                {
                    if (isPolygonStarted) wktBuilder.End();
                    else isPolygonStarted = true;
                    wktBuilder.BeginPolygon();
                }
                wktBuilder.AddPart(part);
            }
            // Closes the last polygon, then the MULTIPOLYGON itself.
            if (isPolygonStarted) wktBuilder.End();

            wktBuilder.End();
        }

        private void _WriteMultiGeometry(Primitive primitive, WktBuilder wktBuilder)
        {
            throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
        }
    }
}
