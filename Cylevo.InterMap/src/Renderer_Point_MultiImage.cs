/*
 * Draws a bitmap or metafile picture at each point of a point geometry. The picture can be resized
 * to a target size, given a highlight bevel or a mask colour, and then rotated, scaled and
 * multiplied by a matrix. Subclasses supply the picture through GetImageKey and
 * GetImage(mapObject, key). The virtual GetImage caches pictures per non-null key in a
 * per-instance dictionary and builds pictures for a null key afresh on every call. DrawObject and
 * GetBounds both fetch the picture, turn it into a new working bitmap with ApplyParameters, and
 * release both through ObjectHolder wrappers in finally. The transform matrix is shared by
 * drawing, copying and serialization, and Dispose releases it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.Sys.Utilities;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Иммитация точечного объекта.
    /// </summary>
    [Serializable]
    public abstract class Renderer_Point_MultiImage : Renderer
    {
        #region Constructors
        //-----------------------------------------------------------------------------------------
        public Renderer_Point_MultiImage()
        {
            // A new Matrix is the identity, so DrawImageWithScaleAndRotation leaves the picture
            // unchanged by it until another matrix is assigned.
            transform = new Matrix();
        }

        /// <param name="information">Информация о сериализированном объекте.</param>
        /// <param name="context">Поток, в котором сериализовался объект.</param>
        protected Renderer_Point_MultiImage(
                SerializationInfo information,
                StreamingContext context)
            : base(information, context)
        {
            // Field initializers run before this constructor body, so the fields already hold
            // false, 16x16 and true when they are passed by ref as starting values.
            information.TryGetValue<bool>("ChangeSize", ref changeSize);
            information.TryGetValue<Size>("TargetSize", ref targetSize);
            information.TryGetValue<bool>("LockAspectRatio", ref lockAspectRatio);
            rotateSettings = DeserializeRotateSettings(information, rotateSettingsField, rotateField);
            // DeserializeMatrix reads back what SerializeMatrix writes in GetObjectData, so the
            // two must stay in step.
            transform = DeserializeMatrix(information);
        }
        #endregion

        #region Destructors
        //-----------------------------------------------------------------------------------------
        private void ReleaseUnmanagedResources()
        {
            if (transform != null)
            {
                transform.Dispose();
            }
        }
        /// <summary>
        /// The matrix holds a GDI+ handle, so it is released before the base class finishes its own
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            this.ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
            base.Dispose();
        }
        #endregion

        #region Overrides
        //-----------------------------------------------------------------------------------------
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            Renderer_Point_MultiImage obj = source as Renderer_Point_MultiImage;
            // Matrix.Clone gives the copy its own matrix, so disposing one renderer does not
            // dispose the other's matrix.
            transform = obj.transform.Clone();
            changeSize = obj.changeSize;
            targetSize = obj.targetSize;
            lockAspectRatio = obj.lockAspectRatio;
            rotateSettings = obj.rotateSettings.Clone();
        }
        /// <summary>
        /// Returns a bitmap that the caller owns and never the input object itself. A Bitmap is
        /// copied, resized or not, and a Metafile is rasterized by EmfLoader. Highlight then swaps
        /// in a bevelled version, and Mask or MaskSmoothed swaps in a single-colour version,
        /// disposing each replaced intermediate. A null image returns null.
        /// </summary>
        protected Bitmap ApplyParameters(Image image, DrawMode drawType)
        {
            if (image == null)
            {
                return null;
            }
            Bitmap curImage = null;
            if (changeSize)
            {
                Size finSize = Size.Empty;
                if (lockAspectRatio)
                {
                    // The smaller ratio makes the result fit inside the target. For example, a
                    // target of 16x16 and an image of 64x32 give ratios 0.25 and 0.5, so the
                    // result is 16x8.
                    float horRatio = (float)targetSize.Width / image.Width;
                    float verRatio = (float)targetSize.Height / image.Height;
                    float ratio = Math.Min(horRatio, verRatio);
                    // Truncation could produce a zero dimension for a very thin image, for example
                    // 100x1 scaled by 0.16 gives a height of 0, so each dimension is kept at least 1.
                    finSize = new Size(Math.Max(1, (int)(image.Width * ratio)), Math.Max(1, (int)(image.Height * ratio)));
                }
                else
                {
                    // Without the lock the picture is stretched to exactly TargetSize, so 64x32
                    // becomes 16x16.
                    finSize = new Size(targetSize.Width, targetSize.Height);
                }

                // new Bitmap(Image, Size) resamples to finSize, and a metafile is rendered
                // straight at finSize instead of being scaled as a bitmap.
                if (image is Bitmap)
                {
                    curImage = new Bitmap(image, finSize);
                }
                if (image is System.Drawing.Imaging.Metafile)
                {
                    curImage = EmfLoader.LoadEmf((System.Drawing.Imaging.Metafile)image, finSize);
                }
            }
            else
            {
                if (image is Bitmap)
                {
                    curImage = new Bitmap(image);
                }
                if (image is System.Drawing.Imaging.Metafile)
                {
                    curImage = EmfLoader.LoadEmf((System.Drawing.Imaging.Metafile)image);
                }
            }
            // The colour falls back to red when the renderer has no layer or the layer has no map.
            // The unbevelled copy is disposed because only the bevelled result is returned.
            if (drawType == DrawMode.Highlight)
            {
                Color color = Color.Red;
                if (ThematicLayer != null && ThematicLayer.ThematicMap != null)
                {
                    color = ThematicLayer.ThematicMap.HighlightColor;
                }

                Bitmap smoothed = Sys.Utilities.Painting.CreateBeveledBitmap(curImage, color, 3);

                curImage.Dispose();

                curImage = smoothed;
            }

            // Both mask modes recolour the picture with the layer's PlacerColor, which is read as
            // an ARGB integer. Without a layer the picture is returned as it is.
            bool isMaskSmoothed = drawType == DrawMode.Mask || drawType == DrawMode.MaskSmoothed;
            if (isMaskSmoothed && ThematicLayer != null)
            {
                Bitmap oldImage = curImage;
                curImage = Sys.Utilities.Painting.CreateColoredBitmap(
                    oldImage,
                    Color.FromArgb(ThematicLayer.PlacerColor));

                oldImage.Dispose();
            }

            return curImage;
        }
        /// <summary>
        /// Возвращает строковое представление объекта.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString()
        {
            return "Изображение";
        }
        public override bool CanDraw(GeometryType geometryType)
        {
            return geometryType == GeometryType.Point;
        }
        /// <summary>
        /// Each screen point gets one copy of the processed picture, centred on it. The matrix in
        /// Transform and the rotation apply only on the DrawImageWithScaleAndRotation path. That
        /// path is taken when the angle is nonzero or the scale is not 1.
        /// </summary>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawType)
        {
            ObjectHolder<Image> imageHolder = null;
            Bitmap currentImage = null;
            ObjectHolder<Bitmap> currentImageHolder = null;
            try
            {
                Bitmap image = GetImage(mapObject);
                // A picture made for a null key is not cached, so it is released in finally.
                imageHolder = new ObjectHolder<Image>(image, GetImageKey(mapObject) == null);
                currentImage = ApplyParameters(image, drawType);
                currentImageHolder = new ObjectHolder<Bitmap>(currentImage, image);

                // A null working image comes only from a null source picture, and returning here
                // still runs the finally block.
                if (currentImage == null)
                {
                    return;
                }
                float angle = 0f;
                if (rotateSettings.IsDataColumn)
                {
                    // A value that Convert.ToSingle cannot handle is logged as a warning and the
                    // angle stays 0, and a missing column also leaves 0.
                    try
                    {
                        object o;
                        if (mapObject.Semantics.TryGetValue(rotateSettings.DataColumn, out o))
                        {
                            angle = Convert.ToSingle(o);
                        }
                    }
                    catch (Exception exception)
                    {
                        exception.LogWarning();
                    }
                }
                else
                {
                    angle = rotateSettings.Angle;
                }
                float scale;
                // Scales within 0.01 of 1 count as 1. For example, 1.005 keeps the cheaper
                // unscaled path, while 1.5 takes the scaled path.
                if (Scalable && drawType != DrawMode.Web && drawType != DrawMode.Preview && Math.Abs(CurrentScale - 1f) > 0.01f)
                {
                    scale = CurrentScale;
                }
                else
                {
                    scale = 1f;
                }
                foreach (Part part in PrimitiveToScreen(mapObject.Geometry))
                {
                    foreach (PointF point in part)
                    {
                        if (angle != 0f || scale != 1f)
                        {
                            DrawImageWithScaleAndRotation(
                                graphics,
                                currentImage,
                                point,
                                Scalable && drawType != DrawMode.Web && drawType != DrawMode.Preview ? CurrentScale : 1f,
                                angle);
                        }
                        else
                        {
                            DrawImage(graphics, currentImage, point);
                        }
                    }
                }
            }
            finally
            {
                // The derived bitmap's holder is released before the source picture's holder.
                ObjectHolder.SafeDispose(currentImageHolder);
                ObjectHolder.SafeDispose(imageHolder);
            }
        }
        /// <summary>
        /// Сериализует объект, сохраняя всю необходимую для последующего восстановления информацию.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
        {
            // Base data is written first, and the keys below must match those read in the
            // serialization constructor.
            base.GetObjectData(info, context);

            SerializeMatrix(transform, info);

            info.AddValue("ChangeSize", changeSize);
            info.AddValue("TargetSize", targetSize);
            info.AddValue("LockAspectRatio", lockAspectRatio);
            info.AddValue(rotateSettingsField, rotateSettings);
        }
        /// <summary>
        /// Returns the processed picture's Standard-mode size centred on the origin, without
        /// rotation, matrix or scale. For example, 16x8 gives (-8, -4, 16, 8), and a width of 15
        /// gives X = -7 by integer division.
        /// </summary>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            ObjectHolder<Image> imageHolder = null;
            Bitmap currentImage = null;
            ObjectHolder<Bitmap> currentImageHolder = null;
            try
            {
                Bitmap image = GetImage(mapObject);
                imageHolder = new ObjectHolder<Image>(image, GetImageKey(mapObject) == null);
                currentImage = ApplyParameters(image, DrawMode.Standard);
                currentImageHolder = new ObjectHolder<Bitmap>(currentImage, image);

                if (currentImage == null)
                {
                    return RectangleF.Empty;
                }
                RectangleF bounds = new RectangleF(
                    -currentImage.Width / 2,
                    -currentImage.Height / 2,
                    currentImage.Width,
                    currentImage.Height);

                return bounds;
            }
            finally
            {
                ObjectHolder.SafeDispose(currentImageHolder);
                ObjectHolder.SafeDispose(imageHolder);
            }
        }
        /// <summary>
        /// Marks the rotation centre with a red dot of radius 2, placed relative to the first point
        /// of the first part. The saved graphics transform is restored afterwards.
        /// </summary>
        private void DrawCenters(Graphics graphics, MapObject mapObject)
        {
            PointF point = mapObject.Geometry[0][0];

            Matrix currentTransform = graphics.Transform;
            graphics.TranslateTransform(point.X, point.Y);

            float radius = 2;
            graphics.FillEllipse(Brushes.Red, -radius + rotateSettings.Center.X, -radius + rotateSettings.Center.Y, radius * 2, radius * 2);

            graphics.Transform = currentTransform;
        }
        /// <summary>
        /// Returns a new bitmap owned by the caller. EndDraw runs in finally, so resources from
        /// BeginDraw are released even when drawing throws.
        /// </summary>
        public override Bitmap CreatePreview(int width, int height,
            DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer,
            IPlacer placer, IViewTransform viewTransform)
        {
            Bitmap preview = new Bitmap(width, height);

            this.SpecifyPreviewMapObjectRow(mapObject, preview.Size);

            using (Graphics graphics = Graphics.FromImage(preview))
            {
                try
                {
                    RenderContext renderContext = new RenderContext(
                        graphics,
                        Color.Gray,
                        placer,
                        viewTransform);

                    this.BeginDraw(thematicLayer, renderContext);

                    GraphicsHelper.TuneGraphics(graphics, drawMode);

                    this.DrawCenters(graphics, mapObject);

                    this.Draw(mapObject, drawMode);
                }
                finally
                {
                    this.EndDraw();
                }
            }

            return preview;
        }
        #endregion


        //-----------------------------------------------------------------------------------------
        protected void DrawImage(Graphics graphics, Bitmap image, PointF point)
        {
            // The half-pixel shifts and the rounding map the picture one-to-one onto device
            // pixels. For example, a 16x16 picture at (100.3, 50.7) lands at (91.5, 42.5).
            RectangleF srcRectangle = new RectangleF(-0.5f, -0.5f, image.Width, image.Height);
            RectangleF destRectangle = new RectangleF((float)Math.Round(point.X - image.Width / 2) - 0.5f, (float)Math.Round(point.Y - image.Height / 2) - 0.5f, image.Width, image.Height);

            graphics.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);
        }
        /// <summary>
        /// Each GDI+ call prepends its transform, so the picture's own coordinates are scaled
        /// first, then multiplied by Transform, then rotated about RotateSettings.Center, and
        /// finally moved to the point. The picture is drawn centred on that origin.
        /// </summary>
        protected void DrawImageWithScaleAndRotation(Graphics graphics, Bitmap image, PointF point, float scale, float angle)
        {
            // The Transform getter returns a copy, so assigning it back at the end undoes every
            // step below.
            Matrix t = graphics.Transform;
            graphics.TranslateTransform(point.X, point.Y);

            if (angle != 0)
            {
                using (Matrix rotation = new Matrix())
                {
                    rotation.RotateAt(angle, rotateSettings.Center);
                    graphics.MultiplyTransform(rotation);
                }
            }

            graphics.MultiplyTransform(transform);

            if (scale != 1f)
            {
                graphics.ScaleTransform(scale, scale);
            }

            RectangleF srcRectangle = new RectangleF(-0.5f, -0.5f, image.Width, image.Height);
            RectangleF destRectangle = new RectangleF(-image.Width / 2 - 0.5f, -image.Height / 2 - 0.5f, image.Width, image.Height);
            graphics.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);

            graphics.Transform = t;
        }
        /// <summary>
        /// Pictures for a non-null key are built once and shared by every object with an equal key
        /// for the renderer's lifetime. Equality comes from the key's Equals and GetHashCode. A
        /// null key skips the cache.
        /// </summary>
        protected virtual Bitmap GetImage(MapObject mapObject)
        {
            object imageKey = GetImageKey(mapObject);

            if (imageKey == null)
            {
                return GetImage(mapObject, null);
            }

            Bitmap image;
            if (_ImageCache.TryGetValue(imageKey, out image))
            {
                return image;
            }

            image = GetImage(mapObject, imageKey);
            _ImageCache[imageKey] = image;

            return image;
        }

        #region Private fields
        //-----------------------------------------------------------------------------------------
        private static readonly string MATRIX_ELEMENT = "MatrixElement{0}";
        /// <summary>
        /// The target size is used only while changeSize is true.
        /// </summary>
        private System.Drawing.Size targetSize = new System.Drawing.Size(16, 16);
        private bool lockAspectRatio = true;
        private Matrix transform;
        private bool changeSize = false;
        /// <summary>
        /// These two key names are handed to DeserializeRotateSettings, and the settings are
        /// written under rotateSettingsField.
        /// </summary>
        private static readonly string rotateField = "rotateField";
        private static readonly string rotateSettingsField = "rotateSettings";
        private Renderer.RotateSettings rotateSettings = new RotateSettings();
        #endregion

        #region Private methods
        //-----------------------------------------------------------------------------------------
        protected abstract object GetImageKey(MapObject mapObject);
        /// <summary>
        /// The hook that builds a picture, and it is given a null imageKey when GetImageKey returns
        /// null.
        /// </summary>
        protected abstract Bitmap GetImage(MapObject mapObject, object imageKey);
        #endregion

        #region Public variables
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Панель для отображения и редактирования свойств данного объекта.
        /// </summary>
        public override UserControl UserControl
        {
            // This renderer offers no property panel.
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The setter compares references, so changing the current matrix in place raises no change
        /// notification.
        /// </summary>
        public System.Drawing.Drawing2D.Matrix Transform
        {
            get
            {
                return this.transform;
            }
            internal set
            {
                if (!object.ReferenceEquals(this.transform, value))
                {
                    this.transform = value;
                    this.OnPropertyChanged("Transform");
                }
            }
        }

        public bool ChangeSize
        {
            get
            {
                return this.changeSize;
            }
            internal set
            {
                if (this.changeSize != value)
                {
                    this.changeSize = value;
                    this.OnPropertyChanged("ChangeSize");
                }
            }
        }

        public System.Drawing.Size TargetSize
        {
            get
            {
                return this.targetSize;
            }
            internal set
            {
                if (this.targetSize != value)
                {
                    this.targetSize = value;
                    this.OnPropertyChanged("TargetSize");
                }
            }
        }

        public bool LockAspectRatio
        {
            get
            {
                return this.lockAspectRatio;
            }
            internal set
            {
                if (this.lockAspectRatio != value)
                {
                    this.lockAspectRatio = value;
                    this.OnPropertyChanged("LockAspectRatio");
                }
            }
        }

        public RotateSettings RotateSettings
        {
            get
            {
                return this.rotateSettings;
            }
            internal set
            {
                if (!object.ReferenceEquals(this.rotateSettings, value))
                {
                    this.rotateSettings = value;
                    this.OnPropertyChanged("RotateSettings");
                }
            }
        }

        /// <summary>
        /// Maps image keys to built pictures, and entries are never removed here.
        /// </summary>
        private Dictionary<object, Bitmap> _ImageCache = new Dictionary<object, Bitmap>();
        #endregion
    }
}
