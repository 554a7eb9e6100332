using System.Drawing;

namespace Cylevo.CS3.Engine.Common.MyMath
{
    /// <summary>
    /// Класс геометрических операций
    /// </summary>
    public static class GeometricalOperations
    {
        /// <summary>
        ///Найти координату X прямой (x1,y1) (x2,y2) на пересечении с осью X
        /// </summary>
        /// <param name="x1">x1 422.53</param>
        /// <param name="y1">y1 -2.27</param>
        /// <param name="x2">x2 422.58</param>
        /// <param name="y2">y2 2.27</param>
        /// <returns>Если прямая параллельна оси X -> null</returns>
        public static double? LineIntersectionX(double x1,double y1,double x2,double y2)
        {
            // если прямая параллельна оси X
            if(y1 == y2)
            {
                return null;
            }
            // Solving y = 0 on the line through both points gives x = (x1*y2 - x2*y1)/(y2 - y1);
            // for (422.53,-2.27) and (422.58,2.27) this is 422.555. The point may lie outside the
            // segment.
            return (x1 * y2-x2*y1) / (y2-y1) ;
        }

        /// <summary>
        /// Найти координату X прямой (x1,y1) (x2,y2) на пересечении с осью X
        /// </summary>
        /// <param name="p1">x1 422.53  PointF</param>
        /// <param name="p2">x2 422.58  PointF</param>
        /// <returns>Если прямая параллельна оси X -> null</returns>
        public static double? LineIntersectionX(PointF p1,PointF p2)
        {
            // Exact float comparison: nearly equal Y values pass and give a very large result
            // instead of null.
            if (p1.Y==p2.Y)
            {
                return null;
            }
            // Same formula as the double overload; PointF fields are float, so the products are
            // computed in single precision before widening.
            return (p1.X * p2.Y - p2.X * p1.Y) / (p2.Y - p1.Y);
        }

        
    }
}
