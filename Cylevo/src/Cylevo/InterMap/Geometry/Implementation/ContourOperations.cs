/*
 * Decides whether a point lies inside a polygon made of several contours by ray-crossing tests.
 * Each contour is tested separately and the results are XORed, so a point inside both an outer
 * ring and a hole counts as outside. A point found exactly on any contour ends the test at once.
 */
#region Using directives

using System.Drawing;

#endregion Using directives

namespace Cylevo.InterMap.Geometry.Implementation
{
    static class ContourOperations
    {
        /// <summary>
        /// isContourInside is what to return when the point lies on a contour's boundary; the
        /// remaining contours are then skipped.
        /// </summary>
        public static bool IsPointInsidePolygon(PointF point, Primitive primitive, bool isContourInside)
        {
            int count = primitive.Count;
            bool result = false;
            for (int i = 0; i < count; i++)
            {
                bool isPtOnContour;
                // XOR gives even-odd filling across contours: a point inside two contours yields
                // false.
                result ^= _IsPtInContour(out isPtOnContour, point.X, point.Y, primitive[i].Points);
                if (isPtOnContour)
                {
                    return isContourInside;
                }
            }
            return result;
        }

        private static bool _IsPtInContour(out bool isPtOnContour, float px, float py, PointF[] contour)
        {
            bool isInside = false;

            // Seeding j with vertex 0 makes the first edge run from the last vertex to vertex 0,
            // so the closing edge needs no wrap-around index. Each later step pairs contour[i] (j)
            // with contour[i+1] (i).
            float cxj = contour[0].X;
            float cyj = contour[0].Y;
            for (int i = contour.Length - 1; i >= 0; i--)
            {
                float cxi = cxj;
                float cyi = cyj;
                cxj = contour[i].X;
                cyj = contour[i].Y;
                // Rising edge spanning py with its lower end included and its upper end excluded,
                // so a shared vertex is counted once. det > 0 means the point has smaller x than
                // the edge, e.g. j=(0,0), i=(0,1), point (-1,0.5) gives det=1.
                if (cyj <= py && py < cyi)
                {
                    double det = _Det2(cxi - cxj, px - cxj, cyi - cyj, py - cyj);
                    if (det >= 0)
                    {
                        if (py < cyi)
                        {
                            // if the limiting ray intersects the boundary, it is considered external and the intersection is not taken into account
                            isInside = !isInside;
                        }
                        if (det == 0)
                        {
                            isPtOnContour = true;
                            return true;
                        }
                    }
                }
                else if (cyi <= py && py <= cyj)
                {
                    // Falling or horizontal edge: here det < 0 marks a point with smaller x, and
                    // py < cyj drops the upper end.
                    double det = _Det2(cxi - cxj, px - cxj, cyi - cyj, py - cyj);
                    if (det < 0)
                    {
                        if (py < cyj)
                        {
                            // if the limiting ray intersects the boundary, it is considered external and the intersection is not taken into account
                            isInside = !isInside;
                        }
                    }
                    else if (det == 0)
                    {
                        // A horizontal edge at py always gives det 0; the point is on it only if
                        // px lies between cxj (included) and cxi (excluded).
                        if (cyj == cyi)
                        {
                            if ((px >= cxj && px < cxi) || (px <= cxj && px > cxi))
                            {
                                isPtOnContour = true;
                                return true;
                            }
                        }
                        else if (py != cyi)
                        {
                            // Collinear and not at the lower end cyi.
                            isPtOnContour = true;
                            return true;
                        }
                    }
                }
            }

            isPtOnContour = false;
            return isInside;
        }

        private static double _Det2(double m11, double m12, double m21, double m22)
        {
            return m11 * m22 - m12 * m21;
        }
    }
}
