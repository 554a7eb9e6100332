using System;
using System.Drawing;

namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// Static helper that splits a polyline at the spot nearest a given point; the private
    /// constructor keeps it from being instantiated.
    /// </summary>
    internal class LineDivider
    {
        static LineDivider()
        {
            return;
        }

        private LineDivider()
        {
            return;
        }

        /// <summary>
        /// Разделяет ломаную линию на две части в точке пересечения с нормалью
        /// </summary>
        /// <param name="headPart">Головная по отношению к точке часть ломаной линии</param>
        /// <param name="tailPart">Хвостовая по отношению к точке часть ломаной линии</param>
        /// <param name="line">Ломаная линия</param>
        /// <param name="point">Точка, по отношению к которой делится линия</param>
        /// <exception cref="ArgumentException">Линия line содержит менее двух точек</exception>
        public static void DivideLine(out PointF[] headPart, out PointF[] tailPart, PointF[] line, PointF point)
        {
            headPart = null;
            tailPart = null;
            int numPoints = line.Length;
            if (numPoints < 2)
                throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");

            int index;
            float u;
            // index is the segment start (0..Length-2) and u is the fraction along segment
            // index..index+1, with 0 meaning line[index] and 1 meaning line[index+1].
            _GetDividePoint(out index, out u, line, point);
            PointF p1 = line[index];
            PointF p2 = line[index + 1];
            PointF pointOnLine = new PointF(p1.X + u * (p2.X - p1.X), p1.Y + u * (p2.Y - p1.Y));

            // When u is 0 the split falls on line[index] itself, so no interpolated point is
            // appended and the vertex is not duplicated.
            if (u > 0)
            {
                headPart = new PointF[index + 2];
                Array.Copy(line, 0, headPart, 0, index + 1);
                headPart[index + 1] = pointOnLine;
            }
            else
            {
                headPart = new PointF[index + 1];
                Array.Copy(line, 0, headPart, 0, index + 1);
            }

            // When u is 1 the split falls on line[index+1], which already starts the tail, so the
            // projected point is not prepended. For 3 points, index 1 and u 1, the head is [p0,
            // p1, p2] and the tail is [p2].
            if (u < 1)
            {
                tailPart = new PointF[numPoints - index];
                tailPart[0] = pointOnLine;
                Array.Copy(line, index + 1, tailPart, 1, numPoints - index - 1);
            }
            else
            {
                tailPart = new PointF[numPoints - index - 1];
                Array.Copy(line, index + 1, tailPart, 0, numPoints - index - 1);
            }
            return;
        }

        /// <summary>
        /// Разделяет ломаную линию на две части в точке пересечения с нормалью.
        /// Возвращает длины полученных частей ломаной и точку пересечения
        /// </summary>
        /// <param name="headPartLength">
        /// Длина головной по отношению к точке части ломаной линии</param>
        /// <param name="tailPartLength">
        /// Длина хвостовой по отношению к точке части ломаной линии</param>
        /// <param name="divisionPoint">Точка пересечения ломаной линии с нормалью в данной точке</param>
        /// <param name="line">Ломаная линия</param>
        /// <param name="point">Точка, по отношению к которой делится линия</param>
        /// <exception cref="ArgumentException">Линия line содержит менее двух точек</exception>
        public static void DivideLine(out float headPartLength, out float tailPartLength,
                                      out PointF divisionPoint, PointF[] line, PointF point)
        {
            headPartLength = 0;
            tailPartLength = 0;
            divisionPoint = PointF.Empty;

            int numPoints = line.Length;
            if (numPoints < 2)
                throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");

            int index;
            float u;
            _GetDividePoint(out index, out u, line, point);
            PointF p1 = line[index];
            PointF p2 = line[index + 1];
            PointF dividePoint = new PointF(p1.X + u * (p2.X - p1.X), p1.Y + u * (p2.Y - p1.Y));

            // The head length is the distance from the split point back to line[index] plus every
            // earlier segment, summed in doubles and cast to float at the end.
            double headLength = Math.Sqrt((dividePoint.X - line[index].X) * (dividePoint.X - line[index].X) +
                                          (dividePoint.Y - line[index].Y) * (dividePoint.Y - line[index].Y));
            PointF prev = line[index];
            for (int i = index - 1; i >= 0; i--)
            {
                PointF next = line[i];
                headLength += Math.Sqrt((next.X - prev.X) * (next.X - prev.X) + (next.Y - prev.Y) * (next.Y - prev.Y));
                prev = next;
            }

            // The tail length is the distance from the split point to line[index+1] plus every
            // later segment.
            double tailLength = Math.Sqrt((dividePoint.X - line[index + 1].X) * (dividePoint.X - line[index + 1].X) +
                                          (dividePoint.Y - line[index + 1].Y) * (dividePoint.Y - line[index + 1].Y));
            prev = line[index + 1];
            for (int i = index + 2; i < numPoints; i++)
            {
                PointF next = line[i];
                tailLength += Math.Sqrt((next.X - prev.X) * (next.X - prev.X) + (next.Y - prev.Y) * (next.Y - prev.Y));
                prev = next;
            }

            headPartLength = (float)headLength;
            tailPartLength = (float)tailLength;
            divisionPoint = dividePoint;

            return;
        }

        /// <summary>
        /// 2x2 determinant of the matrix [[m11, m12], [m21, m22]].
        /// </summary>
        private static double _Det(double m11, double m12, double m21, double m22)
        {
            return m11 * m22 - m12 * m21;
        }

        private static void _GetDividePoint(out int index, out float u, PointF[] line, PointF point)
        {
            //Находим отрезок ломаной line, проекция точки на который ближе всего к point

            int numPoints = line.Length;

            PointF lineBegin = line[0];
            PointF lineEnd;

            // Distances are compared squared, so no square roots are taken. Vertex 0 is the
            // starting candidate, with u 0 on segment 0.
            double distance = (lineBegin.X - point.X) * (lineBegin.X - point.X) +
                              (lineBegin.Y - point.Y) * (lineBegin.Y - point.Y);
            double minDistance = distance;
            int index0 = 0;
            float minU = 0.0f;

            for (int i = 1; i < numPoints; ++i)
            {
                lineEnd = line[i];

                distance = (lineEnd.X - point.X) * (lineEnd.X - point.X) + (lineEnd.Y - point.Y) * (lineEnd.Y - point.Y);
                // A later vertex is reached as the end (u 1) of the segment before it. Only a
                // strictly closer vertex replaces the candidate, so on a tie the earlier vertex
                // wins.
                if (distance < minDistance)
                {
                    index0 = i - 1;
                    minU = 1;
                    minDistance = distance;
                }

                //Находим проекцию точки на отрезок lineBegin - lineEnd (используя определители), если она есть внутри
                //t - отношение сторон треугольников
                double l = _Det(lineEnd.X - lineBegin.X, lineBegin.Y - lineEnd.Y,
                                lineEnd.Y - lineBegin.Y, lineEnd.X - lineBegin.X);
                if (l != 0.0)
                {
                    // du / l is the projection parameter of point on the segment, with du equal to
                    // the dot product of (point - begin) and (end - begin).
                    double du = _Det(point.X - lineBegin.X, lineBegin.Y - lineEnd.Y,
                                    point.Y - lineBegin.Y, lineEnd.X - lineBegin.X);
                    // This holds only when 0 < du <= l, that is when the foot of the perpendicular
                    // lies inside the segment or on its end.
                    if ((du > 0.0) ^ (du > l))
                    {
                        double t = _Det(lineEnd.X - lineBegin.X, point.X - lineBegin.X,
                                        lineEnd.Y - lineBegin.Y, point.Y - lineBegin.Y);
                        // t is the cross product, so t*t / l is the squared perpendicular
                        // distance. Comparing t*t with minDistance*l avoids a division.
                        if (t * t < minDistance * l)
                        {
                            index0 = i - 1;
                            minDistance = t * t / l;
                            minU = (float)(du / l);
                        }
                    }
                }

                lineBegin = lineEnd;
            }

            index = index0;
            u = minU;

            return;
        }
    };
}
