/*
 * Decodes WKB geometry, from a byte array or from a stream, into Primitive objects built by
 * PrimitiveFactory. Each entry point reads the one-byte order flag and compares it with the
 * machine's order. The result picks either the plain readers or the ReverseBytes variants, which
 * are then used for the 4-byte type and every later field. The type code then selects a per-type
 * decoder. The array decoders advance an explicit position and check it against the array length.
 * The stream decoders read in sequence through the shared 16-byte _Buffer and, on seekable
 * streams, reject counts larger than the bytes left. Coordinates are narrowed from double to
 * float, and GeometryCollection is refused on every path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Cylevo.InterMap.Geometry.Exceptions;

namespace Cylevo.InterMap.Geometry.Utilities
{
    internal partial class WkbPrimitiveDecoder
    {
        /// <summary>
        /// Smallest input Decode(byte[]) accepts: 1 order byte + 4 type bytes + two 8-byte
        /// coordinates = 21, which is exactly the size of a point record.
        /// </summary>
        private const int MIN_SIZE = 21;
        private const int BYTE_ORDER_OFFSET = 0;
        private const int GEOMETRY_TYPE_OFFSET = 1;
        /// <summary>
        /// Geometry data starts after the 1-byte order flag at offset 0 and the 4-byte type at
        /// offset 1, so at offset 5.
        /// </summary>
        private const int DATA_OFFSET = 5;
        private const int UINT32_SIZE = 4;
        private const int DOUBLE_SIZE = 8;

        /// <summary>
        /// Scratch space for stream reads, sized for one x/y pair (16 bytes). Every stream read on
        /// this instance overwrites it, so callers sharing one instance, such as Default, share
        /// this buffer too.
        /// </summary>
        private byte[] _Buffer = new byte[2 * sizeof(double)];

        #region ShippedProperties

        private static WkbPrimitiveDecoder _Default;
        /// <summary>
        /// Shared instance, created on first read when none is set. Assigning null makes the next
        /// read create a fresh one.
        /// </summary>
        public static WkbPrimitiveDecoder Default
        {
            get
            {
                if (_Default == null) _Default = new WkbPrimitiveDecoder();
                return _Default;
            }
            set { _Default = value; }
        }

        #endregion

        /// <summary>
        /// Decodes one complete geometry from the start of the array. Point, LineString and Polygon
        /// are read in place whatever the byte order. Collections in machine order are read in
        /// place too, but reversed-order collections are handed to the stream overload.
        /// </summary>
        public Primitive Decode(byte[] wkb)
        {
            // Anything shorter than a point record is rejected before any offset is read.
            if (wkb.Length < MIN_SIZE)
            {
                throw new InvalidGeometryFormatException();
            }
            WkbByteOrder byteOrder = (WkbByteOrder)wkb[BYTE_ORDER_OFFSET];
            // True when the data's byte order differs from the machine's, e.g. a big-endian flag
            // read on a little-endian machine. It then decides which reader is used for every
            // later field.
            bool revertOrder;
            if (byteOrder == WkbByteOrder.LittleEndian)
            {
                revertOrder = BitConverter.IsLittleEndian != true;
            }
            else if (byteOrder == WkbByteOrder.BigEndian)
            {
                revertOrder = BitConverter.IsLittleEndian == true;
            }
            else
            {
                throw new InvalidGeometryFormatException();
            }
            // The type field is stored in the data's byte order, so it can only be read once
            // revertOrder is known.
            OgcGeometryType geometryType;
            if (revertOrder == true)
            {
                geometryType = (OgcGeometryType)_ReadUInt32ReverseBytes(wkb, GEOMETRY_TYPE_OFFSET);
            }
            else
            {
                geometryType = (OgcGeometryType)_ReadUInt32(wkb, GEOMETRY_TYPE_OFFSET);
            }
            if (revertOrder == true)
            {
                switch (geometryType)
                {
                    case OgcGeometryType.Point:
                        return _DecodePointReverseBytes(wkb);
                    case OgcGeometryType.LineString:
                        return _DecodeLineStringReverseBytes(wkb);
                    case OgcGeometryType.Polygon:
                        return _DecodePolygonReverseBytes(wkb);
                    case OgcGeometryType.MultiPoint:
                    case OgcGeometryType.MultiLineString:
                    case OgcGeometryType.MultiPolygon:
                    case OgcGeometryType.GeometryCollection:
                        // No array decoder exists here for reversed-order collections. The bytes
                        // are wrapped in a stream and decoded again from offset 0, so the stream
                        // overload re-reads the order flag and type itself.
                        using (MemoryStream stream = new MemoryStream(wkb))
                        {
                            return Decode(stream);
                        }
                    default:
                        // Any other type code is treated as malformed input.
                        throw new InvalidGeometryFormatException("Неправильно задан тип геометрии");
                }
            }
            else
            {
                switch (geometryType)
                {
                    case OgcGeometryType.Point:
                        return _DecodePoint(wkb);
                    case OgcGeometryType.LineString:
                        return _DecodeLineString(wkb);
                    case OgcGeometryType.Polygon:
                        return _DecodePolygon(wkb);
                    case OgcGeometryType.MultiPoint:
                        return _DecodeMultiPoint(wkb);
                    case OgcGeometryType.MultiLineString:
                        return _DecodeMultiLineString(wkb);
                    case OgcGeometryType.MultiPolygon:
                        return _DecodeMultiPolygon(wkb);
                    case OgcGeometryType.GeometryCollection:
                        return _DecodeMultiGeometry(wkb);
                    default:
                        throw new InvalidGeometryFormatException("Неправильно задан тип геометрии");
                }
            }
        }

        /// <summary>
        /// Reads one geometry from the stream's current position and leaves the stream just past
        /// it. There is no minimum-length check here, so short data is caught by the readers below
        /// as they run out of bytes.
        /// </summary>
        public Primitive Decode(Stream stream)
        {
            WkbByteOrder byteOrder = (WkbByteOrder)stream.ReadByte();
            bool revertOrder;
            if (byteOrder == WkbByteOrder.LittleEndian)
            {
                revertOrder = BitConverter.IsLittleEndian != true;
            }
            else if (byteOrder == WkbByteOrder.BigEndian)
            {
                revertOrder = BitConverter.IsLittleEndian == true;
            }
            else
            {
                throw new InvalidGeometryFormatException();
            }
            OgcGeometryType geometryType;
            if (revertOrder == true)
            {
                geometryType = (OgcGeometryType)_ReadUInt32ReverseBytes(stream);
            }
            else
            {
                geometryType = (OgcGeometryType)_ReadUInt32(stream);
            }
            if (revertOrder == true)
            {
                switch (geometryType)
                {
                    case OgcGeometryType.Point:
                        return _DecodePointReverseBytes(stream);
                    case OgcGeometryType.LineString:
                        return _DecodeLineStringReverseBytes(stream);
                    case OgcGeometryType.Polygon:
                        return _DecodePolygonReverseBytes(stream);
                    case OgcGeometryType.MultiPoint:
                        return _DecodeMultiPointReverseBytes(stream);
                    case OgcGeometryType.MultiLineString:
                        return _DecodeMultiLineStringReverseBytes(stream);
                    case OgcGeometryType.MultiPolygon:
                        return _DecodeMultiPolygonReverseBytes(stream);
                    case OgcGeometryType.GeometryCollection:
                        return _DecodeMultiGeometryReverseBytes(stream);
                    default:
                        throw new InvalidGeometryFormatException("Неправильно задан тип геометрии");
                }
            }
            else
            {
                switch (geometryType)
                {
                    case OgcGeometryType.Point:
                        return _DecodePoint(stream);
                    case OgcGeometryType.LineString:
                        return _DecodeLineString(stream);
                    case OgcGeometryType.Polygon:
                        return _DecodePolygon(stream);
                    case OgcGeometryType.MultiPoint:
                        return _DecodeMultiPoint(stream);
                    case OgcGeometryType.MultiLineString:
                        return _DecodeMultiLineString(stream);
                    case OgcGeometryType.MultiPolygon:
                        return _DecodeMultiPolygon(stream);
                    case OgcGeometryType.GeometryCollection:
                        return _DecodeMultiGeometry(stream);
                    default:
                        throw new InvalidGeometryFormatException("Неправильно задан тип геометрии");
                }
            }
        }

        private Primitive _DecodePoint(byte[] wkb)
        {
            double x = BitConverter.ToDouble(wkb, DATA_OFFSET);
            // y follows x directly, at offset 13 (5 + 8).
            double y = BitConverter.ToDouble(wkb, 13);
            // Coordinates are narrowed to float, so precision beyond float's range is lost here
            // and in every decoder below.
            return PrimitiveFactory.Point((float)x, (float)y);
        }

        private Primitive _DecodeLineString(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            // _ReadPoints checks that all coordinate bytes for this count are present before it
            // allocates the array.
            uint numPoints = _ReadUInt32(wkb, pos);
            pos += sizeof(uint);
            PointF[] points = _ReadPoints(wkb, ref pos, numPoints);
            return PrimitiveFactory.Polyline(points);
        }

        private Primitive _DecodePolygon(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numRings = _ReadUInt32(wkb, pos);
            pos += sizeof(uint);
            // Each ring needs at least its 4-byte point count, so this rejects an impossible ring
            // count before the array is allocated. For example, 3 rings starting at position 9
            // need at least 21 bytes. The long cast keeps the product from overflowing.
            if (pos + (long)numRings * sizeof(uint) > wkb.Length) throw new InvalidGeometryFormatException();
            var rings = new PointF[numRings][];
            for (int i = 0; i < numRings; i++)
            {
                // The upfront check is only a lower bound, because rings also carry coordinates,
                // so each ring's count field is checked again when it is reached.
                if (pos + UINT32_SIZE > wkb.Length) throw new InvalidGeometryFormatException();
                uint numPoints = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                rings[i] = _ReadPoints(wkb, ref pos, numPoints);
            }
            return PrimitiveFactory.Polygon(rings);
        }

        private Primitive _DecodeMultiPoint(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numPoints = _ReadUInt32(wkb, pos);
            pos += sizeof(uint);
            // Every element is a full 21-byte point record (1 + 4 + 16), so one check covers the
            // whole loop. For example, 2 points starting at position 9 need 9 + 42 = 51 bytes.
            if (pos + (long)numPoints * (1 + sizeof(uint) + 2 * sizeof(double)) > wkb.Length) throw new InvalidGeometryFormatException();
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // Each element's own order byte is skipped. Its type and coordinates are read in
                // machine order, like the rest of this record.
                byte byteOrder = wkb[pos];
                pos += 1;
                uint type = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                if (type != (uint)OgcGeometryType.Point)
                    throw new InvalidGeometryFormatException();
                double x = BitConverter.ToDouble(wkb, pos);
                pos += sizeof(double);
                double y = BitConverter.ToDouble(wkb, pos);
                pos += sizeof(double);
                points[i] = new PointF((float)x, (float)y);
            }
            return PrimitiveFactory.Points(points);
        }

        private Primitive _DecodeMultiLineString(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numParts = _ReadUInt32(wkb, pos);
            pos += sizeof(uint);
            // Each part needs at least 9 bytes (order byte, type and point count), so the part
            // count is bounded before the array is allocated.
            if (pos + (long)numParts * (1 + 2 * sizeof(uint)) > wkb.Length) throw new InvalidGeometryFormatException();
            var parts = new PointF[numParts][];
            for (int i = 0; i < numParts; i++)
            {
                // Parts differ in length, so each part header is checked as it is reached, and
                // _ReadPoints then checks that part's coordinates.
                if (pos + 1 + 2 * sizeof(uint) > wkb.Length) throw  new InvalidGeometryFormatException();
                byte byteOrder = wkb[pos];
                pos += 1;
                uint type = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                if (type != (uint)OgcGeometryType.LineString)
                    throw new InvalidGeometryFormatException();
                uint numPoints = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                parts[i] = _ReadPoints(wkb, ref pos, numPoints);
            }
            return PrimitiveFactory.MultiLineString(parts);
        }

        private Primitive _DecodeMultiPolygon(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numPolygons = _ReadUInt32(wkb, pos);
            pos += sizeof(uint);
            // Rings of all polygons go into one flat list in reading order. The result passed to
            // PrimitiveFactory.MultiPolygon does not keep which rings belonged to which polygon.
            var points = new List<PointF[]>();
            for (int i = 0; i < numPolygons; i++)
            {
                if (pos + 1 + 2 * sizeof(uint) > wkb.Length) throw new InvalidGeometryFormatException();
                byte byteOrder = wkb[pos];
                pos += 1;
                uint type = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                if (type != (uint)OgcGeometryType.Polygon)
                    throw new InvalidGeometryFormatException();
                uint numRings = BitConverter.ToUInt32(wkb, pos);
                pos += sizeof(uint);
                for (int j = 0; j < numRings; j++)
                {
                    uint numPoints = BitConverter.ToUInt32(wkb, pos);
                    pos += sizeof(uint);
                    points.Add(_ReadPoints(wkb, ref pos, numPoints));
                }
            }
            return PrimitiveFactory.MultiPolygon(points);
        }

        private Primitive _DecodeMultiGeometry(byte[] wkb)
        {
            // GeometryCollection is refused with NotSupportedException rather than the format
            // exception used for malformed data.
            throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
        }

        private Primitive _DecodePointReverseBytes(byte[] wkb)
        {
            double x = _ReadDoubleReverseBytes(wkb, DATA_OFFSET);
            // Same offsets as _DecodePoint: x at 5 and y at 13, each read through the reversing
            // reader.
            double y = _ReadDoubleReverseBytes(wkb, 13);
            return PrimitiveFactory.Point((float)x, (float)y);
        }

        private Primitive _DecodeLineStringReverseBytes(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numPoints = _ReadUInt32ReverseBytes(wkb, pos);
            pos += sizeof(uint);
            // Counts above Int32.MaxValue are rejected before _ReadPointsReverseBytes sizes its
            // array.
            if (numPoints > Int32.MaxValue) throw new InvalidGeometryFormatException();
            PointF[] points = _ReadPointsReverseBytes(wkb, ref pos, numPoints);
            return PrimitiveFactory.Polyline(points);
        }

        private Primitive _DecodePolygonReverseBytes(byte[] wkb)
        {
            int pos = DATA_OFFSET;
            uint numRings = _ReadUInt32ReverseBytes(wkb, pos);
            pos += sizeof(uint);
            // Same lower bound as in _DecodePolygon: at least 4 bytes per ring. Here the counts
            // are read through the reversing reader.
            if (pos + (long)numRings * sizeof(uint) > wkb.Length) throw new InvalidGeometryFormatException();
            var rings = new PointF[numRings][];
            for (int i = 0; i < numRings; i++)
            {
                if (pos + UINT32_SIZE > wkb.Length) throw new InvalidGeometryFormatException();
                uint numPoints = _ReadUInt32ReverseBytes(wkb, pos);
                pos += sizeof(uint);
                rings[i] = _ReadPointsReverseBytes(wkb, ref pos, numPoints);
            }
            return PrimitiveFactory.Polygon(rings);
        }

        private Primitive _DecodePoint(Stream stream)
        {
            // x then y, each filled into _Buffer by _ReadDouble; a stream that ends early throws
            // from _FillBuffer.
            double x = _ReadDouble(stream);
            double y = _ReadDouble(stream);
            return PrimitiveFactory.Point((float)x, (float)y);
        }

        private Primitive _DecodeLineString(Stream stream)
        {
            uint numPoints = _ReadUInt32(stream);
            // A count above Int32.MaxValue is rejected before any allocation.
            if (numPoints > Int32.MaxValue) throw new InvalidGeometryFormatException();
            PointF[] points = _ReadPoints(stream, numPoints);
            return PrimitiveFactory.Polyline(points);
        }

        private Primitive _DecodePolygon(Stream stream)
        {
            uint numRings = _ReadUInt32(stream);
            if (numRings > Int32.MaxValue) throw new InvalidGeometryFormatException();
            // _CheckCount acts only on seekable streams. On other streams, missing bytes are found
            // when a later read comes up short.
            _CheckCount(stream, numRings, sizeof(uint));
            var rings = new PointF[numRings][];
            for (int i = 0; i < numRings; i++)
            {
                uint numPoints = _ReadUInt32(stream);
                rings[i] = _ReadPoints(stream, numPoints);
            }
            return PrimitiveFactory.Polygon(rings);
        }

        private Primitive _DecodeMultiPoint(Stream stream)
        {
            uint numPoints = _ReadUInt32(stream);
            // Each element is a full 21-byte point record, so the whole count is checked once
            // against the bytes left.
            _CheckCount(stream, numPoints, 1 + sizeof(uint) + 2 * sizeof(double));
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // The element's order byte is read and discarded, and the element is decoded in
                // the container's order.
                stream.ReadByte();
                uint type = _ReadUInt32(stream);
                if (type != (uint)OgcGeometryType.Point)
                    throw new InvalidGeometryFormatException();
                double x = _ReadDouble(stream);
                double y = _ReadDouble(stream);
                points[i] = new PointF((float)x, (float)y);
            }
            return PrimitiveFactory.Points(points);
        }

        private Primitive _DecodeMultiLineString(Stream stream)
        {
            uint numParts = _ReadUInt32(stream);
            // Each part needs at least 9 bytes of header, which bounds the part count before
            // allocation.
            _CheckCount(stream, numParts, 1 + 2 * sizeof(uint));
            var parts = new PointF[numParts][];
            for (int i = 0; i < numParts; i++)
            {
                stream.ReadByte();
                uint type = _ReadUInt32(stream);
                if (type != (uint)OgcGeometryType.LineString)
                    throw new InvalidGeometryFormatException();
                uint numPoints = _ReadUInt32(stream);
                parts[i] = _ReadPoints(stream, numPoints);
            }
            return PrimitiveFactory.MultiLineString(parts);
        }

        private Primitive _DecodeMultiPolygon(Stream stream)
        {
            uint numPolygons = _ReadUInt32(stream);
            // As in the array version, the rings of every polygon are flattened into one list in
            // reading order.
            var points = new List<PointF[]>();
            for (int i = 0; i < numPolygons; i++)
            {
                stream.ReadByte();
                uint type = _ReadUInt32(stream);
                if (type != (uint)OgcGeometryType.Polygon)
                    throw new InvalidGeometryFormatException();
                uint numRings = _ReadUInt32(stream);
                for (int j = 0; j < numRings; j++)
                {
                    uint numPoints = _ReadUInt32(stream);
                    points.Add(_ReadPoints(stream, numPoints));
                }
            }
            return PrimitiveFactory.MultiPolygon(points);
        }

        private Primitive _DecodeMultiGeometry(Stream stream)
        {
            throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
        }

        private Primitive _DecodePointReverseBytes(Stream stream)
        {
            double x = _ReadDoubleReverseBytes(stream);
            double y = _ReadDoubleReverseBytes(stream);
            return PrimitiveFactory.Point((float)x, (float)y);
        }

        private Primitive _DecodeLineStringReverseBytes(Stream stream)
        {
            uint numPoints = _ReadUInt32ReverseBytes(stream);
            if (numPoints > Int32.MaxValue) throw new InvalidGeometryFormatException();
            PointF[] points = _ReadPointsReverseBytes(stream, numPoints);
            return PrimitiveFactory.Polyline(points);
        }

        private Primitive _DecodePolygonReverseBytes(Stream stream)
        {
            uint numRings = _ReadUInt32ReverseBytes(stream);
            if (numRings > Int32.MaxValue) throw new InvalidGeometryFormatException();
            // Every reversed-order stream decoder follows the same rules as its machine-order twin
            // above; only the reader used for each field differs.
            _CheckCount(stream, numRings, sizeof(uint));
            var rings = new PointF[numRings][];
            for (int i = 0; i < numRings; i++)
            {
                uint numPoints = _ReadUInt32ReverseBytes(stream);
                rings[i] = _ReadPointsReverseBytes(stream, numPoints);
            }
            return PrimitiveFactory.Polygon(rings);
        }

        private Primitive _DecodeMultiPointReverseBytes(Stream stream)
        {
            uint numPoints = _ReadUInt32ReverseBytes(stream);
            _CheckCount(stream, numPoints, 1 + sizeof(uint) + 2 * sizeof(double));
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // The element's own order byte is skipped. The type and coordinates use the
                // container's reversed order.
                stream.ReadByte();
                uint type = _ReadUInt32ReverseBytes(stream);
                if (type != (uint)OgcGeometryType.Point)
                    throw new InvalidGeometryFormatException();
                double x = _ReadDoubleReverseBytes(stream);
                double y = _ReadDoubleReverseBytes(stream);
                points[i] = new PointF((float)x, (float)y);
            }
            return PrimitiveFactory.Points(points);
        }

        private Primitive _DecodeMultiLineStringReverseBytes(Stream stream)
        {
            uint numParts = _ReadUInt32ReverseBytes(stream);
            _CheckCount(stream, numParts, 1 + 2 * sizeof(uint));
            var parts = new PointF[numParts][];
            for (int i = 0; i < numParts; i++)
            {
                stream.ReadByte();
                uint type = _ReadUInt32ReverseBytes(stream);
                if (type != (uint)OgcGeometryType.LineString)
                    throw new InvalidGeometryFormatException();
                uint numPoints = _ReadUInt32ReverseBytes(stream);
                parts[i] = _ReadPointsReverseBytes(stream, numPoints);
            }
            return PrimitiveFactory.MultiLineString(parts);
        }

        private Primitive _DecodeMultiPolygonReverseBytes(Stream stream)
        {
            uint numPolygons = _ReadUInt32ReverseBytes(stream);
            var points = new List<PointF[]>();
            for (int i = 0; i < numPolygons; i++)
            {
                stream.ReadByte();
                uint type = _ReadUInt32ReverseBytes(stream);
                if (type != (uint)OgcGeometryType.Polygon)
                    throw new InvalidGeometryFormatException();
                uint numRings = _ReadUInt32ReverseBytes(stream);
                for (int j = 0; j < numRings; j++)
                {
                    uint numPoints = _ReadUInt32ReverseBytes(stream);
                    points.Add(_ReadPointsReverseBytes(stream, numPoints));
                }
            }
            return PrimitiveFactory.MultiPolygon(points);
        }

        private Primitive _DecodeMultiGeometryReverseBytes(Stream stream)
        {
            throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
        }

        /// <summary>
        /// Reads numPoints x/y pairs starting at pos and advances pos by 16 bytes per point, so
        /// callers continue right after the coordinates.
        /// </summary>
        private PointF[] _ReadPoints(byte[] wkb, ref int pos, uint numPoints)
        {
            // The check uses long arithmetic, so a huge count such as uint.MaxValue fails the
            // check instead of overflowing. For example, 3 points at position 9 need 9 + 48 = 57
            // bytes.
            if (pos + 2L * numPoints * sizeof(double) > wkb.Length) throw new InvalidGeometryFormatException();
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                double x = BitConverter.ToDouble(wkb, pos);
                pos += sizeof(double);
                double y = BitConverter.ToDouble(wkb, pos);
                pos += sizeof(double);
                points[i] = new PointF((float) x, (float) y);
            }
            return points;
        }

        /// <summary>
        /// Same layout and bounds check as _ReadPoints(byte[]), with each double read through the
        /// reversing reader.
        /// </summary>
        private PointF[] _ReadPointsReverseBytes(byte[] wkb, ref int pos, uint numPoints)
        {
            if (pos + 2L * numPoints * sizeof(double) > wkb.Length) throw new InvalidGeometryFormatException();
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                double x = _ReadDoubleReverseBytes(wkb, pos);
                pos += sizeof(double);
                double y = _ReadDoubleReverseBytes(wkb, pos);
                pos += sizeof(double);
                points[i] = new PointF((float)x, (float)y);
            }
            return points;
        }

        /// <summary>
        /// Reads numPoints pairs in sequence from the stream, after the count has been checked
        /// against the remaining length where the stream can seek.
        /// </summary>
        private PointF[] _ReadPoints(Stream stream, uint numPoints)
        {
            _CheckCount(stream, numPoints, 2 * sizeof(double));
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // Each pair is read with one Read of 16 bytes into _Buffer.
                int bytesRead = stream.Read(_Buffer, 0, 2 * sizeof(double));
                // The single Read must return the whole pair. Any other result, including 0 at end
                // of stream, throws.
                if (bytesRead != 2 * sizeof(double)) throw new InvalidGeometryFormatException();
                double x = BitConverter.ToDouble(_Buffer, 0);
                // y sits in the second half of the buffer, at byte 8.
                double y = BitConverter.ToDouble(_Buffer, DOUBLE_SIZE);
                points[i] = new PointF((float)x, (float)y);
            }
            return points;
        }

        private PointF[] _ReadPointsReverseBytes(Stream stream, uint numPoints)
        {
            _CheckCount(stream, numPoints, 2 * sizeof(double));
            var points = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                int bytesRead = stream.Read(_Buffer, 0, 2 * sizeof(double));
                if (bytesRead != 2 * sizeof(double)) throw new InvalidGeometryFormatException();
                double x = _ReadDoubleReverseBytes(_Buffer, 0);
                double y = _ReadDoubleReverseBytes(_Buffer, sizeof(double));
                points[i] = new PointF((float)x, (float)y);
            }
            return points;
        }

        /// <summary>
        /// Throws when count items of itemSize bytes cannot fit in what is left of a seekable
        /// stream, e.g. 1000 rings of 4 bytes with 3000 bytes left. Non-seekable streams pass
        /// unchecked, since Length and Position are not available on them.
        /// </summary>
        private static void _CheckCount(Stream stream, uint count, int itemSize)
        {
            if (stream.CanSeek && (long)count * itemSize > stream.Length - stream.Position)
                throw new InvalidGeometryFormatException();
        }

        /// <summary>
        /// Converts four bytes at offset in machine order.
        /// </summary>
        private uint _ReadUInt32(byte[] bytes, int offset)
        {
            return BitConverter.ToUInt32(bytes, offset);
        }

        /// <summary>
        /// Fills the first four bytes of _Buffer and converts them in machine order.
        /// </summary>
        private uint _ReadUInt32(Stream stream)
        {
            _FillBuffer(stream, sizeof(uint));
            return BitConverter.ToUInt32(_Buffer, 0);
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked for. A return of 0 means the stream
        /// ended early and throws. count must not exceed the 16-byte buffer.
        /// </summary>
        private void _FillBuffer(Stream stream, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(_Buffer, offset, count - offset);
                if (read <= 0) throw new InvalidGeometryFormatException();
                offset += read;
            }
        }

        /// <summary>
        /// Fills the first eight bytes of _Buffer and converts them in machine order.
        /// </summary>
        private double _ReadDouble(Stream stream)
        {
            _FillBuffer(stream, sizeof(double));
            return BitConverter.ToDouble(_Buffer, 0);
        }
    }
}
