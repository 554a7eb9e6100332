#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Exceptions;
using Cylevo.InterMap.Geometry.Utilities;

#endregion

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Структура, описывающая экстент, числовые координаты которого имеют тип <see cref="System.Single"/>
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(RectangleF))]
    public struct ExtentF
    {
        #region Fields
        /// <summary>
        /// Bounds are stored as raw floats with no ordering check, so XMin may exceed XMax; Width
        /// and Height are then negative.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _XMin;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _YMin;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _XMax;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _YMax;
        #endregion //Fields

        #region Consts
        /// <summary>
        /// Пустой экстент
        /// </summary>
        public static readonly ExtentF Empty = new ExtentF(0, 0, 0, 0);

        /// <summary>
        /// Бесконечный экстент
        /// </summary>
        public static readonly ExtentF Infinite = new ExtentF(float.NegativeInfinity, float.NegativeInfinity,
            float.PositiveInfinity, float.PositiveInfinity);

        /// <summary>
        /// <see cref="ExtentF">Расширение</see>, представляющее максимально возможную область координат
        /// </summary>
        [Obsolete("Заменить на Infinite")]
        public static readonly ExtentF MaxExtent = new ExtentF(-1.7014117e+38f, -1.7014117e+38f, 1.7014117e+38f, 1.7014117e+38f, 0);
        #endregion //Consts

        #region Static Methods
        /// <summary>
        /// Для экстента создает новый экстент, полученый путем увеличения экстента в scale раз
        /// </summary>
        public static ExtentF Scale(ExtentF extent, float scale)
        {
            // Uniform scaling about the center, e.g. a 10x4 extent centered at (5,2) with scale 2
            // becomes 20x8, still centered at (5,2).
            return Scale(extent, scale, scale);
        }

        /// <summary>
        /// Создает новый экстент, полученый путем увеличения экстента в scaleX раз по оси X и scaleY раз по оси Y 
        /// </summary>
        public static ExtentF Scale(ExtentF extent, float scaleX, float scaleY)
        {
            // Scaling keeps the center and the coordinate system code; a negative factor swaps min
            // and max.
            return new ExtentF(extent.Center, extent.Width * scaleX, extent.Height * scaleY, extent.CoordinateSystemCode);
        }

        /// <summary>
        /// Создает новый <see cref="ExtentF"/>, раздвигая координаты во все стороны на delta
        /// </summary>
        public static ExtentF Inflate(ExtentF extent, float delta)
        {
            return Inflate(extent, delta, delta);
        }

        /// <summary>
        /// Создает новый <see cref="ExtentF"/>, раздвигая левый и правый края на x; нижний и верхний края на y
        /// </summary>
        public static ExtentF Inflate(ExtentF extent, float x, float y)
        {
            // A negative delta that would make the width negative yields Empty rather than an
            // inverted extent, e.g. width 4 with x = -3 gives 4 - 6 < 0.
            if (x < 0 && extent.Width + 2*x < 0)
                return Empty;
            // The same collapse rule applies to the height; a delta of exactly half the size
            // leaves a zero-height extent, not Empty.
            if (y < 0 && extent.Height + 2*y < 0)
                return Empty;
            // Note that inflating Empty by a nonzero delta produces a real extent centered on the
            // origin.
            return new ExtentF(extent.XMin - x, extent.YMin - y, extent.XMax + x, extent.YMax + y, extent.CoordinateSystemCode);
        }

        /// <summary>
        /// Создает объединенный экстент по двум существующим.
        /// Созданный экстент содержит левые нижние и правые верхние углы обоих существующих экстентов.
        /// </summary>
        public static ExtentF Union(ExtentF a, ExtentF b)
        {
            // Code 0 counts as "unknown" and adopts the other code; two different nonzero codes
            // throw.
            var first = a.CoordinateSystemCode;
            if (b.CoordinateSystemCode != first)
                if (first == 0) first = b.CoordinateSystemCode;
                else
                    // ReSharper disable once ComplexConditionExpression
                    if (b.CoordinateSystemCode != 0)
                        throw new IncompatibleCoordinateSystemsException(a.CoordinateSystemCode, b.CoordinateSystemCode);
            // The code check runs before the emptiness shortcut, so uniting with Empty returns the
            // other operand unchanged, including its own code.
            if (a.IsEmpty)
                return b;
            if (b.IsEmpty)
                return a;
            // Union takes the bounding box of both, e.g. (0,0)-(2,2) and (1,1)-(5,3) give
            // (0,0)-(5,3).
            var minX = Math.Min(a.XMin, b.XMin);
            var minY = Math.Min(a.YMin, b.YMin);
            var maxX = Math.Max(a.XMax, b.XMax);
            var maxY = Math.Max(a.YMax, b.YMax);
            return new ExtentF(minX, minY, maxX, maxY, first);
        }

        /// <summary>
        /// Создает объединенный экстент по набору экстентов
        /// </summary>
        public static ExtentF Union(params ExtentF[] extents)
        {
            return Union((IEnumerable<ExtentF>)extents);
        }

        /// <summary>
        /// Создает объединенный экстент по множеству других экстентов
        /// </summary>
        public static ExtentF Union(IEnumerable<ExtentF> extents)
        {
            // Seeding with Empty means an empty sequence returns Empty and Empty items are
            // skipped.
            var current = Empty;
            // Each step applies the code rule, so mixing two different nonzero codes anywhere in
            // the sequence throws.
            return extents.Aggregate(current, (union, extent) => Union(union, extent));
        }

        /// <summary>
        /// Создает экстент, описывающий область пересечения двух имеющихся экстентов. 
        /// Созданный экстент содержит левые нижние и правые верхние углы обоих существующих экстентов.
        /// </summary>
        public static ExtentF Intersection(ExtentF a, ExtentF b)
        {
            // Same code rule as Union: 0 adopts the other code, two different nonzero codes throw.
            var first = a.CoordinateSystemCode;
            if (b.CoordinateSystemCode != first)
                if (first == 0) first = b.CoordinateSystemCode;
                else
                    // ReSharper disable once ComplexConditionExpression
                    if (b.CoordinateSystemCode != 0)
                        throw new IncompatibleCoordinateSystemsException(a.CoordinateSystemCode, b.CoordinateSystemCode);
            // Empty is not special-cased here, so intersecting with Empty gives the overlap with
            // the point box at the origin.
            var minX = Math.Max(a.XMin, b.XMin);
            var minY = Math.Max(a.YMin, b.YMin);
            var maxX = Math.Min(a.XMax, b.XMax);
            var maxY = Math.Min(a.YMax, b.YMax);
            // Touching extents (min equal to max) still yield a degenerate non-empty extent, not
            // Empty; only a true gap returns Empty.
            if (minX > maxX || minY > maxY)
                return Empty;
            return new ExtentF(minX, minY, maxX, maxY, first);
        }

        /// <summary>
        /// Создает экстент, описывающий область пересечения множества других экстентов. 
        /// Созданный экстент содержит левые нижние и правые верхние углы всех существующих экстентов.
        /// </summary>
        public static ExtentF Intersection(params ExtentF[] extents)
        {
            // With no arguments there is nothing to intersect, so Empty is returned.
            if (extents.Length == 0)
                return Empty;

            // The first element is both seed and first item; intersecting it with itself leaves it
            // unchanged.
            var current = extents[0];
            return extents.Aggregate(current, Intersection);
        }

        /// <summary>
        /// Определяет, пересекаются ли два экстента
        /// </summary>
        public static bool AreIntersecting(ExtentF a, ExtentF b)
        {
            if (a.CoordinateSystemCode != b.CoordinateSystemCode && a.CoordinateSystemCode != 0 && b.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(a.CoordinateSystemCode, b.CoordinateSystemCode);

            // Touching edges count as intersecting, but either operand being Empty always gives
            // false.
            return a.XMin <= b.XMax &&
                   a.YMin <= b.YMax &&
                   a.XMax >= b.XMin &&
                   a.YMax >= b.YMin &&
                  !a.IsEmpty &&
                  !b.IsEmpty;
        }

        /// <summary>
        /// Создает новый экстент, смещенный на вектор (dx, dy)
        /// </summary>
        public static ExtentF Offset(ExtentF extent, float dx, float dy)
        {
            // Empty stays Empty instead of moving, because an offset Empty would no longer test as
            // empty.
            if (extent.IsEmpty)
                return Empty;

            // extent is a copy of the argument, so the caller's value is not modified.
            extent.Offset(dx, dy);
            return extent;
        }
        #endregion //Static Methods

        #region Constructors
        /// <summary>
        /// Создает экстент по координатам левого нижнего и правого верхнего углов
        /// </summary>
        public ExtentF(float xMin, float yMin, float xMax, float yMax, Int32 coordinateSystemCode = 0)
        {
            // No normalization is done; the corners are stored exactly as given.
            var newXMin = xMin;
            var newYMin = yMin;
            var newXMax = xMax;
            var newYMax = yMax;

            _XMin = newXMin; _YMin = newYMin; _XMax = newXMax; _YMax = newYMax;
            CoordinateSystemCode = coordinateSystemCode;
        }

        /// <summary>
        /// Создает экстент по центральной точке, ширине и высоте
        /// </summary>
        public ExtentF(PointF center, float width, float height, Int32 coordinateSystemCode = 0)
            : this(center.X - width / 2, center.Y - height / 2, center.X + width / 2, center.Y + height / 2,
                coordinateSystemCode)
        { }

        /// <summary>
        /// Создает экстент по центральной точке и размеру
        /// </summary>
        public ExtentF(PointF center, SizeF size, Int32 coordinateSystemCode = 0)
            : this(center, size.Width, size.Height, coordinateSystemCode)
        { }
        /// <summary>
        /// Создает экстент по объекту <see cref="RectangleF"/>
        /// </summary>
        public ExtentF(RectangleF rectangle, Int32 coordinateSystemCode = 0)
            : this(new PointF(rectangle.X + rectangle.Width/2, rectangle.Y + rectangle.Height/2), rectangle.Size, coordinateSystemCode)
        { }

        /// <summary>
        /// Создает экстент по набору точек
        /// </summary>
        public ExtentF(PointF[] points, Int32 coordinateSystemCode = 0)
        {
            // With no points the result falls back to Empty's coordinates, all zeros.
            var xMin = Empty.XMin;
            var xMax = Empty.XMax;
            var yMin = Empty.YMin;
            var yMax = Empty.YMax;
            if (points.Length != 0)
            {
                // Seeding from the first point rather than from zeros keeps the box from being
                // stretched to include the origin.
                xMin = xMax = points[0].X;
                yMin = yMax = points[0].Y;
                foreach (var point in points)
                {
                    if (xMin > point.X)
                        xMin = point.X;
                    if (xMax < point.X)
                        xMax = point.X;
                    if (yMin > point.Y)
                        yMin = point.Y;
                    if (yMax < point.Y)
                        yMax = point.Y;
                }
            }
            _XMin = xMin; _YMin = yMin; _XMax = xMax; _YMax = yMax;
            CoordinateSystemCode = coordinateSystemCode;
        }
        #endregion //Constructors

        #region IsIntersect
        /// <summary>
        /// Определяет, пересекается ли этот <see cref="ExtentF"/> с другим
        /// </summary>
        [Obsolete]
        public bool IsIntersect(ExtentF other)
        {
            return IntersectsWith(other);
        }

        /// <summary>
        /// Определяет, пересекается ли этот <see cref="ExtentF"/> с другим
        /// </summary>
        [Obsolete("Использовать метод IntersectsWith")]
        public bool IsIntersect(ExtentD other)
        {
            return IntersectsWith(other);
        }
        #endregion

        #region Increase
        /// <summary>
        /// Расширяет текущий экстент в соответствии с указанными процентами.
        /// </summary>
        /// <param name="percents">Проценты, на которые должен быть расширен экстент.</param>
        /// <returns>Новый расширенный экстент.</returns>
        [Obsolete("Используйте статический метод Scale")]
        public ExtentF Increase(float percents)
        {
            // Half the percentage is added on each side, e.g. 20 percent on width 10 adds 1 to
            // each side, giving width 12.
            var quantity = percents / 200f;

            var xMin = (float)XMin - (quantity * (XMax - XMin));
            var yMin = (float)YMin - (quantity * (YMax - YMin));
            var xMax = (float)XMax + (quantity * (XMax - XMin));
            var yMax = (float)YMax + (quantity * (YMax - YMin));

            // The result carries code 0, so the source coordinate system code is dropped.
            return new ExtentF(xMin, yMin, xMax, yMax, 0);
        }
        #endregion //Increase

        #region Clone
        /// <summary>
        /// Создает копию экземпляра.
        /// </summary>
        /// <returns>Новый экземпляр, который является копией текущей структуры</returns>
        [Obsolete("Использовать простое присвоение, поскуольку ExtentF - структура", true)]
        public ExtentF Clone()
        {
            return this;
        }
        #endregion //Clone

        #region Transform
        /// <summary>
        /// Create a new instance of <see cref="ExtentF"/> with bounds like transformed
        /// </summary>
        [Obsolete("Использовать метод расширения IGeoTransform.Transform(ExtentF)")]
        public ExtentF Transform(IGeoTransform transform)
        {
            return transform.Transform(this);
        }
        #endregion //Transform

        #region IsOverlap
        /// <summary>
        /// Определяет, полностью ли текущий экстент перекрывает другой экстент.
        /// </summary>
        /// <param name="other">Другой экстент, чтобы сравнить с текущим.</param>
        /// <returns>True если текущий экстент полностью перекрывает другой экстент</returns>
        [Obsolete("Заменить на метод Contains()")]
        public bool IsOverlap(ExtentF other)
        {
            return Contains(other);
        }

        /// <summary>
        /// Определяет, полностью ли текущий экстент перекрывает другой экстент.
        /// </summary>
        /// <param name="other">Другой экстент, чтобы сравнить с текущим.</param>
        /// <returns>True если текущий экстент полностью перекрывает другой экстент</returns>
        [Obsolete("Заменить на метод Contains()")]
        public bool IsOverlap(ExtentD other)
        {
            return Contains(other);
        }

        #endregion //IsOverlap

        #region Instance Methods
        /// <summary>
        /// Возвращает экстент в виде <see cref="RectangleF"/>
        /// </summary>
        public RectangleF ToRectangleF()
        {
            // RectangleF takes width and height, so they are derived from the max minus min.
            return new RectangleF(_XMin, _YMin, _XMax - _XMin, _YMax - _YMin);
        }

        /// <summary>
        /// Смещает экстент на вектор (dx, dy).
        /// </summary>
        public void Offset(float dx, float dy)
        {
            // Offset goes through the properties, so the struct is mutated in place; calling it on
            // a copy has no effect on the original.
            XMin += dx;
            YMin += dy;
            XMax += dx;
            YMax += dy;
        }

        /// <summary>
        /// Смещает экстент на вектор point
        /// </summary>
        public void Offset(PointF vector)
        {
            Offset(vector.X, vector.Y);
        }
        
        /// <summary>
        /// Определяет, вложен ли текущий экстент другой полностью.
        /// </summary>
        /// <param name="other">Другой экстент, чтобы сравнить с текущим.</param>
        /// <returns>True - если текущий экстент вложен в переданный полностью</returns>
        public bool IsInside(ExtentF other)
        {
            // Containment is inclusive, and either side being Empty gives false.
            if (CoordinateSystemCode != other.CoordinateSystemCode && CoordinateSystemCode != 0 && other.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(CoordinateSystemCode, other.CoordinateSystemCode);
            return _XMin >= other.XMin &&
                _YMin >= other.YMin &&
                _XMax <= other.XMax &&
                _YMax <= other.YMax &&
                !IsEmpty &&
                !other.IsEmpty;
        }

        /// <summary>
        /// Определяет, вложен ли текущий экстент другой полностью.
        /// </summary>
        /// <param name="other">Другой экстент, чтобы сравнить с текущим.</param>
        /// <returns>True - если текущий экстент вложен в переданный полностью</returns>
        public bool IsInside(ExtentD other)
        {
            if (CoordinateSystemCode != other.CoordinateSystemCode && CoordinateSystemCode != 0 && other.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(CoordinateSystemCode, other.CoordinateSystemCode);
            return _XMin >= other.XMin &&
                _YMin >= other.YMin &&
                _XMax <= other.XMax &&
                _YMax <= other.YMax &&
                !IsEmpty &&
                !other.IsEmpty;
        }

        /// <summary>
        /// Определяет, пересекается ли текущий экстент с переданным
        /// </summary>
        /// <param name="other">Другой экстент, с которым производится проверка</param>
        /// <returns>True - если текущий экстент и переданный имеют общую область</returns>
        public bool IntersectsWith(ExtentF other)
        {
            if (CoordinateSystemCode != other.CoordinateSystemCode && CoordinateSystemCode != 0 && other.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(CoordinateSystemCode, other.CoordinateSystemCode);
            return _XMin <= other.XMax &&
                 _YMin <= other.YMax &&
                 _XMax >= other.XMin &&
                 _YMax >= other.YMin &&
                !IsEmpty &&
                !other.IsEmpty;
        }

        /// <summary>
        /// Определяет, пересекается ли текущий экстент с переданным
        /// </summary>
        /// <param name="other">Другой экстент, с которым производится проверка</param>
        /// <returns>True - если текущий экстент и переданный имеют общую область</returns>
        public bool IntersectsWith(ExtentD other)
        {
            if (CoordinateSystemCode != other.CoordinateSystemCode && CoordinateSystemCode != 0 && other.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(CoordinateSystemCode, other.CoordinateSystemCode);
            return _XMin <= other.XMax &&
                 _YMin <= other.YMax &&
                 _XMax >= other.XMin &&
                 _YMax >= other.YMin &&
                !IsEmpty &&
                !other.IsEmpty;
        }

        /// <summary>
        /// Проверяет, вложен ли переданный экстент в текущий полностью
        /// </summary>
        public bool Contains(ExtentF extent)
        {
            if (this.CoordinateSystemCode != extent.CoordinateSystemCode && this.CoordinateSystemCode != 0 && extent.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(this.CoordinateSystemCode, extent.CoordinateSystemCode);
            // An extent contains itself; Empty neither contains nor is contained.
            return extent.XMin >= XMin &&
                extent.YMin >= YMin &&
                extent.XMax <= XMax &&
                extent.YMax <= YMax &&
                !IsEmpty &&
                !extent.IsEmpty;
        }

        /// <summary>
        /// Проверяет, вложен ли переданный экстент в текущий полностью
        /// </summary>
        public bool Contains(ExtentD extent)
        {
            if (this.CoordinateSystemCode != extent.CoordinateSystemCode && this.CoordinateSystemCode != 0 && extent.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(this.CoordinateSystemCode, extent.CoordinateSystemCode);
            return extent.XMin >= XMin &&
                extent.YMin >= YMin &&
                extent.XMax <= XMax &&
                extent.YMax <= YMax &&
                !IsEmpty &&
                !extent.IsEmpty;
        }

        /// <summary>
        /// Проверяет, содержится ли <see cref="PointF">точка</see> в текущем <see cref="ExtentF">экстенте</see>
        /// </summary>
        public bool Contains(PointF point)
        {
            // Inclusive bounds: points on an edge are contained. An Empty extent contains no
            // point, not even the origin.
            return point.X >= XMin && point.Y >= YMin && point.X <= XMax && point.Y <= YMax && !IsEmpty;
        }

        /// <summary>
        ///Проверяет, содержится ли <see cref="PointD">точка</see> в текущем <see cref="ExtentF">экстенте</see>
        /// </summary>
        public bool Contains(PointD point)
        {
            return point.X >= XMin && point.Y >= YMin && point.X <= XMax && point.Y <= YMax && !IsEmpty;
        }

        /// <summary>
        /// Проверяет, содержится ли точка с переданными координатами в текущем экстенте
        /// </summary>
        public bool Contains(double x, double y)
        {
            // The float bounds are widened to double for the comparison.
            return x >= XMin && y >= YMin && x <= XMax && y <= YMax && !IsEmpty;
        }

        /// <summary> 
        /// Создает Wkt-строку, представляющую ограничивающий <see cref="ExtentF">экстент</see> прямоугольника
        /// </summary>
        public string ToWkt()
        {
            // Empty maps to the WKT empty polygon token, not a zero-size ring.
            if (IsEmpty)
                return "POLYGON EMPTY";
            // Infinite coordinates cannot be written as WKT numbers; only bounds equal to an
            // infinity are caught, not NaN.
            if (!IsFinite)
                throw new NotSupportedException(
                    "Метод ToWkt() не поддерживается для экстентов с бесконечными координатами");
            var wktBuilder = new WktBuilder();

            wktBuilder.BeginPolygon();
            wktBuilder.BeginPolygonRing();
            // Four corners are added counter-clockwise starting at the lower-left corner; closing
            // the ring is left to WktBuilder.End.
            wktBuilder.AddPoint(XMin, YMin);
            wktBuilder.AddPoint(XMax, YMin);
            wktBuilder.AddPoint(XMax, YMax);
            wktBuilder.AddPoint(XMin, YMax);
            // The first End closes the ring and the second closes the polygon.
            wktBuilder.End();
            wktBuilder.End();

            return wktBuilder.GetWkt();
        }

        /// <summary>
        /// Возвращает ограничивающий <see cref="ExtentF">экстент</see> прямоугольник в виде <see cref="Primitive">геометрии</see>
        /// </summary>
        public Primitive ToPrimitive()
        {
            return PrimitiveFactory.Rectangle(this, GeometryType.Polygon);
        }

        /// <summary>
        /// Переводит <see cref="ExtentF">экстент</see> в строковый формат
        /// </summary>
        public override string ToString()
        {
            string result;
            if (IsEmpty)
                result = "EMPTY";
            else
                result = string.Format(
                   "{{{0},{1}}}-{{{2},{3}}}",
                    XMin, YMin, XMax, YMax
                    );

            // The code is appended only when it is set, e.g. "{0,0}-{1,1}; epsg:4326".
            if (CoordinateSystemCode != 0)
                result += string.Format("; epsg:{0}", CoordinateSystemCode);

            return result;
        }
        #endregion //Class Methods

        #region Equals & GetHashCode
        /// <summary>
        /// Переопределение метода, определяющего равенство текущего экземпляра структуры <see cref="ExtentF"/> и переданного в качестве параметра
        /// </summary>
        /// <param name="obj">Экземпляр <see cref="ExtentF"/> или иного объекта для проверки на равенство текущему экстенту</param>
        /// <returns>True - в случае успешной проверки. False - в противном случае</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ExtentF)) return false;
            var other = (ExtentF)obj;
            // Different codes are unequal even if one of them is 0; here 0 does not act as a
            // wildcard the way it does in Union.
            if (CoordinateSystemCode != other.CoordinateSystemCode && (CoordinateSystemCode != 0 || other.CoordinateSystemCode != 0))
                return false;
            return XMin == other.XMin &&
                YMin == other.YMin &&
                XMax == other.XMax &&
                YMax == other.YMax;
        }

        /// <summary>
        /// Переопределение метода, определяющего значение хэша для текущего экземпляра структуры <see cref="ExtentF"/>
        /// </summary>
        /// <returns>
        /// Число, представляющее хэш экземпляра
        /// </returns>
        public override int GetHashCode()
        {
            // The hash ignores CoordinateSystemCode, which is consistent with Equals because equal
            // values must have equal codes.
            return XMin.GetHashCode() ^ YMin.GetHashCode() ^ XMax.GetHashCode() ^ YMax.GetHashCode();
        }
        #endregion //Equals & GetHashCode

        #region == & !=
        /// <summary>
        /// Переопределение оператора на равенство двух экстентов
        /// </summary>
        public static bool operator ==(ExtentF left, ExtentF right)
        {
            // Must stay consistent with Equals; float == means NaN bounds never compare equal.
            if (left.CoordinateSystemCode != right.CoordinateSystemCode && (left.CoordinateSystemCode != 0 || right.CoordinateSystemCode != 0))
                return false;
            return left.XMin == right.XMin &&
                left.YMin == right.YMin &&
                left.XMax == right.XMax &&
                left.YMax == right.YMax;
        }

        /// <summary>
        /// Переопределение оператора на неравенство двух экстентов
        /// </summary>
        public static bool operator !=(ExtentF left, ExtentF right)
        {
            if (left.CoordinateSystemCode != right.CoordinateSystemCode && (left.CoordinateSystemCode != 0 || right.CoordinateSystemCode != 0))
                return true;
            return left.XMin != right.XMin ||
                left.YMin != right.YMin ||
                left.XMax != right.XMax ||
                left.YMax != right.YMax;
        }
        #endregion

        #region Casts
        /// <summary>
        /// Приведение <see cref="RectangleF"/> к типу <see cref="ExtentF"/>
        /// </summary>
        public static implicit operator ExtentF(RectangleF rect)
        {
            // Left/Top/Right/Bottom map straight to XMin/YMin/XMax/YMax, so a y-down rectangle's
            // Top becomes YMin; code 0 is used.
            return new ExtentF(
                rect.Left,
                rect.Top,
                rect.Right,
                rect.Bottom);
        }

        /// <summary>
        /// Приведение <see cref="Rectangle"/> к типу <see cref="ExtentF"/>
        /// </summary>
        public static implicit operator ExtentF(Rectangle rect)
        {
            return new ExtentF(
                rect.Left,
                rect.Top,
                rect.Right,
                rect.Bottom);
        }

        /// <summary>
        /// Приведение экстента к типу <see cref="RectangleF"/>
        /// </summary>
        public static explicit operator RectangleF(ExtentF extent)
        {
            // FromLTRB takes the same mapping back, so the round trip with the implicit cast
            // preserves the coordinates.
            return RectangleF.FromLTRB(extent.XMin, extent.YMin, extent.XMax, extent.YMax);
        }
        #endregion

        #region + & -
        /// <summary>
        /// Выполняет смещение экстента на вектор point. Метод аналогичен вызову Offset(point), только метод не меняет само значение экстента, а создает и возвращает новый.
        /// </summary>
        public static ExtentF operator +(ExtentF extent, PointF vector)
        {
            // The Offset is applied to a local copy, so the operand itself is unchanged; unlike
            // static Offset, Empty is moved too.
            var result = extent;
            result.Offset(vector);
            return result;
        }

        /// <summary>
        /// Возвращает вектор смещения одного экстента относительно другого. 
        /// </summary>
        public static PointF operator -(ExtentF extent1, ExtentF extent2)
        {
            // Only the centers are compared; sizes are ignored, e.g. centers (5,5) and (2,1) give
            // the vector (3,4).
            if (extent1.CoordinateSystemCode != extent2.CoordinateSystemCode && extent1.CoordinateSystemCode != 0 && extent2.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(extent1.CoordinateSystemCode, extent2.CoordinateSystemCode);
            return new PointF(
                    extent1.Center.X - extent2.Center.X,
                    extent1.Center.Y - extent2.Center.Y);
        }
        #endregion //+ & -

        #region Instance Properties
        /// <summary>
        /// Получает или задает x-координату левого нижнего и правого нижнего углов.
        /// </summary>
        /// <returns>x-координата левого нижнего и правого нижнего углов этого экстента.</returns>
        public float XMin
        {
            get { return _XMin; }
            set { _XMin = value; }
        }

        /// <summary>
        /// Получает или задает y-координату левого нижнего и правого нижнего углов.
        /// </summary>
        /// <returns>y-координата левого нижнего и правого нижнего углов этого экстента.</returns>
        public float YMin
        {
            get { return _YMin; }
            set { _YMin = value; }
        }

        /// <summary>
        /// Получает или задает x-координату левого верхнего и правого верхнего угла.
        /// </summary>
        /// <returns>x-координата левого верхнего и правого верхнего угла этого экстента.</returns>
        public float XMax
        {
            get { return _XMax; }
            set { _XMax = value; }
        }

        /// <summary>
        /// Получает или задает y-координату левого верхнего и правого верхнего угла.
        /// </summary>
        /// <returns>y-координата левого верхнего и правого верхнего угла этого экстента.</returns>
        public float YMax
        {
            get { return _YMax; }
            set { _YMax = value; }
        }

        /// <summary>
        /// Получает значение, показывающее, равны ли <see cref="XMin">левая</see>, <see cref="YMin">нижняя</see>, <see cref="XMax">правая</see> и <see cref="YMax">верхняя</see> границы экстента нулям.
        /// </summary>
        /// <returns>true - если ширина и высота этого экстента и координаты левого нижнего угла равны нулю. В противном случае - false.</returns>
        public bool IsEmpty
        {
            // Only the exact all-zero extent is empty; a zero-size extent elsewhere is not.
            get { return XMin == 0 && YMin == 0 && XMax == 0 && YMax == 0; }
        }

        /// <summary>
        /// Получает ширину этого экстента.
        /// </summary>
        /// <returns>ширина этого экстента.</returns>
        public float Width
        {
            get { return XMax - XMin; }
        }

        /// <summary>
        /// Получает высоту этого экстента.
        /// </summary>
        /// <returns>высота этого экстента.</returns>
        public float Height
        {
            get { return YMax - YMin; }
        }

        /// <summary>
        /// Получает координаты центра этого экстента.
        /// </summary>
        public PointF Center
        {
            // (XMin + XMax) / 2 can overflow to infinity in float for bounds near float.MaxValue.
            get { return new PointF(((XMin + XMax) / 2), ((YMin + YMax) / 2)); }
        }

        /// <summary>
        /// Получает размеры этого экстента.
        /// </summary>
        /// <returns>Объект <see cref="SizeF"/>, который представляет размеры этого экстента.</returns>
        public SizeF Size
        {
            get { return new SizeF(Width, Height); }
        }

        /// <summary>
        /// Получает периметр экстента.
        /// </summary>
        /// <returns>Периметр этого экстента.</returns>
        public float Perimeter
        {
            get { return 2 * (Height + Width); }
        }
        
        /// <summary>
        /// Определяет, является ли экстент бесконечным. 
        /// </summary>
        public bool IsInfinite
        {
            get { return XMin == float.NegativeInfinity && YMin == float.NegativeInfinity && XMax == float.PositiveInfinity && YMax == float.PositiveInfinity; }
        }

        /// <summary>
        /// Определяет, является ли экстент конечным
        /// </summary>
        public bool IsFinite
        {
            // Finite means no bound equals an infinity; a NaN bound still counts as finite.
            get { return XMin != float.NegativeInfinity && YMin != float.NegativeInfinity && XMax != float.PositiveInfinity && YMax != float.PositiveInfinity; }
        }

        /// <summary>
        /// Код системы координат, в которой определены координаты геометрии
        /// </summary>
        public Int32 CoordinateSystemCode { get; set; }
        #endregion //Instance Properties
    }
}
