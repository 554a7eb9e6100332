/*
 * Rewrites every point of a primitive in place, either through an affine matrix or by a fixed
 * offset. Each method walks the primitive's parts, locks one part's point array for read-write,
 * overwrites its entries and unlocks it in a finally block, so the part is released even if the
 * loop throws.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cylevo.InterMap.Geometry.Implementation
{
    /// <summary>
    /// Преобразования координат примитивов на месте.
    /// </summary>
    internal class TransformOperations
    {
        public static readonly TransformOperations Instance = new TransformOperations();

        /// <summary>
        /// Применяет к точкам примитива аффинное преобразование.
        /// </summary>
        public void Transform(Primitive primitive, Matrix transformation)
        {
            float[] m = transformation.Elements;
            foreach (Part part in primitive)
            {
                PointF[] points = part.LockPoints(PartLockMode.ReadWrite);
                try
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        // X and Y are saved first because the new Y still needs the old X.
                        float x = points[i].X;
                        float y = points[i].Y;
                        // With scale 2 and offset (10, 0), the elements are [2, 0, 0, 2, 10, 0],
                        // so point (1, 3) becomes (2·1 + 10, 2·3) = (12, 6).
                        points[i] = new PointF(m[0] * x + m[2] * y + m[4], m[1] * x + m[3] * y + m[5]);
                    }
                }
                finally
                {
                    part.UnlockPoints();
                }
            }
        }

        /// <summary>
        /// Сдвигает точки примитива.
        /// </summary>
        public void Translate(Primitive primitive, float offsetX, float offsetY)
        {
            foreach (Part part in primitive)
            {
                PointF[] points = part.LockPoints(PartLockMode.ReadWrite);
                try
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new PointF(points[i].X + offsetX, points[i].Y + offsetY);
                    }
                }
                finally
                {
                    part.UnlockPoints();
                }
            }
        }
    }
}
