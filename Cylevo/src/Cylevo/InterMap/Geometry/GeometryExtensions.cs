/*
 * GDI+ helpers that stroke, fill or append a Primitive's parts, handling polygons and polylines
 * (fill handles only polygons) and throwing NotSupportedException for any other geometry type. A
 * polygon with one part is filled directly. Several parts are collected in one static GraphicsPath
 * that is reset and filled under a lock, so under the path's default alternate fill mode a ring
 * nested inside another becomes a hole.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cylevo.InterMap.Geometry
{
    public static class GeometryExtensions
    {
        #region Fields

        /// <summary>
        /// Guards _GraphicsPath, which every caller of FillPrimitive shares across threads.
        /// </summary>
        private static object _Sync = new object();
        /// <summary>
        /// Created on first use, then reused and reset before each fill.
        /// </summary>
        private static GraphicsPath _GraphicsPath;

        #endregion

        public static void DrawPrimitive(Graphics graphics, Pen pen, Primitive primitive)
        {
            if (primitive.GeometryType == GeometryType.Polygon)
            {
                foreach (var part in primitive)
                {
                    // Each part is stroked as its own closed polygon; DrawLines below leaves
                    // polyline parts open.
                    graphics.DrawPolygon(pen, part.Points);
                }
            }
            else if (primitive.GeometryType == GeometryType.Polyline)
            {
                foreach (var part in primitive)
                {
                    graphics.DrawLines(pen, part.Points);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public static void FillPrimitive(Graphics graphics, Brush brush, Primitive primitive)
        {
            if (primitive.GeometryType == GeometryType.Polygon)
            {
                int partsCount = primitive.Count;

                // A polygon with no parts draws nothing.
                if (partsCount == 0)
                    return;

                if (partsCount == 1)
                {
                    // One ring needs no path, so it is filled directly.
                    graphics.FillPolygon(brush, primitive[0].Points);
                }
                else
                {
                    lock (_Sync)
                    {
                        if (_GraphicsPath == null)
                            _GraphicsPath = new GraphicsPath();
                        else
                            _GraphicsPath.Reset();

                        // All parts go into one path so that a single FillPath applies the fill
                        // mode across them.
                        AddPrimitive(_GraphicsPath, primitive);

                        graphics.FillPath(brush, _GraphicsPath);
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public static void AddPrimitive(GraphicsPath graphicsPath, Primitive primitive)
        {
            if (primitive.GeometryType == GeometryType.Polygon)
            {
                foreach (var part in primitive)
                {
                    // Each part becomes a separate closed figure in the path.
                    graphicsPath.AddPolygon(part.Points);
                }
            }
            else if (primitive.GeometryType == GeometryType.Polyline)
            {
                foreach (var part in primitive)
                {
                    graphicsPath.AddLines(part.Points);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Переводит массив точек в точки двойной точности.
        /// </summary>
        public static PointD[] ToArrayOfPointD(this PointF[] points)
        {
            // Each element goes through the PointF-to-PointD cast; a null array makes
            // Array.ConvertAll throw.
            return Array.ConvertAll(points, point => (PointD)point);
        }
    }
}
