/*
 * Draws point objects with a bitmap placed beside each point, letting the layer's placer pick a
 * spot within MaxDistance pixels that avoids objects of the placer's layers, and caches the result
 * per layer and object id. DrawObject first hands the object to the clusterizer when clustering is
 * on. Otherwise it takes the bitmap from a semantic field or from the fixed Image, asks _Place for
 * top-left transforms and draws one copy per transform. MaxDistance is carried through
 * serialization and CopyPropertiesFrom along with the base image renderer's settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Cylevo.InterMap.DynamicPlacing;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.BaseRenderers
{
    /// <summary>
    /// Отрисовывает точечные объекты растровым изображением, которое расстановщик размещает
    /// рядом с точкой (не дальше MaxDistance пикселов) так, чтобы оно не перекрывало объекты
    /// слоёв расстановщика.
    /// </summary>
    [Serializable]
    [DynamicAnno]
    public class Renderer_Point_DynamicImage : Renderer_Point_Image
    {
        private int maxDistance;

        /// <summary>
        /// Создаёт отрисовщик.
        /// </summary>
        public Renderer_Point_DynamicImage()
        {
        }

        protected Renderer_Point_DynamicImage(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // The "MaxDistance" key must match the one written in GetObjectData.
            information.TryGetValue("MaxDistance", ref maxDistance);
        }

        /// <summary>
        /// Наибольшее смещение изображения от точки, в пикселах.
        /// </summary>
        public int MaxDistance
        {
            get { return maxDistance; }
            internal set
            {
                // Skipping equal values keeps PropertyChanged from firing when nothing changed.
                if (maxDistance == value)
                    return;

                maxDistance = value;
                OnPropertyChanged("MaxDistance");
            }
        }

        protected override bool IsReentarable
        {
            get { return false; }
        }

        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);
            // The cast throws InvalidCastException if source is not a Renderer_Point_DynamicImage.
            maxDistance = ((Renderer_Point_DynamicImage)source).maxDistance;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under the same key the deserializing constructor reads.
            info.AddValue("MaxDistance", maxDistance);
        }

        /// <summary>
        /// Размещает изображение у каждой точки объекта и рисует его в найденном месте
        /// (при включённой кластеризации объект рисуется в составе кластера).
        /// </summary>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            // Объекты, принятые в кластеры, рисуются в EndDraw изображением кластера.
            if (IsClusteringEnabled && Clusterizer.AddObject(graphics, mapObject, drawMode))
                return;

            // Both holders are released in the finally block, including on the early returns
            // below.
            ObjectHolder<Image> im = null;
            ObjectHolder<Bitmap> bb = null;
            try
            {
                Bitmap bitmap;
                if (FromDataRow)
                {
                    im = SymanticUtils.TryGetImageFromRowField(mapObject.Semantics.TryGetValue(FieldName));
                    bitmap = ApplyParameters(im, drawMode);
                    bb = new ObjectHolder<Bitmap>(bitmap, im.Object as Bitmap);
                }
                else
                {
                    bitmap = ApplyParameters(Image, drawMode);
                    bb = new ObjectHolder<Bitmap>(bitmap, Image as Bitmap);
                }

                if (bitmap == null)
                    return;

                // Null comes back when the placer is locked or when no point of the object could
                // be placed; the object is then not drawn.
                ListPlacement<LabelPlacementNode> list = _Place(mapObject, bitmap.Size);
                if (list == null)
                    return;

                for (int i = 0; i < list.Count; i++)
                {
                    // The placement matrix maps the origin to the image's top-left corner. For
                    // example, (10.4, 20.6) is rounded to (10, 21) and the image is drawn at its
                    // own size without scaling.
                    PointF[] origin = { PointF.Empty };
                    list[i].Matrix.TransformPoints(origin);
                    graphics.DrawImage(bitmap, (float)Math.Round(origin[0].X), (float)Math.Round(origin[0].Y), bitmap.Width, bitmap.Height);
                }
            }
            finally
            {
                ObjectHolder.SafeDispose(bb);
                ObjectHolder.SafeDispose(im);
            }
        }

        /// <summary>
        /// Места изображений для точек объекта (по верхнему левому углу); размещение хранится в
        /// кэше расстановщика, без расстановщика изображение центрируется на точке.
        /// </summary>
        private ListPlacement<LabelPlacementNode> _Place(MapObject mapObject, Size size)
        {
            IPlacer placer = RenderContext.Placer;

            Placement placement;
            // A cache hit may hold null from an earlier pass that placed nothing. The object is
            // then skipped without trying placement again.
            if (placer?.PlacerCache != null && placer.PlacerCache.TryGet(ThematicLayer.Id, mapObject.Id, out placement))
                return placement as ListPlacement<LabelPlacementNode>;

            List<LabelPlacementNode> list = new List<LabelPlacementNode>();
            try
            {
                foreach (var part in PrimitiveToScreen(mapObject.Geometry))
                {
                    foreach (PointF point in part)
                    {
                        Matrix matrix;
                        if (placer == null)
                        {
                            // Without a placer the image is centred on the point. For a point
                            // (100, 50) and size 21x10, integer halving gives a translation of
                            // (90, 45).
                            matrix = new Matrix();
                            matrix.Translate(point.X - size.Width / 2, point.Y - size.Height / 2);
                        }
                        else if (!placer.PlacePointLabel(ThematicLayer.PlacerObjectsMaskArray, ThematicLayer.PlacerColor, point, size, maxDistance, out matrix))
                        {
                            // Points the placer cannot fit are dropped, and the remaining points
                            // are still placed.
                            continue;
                        }
                        list.Add(new LabelPlacementNode(matrix));
                    }
                }
            }
            catch (PlacerLockedException)
            {
                // Nothing is cached here, so the object is placed again on a later call.
                return null;
            }

            // An empty list is cached as null, so later draws skip the object cheaply.
            placement = list.Count == 0 ? null : new ListPlacement<LabelPlacementNode>(list.ToArray());
            placer?.PlacerCache?.Add(ThematicLayer.Id, mapObject.Id, placement);
            return placement as ListPlacement<LabelPlacementNode>;
        }
    }
}
