using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.InterMap.Geometry.Utilities;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Геометрический примитив: точки, линии или полигоны, состоящие из частей (<see cref="Part"/>).
    /// </summary>
    public class Primitive : IList<Part>
    {
        private readonly List<Part> _Parts = new List<Part>();

        /// <summary>
        /// Экстент вычисляется при первом обращении и сбрасывается при изменении частей.
        /// </summary>
        private ExtentF _Extent;
        private bool _IsExtentValid;

        /// <summary>
        /// Создает пустой примитив.
        /// </summary>
        /// <param name="geometryType">Тип геометрии.</param>
        /// <param name="coordinateSystemCode">Код системы координат.</param>
        public Primitive(GeometryType geometryType, int coordinateSystemCode = 0)
        {
            GeometryType = geometryType;
            CoordinateSystemCode = coordinateSystemCode;
        }

        /// <summary>
        /// Получает тип геометрии примитива.
        /// </summary>
        public GeometryType GeometryType { get; private set; }

        /// <summary>
        /// Получает или задает код системы координат.
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Получает количество частей примитива.
        /// </summary>
        public int Count
        {
            get { return _Parts.Count; }
        }

        /// <summary>
        /// Получает значение, показывающее, что в примитиве нет частей.
        /// </summary>
        public bool IsEmpty
        {
            get { return _Parts.Count == 0; }
        }

        /// <summary>
        /// Получает или задает часть примитива по индексу.
        /// </summary>
        public Part this[int index]
        {
            get { return _Parts[index]; }
            set
            {
                _Parts[index]._Primitive = null;
                _Adopt(value);
                _Parts[index] = value;
                InvalidateExtent();
            }
        }

        /// <summary>
        /// Получает экстент примитива.
        /// </summary>
        public ExtentF Extent
        {
            get
            {
                if (!_IsExtentValid)
                {
                    _Extent = _CalcExtent();
                    _IsExtentValid = true;
                }

                // The code is taken at each read, so a later change of CoordinateSystemCode shows.
                var extent = _Extent;
                extent.CoordinateSystemCode = CoordinateSystemCode;
                return extent;
            }
        }

        #region Parts

        /// <summary>
        /// Добавляет часть в примитив.
        /// </summary>
        public void AddPart(Part part)
        {
            _Adopt(part);
            _Parts.Add(part);
            InvalidateExtent();
        }

        /// <summary>
        /// Добавляет часть из массива точек; массив используется без копирования.
        /// </summary>
        public void AddPart(PointF[] points)
        {
            AddPart(new Part(points));
        }

        /// <summary>
        /// Добавляет часть из последовательности точек.
        /// </summary>
        public void AddPart(IEnumerable<PointD> points)
        {
            AddPart(points.Select(p => (PointF)p).ToArray());
        }

        /// <summary>
        /// Вставляет часть в примитив.
        /// </summary>
        public void InsertPart(int index, Part part)
        {
            _Adopt(part);
            _Parts.Insert(index, part);
            InvalidateExtent();
        }

        /// <summary>
        /// Удаляет часть примитива по индексу.
        /// </summary>
        public void RemovePart(int index)
        {
            _Parts[index]._Primitive = null;
            _Parts.RemoveAt(index);
            InvalidateExtent();
        }

        /// <summary>
        /// Удаляет все части примитива.
        /// </summary>
        public void Clear()
        {
            foreach (var part in _Parts)
            {
                part._Primitive = null;
            }

            _Parts.Clear();
            InvalidateExtent();
        }

        /// <summary>
        /// Сбрасывает вычисленный экстент; вызывается частями при изменении точек.
        /// </summary>
        internal void InvalidateExtent()
        {
            _IsExtentValid = false;
        }

        /// <summary>
        /// The part reports its changes to the primitive that took it last.
        /// </summary>
        private void _Adopt(Part part)
        {
            part._Primitive = this;
        }

        private ExtentF _CalcExtent()
        {
            bool isFirst = true;
            float xMin = 0, yMin = 0, xMax = 0, yMax = 0;
            foreach (var part in _Parts)
            {
                var points = part._Points;
                for (int i = 0; i < part._Count; i++)
                {
                    var p = points[i];
                    if (isFirst)
                    {
                        xMin = xMax = p.X;
                        yMin = yMax = p.Y;
                        isFirst = false;
                        continue;
                    }

                    if (p.X < xMin) xMin = p.X;
                    if (p.X > xMax) xMax = p.X;
                    if (p.Y < yMin) yMin = p.Y;
                    if (p.Y > yMax) yMax = p.Y;
                }
            }

            return isFirst ? ExtentF.Empty : new ExtentF(xMin, yMin, xMax, yMax);
        }

        #endregion

        #region Wkt

        /// <summary>
        /// Создает примитив из строки WKT.
        /// </summary>
        public static Primitive FromWkt(string wkt)
        {
            return new WktParser().ParseWkt(wkt);
        }

        /// <summary>
        /// Создает примитив из строки WKT с заданным кодом системы координат.
        /// </summary>
        public static Primitive FromWkt(string wkt, int coordinateSystemCode)
        {
            var primitive = FromWkt(wkt);
            primitive.CoordinateSystemCode = coordinateSystemCode;
            return primitive;
        }

        /// <summary>
        /// Создает примитив из строки WKT.
        /// </summary>
        public static Primitive FromWkt(string wkt, WKTImportFlags flags)
        {
            return FromWkt(wkt);
        }

        /// <summary>
        /// Переводит примитив в строку WKT.
        /// </summary>
        public string ToWkt()
        {
            return new WktPrimitiveEncoder().Encode(this);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Создает копию примитива.
        /// </summary>
        public Primitive Clone()
        {
            var clone = new Primitive(GeometryType, CoordinateSystemCode);
            foreach (var part in _Parts)
            {
                clone.AddPart(part.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Преобразует примитив в другую систему координат.
        /// </summary>
        public Primitive Transform(IGeoTransform geoTransform)
        {
            var result = Clone();
            Cylevo.InterMap.Implementation.PrimitiveTransformConveyor.Instance.Transform(result, geoTransform);
            result.CoordinateSystemCode = geoTransform.CodeTo;
            return result;
        }

        public double GetArea()
        {
            return PrimitiveOp.GetArea(this);
        }

        public double GetPerimeter()
        {
            return PrimitiveOp.GetPerimeter(this);
        }

        public PointF GetCenter()
        {
            return PrimitiveOp.GetCenter(this);
        }

        public Primitive Union(Primitive other)
        {
            return PrimitiveOp.Union(this, other);
        }

        public Primitive Intersection(Primitive other)
        {
            return PrimitiveOp.Intersection(this, other);
        }

        public Primitive Substruction(Primitive other)
        {
            return PrimitiveOp.Substruction(this, other);
        }

        public Primitive Buffer(float distance, int numRoundPoints = PrimitiveOp.BufferDefaultQuality)
        {
            return PrimitiveOp.Buffer(this, distance, numRoundPoints);
        }

        /// <summary>
        /// Определяет, пересекается ли примитив с другим.
        /// </summary>
        public bool IntersectsWith(Primitive other)
        {
            return PrimitiveOp.CheckForOverlay(this, other, OverlayType.Touch);
        }

        /// <summary>
        /// Определяет, пересекается ли примитив с экстентом.
        /// </summary>
        public bool IntersectsWith(ExtentD extent)
        {
            return PrimitiveOp.CheckForOverlay(this, extent, OverlayType.Touch);
        }

        /// <summary>
        /// Определяет, лежит ли точка внутри полигона.
        /// </summary>
        public bool Contains(PointF point)
        {
            return PrimitiveOp.IsPointInside(point, this);
        }

        /// <summary>
        /// Определяет, лежит ли экстент внутри примитива.
        /// </summary>
        public bool Contains(ExtentD extent)
        {
            return PrimitiveOp.CheckForOverlay(this, extent, OverlayType.Overlap);
        }

        /// <summary>
        /// Определяет, лежит ли примитив внутри другого.
        /// </summary>
        public bool IsInside(Primitive other)
        {
            return PrimitiveOp.CheckForOverlay(this, other, OverlayType.Inside);
        }

        public IEnumerable<PointD> GetPoints(double step)
        {
            return PrimitiveOp.GetPoints(this, step);
        }

        public void FullNormalize()
        {
            PrimitiveOp.FullNormalize(this);
        }

        public void FastNormalize()
        {
            PrimitiveOp.FastNormalize(this);
        }

        /// <summary>
        /// Получает первую точку примитива.
        /// </summary>
        public PointD ToPointD()
        {
            return _Parts[0][0];
        }

        #endregion

        #region IList<Part> Members

        public int IndexOf(Part part)
        {
            return _Parts.IndexOf(part);
        }

        void IList<Part>.Insert(int index, Part part)
        {
            InsertPart(index, part);
        }

        void IList<Part>.RemoveAt(int index)
        {
            RemovePart(index);
        }

        void ICollection<Part>.Add(Part part)
        {
            AddPart(part);
        }

        public bool Contains(Part part)
        {
            return _Parts.Contains(part);
        }

        public void CopyTo(Part[] array, int arrayIndex)
        {
            _Parts.CopyTo(array, arrayIndex);
        }

        bool ICollection<Part>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<Part>.Remove(Part part)
        {
            int index = _Parts.IndexOf(part);
            if (index < 0)
            {
                return false;
            }

            RemovePart(index);
            return true;
        }

        public IEnumerator<Part> GetEnumerator()
        {
            return _Parts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
