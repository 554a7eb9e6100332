using System;
using System.Drawing;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Объект для трансформации линейных координат
    /// </summary>
    public class LinearCoordinateTransformation
    {
        public LinearCoordinateTransformation(double angle, PointF point)
        {
            this.Angle = angle;
            this.Center = point;
        }

        /// <summary>
        /// Смещает точку на заданное кол-во пикселей
        /// </summary>
        /// <param name="X">Растояние до искомой точки</param>
        /// <param name="Y">Отклонение в сторону</param>
        public PointF Transform(float X, float Y)
        {
            PointF result = new PointF();

            // This rotates the point by Angle in radians and then shifts it by Center.
            result.X = (float)(X * Math.Cos(Angle) - Y * Math.Sin(Angle)) + Center.X;
            result.Y = (float)(X * Math.Sin(Angle) + Y * Math.Cos(Angle)) + Center.Y;

            return result;
        }

        /// <summary>
        /// This undoes Transform: it removes the Center shift and then rotates by minus Angle, with
        /// the shift already folded into dX and dY.
        /// </summary>
        public PointF InverseTransform(float X, float Y)
        {
            PointF result = new PointF();

            double dX = -this.Center.X * Math.Cos(this.Angle) - this.Center.Y * Math.Sin(this.Angle);
            double dY = this.Center.X * Math.Sin(this.Angle) - this.Center.Y * Math.Cos(this.Angle);

            result.X = (float) (X * Math.Cos(this.Angle) + Y * Math.Sin(this.Angle) + dX);
            result.Y = (float)(-X * Math.Sin(this.Angle) + Y * Math.Cos(this.Angle) + dY);

            return result;
        }

        /// <summary>
        /// Угол поворота
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Центр трансформации
        /// </summary>
        public PointF Center { get; set; }
    }
}
