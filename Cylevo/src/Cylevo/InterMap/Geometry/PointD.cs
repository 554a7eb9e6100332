using System;
using System.Drawing;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Точка с координатами двойной точности.
    /// </summary>
    public struct PointD
    {
        /// <summary>
        /// Точка с нулевыми координатами.
        /// </summary>
        public static readonly PointD Empty = new PointD();

        /// <summary>
        /// Создает точку по координатам.
        /// </summary>
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Получает или задает X-координату точки.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Получает или задает Y-координату точки.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Создает точку по точке одинарной точности.
        /// </summary>
        public static PointD FromPointF(PointF point)
        {
            return new PointD(point.X, point.Y);
        }

        /// <summary>
        /// Переводит точку в точку одинарной точности.
        /// </summary>
        public PointF ToPointF()
        {
            return new PointF((float)X, (float)Y);
        }

        public override bool Equals(object obj)
        {
            return obj is PointD && this == (PointD)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{{X={X}, Y={Y}}}");
        }

        public static bool operator ==(PointD left, PointD right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(PointD left, PointD right)
        {
            return !(left == right);
        }

        public static implicit operator PointD(PointF point)
        {
            return new PointD(point.X, point.Y);
        }

        /// <summary>
        /// Точность теряется, поэтому преобразование явное.
        /// </summary>
        public static explicit operator PointF(PointD point)
        {
            return point.ToPointF();
        }
    }
}
