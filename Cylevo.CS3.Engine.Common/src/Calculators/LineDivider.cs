using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Data.Sql;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Common.Calculators
{
    #region LineDivider
    /// <summary>
    /// Splits a polyline at the point nearest to a given point and returns either the two parts or
    /// their lengths; all members are static.
    /// </summary>
    public class LineDivider
    {
        static LineDivider() { }
        private LineDivider() { }
        /// <summary>
        /// Разбивает полилинию в указанной точке на две части.
        /// </summary>
        /// <param name="headPart">Начало полилинии до точки ближайшей(перпендикулярно) к указанной точке<paramref name="point"/>.</param>
        /// <param name="tailPart">Конец полилинии после точки ближайшей(перпендикулярно) к указанной точке <paramref name="point"/>.</param>
        /// <param name="line">Полилиния.</param>
        /// <param name="point">Указанная точка.</param>
        /// <exception cref="System.ArgumentException">
        ///		<paramref name="line"/> - Полилиния должна содержать не менее двух точек.
        /// </exception>
        public static void DivideLine(out PointF[] headPart, out PointF[] tailPart,
                    PointF[] line, PointF point)
        {
            // Out parameters must be assigned before the throw below can leave the method.
            headPart = null;
            tailPart = null;

            int count = line.Length;
            if (count < 2)
            {
                throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");
            }

            // Находим ближайшую к указанной точке точку полилинии

            int dividePointSegment;
            float dividePointU;
            _GetDividePoint(out dividePointSegment, out dividePointU, line, point);
            //   .d
            //  /.
            // a...b
            PointF a = line[dividePointSegment];
            PointF b = line[dividePointSegment + 1];
            PointF dividedPoint = new PointF(a.X + dividePointU * (b.X - a.X), a.Y + dividePointU * (b.Y - a.Y));

            // When u is 0 the division point equals vertex a, so it is not appended twice to the
            // head.
            if (dividePointU > 0)
            {
                headPart = new PointF[dividePointSegment + 2];
                Array.Copy(line, 0, headPart, 0, dividePointSegment + 1);
                headPart[dividePointSegment + 1] = dividedPoint;
            }
            else
            {
                headPart = new PointF[dividePointSegment + 1];
                Array.Copy(line, 0, headPart, 0, dividePointSegment + 1);
            }
            // When u is 1 the division point equals vertex b, so the tail starts at b without a
            // duplicate.
            if (dividePointU < 1)
            {
                // With 5 points split inside segment 1, the tail holds the division point plus
                // points 2..4, that is 4 entries.
                tailPart = new PointF[count - dividePointSegment];
                tailPart[0] = dividedPoint;
                Array.Copy(line, dividePointSegment + 1, tailPart, 1, count - dividePointSegment - 1);
            }
            else
            {
                tailPart = new PointF[count - dividePointSegment - 1];
                Array.Copy(line, dividePointSegment + 1, tailPart, 0, count - dividePointSegment - 1);
            }
        }

        /// <summary>
        /// Разбивает полилинию в указанной точке на две части.
        /// </summary>
        /// <param name="headPartLength">Длина части полилинии до точки ближайшей(перпендикулярно) к указанной точке<paramref name="point"/>.</param>
        /// <param name="tailPartLength">Длина части полилинии после точки ближайшей(перпендикулярно) к указанной точке <paramref name="point"/>.</param>
        /// <param name="divisionPoint">Точка разреза полилинии.</param>
        /// <param name="line">Полилиния.</param>
        /// <param name="point">Указанная точка.</param>
        /// <exception cref="System.ArgumentException">
        ///		<paramref name="line"/> - Полилиния должна содержать не менее двух точек.
        /// </exception>
        public static void DivideLine(out float headPartLength, out float tailPartLength,
                    out PointF divisionPoint,
                    PointF[] line, PointF point)
        {
            headPartLength = 0f;
            tailPartLength = 0f;
            divisionPoint = PointF.Empty;

            int count = line.Length;
            if (count < 2)
            {
                throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");
            }

            // Находим ближайшую к указанной точке точку полилинии

            int dividePointSegment;
            float dividePointU;
            _GetDividePoint(out dividePointSegment, out dividePointU, line, point);
            
            //   .d
            //  /.
            // a...b
            
            double d;						// d - длина части линии		
            PointF a = line[dividePointSegment];
            PointF b = line[dividePointSegment + 1];
            PointF c = new PointF(a.X + dividePointU * (b.X - a.X), a.Y + dividePointU * (b.Y - a.Y));
            a = line[dividePointSegment];
            // The head length is the distance from the division point back to a plus all earlier
            // segments, summed in double.
            d = Math.Sqrt((c.X - a.X) * (c.X - a.X) + (c.Y - a.Y) * (c.Y - a.Y));
            for (int k = dividePointSegment - 1; k >= 0; k--)
            {
                b = line[k];
                d = d + Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                a = b;
            }
            headPartLength = (float)d;
            a = line[dividePointSegment + 1];
            // The tail length starts from the division point to b, then adds every later segment.
            d = Math.Sqrt((c.X - a.X) * (c.X - a.X) + (c.Y - a.Y) * (c.Y - a.Y));
            for (int k = dividePointSegment + 2; k < count; k++)
            {
                b = line[k];
                d = d + Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                a = b;
            }
            tailPartLength = (float)d;
            divisionPoint = c;
        }

        private static double _Det(double m11, double m12, double m21, double m22)
        { return m11 * m22 - m12 * m21; }// определитель матрицы 2-го порядка

        /// <summary>
        /// Finds the segment index and the parameter u (0..1) on it of the polyline point nearest
        /// to point; ties keep the earlier candidate because only a strictly smaller distance
        /// replaces it.
        /// </summary>
        private static void _GetDividePoint(out int index, out float u, PointF[] line, PointF point)
        {
            int count = line.Length;
            PointF a = line[0], b;
            // Squared distances are compared throughout, so no square root is needed for the
            // search.
            double d = (a.X - point.X) * (a.X - point.X) + (a.Y - point.Y) * (a.Y - point.Y);
            double min = d;
            int resultIndex = 0;
            float result = 0.0f;		// положение точки на отрезке [a,b], от 0 до 1

            for (int k = 1; k < count; k++)
            {
                b = line[k];
                d = (b.X - point.X) * (b.X - point.X) + (b.Y - point.Y) * (b.Y - point.Y);
                // A vertex closer than anything so far is recorded as the end (u = 1) of the
                // segment before it.
                if (d < min)
                {
                    resultIndex = k - 1;
                    result = 1.0f;
                    min = d;
                }

                // Equals the squared length of ab; for a=(0,0), b=(3,4) it is 9 + 16 = 25.
                double au = _Det(b.X - a.X, a.Y - b.Y, b.Y - a.Y, b.X - a.X);
                if (au == 0)	// если точки a и b совпадают
                {
                    a = b;
                    continue;
                }
                // u1 is the dot product of (point - a) with (b - a), so u1 / au is the projection
                // parameter; for point (3,0) on the segment above, u1 = 9 and u = 0.36.
                double u1 = _Det(point.X - a.X, a.Y - b.Y, point.Y - a.Y, b.X - a.X);
                // True only when 0 < u1 <= au, so the foot of the perpendicular lies on the
                // segment beyond a.
                if (u1 > 0 ^ u1 > au)	// проверяем, лежит ли основание высоты внутри [a,b)
                {
                    double u2 = _Det(b.X - a.X, point.X - a.X, b.Y - a.Y, point.Y - a.Y);
                    // u2 is the cross product, so u2 * u2 / au is the squared perpendicular
                    // distance; comparing against min * au avoids a division.
                    if (u2 * u2 < min * au)
                    {
                        resultIndex = k - 1;
                        min = u2 * u2 / au;
                        result = (float)(u1 / au);
                    }
                }
                a = b;
            }

            index = resultIndex;
            u = result;
        }
    }
    #endregion
}
