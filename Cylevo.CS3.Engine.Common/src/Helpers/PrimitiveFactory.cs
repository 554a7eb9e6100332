using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.ProjectionEngine;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    // Далее приводится устаревший код, который будет удалён в будущем.

    /// <summary>
    /// Фабрика, позволяющая создавать экземпляры класса Primitive, представляющие наиболее часто используемые виды геометрий
    /// </summary>
	[Obsolete("Заменить на класс PrimitiveFactory из Cylevo.InterMap.Geometry", true)]
    public static class PrimitiveFactory
    {
        #region const & fields

        /// <summary>
        /// Приблизительное значение квадратного корня из 2-х
        /// </summary>
        private static readonly double SQRT2 = Math.Sqrt(2.0);

        /// <summary>
        /// Максимальный шаг угла, который можно использовать при генерации эллипса
        /// </summary>
        private const float MAX_OVAL_ANGLE_STEP = 0.2f;

        /// <summary>
        /// Значение по-умолчанию максимальной ошибки отклонения точки большой окружности от аппроксимирующей её ломаной,
        /// а так же максимальной ошибки отклонения точки малой окружности от аппроксимирующей её ломаной
        /// </summary>
        public const float DefaultCircleAccuracy = 0.01f;

        /// <summary>
        /// Минимальное допустимое значение максимальной ошибки отклонения точки окружности от аппроксимирующей её ломаной
        /// </summary>
        public const float MinCircleAccuracy = 0.0001f;

        /// <summary>
        /// Максимальное допустимое значение максимальной ошибки отклонения точки окружности от аппроксимирующей её ломаной
        /// </summary>
        public const float MaxCircleAccuracy = 0.1f;

        /// <summary>
        /// Максимальная длина сегмента, из которых строится окружность или сектор.
        /// </summary>
        public const float MaxSegmentLength = 10000.0f;

        #endregion

        #region private functions

        /// <summary>
        /// Приведение массива точек в формате Point к массиву точек в формате PointF
        /// </summary>
        private static PointF[] _ToPointFArray(Point[] points)
        {
            var p = new PointF[points.Length];
            for (int i = 0; i < p.Length; ++i)
                p[i] = points[i];
            return p;
        }

        /// <summary>
        /// Расчет количества точек на окружности с заданным углом для заданной точности.
        /// </summary>
        /// <param name="accuracy">Максимальная ошибка отклонения точки окружности от аппроксимирующей её ломаной</param>
        /// <param name="sweepAngle">Угол сектора окружности в радианах</param>
        /// <returns>Количество точек, необходимое для представления заданного сектора заданной точности</returns>
        private static int _CalcCircleN(double accuracy, double sweepAngle = 2.0 * Math.PI)
        {
            // Point count for a polyline whose sagitta stays within accuracy. The result does not
            // depend on radius, so accuracy acts as a fraction of the radius. The step is sqrt(2 *
            // accuracy) radians. Examples over a full turn: 0.01 gives ceil(6.2832 / 0.14142) = 45
            // points, 0.1 gives 15, and 0.0001 gives 445.
            return (int)Math.Ceiling(sweepAngle / (SQRT2 * Math.Sqrt(accuracy)));
        }

        /// <summary>
        /// Расчет координаты точки эллипса под углом
        /// </summary>
        /// <param name="t">Угол в радианах</param>
        /// <param name="radX">Радиус эллипса по оси X</param>
        /// <param name="radY">Радиус эллипса по оси Y</param>
        private static PointF _CalcOvalPoint(float t, float radX, float radY)
        {
            // This is a point in the ellipse's own axes, before rotation and translation. The
            // caller maps it through the fwd/right vectors and adds the centre.
            return new PointF((float)Math.Cos(t) * radX, (float)Math.Sin(t) * radY);
        }

        /// <summary>
        /// Генератор точек эллипса для метода Oval
        /// </summary>
        /// <param name="points">Список точек, в который будут добавлены сгенерированные точки</param>
        /// <param name="centerX">Координата X центра эллипса</param>
        /// <param name="centerY">Координата Y центра эллипса</param>
        /// <param name="fwdX">Координата X вектора 'вперед' эллипса, т.е. [1, 0], развёрнутая на заданный угол</param>
        /// <param name="fwdY">Координата Y вектора 'вперед' эллипса, т.е. [1, 0], развёрнутая на заданный угол</param>
        /// <param name="rightX">Координата X вектора 'вправо' эллипса, т.е. [0, 1], развёрнутая на заданный угол</param>
        /// <param name="rightY">Координата Y вектора 'вправо' эллипса, т.е. [0, 1], развёрнутая на заданный угол</param>
        /// <param name="startAngle">Угол, соотвествующий началу дуги сегмента эллипса, который необходимо сгенерировать</param>
        /// <param name="endAngle">Угол, соотвествующий концу дуги сегмента эллипса, который необходимо сгенерировать</param>
        /// <param name="radX">Радиус эллипса по оси X</param>
        /// <param name="radY">Радиус эллипса по оси Y</param>
        /// <param name="accuracy">Точность генерации точек эллипса</param>
        private static void _GenerateOval(List<PointF> points, float centerX, float centerY, float fwdX, float fwdY, float rightX, float rightY,
            float startAngle, float endAngle, float radX, float radY, float accuracy)
        {
            // Each quadrant starts again from the largest step. The step is then adapted so each
            // chord's deviation from the arc stays close to accuracy.
            var curAngle = startAngle;  // Текущий угол
            var angleStep = MAX_OVAL_ANGLE_STEP; // Текущая дельта угла для построения точек эллипса

            // Рассчитываем начальную точку эллипса (точка, соответствующую startAngle)
            var curPoint = _CalcOvalPoint(startAngle, radX, radY);

            // Добавляем его в массив результата
            points.Add(new PointF(centerX + curPoint.X * fwdX + curPoint.Y * rightX,
                                  centerY + curPoint.X * fwdY + curPoint.Y * rightY));

            // Цикл для расчета каждой из точек
            while (true)
            {
                // The start point is added before the loop, and endAngle itself is never emitted.
                // The next quadrant's start point supplies it. The last quadrant's end is the
                // first vertex again.
                var p1 = curPoint; // Предыдущая точка линии эллипса (уже рассчитана)
                var p2 = _CalcOvalPoint(curAngle + angleStep * 0.5f, radX, radY); // Точка, рассчитанная в середине сегмента [p1, p3]
                var p3 = _CalcOvalPoint(curAngle + angleStep, radX, radY);  // Точка, которая будет конечной, если мы окончим свои вычисления экстраполяцией

                // The absolute cross product is twice the area of triangle p1-p2-p3. Dividing it
                // by the base p1-p3 gives the triangle's height. That height is the distance of
                // the arc midpoint from the chord, which is the chord error.
                var tria = Math.Abs((p3.X - p2.X) * (p2.Y - p1.Y) - (p3.Y - p2.Y) * (p2.X - p1.X)); // Площадь треугольника, построенного на точках [p1, p2, p3]
                var tria_base = Math.Sqrt((p3.X - p1.X) * (p3.X - p1.X) + (p3.Y - p1.Y) * (p3.Y - p1.Y)); // Основание треугольника, которое проверяется на допустимость
                var approxError = tria / tria_base; // Ориентировочная величина ошибки для данного основания треугольника

                // Chord error grows with the square of the step. So scaling the step by
                // sqrt(accuracy / error) brings the error to about accuracy. Example: error 4 *
                // accuracy gives coef 0.5.
                var coef = (float)Math.Sqrt(accuracy / approxError); // Насколько нам нужно изменить угол, чтобы попасть в заданную точность

                // Corrections larger than 2x are applied as a plain doubling, and the same step is
                // measured again before any point is emitted.
                if (coef > 2.0) // Если изменение более чем в 2 раза, то выполняем экстраполяцию дельты угла и ориентируемся на это
                {
                    angleStep *= 2.0f;
                    continue;
                }

                // Likewise, corrections smaller than 0.5x are applied as a halving and measured
                // again, so no point is emitted with a step that is too coarse.
                if (coef < 0.5) // Если изменение более чем в 2 раза, то выполняем экстраполяцию дельты угла и ориентируемся на это
                {
                    angleStep *= 0.5f;
                    continue;
                }

                // The cap is applied only after coef falls within [0.5, 2]. This keeps flat
                // stretches from producing very long chords.
                angleStep *= coef;  // Уточняем оптимальный угол дельты
                if (angleStep > MAX_OVAL_ANGLE_STEP)
                    angleStep = MAX_OVAL_ANGLE_STEP;

                // If fewer than 1.5 steps remain, a single midpoint between the current angle and
                // endAngle is emitted instead. This avoids a tiny last segment before the next
                // quadrant's first point.
                if (curAngle + angleStep * 1.5f > endAngle) // Если следующий сегмент уже не укладывается в угол, то выполняем завершающие вычисления
                {
                    // Example: curAngle 1.4 and endAngle 1.5708 put the last point at 1.4854.
                    curAngle = (curAngle + endAngle) * 0.5f;
                    curPoint = _CalcOvalPoint(curAngle, radX, radY);
                    points.Add(new PointF(centerX + curPoint.X * fwdX + curPoint.Y * rightX,
                                        centerY + curPoint.X * fwdY + curPoint.Y * rightY));

                    return;
                }

                curAngle += angleStep;  // Вычисляем новый угол
                curPoint = _CalcOvalPoint(curAngle, radX, radY);    // И точку, который этому соответствует
                points.Add(new PointF(centerX + curPoint.X * fwdX + curPoint.Y * rightX,
                                      centerY + curPoint.X * fwdY + curPoint.Y * rightY));
            }
        }

        /// <summary>
        /// Преобразовать азимут в угол!
        /// </summary>
        /// <param name="azimuth">Азимут, который необходимо преобразовать</param>
        /// <returns>Угол в радианах</returns>
        private static double _AzimuthToAngle(double azimuth)
        {
            // Converts an azimuth in degrees (clockwise from north, the +Y axis) to a mathematical
            // angle in radians (counter-clockwise from +X). Azimuth 0 gives PI/2, and azimuth 90
            // gives 0.
            return (90.0 - azimuth) * Math.PI / 180.0;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Создание примитива, представляющего одну точку
        /// </summary>
        /// <param name="point">Координаты (x, y) точки</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Point(PointF point)
		{
			// A point primitive holds one part per point.
			var primitive = new Primitive(GeometryType.Point);
            primitive.AddPart(new Part(point));
			return primitive;
		}

        /// <summary>
        /// Создание примитива, представляющего одну точку
        /// </summary>
        /// <param name="point">Координаты (x, y) точки</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Point(Point point)
		{
			return Point((PointF)point);
		}

        /// <summary>
        /// Создание примитива, представляющего одну точку
        /// </summary>
        /// <param name="x">Координата X точки</param>
        /// <param name="y">Координата Y точки</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Point(float x, float y)
		{
			return Point(new PointF(x, y));
		}

        /// <summary>
        /// Создание примитива, представляющего набор точек
        /// </summary>
        /// <param name="points">Точки</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Points(params PointF[] points)
        {
            // Each point becomes its own part. An empty array yields a point primitive with no
            // parts.
            var primitive = new Primitive(GeometryType.Point);
            for (int i = 0; i < points.Length; ++i)
                primitive.AddPart(new Part(points[i]));
            return primitive;
		}

        /// <summary>
        /// Создание примитива, представляющего набор точек
        /// </summary>
        /// <param name="points">Точки</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Points(params Point[] points)
        {
            var primitive = new Primitive(GeometryType.Point);
            for (int i = 0; i < points.Length; ++i)
                primitive.AddPart(new Part(points[i].X, points[i].Y));
            return primitive;
        }

        /// <summary>
        /// Создание примитива, представляющего отрезок между двумя точками
        /// </summary>
        /// <param name="a">Первая точка отрезка</param>
        /// <param name="b">Вторая точка отрезка</param>
        /// <returns>Сгенерированный примитив</returns>
		public static Primitive Polyline(PointF a, PointF b)
		{
			var points = new [] { a, b };
		    var primitive = new Primitive(GeometryType.Polyline);
            primitive.AddPart(new Part(points));
            return primitive;
		}

        /// <summary>
        /// Создание примитива, представляющего отрезок между двумя точками
        /// </summary>
        /// <param name="a">Первая точка отрезка</param>
        /// <param name="b">Вторая точка отрезка</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polyline(Point a, Point b)
        {
            return Polyline((PointF)a, (PointF) b);
        }

        /// <summary>
        /// Создание примитива, представляющего отрезок между двумя точками
        /// </summary>
        /// <param name="ax">Координата X первой точки отрезка</param>
        /// <param name="ay">Координата Y первой точки отрезка</param>
        /// <param name="bx">Координата X второй точки отрезка</param>
        /// <param name="by">Координата Y второй точки отрезка</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polyline(float ax, float ay, float bx, float by)
        {
            return Polyline(new PointF(ax, ay), new PointF(bx, by));
        }

        /// <summary>
        /// Создание примитива, представляющего ломаную из произвольного массива точек
        /// </summary>
        /// <param name="points">Точки, из которых будет составлена ломаная</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polyline(params PointF[] points)
		{
			// The array is cloned so that later changes to the caller's array, including a params
			// array it passed directly, do not alter the primitive.
			var copy = (PointF[])points.Clone();
            var primitive = new Primitive(GeometryType.Polyline);
            primitive.AddPart(new Part(copy));
            return primitive;
		}

        /// <summary>
        /// Создание примитива, представляющего ломаную из произвольного массива точек
        /// </summary>
        /// <param name="points">Точки, из которых будет составлена ломаная</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polyline(params Point[] points)
        {
            // The conversion already produces a new array, so no separate clone is needed here.
            var copy = _ToPointFArray(points);
            var primitive = new Primitive(GeometryType.Polyline);
            primitive.AddPart(new Part(copy));
            return primitive;
        }

        /// <summary>
        /// Создание примитива, представляющего полигон из произвольного массива точек
        /// </summary>
        /// <param name="points">Точки, из которых будет составлен полигон</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polygon(params PointF[] points)
		{
			// The polygon is left open. The first point is not repeated at the end.
			var copy = (PointF[])points.Clone();
            var primitive = new Primitive(GeometryType.Polygon);
            primitive.AddPart(new Part(copy));
            return primitive;
		}

        /// <summary>
        /// Создание примитива, представляющего полигон из произвольного массива точек
        /// </summary>
        /// <param name="points">Точки, из которых будет составлен полигон</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polygon(params Point[] points)
        {
            var copy = _ToPointFArray(points);
            var primitive = new Primitive(GeometryType.Polygon);
            primitive.AddPart(new Part(copy));
            return primitive;
        }

        /// <summary>
        /// Создание примитива, представляющего полигон из произвольного массива точек
        /// </summary>
        /// <param name="extent">Габаритная коробка полигона</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Polygon(ExtentF extent)
        {
            // Corners are listed in the order (min, min), (min, max), (max, max), (max, min),
            // without repeating the first corner.
            return Polygon(
                new PointF(extent.XMin, extent.YMin),
                new PointF(extent.XMin, extent.YMax),
                new PointF(extent.XMax, extent.YMax),
                new PointF(extent.XMax, extent.YMin)
                );
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="center">Координаты центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="accuracy">Максимальная ошибка отклонения точки окружности от аппроксимирующей её ломаной</param>
        /// <param name="geometryType">Тип геометрии полученного примитива</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(PointF center, float radius, float accuracy, GeometryType geometryType)
        {
            // The limits keep the point count finite and bounded. At MinCircleAccuracy the count
            // is 445 points, and at MaxCircleAccuracy it is 15.
            if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy) throw new ArgumentOutOfRangeException("accuracy");
            if (radius <= 0) throw new ArgumentOutOfRangeException("radius");

            // The point count comes from the relative accuracy only. A large radius therefore gets
            // the same number of vertices as a small one.
            var n = _CalcCircleN(accuracy);
            // The first vertex lies at angle 0 (to the right of the centre), and the vertices run
            // counter-clockwise.
            var angelStep = 2.0 * Math.PI / n;

            PointF[] points = null;

            if (geometryType == GeometryType.Polygon)
            {
                // A polygon ring is stored open, with n distinct vertices.
                points = new PointF[n];
                for (int i = 0; i < n; ++i)
                {
                    var angle = i * angelStep;
                    points[i] = new PointF((float)(center.X + Math.Cos(angle) * radius), (float)(center.Y + Math.Sin(angle) * radius));
                }
            }
            else if (geometryType == GeometryType.Polyline)
            {
                points = new PointF[n + 1];

                for (int i = 0; i < n; ++i)
                {
                    var angle = i * angelStep;
                    points[i] = new PointF((float)(center.X + Math.Cos(angle) * radius), (float)(center.Y + Math.Sin(angle) * radius));
                }

                // A polyline must end where it started to look closed, so the first point is
                // repeated at index n.
                points[n] = points[0];
            }
            else throw new ArgumentException("geometryType", @"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.");

            var primitive = new Primitive(geometryType);
            primitive.AddPart(new Part(points));
            return primitive;
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="center">Координаты центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="geometryType">Тип геометрии полученного примитива</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(PointF center, float radius, GeometryType geometryType)
        {
            return Circle(center, radius, DefaultCircleAccuracy, geometryType);
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="centerX">Координата X центра окружности</param>
        /// <param name="centerY">Координата Y центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="accuracy">Максимальная ошибка отклонения точки окружности от аппроксимирующей её ломаной</param>
        /// <param name="geometryType">Тип геометрии полученного примитива</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(float centerX, float centerY, float radius, float accuracy, GeometryType geometryType)
        {
            return Circle(new PointF(centerX, centerY), radius, accuracy, geometryType);
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="centerX">Координата X центра окружности</param>
        /// <param name="centerY">Координата Y центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="geometryType">Тип геометрии полученного примитива</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(float centerX, float centerY, float radius, GeometryType geometryType)
        {
            return Circle(new PointF(centerX, centerY), radius, geometryType);
        }


        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="center">Координаты центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="accuracy">Максимальная ошибка отклонения точки окружности от аппроксимирующей её ломаной</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(PointF center, float radius, float accuracy)
        {
            return Circle(center, radius, accuracy, GeometryType.Polygon);
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="center">Координаты центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(PointF center, float radius)
        {
            return Circle(center, radius, GeometryType.Polygon);
        }


        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="centerX">Координата X центра окружности</param>
        /// <param name="centerY">Координата Y центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <param name="accuracy">Максимальная ошибка отклонения точки окружности от аппроксимирующей её ломаной</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(float centerX, float centerY, float radius, float accuracy)
        {
            return Circle(centerX, centerY, radius, accuracy, GeometryType.Polygon);
        }

        /// <summary>
        /// Создание аппроксимированной окружности
        /// </summary>
        /// <param name="centerX">Координата X центра окружности</param>
        /// <param name="centerY">Координата Y центра окружности</param>
        /// <param name="radius">Радиус окружности</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Circle(float centerX, float centerY, float radius)
        {
            return Circle(centerX, centerY, radius, GeometryType.Polygon);
        }


        /// <summary>
        /// Создание примитива, представляющего буквой "O"
        /// </summary>
        /// <param name="center">Координаты центра круга</param>
        /// <param name="bigRadius">Радиус крутого круга</param>
        /// <param name="smallRadius">Радиус меньшего круга, задающего "дырку"</param>
        /// <param name="accuracy">Максимальная ошибка вычисления</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive CircleBuble(PointF center, float bigRadius, float smallRadius, float accuracy = DefaultCircleAccuracy)
		{
			// A zero inner radius means there is no hole, so the result is a plain circle. A
			// negative inner radius is rejected.
			if (smallRadius < 0) throw new ArgumentOutOfRangeException("smallRadius");
		    if (bigRadius <= 0) throw new ArgumentOutOfRangeException("bigRadius");

            if (smallRadius == 0)
                return Circle(center, bigRadius, accuracy);
            // If the radii are passed in the wrong order, they are swapped so that the hole is
            // always the smaller circle.
            if (smallRadius > bigRadius)
                return CircleBuble(center, smallRadius, bigRadius, accuracy);

		    // The accuracy is relative to the radius. Scaling it by bigRadius / smallRadius gives
		    // both circles the same absolute error. Example: radii 100 and 50 at 0.01 give 0.02
		    // for the inner circle. Because bigRadius >= smallRadius, the result is never below
		    // accuracy, so only the upper limit needs clamping.
		    var smallAccuracy = accuracy * bigRadius/smallRadius;

		    if (smallAccuracy > MaxCircleAccuracy)
		        smallAccuracy = MaxCircleAccuracy;

            // For two concentric circles, the symmetric difference is the ring between them.
            return PrimitiveOp.SymmetricDifference(Circle(center, smallRadius, smallAccuracy), Circle(center, bigRadius, accuracy));
		}


        /// <summary>
        /// Создание аппроксимированного сектора круга
        /// </summary>
        /// <param name="center">Координаты центра круга</param>
        /// <param name="radius">Радиус круга</param>
        /// <param name="azimuth">Азимут средней линии сектора</param>
        /// <param name="sweepAngle">Угол сектора (от 0 до 360)</param>
        /// <param name="accuracy">Максимальная ошибка отклонения точки дуги от аппроксимирующей её ломаной</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Sector(PointF center, float radius, float azimuth, float sweepAngle, float accuracy = DefaultCircleAccuracy)
        {
            if (radius <= 0) throw new ArgumentOutOfRangeException("radius");
            // sweepAngle is in degrees, in the range (0, 360]. A full 360 is delegated to Circle,
            // which also validates accuracy.
            if (sweepAngle <= 0 || sweepAngle > 360)  throw new ArgumentOutOfRangeException("sweepAngle");

            if (sweepAngle == 360)
                return Circle(center, radius, accuracy);

            var primitive = new Primitive(GeometryType.Polygon);
            var p = new Part();
            // The ring starts at the centre. Closing back to the centre is left implicit, as in
            // the other open polygons.
            p.AddPoint(center);
            var actualSweepAngle = sweepAngle * Math.PI / 180.0;  // в радианах
            // The sector is centred on the azimuth. For example, azimuth 0 with sweep 90 spans
            // mathematical angles PI/4 to 3PI/4.
            var startAngle = _AzimuthToAngle(azimuth) - 0.5 * actualSweepAngle;  // в радианах
            var endAngle = _AzimuthToAngle(azimuth) + 0.5 * actualSweepAngle;  // в радианах
            var n = _CalcCircleN(accuracy, actualSweepAngle);
            var angleStep = actualSweepAngle / n;

            // если длина радиуса меньше MaxSegmentLength то просто выводим сектор
            // если длина сегмента больше, то 
            //  - сначала выводим точки для линии таким образом, чтобы сегменты не были больше MaxSegmentLength
            //  - затем циклом выводим точки дуги центрального угла
            //  - затем обратным циклом выводим точки для линии

            var nSeg = (int)Math.Ceiling(radius / MaxSegmentLength);
            // Each straight edge is split into nSeg equal pieces so that no piece exceeds
            // MaxSegmentLength. Example: radius 25000 gives nSeg 3 and pieces of about 8333.3. A
            // radius up to 10000 gives nSeg 1, and no intermediate edge points.
            double segRadius = radius / nSeg;

            // Intermediate points on the start edge run outward. The point at full radius is not
            // emitted here, because it is the first arc point.
            for (int i = 1; i < nSeg; ++i)
            {
                var r = i * segRadius;
                p.AddPoint((float)(center.X + Math.Cos(startAngle) * r), (float)(center.Y + Math.Sin(startAngle) * r));
            }

            // The arc stops one step short of endAngle. The end-edge loop below adds that point,
            // since its first iteration uses r = radius.
            for (int i = 0; i < n; ++i)
            {
                var angle = startAngle + i * angleStep;
                p.AddPoint((float)(center.X + Math.Cos(angle) * radius), (float)(center.Y + Math.Sin(angle) * radius));
            }

            // The end edge is walked back toward the centre. i stops at 1, so the centre itself is
            // not added twice.
            for (int i = nSeg; i >= 1; --i)
            {
                var r = i * segRadius;
                p.AddPoint((float)(center.X + Math.Cos(endAngle) * r), (float)(center.Y + Math.Sin(endAngle) * r));
            }

            primitive.AddPart(p);

            return primitive;
        }


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// </summary>
        /// <param name="rectangle">Прямоугольник</param>
        /// <param name="geometryType">Тип создаваемого прямоугольника: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
		public static Primitive Rectangle(RectangleF rectangle, GeometryType geometryType)
		{
			PointF[] points = null;

			if (geometryType == GeometryType.Polygon)
			{
				points = new[]
				{
					new PointF( rectangle.Left,  rectangle.Top),
					new PointF(rectangle.Right,  rectangle.Top),
					new PointF(rectangle.Right, rectangle.Bottom),
					new PointF( rectangle.Left, rectangle.Bottom)
				};
			}
			else if (geometryType == GeometryType.Polyline)
			{
				// A polyline repeats the first corner at the end so the outline is drawn closed.
				points = new[]
				{
					new PointF( rectangle.Left,  rectangle.Top),
					new PointF(rectangle.Right,  rectangle.Top),
					new PointF(rectangle.Right, rectangle.Bottom),
					new PointF( rectangle.Left, rectangle.Bottom),
					new PointF( rectangle.Left,  rectangle.Top)
				};
			}
			else
				throw new ArgumentException("geometryType", @"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.");

            var primitive = new Primitive(geometryType);
            primitive.AddPart(new Part(points));
		    return primitive;
		}


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// </summary>
        /// <param name="rectangle">Прямоугольник</param>
        /// <param name="geometryType">Тип создаваемого прямоугольника: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(Rectangle rectangle, GeometryType geometryType)
		{
			return Rectangle((RectangleF)rectangle, geometryType);
		}


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// </summary>
        /// <param name="x">Координата X левого верхнего угла</param>
        /// <param name="y">Координата Y левого верхнего угла</param>
        /// <param name="width">Ширина прямоугольника</param>
        /// <param name="height">Высота прямоугольника</param>
        /// <param name="geometryType">Тип создаваемого прямоугольника: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
		public static Primitive Rectangle(float x, float y, float width, float height, GeometryType geometryType)
		{
			return Rectangle(new RectangleF(x, y, width, height), geometryType);
		}


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// Для данной фукнции будет использоваться по-умолчанию тип создаваемого прямоугольника - многоугольник
        /// </summary>
        /// <param name="rectangle">Прямоугольник</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(RectangleF rectangle)
		{
			return Rectangle(rectangle, GeometryType.Polygon);
		}


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// Для данной фукнции будет использоваться по-умолчанию тип создаваемого прямоугольника - многоугольник
        /// </summary>
        /// <param name="rectangle">Прямоугольник</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(Rectangle rectangle)
        {
            return Rectangle(rectangle, GeometryType.Polygon);
        }


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный набором координат.
        /// Для данной фукнции будет использоваться по-умолчанию тип создаваемого прямоугольника - многоугольник
        /// </summary>
        /// <param name="x">Координата X левого верхнего угла</param>
        /// <param name="y">Координата Y левого верхнего угла</param>
        /// <param name="width">Ширина прямоугольника</param>
        /// <param name="height">Высота прямоугольника</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(float x, float y, float width, float height)
        {
            return Rectangle(x, y, width, height, GeometryType.Polygon);
        }


        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный двумя точками.
        /// </summary>
        /// <param name="p1">Точки P1 и P2 должны задавать диагональ прямоугольника.</param>
        /// <param name="p2">Точки P1 и P2 должны задавать диагональ прямоугольника.</param>
        /// <param name="geometryType">Тип создаваемого прямоугольника: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(PointF p1, PointF p2, GeometryType geometryType)
        {
            // The two points may be any opposite corners. Taking the min and max on each axis
            // keeps the width and height non-negative.
            var left = p1.X < p2.X ? p1.X : p2.X;
            var right = p2.X > p1.X ? p2.X : p1.X;
            var top = p1.Y < p2.Y ? p1.Y : p2.Y;
            var bottom = p2.Y > p1.Y ? p2.Y : p1.Y;

            return Rectangle(left, top, right - left, bottom - top, geometryType);
        }

        /// <summary>
        /// Создание примитива, представляющего прямоугольник, заданный двумя точками.
        /// Для данной фукнции будет использоваться по-умолчанию тип создаваемого прямоугольника - многоугольник
        /// </summary>
        /// <param name="p1">Точки P1 и P2 должны задавать диагональ прямоугольника.</param>
        /// <param name="p2">Точки P1 и P2 должны задавать диагональ прямоугольника.</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Rectangle(PointF p1, PointF p2)
        {
            return Rectangle(p1, p2, GeometryType.Polygon);
        }


        /// <summary>
        /// Создание примитива, представляющего эллипс, повёрнутый под заданным углом
        /// </summary>
        /// <param name="center">Координат</param>
        /// <param name="angle">Угол поворота</param>
        /// <param name="radFwd">Радиус 'вперед' относительно угла angle</param>
        /// <param name="radBwd">Радиус 'назад' относительно угла angle</param>
        /// <param name="radLeft">Радиус 'влево' относительно угла angle</param>
        /// <param name="radRight">Радиус 'вправо' относительно угла angle</param>
        /// <param name="accuracy">Максимальная ошибка вычисления, определяющая количество точек, задающих искомую окружность</param>
        /// <param name="geometryType">Тип создаваемого эллипса: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Oval(PointF center, float angle, float radFwd, float radBwd, float radLeft, float radRight, float accuracy, GeometryType geometryType)
        {
            if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy) throw new ArgumentOutOfRangeException("accuracy");

            if (radFwd <= 0)
                throw new ArgumentOutOfRangeException("radFwd", @"Параметр radFwd должен быть положительным");
            if (radBwd <= 0)
                throw new ArgumentOutOfRangeException("radBwd", @"Параметр radBwd должен быть положительным");
            if (radLeft <= 0)
                throw new ArgumentOutOfRangeException("radLeft", @"Параметр radLeft должен быть положительным");
            if (radRight <= 0)
                throw new ArgumentOutOfRangeException("radRight", @"Параметр radRight должен быть положительным");

            // The four quadrants are generated in order, counter-clockwise in the rotated frame.
            // Each quadrant uses the radii of the two half-axes that bound it.
            var vertices = new List<PointF>();

            var vecFwdX = (float)Math.Cos(angle); // Координата по X вектора 'вперед', который является единичным вектором [1, 0], развёрнутым под углом angle
            var vecFwdY = (float)Math.Sin(angle); // Координата по Y вектора 'вперед', который является единичным вектором [1, 0], развёрнутым под углом angle

            // The "right" vector is "forward" rotated by +90 degrees: (-sin, cos).
            var vecRightX = -vecFwdY; // Координата по X вектора 'вправо', который является единичным вектором [0, 1], развёрнутым под углом angle
            var vecRightY = vecFwdX; // Координата по Y вектора 'вправо'

            // The relative accuracy is turned into an absolute one using half the smaller
            // diameter. Example: radii fwd 10, bwd 10, left 4, right 6 give min(20, 10) = 10, so
            // at 0.01 the absolute accuracy is 0.05.
            float acc = accuracy * 0.5f * Math.Min(radFwd + radBwd, radLeft + radRight);

            // In the second and third quadrants cos is negative, and in the third and fourth sin
            // is negative. Passing positive radBwd and radLeft therefore places those points on
            // the back and left sides.
            _GenerateOval(vertices, center.X, center.Y, vecFwdX, vecFwdY, vecRightX, vecRightY, 0.0f, (float)(Math.PI * 0.5), radFwd, radRight, acc);
            _GenerateOval(vertices, center.X, center.Y, vecFwdX, vecFwdY, vecRightX, vecRightY, (float)(Math.PI * 0.5), (float)Math.PI, radBwd, radRight, acc);
            _GenerateOval(vertices, center.X, center.Y, vecFwdX, vecFwdY, vecRightX, vecRightY, (float)Math.PI, (float)(Math.PI * 1.5), radBwd, radLeft, acc);
            _GenerateOval(vertices, center.X, center.Y, vecFwdX, vecFwdY, vecRightX, vecRightY, (float)(Math.PI * 1.5), (float)(Math.PI * 2.0), radFwd, radLeft, acc);

            // The polyline is closed by repeating the first vertex. The polygon stays open. The
            // type is checked only after the vertices are generated.
            if (geometryType == GeometryType.Polyline)
                vertices.Add(vertices[0]);
            else if (geometryType != GeometryType.Polygon)
                throw new ArgumentException("geometryType", @"Задан недопустимый тип геометрии примитива");

            var primitive = new Primitive(geometryType);
            primitive.AddPart(new Part(vertices.ToArray()));

            return primitive;
        }

        /// <summary>
        /// Создание примитива, представляющего эллипс, повёрнутый под заданным углом
        /// </summary>
        /// <param name="center">Координат</param>
        /// <param name="angle">Угол поворота</param>
        /// <param name="radFwd">Радиус 'вперед' относительно угла angle</param>
        /// <param name="radBwd">Радиус 'назад' относительно угла angle</param>
        /// <param name="radLeft">Радиус 'влево' относительно угла angle</param>
        /// <param name="radRight">Радиус 'вправо' относительно угла angle</param>
        /// <param name="geometryType">Тип создаваемого эллипса: многоугольник или полилиния.</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Oval(PointF center, float angle, float radFwd, float radBwd, float radLeft, float radRight, GeometryType geometryType)
        {
            return Oval(center, angle, radFwd, radBwd, radLeft, radRight, DefaultCircleAccuracy, geometryType);
        }

        /// <summary>
        /// Создание примитива, представляющего эллипс, повёрнутый под заданным углом
        /// </summary>
        /// <param name="center">Координат</param>
        /// <param name="angle">Угол поворота</param>
        /// <param name="radFwd">Радиус 'вперед' относительно угла angle</param>
        /// <param name="radBwd">Радиус 'назад' относительно угла angle</param>
        /// <param name="radLeft">Радиус 'влево' относительно угла angle</param>
        /// <param name="radRight">Радиус 'вправо' относительно угла angle</param>
        /// <returns>Сгенерированный примитив</returns>
        public static Primitive Oval(PointF center, float angle, float radFwd, float radBwd, float radLeft, float radRight)
        {
            // Unlike Circle, this overload defaults to a polyline rather than a polygon.
            return Oval(center, angle, radFwd, radBwd, radLeft, radRight, DefaultCircleAccuracy, GeometryType.Polyline);
        }

        #endregion
    }
}
