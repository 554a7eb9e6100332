using System;
using System.Drawing;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Вектор на плоскости с координатами float.
    /// </summary>
    public struct VectorF
    {
        public float X;
        public float Y;

        public VectorF(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Вектор из точки a в точку b.
        /// </summary>
        public VectorF(PointF a, PointF b)
        {
            X = b.X - a.X;
            Y = b.Y - a.Y;
        }

        /// <summary>Длина вектора.</summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>Вектор, повёрнутый на 90° влево (против часовой стрелки).</summary>
        public VectorF Left
        {
            get { return new VectorF(-Y, X); }
        }

        /// <summary>Вектор, повёрнутый на 90° вправо (по часовой стрелке).</summary>
        public VectorF Right
        {
            get { return new VectorF(Y, -X); }
        }

        /// <summary>Единичный вектор направления из a в b (нулевой для совпадающих точек).</summary>
        public static VectorF GetBaseVector(PointF a, PointF b)
        {
            VectorF v = new VectorF(a, b);
            double length = v.Length;
            return length == 0 ? v : v / (float)length;
        }

        /// <summary>Единичная левая нормаль отрезка из a в b.</summary>
        public static VectorF GetLeftNormal(PointF a, PointF b)
        {
            return GetBaseVector(a, b).Left;
        }

        /// <summary>Единичная правая нормаль отрезка из a в b.</summary>
        public static VectorF GetRightNormal(PointF a, PointF b)
        {
            return GetBaseVector(a, b).Right;
        }

        public static VectorF operator *(VectorF v, float k)
        {
            return new VectorF(v.X * k, v.Y * k);
        }

        public static VectorF operator /(VectorF v, float k)
        {
            return new VectorF(v.X / k, v.Y / k);
        }

        public static PointF operator +(PointF p, VectorF v)
        {
            return new PointF(p.X + v.X, p.Y + v.Y);
        }

        public static PointF operator -(PointF p, VectorF v)
        {
            return new PointF(p.X - v.X, p.Y - v.Y);
        }
    }

    /// <summary>
    /// Вычисления с углами между отрезками.
    /// </summary>
    public static class AnglesHelper
    {
        /// <summary>
        /// Скалярное произведение векторов (a - o) и (b - o): отрицательно, если угол aob тупой.
        /// </summary>
        public static float ScaleMul(PointF a, PointF o, PointF b)
        {
            return (a.X - o.X) * (b.X - o.X) + (a.Y - o.Y) * (b.Y - o.Y);
        }
    }
}
