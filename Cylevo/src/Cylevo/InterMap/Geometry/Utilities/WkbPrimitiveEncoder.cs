/*
 * Writes Primitive objects as WKB, either to a caller's stream or to a byte array through a reused
 * MemoryStream. _WriteGeometry chooses the WKB type from the primitive's GeometryType and its part
 * counts. Each writer then emits the order flag, the 4-byte type, the counts and the x/y doubles
 * through a BinaryWriter. Nested points, line strings and polygons each get their own header.
 * Polygons with several outer rings are first grouped by _SplitPrimitiveToComponents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Cylevo.InterMap.Geometry.Exceptions;
using System.Text;

namespace Cylevo.InterMap.Geometry.Utilities
{
    internal class WkbPrimitiveEncoder
    {
        private static WkbPrimitiveEncoder _Default;
        /// <summary>
        /// Output buffer reused by Encode(Primitive); it is created on first use and emptied before
        /// each encoding.
        /// </summary>
        private MemoryStream _Buffer;

        #region ShippedProperties

        /// <summary>
        /// Shared instance, created on first read when none is set. Assigning null makes the next
        /// read create a new one.
        /// </summary>
        public static WkbPrimitiveEncoder Default
        {
            get
            {
                if (_Default == null) _Default = new WkbPrimitiveEncoder();
                return _Default;
            }
            set { _Default = value; }
        }

        #endregion

        /// <summary>
        /// Encodes into _Buffer while holding a lock on that buffer and returns a copy of its
        /// contents, so the returned array is not changed by later calls.
        /// </summary>
        public byte[] Encode(Primitive primitive)
        {
            if (_Buffer == null)
            {
                _Buffer = new MemoryStream();
            }
            lock (_Buffer)
            {
                // Truncating to zero drops the previous result. Without it, trailing bytes from a
                // longer earlier encoding would remain in the copy.
                _Buffer.SetLength(0);
                Encode(primitive, _Buffer);
                return _Buffer.ToArray();
            }
        }

        /// <summary>
        /// Appends the encoding at the stream's current position. leaveOpen true keeps the caller's
        /// stream open when the writer is disposed, and disposing flushes the writer. Only numbers
        /// are written, so the encoding argument has no effect on the output.
        /// </summary>
        public void Encode(Primitive primitive, Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Default, true))
            {
                _WriteGeometry(primitive, writer);
            }
        }

        /// <summary>
        /// Maps the primitive to one WKB type. A Point with a single point becomes Point, several
        /// points in one part become MultiPoint, and no parts becomes an empty MultiPoint. A
        /// Polyline with one part becomes LineString, none becomes an empty LineString, and more
        /// becomes MultiLineString.
        /// </summary>
        private void _WriteGeometry(Primitive primitive, BinaryWriter stream)
        {
            if (primitive.GeometryType == GeometryType.Point)
            {
                if (primitive.Count == 1 && primitive[0].Count == 1)
                {
                    _WritePoint((PointD) primitive[0][0], stream);
                }
                else if (primitive.Count == 1)
                {
                    _WriteMultiPoint(primitive[0], stream);
                }
                else if (primitive.Count == 0)
                {
                    // Если геометрии нет, пока возвращаем пустую мультиточку
                    _WriteMultiPoint(null, stream);
                }
                else
                {
                    // A point primitive with two or more parts has no mapping here and is
                    // rejected.
                    throw new InvalidGeometryException();
                }
            }
            else if (primitive.GeometryType == GeometryType.Polyline)
            {
                if (primitive.Count == 1)
                {
                    _WriteLineString(primitive[0], stream);
                }
                else if (primitive.Count == 0)
                {
                    // Если геометрии нет, пока возвращаем пустую линию
                    _WriteLineString(null, stream);
                }
                else
                {
                    _WriteMultiLineString(primitive, stream);
                }
            }
            else if (primitive.GeometryType == GeometryType.Polygon)
            {
                // PrimitiveUtils.IsMultiPolygon decides whether the rings must be split into
                // separate polygons first.
                if (PrimitiveUtils.IsMultiPolygon(primitive))
                {
                    _WriteMultiPolygon(primitive, stream);
                }
                else
                {
                    // The primitive itself is passed as the ring list, one ring per part.
                    _WritePolygon(primitive, stream);
                }
            }
            else if (primitive.GeometryType == GeometryType.Complex)
            {
                throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
            }
            else
            {
                throw new InvalidGeometryTypeException();
            }
        }

        /// <summary>
        /// Emits a 21-byte point record: order flag, type, then X and Y as doubles, the layout
        /// Decode(byte[]) reads at offsets 5 and 13.
        /// </summary>
        private void _WritePoint(PointD point, BinaryWriter stream)
        {
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.Point);
            stream.Write(point.X);
            stream.Write(point.Y);
        }

        /// <summary>
        /// A null part produces an empty LineString. Write(0) writes a 4-byte int zero, the same
        /// width as a uint point count.
        /// </summary>
        private void _WriteLineString(Part part, BinaryWriter stream)
        {
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.LineString);
            if (part == null)
            {
                // Если геометрии нет, пока возвращаем пустую линию
                stream.Write(0);
                return;
            }
            // 2. Количество точек
            int numPoints = part.Count;
            stream.Write((uint) numPoints);
            //3. Координаты точек в long-lat
            for (int i = 0; i < numPoints; i++)
            {
                PointD pt = (PointD) part[i];
                stream.Write(pt.X);
                stream.Write(pt.Y);
            }
        }

        /// <summary>
        /// Each point is written as a full point record with its own order flag and type, matching
        /// the 21-byte elements the decoder expects.
        /// </summary>
        private void _WriteMultiPoint(Part part, BinaryWriter stream)
        {
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.MultiPoint);
            if (part == null)
            {
                // Если геометрии нет, пока возвращаем пустую мультиточку
                stream.Write(0);
                return;
            }
            // 2. Количество точек
            int numPoints = part.Count;
            stream.Write((uint)numPoints);
            //3. Координаты точек в long-lat
            for (int i = 0; i < numPoints; i++)
            {
                PointD pt = (PointD)part[i];
                _WriteBytesOrder(stream);
                _WriteGeometryType(stream, OgcGeometryType.Point);
                stream.Write(pt.X);
                stream.Write(pt.Y);
            }
        }

        /// <summary>
        /// Each part is written as a complete LineString with its own header, so a part's record is
        /// 9 bytes plus 16 per point.
        /// </summary>
        private void _WriteMultiLineString(Primitive primitive, BinaryWriter stream)
        {
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.MultiLineString);
            // Количество частей
            int partCount = primitive.Count;
            stream.Write((uint)partCount);
            for (int i = 0; i < partCount; i++)
            {
                _WriteLineString(primitive[i], stream);
            }
        }

        /// <summary>
        /// The rings are grouped before the header is written, because the polygon count must come
        /// first.
        /// </summary>
        private void _WriteMultiPolygon(Primitive primitive, BinaryWriter stream)
        {
            // 1. Разбиваем примитив на составляющие и записываем
            Part[][] polygons = _SplitPrimitiveToComponents(primitive);
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.MultiPolygon);
            stream.Write((uint) polygons.Length);
            foreach (Part[] polygon in polygons)
            {
                _WritePolygon(polygon, stream);
            }
        }

        /// <summary>
        /// Writes the polygon header and ring count, then each ring in list order.
        /// </summary>
        private void _WritePolygon(IList<Part> parts, BinaryWriter stream)
        {
            _WriteBytesOrder(stream);
            _WriteGeometryType(stream, OgcGeometryType.Polygon);
            // 1. Количество колец
            stream.Write((uint)parts.Count);
            foreach (Part part in parts)
            {
                _WritePolygonRing(part, stream);
            }
        }

        /// <summary>
        /// Rings carry no header of their own, only a point count and the coordinates. A null ring
        /// writes a 4-byte zero count.
        /// </summary>
        private void _WritePolygonRing(Part part, BinaryWriter stream)
        {
            if (part == null)
            {
                // Пока в случае отсутствия геометрии — возвращаем пустое кольцо
                stream.Write(0);
                return;
            }
            // 2. Количество точек
            int numPoints = part.Count;
            stream.Write((uint)numPoints);
            //3. Координаты точек в long-lat
            for (int i = 0; i < numPoints; i++)
            {
                PointD pt = (PointD)part[i];
                stream.Write(pt.X);
                stream.Write(pt.Y);
            }
        }

        /// <summary>
        /// Разбивает примитив на составные кольца
        /// </summary>
        /// <param name="primitive">Примитив</param>
        /// <returns>Массив сложных колец, которые, в свою очередь, являются массивом простых колец</returns>
        private Part[][] _SplitPrimitiveToComponents(Primitive primitive)
        {
            var pols = new List<Part>();
            var res = new List<Part[]>();

            // Определяем, будем ли мы детектить внешние кольца без флага IsOuterRing или с ним
            // Если у первого кольца есть флаг IsOuterRing, то детектим без него, иначе — с ним
            var detectWithoutFlag = !PrimitiveUtils.IsOuterRing(primitive[0], false);

            // Формируем сложные полигоны из простых колец
            foreach (Part part in primitive)
            {
                // A new group starts at each outer ring, except while the current group is still
                // empty, so the first ring always opens the first group and holes attach to the
                // outer ring before them. For example, [A outer, h1, B outer, h2, h3] gives [[A,
                // h1], [B, h2, h3]].
                if (PrimitiveUtils.IsOuterRing(part, detectWithoutFlag) && pols.Count > 0)
                {
                    res.Add(pols.ToArray());
                    pols.Clear();
                }
                pols.Add(part);
            }
            // Adds the last group, which the loop never closes.
            if (pols.Count > 0)
            {
                res.Add(pols.ToArray());
            }
            return res.ToArray();
        }

        private void _WriteMultiGeometry(Primitive primitive, BinaryWriter stream)
        {
            // GeometryCollection output is refused in the same way as in _WriteGeometry.
            throw new NotSupportedException("Тип геометрии GEOMETRYCOLLECTION больше не поддерживается");
        }

        /// <summary>
        /// The flag follows the machine's BitConverter.IsLittleEndian and is written before every
        /// geometry header, including each nested element.
        /// </summary>
        private void _WriteBytesOrder(BinaryWriter stream)
        {
            WkbByteOrder byteOrder = BitConverter.IsLittleEndian
                ? WkbByteOrder.LittleEndian
                : WkbByteOrder.BigEndian;
            stream.Write((byte)byteOrder);
        }

        private void _WriteGeometryType(BinaryWriter stream, OgcGeometryType geometryType)
        {
            // The type code is written as a 4-byte uint, the field the decoder reads at offset 1.
            stream.Write((uint)geometryType);
        }
    }
}
