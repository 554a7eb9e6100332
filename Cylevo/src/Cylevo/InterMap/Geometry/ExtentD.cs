/*
 * Axis-aligned rectangle in double precision with an integer coordinate system code, where 0 means
 * unspecified. Union, Intersection and the overlap and containment tests reconcile codes and throw
 * IncompatibleCoordinateSystemsException when two nonzero codes differ. An all-zero box is the
 * empty value: Union skips it, the predicates reject it, and FromPoints and Inflate return it when
 * no area remains. Static methods return new values, while the instance Offset, Inflate and the
 * property setters change the struct in place, so calling them on a copy leaves the original
 * unchanged.
 */
using Cylevo.InterMap.Geometry.Exceptions;
using Cylevo.InterMap.Geometry.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Описывает экстент в виде XMin, YMin, XMax и YMax координат
    /// </summary>
    public struct ExtentD
    {
        #region Fields and constants

        /// <summary>
        /// These backing fields are hidden from the debugger so that only the XMin to YMax
        /// properties show there; the methods use fields and properties interchangeably.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _XMin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _YMin;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _XMax;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _YMax;

        /// <summary>
        /// All four coordinates are zero and the code is 0; IsEmpty tests only the coordinates, so
        /// any all-zero extent counts as empty whatever its code.
        /// </summary>
        public static readonly ExtentD Empty = new ExtentD(0, 0, 0, 0, 0);
        /// <summary>
        /// Covers the whole plane with code 0; IsInfinite recognises it, and ToWkt refuses it
        /// because IsFinite is false.
        /// </summary>
        public static readonly ExtentD Infinite = new ExtentD(Double.NegativeInfinity, Double.NegativeInfinity,
            Double.PositiveInfinity, Double.PositiveInfinity);

        #endregion

        #region Static methods

        /// <summary>
        /// Объединяет два экстента и возвращает минимальный экстент, покрывающий обе области
        /// </summary>
        public static ExtentD Union(ExtentD a, ExtentD b)
        {
            // A zero code adopts the other operand's code, and two different nonzero codes throw:
            // codes 0 and 5 give 5, codes 5 and 7 throw. This check runs before the emptiness
            // test, so an empty operand can still cause the exception.
            int coordinateSystemCode = a.CoordinateSystemCode;

            if (b.CoordinateSystemCode != coordinateSystemCode)
            {
                if (coordinateSystemCode == 0)
                    coordinateSystemCode = b.CoordinateSystemCode;
                else if (b.CoordinateSystemCode != 0)
                    throw new IncompatibleCoordinateSystemsException(
                        a.CoordinateSystemCode, b.CoordinateSystemCode);
            }

            // An empty operand is skipped and the other is returned unchanged with its own code,
            // so an empty a with code 5 and a non-empty b with code 0 yields b with code 0.
            if (a.IsEmpty)
                return b;
            else if (b.IsEmpty)
                return a;

            // Outer bounds: (0,0,2,2) with (1,-1,3,1) gives (0,-1,3,2).
            double xMin = Math.Min(a.XMin, b.XMin);
            double yMin = Math.Min(a.YMin, b.YMin);
            double xMax = Math.Max(a.XMax, b.XMax);
            double yMax = Math.Max(a.YMax, b.YMax);

            return new ExtentD(xMin, yMin, xMax, yMax, coordinateSystemCode);
        }

        /// <summary>
        /// Объединяет несколько экстентов и возвращает минимальный экстент, покрывающий все области
        /// </summary>
        public static ExtentD Union(params ExtentD[] extents)
        {
            // The cast selects the sequence overload instead of recursing into this one.
            return Union((IEnumerable<ExtentD>)extents);
        }

        public static ExtentD Union(IEnumerable<ExtentD> extents)
        {
            // Folding from Empty means the first non-empty extent is taken whole; an empty
            // sequence yields Empty, and a null sequence throws when foreach starts.
            ExtentD result = Empty;
            foreach (var extent in extents)
            {
                result = Union(result, extent);
            }

            return result;
        }

        public static ExtentD Union(IEnumerable<ExtentF> extents)
        {
            ExtentD result = Empty;
            foreach (ExtentF extent in extents)
            {
                // Each ExtentF is widened through the implicit conversion below before the
                // pairwise Union.
                result = Union(result, extent);
            }

            return result;
        }

        /// <summary>
        /// Возвращает экстент, представляющий собой пересечение двух экстентов
        /// </summary>
        public static ExtentD Intersection(ExtentD a, ExtentD b)
        {
            // Codes are reconciled as in Union: zero adopts the other code, and two distinct
            // nonzero codes throw.
            int coordinateSystemCode = a.CoordinateSystemCode;

            if (b.CoordinateSystemCode != coordinateSystemCode)
            {
                if (coordinateSystemCode == 0)
                    coordinateSystemCode = b.CoordinateSystemCode;
                else if (b.CoordinateSystemCode != 0)
                    throw new IncompatibleCoordinateSystemsException(
                        a.CoordinateSystemCode, b.CoordinateSystemCode);
            }

            // Inner bounds: (0,0,2,2) with (1,1,3,3) gives (1,1,2,2). Touching extents such as
            // (0,0,1,1) and (1,0,2,1) give the zero-width strip (1,0,1,1), which is not empty.
            double xMin = Math.Max(a.XMin, b.XMin);
            double yMin = Math.Max(a.YMin, b.YMin);
            double xMax = Math.Min(a.XMax, b.XMax);
            double yMax = Math.Min(a.YMax, b.YMax);

            // Disjoint extents leave a bound inverted, and the empty ExtentF is returned through
            // the implicit ExtentF-to-ExtentD conversion. An all-zero operand always ends here or
            // at an all-zero box, because its bounds clamp the result to zero.
            if (xMin > xMax || yMin > yMax)
                return ExtentF.Empty;

            return new ExtentD(xMin, yMin, xMax, yMax, coordinateSystemCode);
        }

        public static bool AreIntersecting(ExtentD a, ExtentD b)
        {
            if ((a.CoordinateSystemCode != b.CoordinateSystemCode) &&
                (a.CoordinateSystemCode != 0) && (b.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(
                        a.CoordinateSystemCode, b.CoordinateSystemCode);
            }

            // Edges are inclusive, so (0,0,1,1) and (1,1,2,2) intersect at one corner; an empty
            // extent intersects nothing, even an extent that covers the origin.
            return (a.XMin <= b.XMax) && (a.YMin <= b.YMax) && (a.XMax >= b.XMin) && (a.YMax >= b.YMin) &&
                (!a.IsEmpty && !b.IsEmpty);
        }

        public static ExtentD Inflate(ExtentD extent, double delta)
        {
            return Inflate(extent, delta, delta);
        }

        public static ExtentD Inflate(ExtentD extent, double x, double y)
        {
            // Only shrinking can collapse the box. A width of 4 with x = -3 gives 4 - 6 < 0 and
            // returns Empty, while x = -2 leaves a zero-width extent. A positive delta applied to
            // Empty produces a box centred on the origin, because IsEmpty is not checked.
            if (x < 0 && (extent.Width + 2 * x) < 0)
                return Empty;

            if (y < 0 && (extent.Height + 2 * y) < 0)
                return Empty;

            // The code is carried over, and the argument is unchanged because the struct is passed
            // by value.
            return new ExtentD(
                extent.XMin - x, extent.YMin - y,
                extent.XMax + x, extent.YMax + y,
                extent.CoordinateSystemCode);
        }

        public static ExtentD FromExtent(ExtentF extent)
        {
            return new ExtentD(extent.XMin, extent.YMin, extent.XMax, extent.YMax, extent.CoordinateSystemCode);
        }

        public static ExtentD FromPoints(IEnumerable<PointD> points, int coordinateSystemCode = 0)
        {
            // The bounds start inverted so that the first point sets all four; with no points they
            // stay infinite and the test below returns Empty. NaN coordinates fail every
            // comparison and are ignored.
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (var point in points)
            {
                if (point.X < minX)
                    minX = point.X;

                if (point.Y < minY)
                    minY = point.Y;

                if (point.X > maxX)
                    maxX = point.X;

                if (point.Y > maxY)
                    maxY = point.Y;
            }

            // A single point gives a zero-size extent at that point, which counts as empty only at
            // the origin. Empty is returned with code 0, not the requested code.
            if (minX <= maxX && minY <= maxY)
                return new ExtentD(minX, minY, maxX, maxY, coordinateSystemCode);
            else
                return Empty;
        }

        public static ExtentD FromPoints(params PointD[] points)
        {
            // The cast picks the sequence overload, with code 0.
            return FromPoints((IEnumerable<PointD>)points);
        }

        public static ExtentD FromPoints(int coordinateSystemCode, params PointD[] points)
        {
            return FromPoints((IEnumerable<PointD>)points, coordinateSystemCode);
        }

        public static ExtentD Offset(ExtentD extent, double dx, double dy)
        {
            // Without this guard an empty extent would become a non-empty box at (dx,dy).
            if (extent.IsEmpty)
                return Empty;

            // This changes only the local copy, which is then returned.
            extent.Offset(dx, dy);
            return extent;
        }
        #endregion

        #region Construction

        /// <summary>
        /// Создает экстент с координатами минимального и максимального значений
        /// </summary>
        /// <remarks>
        /// Минимальная координата должна быть <![CDATA[<=]]> максимальной
        /// </remarks>
        public ExtentD(double xMin, double yMin, double xMax, double yMax, int coordinateSystemCode = 0)
            : this()
        {
            // Values are stored as given, with no ordering check, so a minimum larger than its
            // maximum gives a negative Width or Height.
            _XMin = xMin;
            _YMin = yMin;
            _XMax = xMax;
            _YMax = yMax;
            CoordinateSystemCode = coordinateSystemCode;
        }

        public ExtentD(PointD firstPoint, PointD secondPoint, int coordinateSystemCode = 0)
            : this()
        {
            // The corners may come in any order: (5,1) and (2,3) give (2,1)-(5,3).
            _XMin = Math.Min(firstPoint.X, secondPoint.X);
            _YMin = Math.Min(firstPoint.Y, secondPoint.Y);
            _XMax = Math.Max(firstPoint.X, secondPoint.X);
            _YMax = Math.Max(firstPoint.Y, secondPoint.Y);
            CoordinateSystemCode = coordinateSystemCode;
        }

        public RectangleF ToRectangleF()
        {
            // Width and height are computed in double before narrowing to float.
            return new RectangleF((float)_XMin, (float)_YMin, (float)(_XMax - _XMin), (float)(_YMax - _YMin));
        }
        #endregion

        /// <summary>
        /// Changes this instance in place; unlike the static Offset, it also moves an empty extent.
        /// </summary>
        public void Offset(double dx, double dy)
        {
            this.XMin += dx;
            this.YMin += dy;
            this.XMax += dx;
            this.YMax += dy;
        }

        public bool IntersectsWith(ExtentD other)
        {
            // Same code rule and inclusive edges as AreIntersecting, applied to this instance.
            if ((this.CoordinateSystemCode != other.CoordinateSystemCode) &&
                (this.CoordinateSystemCode != 0) && (other.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(
                        this.CoordinateSystemCode, other.CoordinateSystemCode);
            }

            return (this._XMin <= other.XMax) && (this._YMin <= other.YMax) && (this._XMax >= other.XMin) && (this._YMax >= other.YMin)
                && (!this.IsEmpty && !other.IsEmpty);
        }

        public bool IsInside(ExtentD other)
        {
            if ((this.CoordinateSystemCode != other.CoordinateSystemCode) &&
                (this.CoordinateSystemCode != 0) && (other.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(
                        this.CoordinateSystemCode, other.CoordinateSystemCode);
            }

            // True when this extent lies within other with edges included, so identical non-empty
            // extents are inside each other.
            return (_XMin >= other.XMin) && (_YMin >= other.YMin) && (_XMax <= other.XMax) && (_YMax <= other.YMax) &&
                (!IsEmpty && !other.IsEmpty);
        }

        [Obsolete("Заменить на IntersectsWith")]
        public bool IsIntersect(ExtentD extent)
        {
            // Unlike IntersectsWith, this checks neither the codes nor emptiness, so an empty
            // extent intersects any extent that covers the origin.
            return (this._XMin <= extent.XMax) && (this._YMin <= extent.YMax) && (this._XMax >= extent.XMin) && (this._YMax >= extent.YMin);
        }

        [Obsolete("Заменить a.IsOverlap(b) на a.Contains(b)")]
        public bool IsOverlap(ExtentD extent)
        {
            // Tests whether this extent encloses the argument, with no code or emptiness checks.
            return (this._XMin <= extent.XMin) && (this._YMin <= extent.YMin) && (this._XMax >= extent.XMax) && (this._YMax >= extent.YMax);
        }

        public bool Contains(ExtentF other)
        {
            if ((this.CoordinateSystemCode != other.CoordinateSystemCode) &&
                (this.CoordinateSystemCode != 0) && (other.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(
                        this.CoordinateSystemCode, other.CoordinateSystemCode);
            }

            // ExtentF bounds are compared as doubles with edges included; an empty extent on
            // either side gives false.
            return (other.XMin >= this.XMin) && (other.YMin >= this.YMin) &&
                (other.XMax <= this.XMax) && (other.YMax <= this.YMax)
                && (!this.IsEmpty && !other.IsEmpty);
        }

        public bool Contains(ExtentD other)
        {
            if ((this.CoordinateSystemCode != other.CoordinateSystemCode) &&
                (this.CoordinateSystemCode != 0) && (other.CoordinateSystemCode != 0))
            {
                throw new IncompatibleCoordinateSystemsException(
                        this.CoordinateSystemCode, other.CoordinateSystemCode);
            }

            return (other.XMin >= this.XMin) && (other.YMin >= this.YMin) &&
                (other.XMax <= this.XMax) && (other.YMax <= this.YMax)
                && (!this.IsEmpty && !other.IsEmpty);
        }

        public bool Contains(PointF point)
        {
            // Points on the boundary count as inside. An empty extent contains nothing, not even
            // the origin.
            return (point.X >= this.XMin) && (point.Y >= this.YMin) && (point.X <= this.XMax) && (point.Y <= this.YMax)
                && !IsEmpty;
        }

        public bool Contains(PointD point)
        {
            return (point.X >= this.XMin) && (point.Y >= this.YMin) && (point.X <= this.XMax) && (point.Y <= this.YMax)
                && !IsEmpty;
        }

        public bool Contains(double x, double y)
        {
            return (x >= this.XMin) && (y >= this.YMin) && (x <= this.XMax) && (y <= this.YMax)
                && !IsEmpty;
        }

        public ExtentF ToExtent()
        {
            // Narrowing to float rounds the coordinates, so the result can differ slightly from
            // this extent.
            return new ExtentF((float)_XMin, (float)_YMin, (float)_XMax, (float)_YMax, CoordinateSystemCode);
        }

        public void Inflate(float delta)
        {
            this.Inflate(delta, delta);
        }

        /// <summary>
        /// Grows in place by x on the left and right and by y on the top and bottom. Negative
        /// values shrink without the Empty check of the static Inflate, and an empty extent is
        /// grown too.
        /// </summary>
        public void Inflate(float x, float y)
        {
            this.XMin = this.XMin - x;
            this.YMin = this.YMin - y;
            this.XMax = this.XMax + x;
            this.YMax = this.YMax + y;
        }

        public string ToWkt()
        {
            // An empty extent is reported as the WKT empty polygon instead of a degenerate ring.
            if (IsEmpty)
                return "POLYGON EMPTY";

            // IsFinite fails if any single side is infinite, not only for Infinite.
            if (!IsFinite)
                throw new NotSupportedException("Метод ToWkt() не поддерживается для экстентов с бесконечными координатами");

            var wktBuilder = new WktBuilder();

            wktBuilder.BeginPolygon();
            // The corners run counterclockwise in a Y-up system, starting at the minimum corner.
            wktBuilder.BeginPolygonRing();

            wktBuilder.AddPoint(XMin, YMin);
            wktBuilder.AddPoint(XMax, YMin);
            wktBuilder.AddPoint(XMax, YMax);
            wktBuilder.AddPoint(XMin, YMax);

            // The first End closes the ring and the second closes the polygon.
            wktBuilder.End();
            wktBuilder.End();

            return wktBuilder.GetWkt();
        }

        public Primitive ToPrimitive()
        {
            return PrimitiveFactory.Rectangle(this);
        }

        public override string ToString()
        {
            string result;
            // For example, (1,2,3,4) with code 0 gives {1,2}-{3,4}, and a nonzero code is appended
            // after a semicolon. Numbers are formatted with the current culture, so the decimal
            // separator depends on it.
            if (IsEmpty)
                result = "EMPTY";
            else
                result = string.Format("{{{0},{1}}}-{{{2},{3}}}", XMin, YMin, XMax, YMax);

            if (CoordinateSystemCode == 0)
                return result;
            else
                return result + string.Format("; epsg:{0}", CoordinateSystemCode);
        }

        #region Equality members

        public override bool Equals(object obj)
        {
            if (!(obj is ExtentD))
                return false;

            ExtentD other = (ExtentD)obj;

            // Codes that differ cannot both be zero, so any difference in code makes the extents
            // unequal; unlike Union, zero does not match another code here. Coordinates are then
            // compared exactly.
            if (CoordinateSystemCode != other.CoordinateSystemCode)
            {
                if (CoordinateSystemCode != 0 || other.CoordinateSystemCode != 0)
                    return false;
            }

            return (XMin == other.XMin) && (YMin == other.YMin) && (XMax == other.XMax) && (YMax == other.YMax);
        }

        public override int GetHashCode()
        {
            // XOR of the parts stays consistent with Equals, because equal extents share their
            // code and coordinates. Permuted coordinates such as (1,2,3,4) and (2,1,4,3) give the
            // same hash.
            return XMin.GetHashCode() ^ YMin.GetHashCode() ^ XMax.GetHashCode() ^ YMax.GetHashCode() ^
                (CoordinateSystemCode.GetHashCode());
        }

        #endregion

        #region Operators

        public static bool operator ==(ExtentD left, ExtentD right)
        {
            // Mirrors Equals, so == and Equals always agree.
            if (left.CoordinateSystemCode != right.CoordinateSystemCode)
            {
                if (left.CoordinateSystemCode != 0 || right.CoordinateSystemCode != 0)
                    return false;
            }

            return ((left.XMin == right.XMin) && (left.YMin == right.YMin) && (left.XMax == right.XMax) && (left.YMax == right.YMax));
        }

        public static bool operator !=(ExtentD left, ExtentD right)
        {
            // Exact negation of ==.
            if (left.CoordinateSystemCode != right.CoordinateSystemCode)
            {
                if (left.CoordinateSystemCode != 0 || right.CoordinateSystemCode != 0)
                    return true;
            }

            return ((left.XMin != right.XMin) || (left.YMin != right.YMin) || (left.XMax != right.XMax) || (left.YMax != right.YMax));
        }

        public static implicit operator ExtentD(ExtentF extent)
        {
            // Widening from float to double is exact.
            return new ExtentD(extent.XMin, extent.YMin, extent.XMax, extent.YMax, extent.CoordinateSystemCode);
        }

        public static implicit operator ExtentD(RectangleF rect)
        {
            // Left and Top become XMin and YMin, Right and Bottom become the maxima, and the code
            // is 0.
            return new ExtentD(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public static implicit operator ExtentD(Rectangle rect)
        {
            // For example, Rectangle(10,20,30,40) gives (10,20,40,60).
            return new ExtentD(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        public static explicit operator ExtentF(ExtentD extentD)
        {
            // Explicit because narrowing to float may lose precision.
            return new ExtentF((float)extentD.XMin, (float)extentD.YMin, (float)extentD.XMax, (float)extentD.YMax,
                extentD.CoordinateSystemCode);
        }

        public static explicit operator RectangleF(ExtentD extentD)
        {
            return RectangleF.FromLTRB((float)extentD.XMin, (float)extentD.YMin, (float)extentD.XMax, (float)extentD.YMax);
        }
        #endregion

        #region Properties

        public double XMin
        {
            get { return _XMin; }
            // The setters accept any value, so callers can break the min <= max order or make the
            // extent empty.
            set { _XMin = value; }
        }

        public double YMin
        {
            get { return _YMin; }
            set { _YMin = value; }
        }

        public double XMax
        {
            get { return _XMax; }
            set { _XMax = value; }
        }

        public double YMax
        {
            get { return _YMax; }
            set { _YMax = value; }
        }

        public bool IsEmpty
        {
            // Empty means exactly all four coordinates are zero. The code is ignored, and a
            // degenerate point at the origin counts as empty.
            get { return (XMin == 0) && (YMin == 0) && (XMax == 0) && (YMax == 0); }
        }

        public bool IsFinite
        {
            // Checks only the outward infinities, so NaN coordinates still count as finite.
            get { return (XMin != Double.NegativeInfinity) && (YMin != Double.NegativeInfinity) &&
                    (XMax != Double.PositiveInfinity) && (YMax != Double.PositiveInfinity); }
        }

        public bool IsInfinite
        {
            get
            {
                // True only when all four sides are infinite; one infinite side makes an extent
                // neither finite nor infinite.
                return XMin == Double.NegativeInfinity && YMin == Double.NegativeInfinity &&
                    XMax == Double.PositiveInfinity && YMax == Double.PositiveInfinity;
            }
        }

        public double Width
        {
            // Negative when XMax is below XMin, and positive infinity for Infinite.
            get { return _XMax - _XMin; }
        }

        public double Height
        {
            get { return _YMax - _YMin; }
        }

        /// <summary>
        /// Zero means unspecified and takes the other operand's code in Union and Intersection.
        /// </summary>
        public int CoordinateSystemCode { get; set; }
        #endregion
    }
}
