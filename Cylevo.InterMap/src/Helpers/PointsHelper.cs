using System;
using System.Drawing;
using Cylevo.InterMap.Geometry;


namespace Cylevo.InterMap.Helpers
{
#pragma warning disable CA1707

    /// <summary>
    /// Вспомогательные функции для точек и отрезков
    /// </summary>
    /// <remarks>
    /// <para>Все точки следует понимать как точки на плоскости, имеющие
    /// координаты. Совокупность точек может образовывать, например, 
    /// объекты в GIS. Все эти объекты состоят из компонентов, которые в
    /// свою очередь состоят из отрезков, а отрезки состоят - из точек.</para>
    /// <para>Соединяя точки и порции векторов, можно получить определенные
    /// фигуры, которые образуют геометрию отображаемых объектов GIS.</para>
    /// <para>Здесь же реализованы алгоритмы, которые имеют отношение
    /// к использованию этих профильных объектов.</para>
    /// </remarks>
    public static class PointsHelper
    {
        /// <summary>
        /// Определяет точку пересечения двух отрезков
        /// </summary>
        /// <remarks>
        /// <para>Параметры:</para>
        /// <list type="table">
        /// <item>
        /// <term>pointF_Cross</term>
        /// <description>Точка пересечения отрезков</description>
        /// </item>
        /// <item>
        /// <term>pointF_A</term>
        /// <description>Точка начала первого отрезка</description>
        /// </item>
        /// <item>
        /// <term>pointF_B</term>
        /// <description>Точка окончания первого отрезка</description>
        /// </item>
        /// <item>
        /// <term>pointF_C</term>
        /// <description>Точка начала второго отрезка</description>
        /// </item>
        /// <item>
        /// <term>pointF_D</term>
        /// <description>Точка окончания второго отрезка</description>
        /// </item>
        /// </list>
        /// <para>Функция определяет точку пересечения двух прямых, на
        /// которых лежат заданные отрезки. Для отрезков, находящихся
        /// на одной прямой, точку определить нельзя и функция вернет
        /// false.</para>
        /// </remarks>
        /// <param name="pointF_Cross"></param>
        /// <param name="pointF_A"></param>
        /// <param name="pointF_B"></param>
        /// <param name="pointF_C"></param>
        /// <param name="pointF_D"></param>
        /// <returns></returns>
        public static bool GetCross(
            out PointF pointF_Cross,
            PointF pointF_A,
            PointF pointF_B,
            PointF pointF_C,
            PointF pointF_D)
        {
            // These differences are shared by the determinant and by the numerator of dblS. Both
            // use C - D, not D - C, so their signs must stay paired.
            double Bx_Ax = pointF_B.X - pointF_A.X;
            double Cx_Dx = pointF_C.X - pointF_D.X;
            double Cx_Ax = pointF_C.X - pointF_A.X;
            double By_Ay = pointF_B.Y - pointF_A.Y;
            double Cy_Dy = pointF_C.Y - pointF_D.Y;
            double Cy_Ay = pointF_C.Y - pointF_A.Y;

            // dblD is the cross product of AB and CD. It is 0 for parallel lines and for collinear
            // lines alike, and both cases return false with PointF.Empty.
            double dblD = (Bx_Ax * Cy_Dy - By_Ay * Cx_Dx); // If dblD is 0, then the lines are parallel.
            if (dblD == 0)
            {
                pointF_Cross = PointF.Empty;
                return false;
            }
            else
            {
                // dblS is the position of the crossing along AB: 0 at A and 1 at B. It is not
                // limited to [0, 1], so the point may lie outside both segments and true is still
                // returned. Example: A(0,0), B(2,0), C(1,-1), D(1,1) gives dblD = -4, dblS = 0.5
                // and the point (1,0).
                double dblS = (Cx_Ax * Cy_Dy - Cy_Ay * Cx_Dx) / dblD;

                pointF_Cross = new PointF(
                    (float)(pointF_A.X + Bx_Ax * dblS),
                    (float)(pointF_A.Y + By_Ay * dblS));
                return true;
            }

        }

        /// <summary>
        /// Возвращает расстояние между точками на плоскости
        /// </summary>
        /// <param name="pointF_A">точка A</param>
        /// <param name="pointF_B">точка B</param>
        /// <returns>расстояние в точках</returns>
        public static float GetDistance(PointF pointF_A, PointF pointF_B)
        {
            // Plain Euclidean distance in coordinate units. Example: (0,0) to (3,4) gives 5.
            return (float)Math.Sqrt(
                (pointF_B.X - pointF_A.X) * (pointF_B.X - pointF_A.X) +
                (pointF_B.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y));
        }

        /// <summary>
        /// Возвращает расстояние между геодезическими координатами
        /// </summary>
        /// <param name="pointD_A">координаты A</param>
        /// <param name="pointD_B">координаты B</param>
        /// <returns>Расстояние в градусах</returns>
        public static double GetDistance(PointD pointD_A, PointD pointD_B)
        {
            // Planar formula on the raw X and Y of PointD, so the result is in coordinate units
            // (degrees here), not a length along the Earth's surface.
            return Math.Sqrt(
                (pointD_B.X - pointD_A.X) * (pointD_B.X - pointD_A.X) +
                (pointD_B.Y - pointD_A.Y) * (pointD_B.Y - pointD_A.Y));
        }

        /// <summary>
        /// Возвращает ква (квадрат) расстояния между точками
        /// </summary>
        /// <remarks>
        /// Используется квадрат расстояния при аппроксимации объектов
        /// намеренно, чтобы не замедлять процесс тяжелыми вычислениями.
        /// </remarks>
        /// <returns></returns>
        public static float GetSqDistance(PointF pointF_A, PointF pointF_B)
        {
            // There is no square root, so the result only compares with another squared value: to
            // test against a distance r, compare with r*r. Example: (0,0) to (3,4) gives 25.
            return (float)(
                (pointF_B.X - pointF_A.X) * (pointF_B.X - pointF_A.X) +
                (pointF_B.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y));
        }

        /// <summary>
        /// Возвращает расстояние между точкой и отрезком
        /// </summary>
        /// <param name="pointF_P">точка P</param>
        /// <param name="pointF_A">точка отрезка A</param>
        /// <param name="pointF_B">точка отрезка B</param>
        /// <returns>расстояние от точки до отрезка</returns>
        /// <remarks>
        /// <para>Расстояния между точками и отрезками могут подчиняться 3 правилам:</para>
        /// <list type="table">
        /// <item>
        /// <term>1-е правило</term>
        /// <description>минимальное расстояние равно перпендикуляру, 
        /// опущенному из точки Р на отрезок АВ, если проекция точки Р 
        /// на продолжение АВ пересекает отрезок АВ .</description>
        /// </item>
        /// <item>
        /// <term>2-е правило</term>
        /// <description> минимальное расстояние равно расстоянию от Р до 
        /// ближайшего конца отрезка АВ, т.е.наименьшему из отрезков РА и РВ, 
        /// если проекция точки Р на продолжение отрезка АВ не пересекает 
        /// отрезок АВ.</description>
        /// </item>
        /// <item>
        /// <term>3-е правило</term>
        /// <description>Если этот перпендикуляр упадет в пределы отрезка </description>
        /// </item>
        /// </list>
        /// <para>Иллюстрация применения правил: геометрия задачи</para>
        /// <para><img src="distance_between_point_and_line.png" alt="Распределение расстояний между точкой и отрезком" /></para>
        /// <para>Правило 1: расстояние между точкой и отрезком равно отрезку PM 
        /// (перпендикуляру). Это расстояние можно определить по теореме Пифагора.</para>
        /// <para>Правило 2:  расстояние между точкой и отрезком равно отрезку PA. </para>
        /// <para>Правило 3: расстояние между точкой и отрезком равно отрезку PB</para>
        /// </remarks>
        public static float GetDistance(
            PointF pointF_P,
            PointF pointF_A,
            PointF pointF_B)
        {
            // Правило 2 
            if ((pointF_P.X - pointF_A.X) * (pointF_B.X - pointF_A.X) + (pointF_P.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y) < 0)
            {
                // этот кусок нужен, когда PH не падает между A и B 
                // это всегда верно, когда max(|AH|, |HB|) < |AB| 
                return (float)Math.Sqrt(
                            (pointF_P.X - pointF_A.X) * (pointF_P.X - pointF_A.X) +
                            (pointF_P.Y - pointF_A.Y) * (pointF_P.Y - pointF_A.Y));
            }

            // Правило 3 
            if ((pointF_P.X - pointF_B.X) * (pointF_A.X - pointF_B.X) + (pointF_P.Y - pointF_B.Y) * (pointF_A.Y - pointF_B.Y) < 0)
            {
                // этот кусок нужен, когда PH не падает между A и B 
                // это всегда верно, когда max(|AH|, |BH|) < |AB| 
                return (float)Math.Sqrt(
                            (pointF_P.X - pointF_B.X) * (pointF_P.X - pointF_B.X) +
                            (pointF_P.Y - pointF_B.Y) * (pointF_P.Y - pointF_B.Y));
            }

            // Правило 1
            // две координаты
            double num1 = (pointF_A.X - pointF_P.X) * (pointF_B.Y - pointF_P.Y)
                   - (pointF_A.Y - pointF_P.Y) * (pointF_B.X - pointF_P.X);

            // This line is reached only when both dot products above are non-negative, that is,
            // when the foot of the perpendicular lies on AB, ends included. The two endpoint tests
            // must come first, because this formula alone gives the distance to the infinite line.
            // The cross product of PA and PB is twice the area of triangle PAB, and dividing by
            // |AB| leaves the height. Example: P(1,1), A(0,0), B(2,0) gives num1 = 2 and a
            // distance of 2 / 2 = 1.
            return (float)(Math.Abs(num1) / Math.Sqrt(
                            (pointF_A.X - pointF_B.X) * (pointF_A.X - pointF_B.X) +
                            (pointF_A.Y - pointF_B.Y) * (pointF_A.Y - pointF_B.Y)));
        }

        /// <summary>
        /// Возвращает расстояние между точкой и лучом
        /// </summary>
        /// <param name="pointF_P">точка P</param>
        /// <param name="pointF_A">точка начала луча A</param>
        /// <param name="pointF_B">следующая точка вдоль луча B</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>Расстояния между точками и лучом могут подчиняться 2 правилам
        /// вместо 3-х из GetDistance. Поэтому получается, что при действии
        /// 1-го правила, так же, как и раньше, расстояние между точкой и лучом
        /// равно перпендикуляру опущенному из точки на отрезок но при
        /// действии 2-го правила ,в отличие от GetDistance, если проекция P
        /// падает за пределы отрезка, то между точкой Р и лучом ОВ будет не
        /// минимальное расстояние (по 2-му правилу), а то, что определено
        /// по 1-му правилу.</para>
        /// <para>Схема распределения в алгоритме:</para>
        /// <para><img src="distance_between_point_and_ray.png" alt="распределение расстояний между точкой и лучом" /></para>
        /// </remarks>
        public static float GetDistanceRay(PointF pointF_P, PointF pointF_A, PointF pointF_B)
        {


            // Правило 2 
            if ((pointF_P.X - pointF_A.X) * (pointF_B.X - pointF_A.X) +
                (pointF_P.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y) < 0)
            {
                // этот кусок нужен, когда PH не падает между A и B 
                // это всегда верно, когда max(|AH|, |HB|) < |AB| 
                return (float)Math.Sqrt(
                    (pointF_P.X - pointF_A.X) * (pointF_P.X - pointF_A.X) +
                    (pointF_P.Y - pointF_A.Y) * (pointF_P.Y - pointF_A.Y));
            }

            // Правило 1
            // две координаты
            double num1 = (pointF_A.X - pointF_P.X) * (pointF_B.Y - pointF_P.Y) -
             (pointF_A.Y - pointF_P.Y) * (pointF_B.X - pointF_P.X);

            // Only the A end is tested. A projection beyond B still lies on the ray, so the
            // perpendicular height is returned there. Example: P(5,1), A(0,0), B(1,0) gives 1,
            // where the segment version gives the distance to B, about 4.12.
            return (float)(Math.Abs(num1) / Math.Sqrt(
                (pointF_A.X - pointF_B.X) * (pointF_A.X - pointF_B.X) +
                (pointF_A.Y - pointF_B.Y) * (pointF_A.Y - pointF_B.Y)));
        }

        /// <summary>
        /// Возвращает расстояние между точкой и бесконечной прямой, определяемой двумя точками.
        /// </summary>
        /// <param name="pointF_P">точка</param>
        /// <param name="pointF_A">первая точка</param>
        /// <param name="pointF_B">вторая точка</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>Применяется Правило 1 (см. описание GetDistance). </para>
        /// </remarks>
        public static float GetDistanceInf(
            PointF pointF_P,
            PointF pointF_A,
            PointF pointF_B)
        {

            // Правило 1
            // две координаты
            double num1 = (pointF_A.X - pointF_P.X) * (pointF_B.Y - pointF_P.Y)
                        - (pointF_A.Y - pointF_P.Y) * (pointF_B.X - pointF_P.X);
            // This is the distance to the whole line through A and B, with no endpoint tests. The
            // sign of the cross product is dropped, so both sides of the line give a positive
            // value. Example: P(3,-2), A(0,0), B(1,0) gives num1 = -2 and a distance of 2.
            return (float)(Math.Abs(num1) / Math.Sqrt(
                (pointF_A.X - pointF_B.X) * (pointF_A.X - pointF_B.X) +
                (pointF_A.Y - pointF_B.Y) * (pointF_A.Y - pointF_B.Y)));
        }

        /// <summary>
        /// Определяет, падает ли проекция точки на прямую в пределы отрезка.
        /// </summary>
        /// <param name="pointF_P">точка P</param>
        /// <param name="pointF_A">точка отрезка A</param>
        /// <param name="pointF_B">точка отрезка B</param>
        /// <returns>true - проекция лежит между A и B, иначе false</returns>
        public static bool IsCrossingPerpendicular(
            PointF pointF_P,
            PointF pointF_A,
            PointF pointF_B)
        {
            // проекция P лежит за точкой A
            if ((pointF_P.X - pointF_A.X) * (pointF_B.X - pointF_A.X) +
                (pointF_P.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y) < 0)
                return false;

            // проекция P лежит за точкой B
            if ((pointF_P.X - pointF_B.X) * (pointF_A.X - pointF_B.X) +
                (pointF_P.Y - pointF_B.Y) * (pointF_A.Y - pointF_B.Y) < 0)
                return false;

            // Both tests use < 0, so a projection landing exactly on A or B counts as inside and
            // returns true. The same two dot products select rules 2 and 3 in GetDistance.
            return true;
        }

        /// <summary>
        /// Определяет взаимную интерполированную точку по двум точкам и множителю.
        /// </summary>
        /// <remarks>
        /// <para>Пусть задана точка А (пусть координата X этой точки равна 2)
        /// и точка B, координата X который равна 10. Из этого следует, что 
        /// если некая точка P задается меньше, чем точкой А, то она будет 
        /// иметь координату меньше 2-х и получится она как:</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?P&amp;space;=&amp;space;B*k&amp;space;&plus;&amp;space;A*(1-k)" title="X(P) = 10k + A(1-k)" /></para>
        /// <para>Если точка P лежит на прямой, определяемой точками А и B , то
        /// при k &lt; 0 или k &gt; 1 Р лежит за пределами отрезка.
        /// При 0 &lt;= k &lt;= 1, Р интерполируется между А и В.</para>
        /// </remarks>
        /// <param name="pointF_A"></param>
        /// <param name="pointF_B"></param>
        /// <param name="fltFactor"></param>
        /// <returns></returns>
        public static PointF Interpolate(PointF pointF_A, PointF pointF_B, float fltFactor)
        {
            // A factor of 0 returns A and 1 returns B. Values outside [0, 1] extrapolate along the
            // line. Example: A.X = 2, B.X = 10 and factor 0.25 give X = 10*0.25 + 2*0.75 = 4.
            return new PointF(
                pointF_B.X * fltFactor + pointF_A.X * (1 - fltFactor),
                pointF_B.Y * fltFactor + pointF_A.Y * (1 - fltFactor));
        }

        /// <summary>
        /// Получение перпендикуляра к бесконечной прямой, заданной точками, на котором лежит точка.
        /// </summary>
        /// <remarks>
        /// <para>Результат зависит от того, куда смотреть: если известны точки P - точка проекции,
        /// A и B - точки, определяющие отрезок AB, то можно заданный отрезок рассматривать двояко:
        /// как последовательность точек ABP, либо же то, как последовательность точек BAP.
        /// И в первом и во втором случаях расстояния между точками будут одинаковы меняется лишь
        /// знак, который зависит от того, движемся ли мы из точки P в сторону точки B, или же - из точки P,
        /// в сторону точки A.</para>
        /// <para>Таким образом, факторизованное расстояние отрезка AP относительно AB:</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?F_a=(P-A)/(B-A)" title="Факторизованное расстояние от точки А к точке Р" />,</para>
        /// <para>факторизованное расстояние BP относительно AB:</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?F_b=(A&amp;space;-&amp;space;P)/(A&amp;space;-&amp;space;B)" title="Факторизованное расстояние от точки В к точке P" />.</para>
        /// <para>Точка будет лежать за А, если делитель противоположен числителю. То есть факторизованное отрицательное
        /// число показывает расстояние прямой до точки по продолжению этой же прямой:
        /// <img src="get_plane_point.png" alt="функциональная зависимость точек от отрезка" /></para>
        /// </remarks>
        /// <param name="pointF_P">перпендикулярная точка</param>
        /// <param name="pointF_A">порожадающая точка A</param>
        /// <param name="pointF_B">порирождающая точка B</param>
        /// <returns></returns>
        public static PointF GetPerpendicularInf(
            PointF pointF_P,
            PointF pointF_A,
            PointF pointF_B)
        {
            // факторизованное расстояние AP относительно AB
            // факторизованное расстояние BP относительно AB
            // точка будет лежать за А, еслиделитель противоположен числителю.
            // т.е. факторизованное отрицательное число показывает расстояние
            // прямой до точки по продолжению этой же прямой.
            //
            // result = A + (B - A) * (A - P) * (A - B) / 
            //              ((A - B) * (A - B));


            double dblFactor = (pointF_B.X - pointF_A.X) * (pointF_A.X - pointF_B.X) -
                      (pointF_B.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y);
            // dblFactor equals -|AB|^2, and the numerator below equals -(AP · AB), so their ratio
            // is the projection parameter AP · AB / |AB|^2. dblFactor is 0 only when A and B
            // coincide; A is then returned instead of dividing by zero.
            if (dblFactor == 0)
            {
                // отрезок вырожден в точку
                return pointF_A;
            }

            // fltF is 0 at A and 1 at B and is not clamped, so the result can lie anywhere on the
            // infinite line. Example: P(3,5), A(0,0), B(10,0) gives dblFactor = -100, a numerator
            // of -30, fltF = 0.3 and the point (3,0).
            float fltF = (float)(
                        ((pointF_P.X - pointF_A.X) * (pointF_A.X - pointF_B.X) -
                         (pointF_P.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y))
                        / dblFactor);


            return new PointF(
                pointF_A.X + (pointF_B.X - pointF_A.X) * fltF,
                pointF_A.Y + (pointF_B.Y - pointF_A.Y) * fltF);
        }

        /// <summary>
        /// Получение точки проекции точки на отрезок 
        /// </summary>
        /// <param name="pointF_N">результат</param>
        /// <param name="pointF_P">точка.проекция</param>
        /// <param name="pointF_A">конец отрезка 1</param>
        /// <param name="pointF_B">конец отрезка 2</param>
        /// <returns>true, if result lie in range of Line, else false.</returns>
        public static bool GetPerpendicular(
            out PointF pointF_N,
            PointF pointF_P,
            PointF pointF_A,
            PointF pointF_B)
        {
            // факторизованное расстояние AP относительно AB
            // факторизованное расстояние BP относительно AB
            // точка будет лежать за А, если делитель противоположен числителю.
            // т.е. факторизованное отрицательное число показывает расстояние
            // прямой до точки по продолжению этой же прямой.
            //
            // result = A + (B - A)*(A - P)*(A - B) / 
            //              ((A - B)*(A - B));
            double dblFactor = (pointF_B.X - pointF_A.X) * (pointF_A.X - pointF_B.X) -
                (pointF_B.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y);

            // This is the same denominator as in GetPerpendicularInf. Here a zero-length segment
            // throws instead of returning A, and pointF_N is left unassigned because the method
            // exits by exception.
            if (dblFactor == 0)
            {
                throw new Exception("Отрезок AB должен иметь положитнльную длинну."); // отрезок вырожден в точку
            }

            float fltF = (float)(((pointF_P.X - pointF_A.X) * (pointF_A.X - pointF_B.X) - (pointF_P.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y)) / dblFactor);

            // pointF_N always receives the foot of the perpendicular, also when false is returned,
            // so a caller can still use the projected point beyond the ends.
            pointF_N = new PointF(
                pointF_A.X + (pointF_B.X - pointF_A.X) * fltF,
                pointF_A.Y + (pointF_B.Y - pointF_A.Y) * fltF);

            // т.к. ортогональная точка может лежать за пределами отрезка
            if (pointF_N.X > pointF_A.X & pointF_N.X > pointF_B.X |
                pointF_N.X < pointF_A.X & pointF_N.X < pointF_B.X) return false;
            // Together with the X test above: & binds tighter than |, so each test reads as beyond
            // both ends on one side or beyond both ends on the other. A coordinate equal to an end
            // value counts as inside, which keeps horizontal and vertical segments inside their
            // range.
            if (pointF_N.Y > pointF_A.Y & pointF_N.Y > pointF_B.Y |
                pointF_N.Y < pointF_A.Y & pointF_N.Y < pointF_B.Y) return false;
            return true;
        }

        /// <summary>
        /// возвращает точку пересечения прямой(отрезка) и окружности.
        /// <img src="line_circle_intersection.png" alt="Пересечение окружности и отрезка" />
        /// </summary>
        /// <param name="pointF_A">Le Point of line</param>
        /// <param name="pointF_B">Second Point of line</param>
        /// <param name="pointF_C">Circle center</param>
        /// <param name="fltRadius">Circle radius</param>
        /// <returns>true, if the result is in bounds on the Line, else false</returns>
        /// <remarks>
        /// <code>
        /// 
        /// |(a.x + d.x*t - c.x)^2 + (a.y + d.y*t - c.y)^2  = r^2.
        /// 
        /// if put vector v := a - c, 
        /// |(v.x)^2 + (d.x*t)^2 + 2*v.x*d.x*t + (v.y)^2 + (d.y*t)^2 + 2*v.y*d.y*t = r^2,
        /// that equals to |v^2 + t^2 + 2(v,d)*t = r^2
        /// (t^2 + 2*t*(v,d) + (v^2 - r^2) = 0;
        /// 
        /// 
        /// def case: if d^2[t^2 + 2*t*(v,d) + (v^2 - r^2)] < 0
        /// than lines do not tangent.
        /// else
        ///  tc = -(v,d) + sqrt[d^2*(v^2 - r^2) + (v,d)^2].
        ///  if tc is the result then 
        ///  (t - tc)(t - td) = of line formula.
        /// </code>
        /// </remarks>
        public static bool GetCross(
            out PointF pointF_N,
            PointF pointF_A,
            PointF pointF_B,
            PointF pointF_C,
            float fltRadius)
        {
            // vector D := B - A
            VectorF v_d = VectorF.GetBaseVector(pointF_A, pointF_B); // though if B - other point of A

            // v := A - C
            double dblB = v_d.X * (pointF_A.X - pointF_C.X) + v_d.Y * (pointF_A.Y - pointF_C.Y);
            // With direction d = v_d and v = A - C, dblB is (v, d) and dblC is r^2 - v^2. dbl_t is
            // then the quarter discriminant of t^2 + 2(v,d)t + (v^2 - r^2) = 0, with the t^2
            // coefficient taken as 1.
            double dblC = fltRadius * fltRadius - (pointF_A.X - pointF_C.X) * (pointF_A.X - pointF_C.X) - (pointF_A.Y - pointF_C.Y) * (pointF_A.Y - pointF_C.Y);

            double dbl_t = dblB * dblB + dblC;
            // A negative discriminant means the line through A and B misses the circle. Zero means
            // the line touches the circle at one point, and that case continues below.
            if (dbl_t < 0) // not tangent to line case
            {
                pointF_N = PointF.Empty;
                return false;
            }
            else
            {
                // these are Pythagoras coordinates : the distance from the base Point AB to AD,
                // where D is a cross point with circle.
                // I need a sign, for I can't make a mistake (equals BD).
                double dblDist = -dblB + Math.Sqrt(dbl_t);// correctly only for value of sign +

                // Only the larger root, -dblB + sqrt, is used: the crossing farthest from A along
                // v_d. It must lie between A and B; a negative value lies behind A, and the
                // squared test against |AB|^2 avoids a square root. Example: A(0,0), B(10,0),
                // C(5,0), r = 2 with a unit v_d gives dblB = -5, dblC = -21, dbl_t = 4, dblDist =
                // 7 and the point (7,0). The nearer crossing (3,0) is never returned.
                if ((dblDist < 0) || (dblDist * dblDist > GetSqDistance(pointF_A, pointF_B)))
                {
                    pointF_N = PointF.Empty;
                    return false; // вектор расстояния больше, чем расстояние между точками или дистанция отрицательна
                }
                // The point is A moved dblDist times v_d, which matches the unit t^2 coefficient
                // assumed above.
                pointF_N = pointF_A + v_d * (float)dblDist; // coordinates of cross point



            }
            return true;
        }

        /// <summary>
        /// возвращает точку пересечения прямой(отрезка) и окружности.
        /// <img src="line_circle_intersection.png" alt="Пересечение окружности и отрезка" />
        /// </summary>
        /// <param name="pointF_A">Le Point of line</param>
        /// <param name="pointF_B">Second Point of line</param>
        /// <param name="pointF_C">Circle center</param>
        /// <param name="fltRadius">Circle radius</param>
        /// <returns>
        /// <para>true - точка попала в отрезок. pointF_N - точка из этого же отрезка.</para>
        /// <para>false - точка не попала в отрезок, дали точку перехода прямой на границах.</para>
        /// </returns>
        /// <remarks>
        /// <code>
        /// |(a.x + d.x*t - c.x)^2 + (a.y + d.y*t - c.y)^2  = r^2.
        /// 
        /// if put vector v := a - c, 
        /// |(v.x)^2 + (d.x*t)^2 + 2*v.x*d.x*t + (v.y)^2 + (d.y*t)^2 + 2*v.y*d.y*t = r^2,
        /// that equals to |v^2 + t^2 + 2(v,d)*t = r^2
        /// (t^2 + 2*t*(v,d) + (v^2 - r^2) = 0;
        /// 
        /// 
        /// def case: if d^2[t^2 + 2*t*(v,d) + (v^2 - r^2)] < 0
        /// than lines do not tangent.
        /// else
        ///  tc = -(v,d) + sqrt[d^2*(v^2 - r^2) + (v,d)^2].
        ///  if tc is the result then 
        ///  (t - tc)(t - td) = of line formula.
        /// </code>
        /// </remarks>
        public static bool AdvancedGetCross(
            out PointF pointF_N,
            PointF pointF_A,
            PointF pointF_B,
            PointF pointF_C,
            float fltRadius)
        {
            // vector D := B - A
            VectorF v_d = VectorF.GetBaseVector(pointF_A, pointF_B); // though if B - other point of A

            // v := A - C
            double dblB = v_d.X * (pointF_A.X - pointF_C.X) + v_d.Y * (pointF_A.Y - pointF_C.Y);
            double dblC = fltRadius * fltRadius - (pointF_A.X - pointF_C.X) * (pointF_A.X - pointF_C.X)
                - (pointF_A.Y - pointF_C.Y) * (pointF_A.Y - pointF_C.Y);

            double dbl_t = dblB * dblB + dblC;
            // When the line misses the circle, this variant falls back to the point of AB nearest
            // the centre C instead of returning false at once.
            if (dbl_t < 0) // not tangent to line case
            {
                // This is the same -|AB|^2 denominator as in GetPerpendicular. It is computed only
                // on this miss path, so a zero-length AB throws only when the line misses the
                // circle.
                double dblFactor = (pointF_B.X - pointF_A.X) * (pointF_A.X - pointF_B.X) - (pointF_B.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y);

                if (dblFactor == 0)
                {
                    throw new Exception("Отрезок AB должен иметь положитнльную длинну.");// отрезок вырожден в точку
                }

                float fltF = (float)(((pointF_C.X - pointF_A.X) * (pointF_A.X - pointF_B.X) -
                                (pointF_C.Y - pointF_A.Y) * (pointF_B.Y - pointF_A.Y)) / dblFactor);
                // The projection of C is clamped at the A end: a foot before A yields A with true.
                // A foot beyond B yields PointF.Empty with false. Example: fltF = -0.4 returns A.
                if (fltF < 0)
                    fltF = 0;
                else if (fltF > 1)
                {
                    pointF_N = PointF.Empty;
                    return false;
                }

                // This is the foot of the perpendicular from C, or A after clamping. Here true
                // means the nearest point on the segment, not a crossing.
                pointF_N = new PointF(
                    pointF_A.X + (pointF_B.X - pointF_A.X) * fltF,
                    pointF_A.Y + (pointF_B.Y - pointF_A.Y) * fltF);
                return true;


            }
            else
            {
                // these are Pythagoras coordinates : the distance from the base Point AB to AD,
                // where D is a cross point with circle.
                // I need a sign, for I can't make a mistake (equals BD).

                double dblDist = -dblB + Math.Sqrt(dbl_t);// correctly only for value of sign +
                // Unlike GetCross, a negative dblDist is not rejected here, so the returned point
                // can lie before A. Only points beyond B give false.
                if ((dblDist * dblDist > GetSqDistance(pointF_A, pointF_B)))
                {
                    pointF_N = PointF.Empty;
                    return false; // if vec > dist
                }

                // This is the same far-root point as in GetCross.
                pointF_N = pointF_A + v_d * (float)dblDist; // coordinates of cross point

                return true;



            }
        }

        /// <summary>
        /// возвращает точка пересечения двух окружностей
        /// </summary>
        /// <remarks>
        /// http://www.e-maxx.ru/algo/circles_intersection
        /// </remarks>
        /// <param name="pointF_N"></param>
        /// <param name="pointF_A"></param>
        /// <param name="fltARadius"></param>
        /// <param name="pointF_B"></param>
        /// <param name="fltBRadius"></param>
        /// <param name="isRight"></param>
        /// <returns></returns>
		public static bool GetCross(
            out PointF pointF_N,
            PointF pointF_A, float fltARadius,
            PointF pointF_B, float fltBRadius, bool isRight)
        {
            VectorF vec_d = new VectorF(pointF_A, pointF_B);
            double dblDist = vec_d.Length;

            // Centres farther apart than the two radii together mean the circles are apart.
            // Equality means they touch, and the code continues with fltY = 0.
            if (dblDist > fltARadius + fltBRadius) // no point
            {
                pointF_N = PointF.Empty;
                return false;
            }


            // fltX is the distance from A along AB to the common chord, obtained from rA^2 - x^2 =
            // rB^2 - (d - x)^2. Example: A(0,0), rA = 5, B(8,0), rB = 5 gives d = 8 and fltX = (64
            // + 25 - 25) / 16 = 4.
            float fltX = (float)((dblDist * dblDist + fltARadius * fltARadius - fltBRadius * fltBRadius) / (2 * dblDist));

            // |fltX| greater than rA means one circle lies inside the other without touching, so
            // there is no crossing.
            if (Math.Abs(fltX) > fltARadius)
            {
                pointF_N = PointF.Empty;
                return false;
            }
            // This is half the chord length. In the example it is sqrt(25 - 16) = 3.
            float fltY = (float)Math.Sqrt(fltARadius * fltARadius - fltX * fltX);

            // The vector is scaled to unit length so that fltX and fltY below act as distances in
            // coordinate units.
            vec_d /= (float)(dblDist);

            // isRight chooses which of the two mirror-image crossings is returned. The example
            // gives (4, 3) or (4, -3) depending on the side.
            pointF_N = pointF_A + vec_d * fltX + (isRight ? vec_d.Right : vec_d.Left) * fltY;

            return true;
        }

        /// <summary>
        /// Возвращает сдвинутый отрезок
        /// </summary>
        /// <remarks>
        /// Соответственно, если это точки которые по часовой, то смещаем
        /// вправо, а если против часовой, то влево.
        /// </remarks>
        /// <param name="pointF_DestA">Destination</param>
        /// <param name="pointF_DestB">Destination</param>
        /// <param name="pointF_SrcA">Source</param>
        /// <param name="pointF_SrcB">Source</param>
        /// <param name="fltDistance"> Positive for right, negative for left.</param>
        public static void RightShift(
            out PointF pointF_DestA, out PointF pointF_DestB,
            PointF pointF_SrcA, PointF pointF_SrcB,
            float fltDistance)
        {
            float dx = pointF_SrcB.X - pointF_SrcA.X;
            float dy = pointF_SrcB.Y - pointF_SrcA.Y;

            // fltMul scales AB to length fltDistance. The offset (dy, -dx) is AB turned by a right
            // angle and is added to both ends, so the copy stays parallel. Example: A(0,0),
            // B(10,0) and distance 2 give dx = 2, dy = 0 and the ends (0,-2) and (10,-2). A
            // negative distance shifts to the other side.
            float fltMul = (float)(fltDistance / Math.Sqrt(dx * dx + dy * dy));
            dx *= fltMul;
            dy *= fltMul;

            pointF_DestA = new PointF(pointF_SrcA.X + dy, pointF_SrcA.Y - dx);
            pointF_DestB = new PointF(pointF_SrcB.X + dy, pointF_SrcB.Y - dx);
        }


        /// <summary>
        /// Определяет, пересекаются ли два отрезка
        /// </summary>
        /// <param name="pointF_A">1-я точка первого отрезка</param>
        /// <param name="pointF_B">2-я точка первого отрезка</param>
        /// <param name="pointF_C">1-я точка второго отрезка</param>
        /// <param name="pointF_D">2-я точка второго отрезка</param>
        /// <returns>true - отрезки пересекаются, false - не пересекаются </returns>
        /// <remarks>
        /// <para>Отрезок [AB], соединяющий точки A(xA; yA) и B (xB; yB), обозначается [AB]:</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?[AB]=\left&space;\{&space;M(x; y)\in&space;R^2\mid&space;\exists&space;k\in&space;[0;1]\colon(x=kx_A&space;&plus;(1-k)x_B)\^(y=ky_A&plus;(1-k)y_B)\right&space;\}" title="[AB]=\left \{ M(x; y)\in R^2\mid \exists k\in [0;1]\colon(x=kx_A +(1-k)x_B)\^(y=ky_A+(1-k)y_B)\right \}" /></para>
        /// <para>Отрезок [CD] обозначается, точно аналогично, введением в формулу нового к, которое давайте обозначим l.</para>
        /// <para>В этом случае если отрезки пересекутся, можно будет записать</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?kx_a&plus;(1-k)x_b=lx_c&plus;(1-l)x_d" title="kx_a+(1-k)x_b=lx_c+(1-l)x_d" /></para>
        /// <para><img src="https://latex.codecogs.com/svg.image?ky_a&plus;(1-k)y_b=ly_c&plus;(1-l)y_d" title="ky_a+(1-k)y_b=ly_c+(1-l)y_d" /></para>
        /// <para>Тогда после нехитрых преобразований можно получить, что:</para>
        /// <para><img src="https://latex.codecogs.com/svg.image?k=&space;\frac{(y_d-y_c)(x_d-x_b)&plus;(x_c-x_d)(y_d-y_b)}{(y_a-y_b)(x_d-x_c)&plus;(x_b-x_a)(y_d-y_c)}" name="k= \frac{(y_d-y_c)(x_d-x_b)+(x_c-x_d)(y_d-y_b)}{(y_a-y_b)(x_d-x_c)+(x_b-x_a)(y_d-y_c)}" /></para>
        /// <para><img src="https://latex.codecogs.com/svg.image?l=&space;\frac{(y_a-y_b)(x_d-x_b)&plus;(x_b-x_a)(y_d-y_b)}{(y_a-y_b)(x_d-x_c)&plus;(x_b-x_a)(y_d-y_c)}" name="l= \frac{(y_a-y_b)(x_d-x_b)+(x_b-x_a)(y_d-y_b)}{(y_a-y_b)(x_d-x_c)+(x_b-x_a)(y_d-y_c)}" /></para>
        /// <para>Если значения k и l таковы, что оба рациональных выражения лежат между 0 и 1,
        /// то отрезки пересекаются. В случае, если выражения для k или l не лежат в диапазоне [0;1],
        /// нужно получить точку пересечения двух прямых A&lt;-&gt;B, C&lt;-&gt;D, что можно сделать,
        /// решив получившиеся уравнения 1 и 2. В таком случае, если полученная точка попадает в отрезок,
        /// то отрезки также пересекаются</para>
        /// <para>Обобщая возможные варианты пересечения по числу k, можно построить схемы возможных пересечений:</para>
        /// <para><img src="two_segments_crossing.png" alt="Возможные пересечения и их числовые значения" /></para>
        /// </remarks>
        public static bool IsCrossing(PointF pointF_A, PointF pointF_B, PointF pointF_C, PointF pointF_D)
        {
            double dblN1, dblN2, dblDiv;
            // Solving A + k(B - A) = C + l(D - C): dblDiv is the determinant (the same as dblD in
            // GetCross), and dblN1 and dblN2 are the numerators of k and l. The ranges are checked
            // on the numerators, so no division is needed.
            dblDiv = ((pointF_B.X - pointF_A.X) * (pointF_C.Y - pointF_D.Y) -
                       (pointF_B.Y - pointF_A.Y) * (pointF_C.X - pointF_D.X));

            dblN1 = (pointF_C.X - pointF_A.X) * (pointF_C.Y - pointF_D.Y) -
                      (pointF_C.Y - pointF_A.Y) * (pointF_C.X - pointF_D.X);

            // A zero determinant with a non-zero k numerator means parallel, distinct lines, which
            // never meet.
            if (dblDiv == 0 && dblN1 != 0)// parallel case
                return false;

            if (dblDiv == 0)// collinear case
                return IsCrossingPerpendicular(pointF_C, pointF_A, pointF_B) ||
                       IsCrossingPerpendicular(pointF_D, pointF_A, pointF_B) ||
                       IsCrossingPerpendicular(pointF_A, pointF_C, pointF_D);

            dblN2 = (pointF_B.X - pointF_A.X) * (pointF_C.Y - pointF_A.Y) -
                    (pointF_B.Y - pointF_A.Y) * (pointF_C.X - pointF_A.X);

            // This tests 0 <= N / dblDiv <= 1 without dividing. For a positive divisor, N must lie
            // in [0, dblDiv]; for a negative one, in [dblDiv, 0]. The bounds are inclusive, so
            // segments touching at an end count as crossing. Example: A(0,0), B(2,0), C(1,-1),
            // D(1,1) gives dblDiv = -4 and dblN1 = dblN2 = -2, both inside [-4, 0].
            if (dblDiv >= 0)
            {
                if (dblN1 < 0 || dblN1 > dblDiv)// k
                    return false;

                if (dblN2 < 0 || dblN2 > dblDiv)// l
                    return false;
            }
            else
            {
                if (dblN1 > 0 || dblN1 < dblDiv)// k
                    return false;

                if (dblN2 > 0 || dblN2 < dblDiv)// l
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Определяет, пересекаются ли два луча
        /// </summary>
        /// <param name="pointF_A">1-я точка первого луча</param>
        /// <param name="pointF_B">2-я точка первого луча</param>
        /// <param name="pointF_C">1-я точка второго луча</param>
        /// <param name="pointF_D">2-я точка второго луча</param>
        /// <returns>true - лучи пересекаются, false - лучи не пересекаются </returns>
        /// <remarks>Аналог <see cref="IsCrossing"/> без факторизации.</remarks>
        public static bool IsCrossingRays(PointF pointF_A, PointF pointF_B, PointF pointF_C, PointF pointF_D)
        {
            double dblN1, dblN2, dblDiv;
            dblDiv = ((pointF_B.X - pointF_A.X) * (pointF_C.Y - pointF_D.Y) -
                       (pointF_B.Y - pointF_A.Y) * (pointF_C.X - pointF_D.X));

            dblN1 = (pointF_C.X - pointF_A.X) * (pointF_C.Y - pointF_D.Y) -
                      (pointF_C.Y - pointF_A.Y) * (pointF_C.X - pointF_D.X);

            dblN2 = (pointF_B.X - pointF_A.X) * (pointF_C.Y - pointF_A.Y) -
                    (pointF_B.Y - pointF_A.Y) * (pointF_C.X - pointF_A.X);

            // A zero determinant with a non-zero k numerator means parallel, distinct lines, which
            // never meet.
            if (dblDiv == 0 && dblN1 != 0)// parallel case
                return false;

            // Rays need only k >= 0 and l >= 0, so only the sign of each numerator is compared
            // with the sign of dblDiv. There is no upper bound.
            if (dblDiv >= 0)
            {
                if (dblN1 < 0 || dblN2 < 0)// k and l
                    return false;
            }
            else
            {
                if (dblN1 > 0 || dblN2 > 0)// k and l
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Возвращает расстояние между двумя отрезками
        /// </summary>
        /// <param name="pointF_A"></param>
        /// <param name="pointF_B"></param>
        /// <param name="pointF_C"></param>
        /// <param name="pointF_D"></param>
        /// <returns>0, если отрезки пересекаются, иначе возвращает минимальное расстояние</returns>
        public static float GetDistance(PointF pointF_A, PointF pointF_B, PointF pointF_C, PointF pointF_D)
        {
            // Crossing segments are at distance 0. Otherwise the closest pair always includes an
            // endpoint of one segment, so the least of the four endpoint-to-segment distances is
            // the answer.
            if (IsCrossing(pointF_A, pointF_B, pointF_C, pointF_D)) return 0;
            float fltDist1 = GetDistance(pointF_A, pointF_C, pointF_D);
            float fltDist2 = GetDistance(pointF_B, pointF_C, pointF_D);
            float fltDist3 = GetDistance(pointF_C, pointF_A, pointF_B);
            float fltDist4 = GetDistance(pointF_D, pointF_A, pointF_B);
            return Math.Min(Math.Min(fltDist1, fltDist2), Math.Min(fltDist3, fltDist4));
        }

    }
#pragma warning restore CA1707


}
