/*
 * Draws point map objects as a raster picture. The picture is either the renderer's own stored
 * Image or, when FromDataRow is set, an image read from a semantic field of each object.
 * ApplyParameters turns a Bitmap or Metafile source into a new Bitmap: it resizes it according to
 * ChangeSize, SizeUnits and LockAspectRatio, then recolours it for highlight and mask modes.
 * DrawObject, GetBounds and DoRenderCluster all call it and release its result in finally blocks.
 * With clustering enabled, BeginDraw starts the Clusterizer, DrawObject may hand objects to it
 * instead of drawing them, EndDraw passes this renderer to Clusterizer.End, and clusters are drawn
 * through RenderCluster as an offset stack of pictures.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.Global;
using Cylevo.InterMap.Clustering;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Managers;
using Cylevo.InterMap.Resources;
using Cylevo.InterMap.UI;
using Cylevo.Sys.Utilities;

namespace Cylevo.InterMap
{
    /// <summary> Отрисовывает объекты как растровое изображение. </summary>
    [Serializable]
    public class Renderer_Point_Image : Renderer, IClusterizingRenderer
    {
        #region Поля
        /// <summary>
        /// One editor control is shared by every instance of the class. The UserControl getter
        /// creates it on first use and points its Renderer at whichever instance asked last.
        /// </summary>
        private static Renderer_Point_Image_UC userControl;


        private string fieldName = "";
        /// <summary>
        /// Extra matrix that DrawImageWithScaleAndRotation multiplies into the graphics transform.
        /// The unrotated, unscaled DrawImage path does not use it. The public constructor starts it
        /// as an identity matrix.
        /// </summary>
        private System.Drawing.Drawing2D.Matrix transform;
        private bool fromDataRow;
        private Image image;

        private bool changeSize;
        /// <summary>
        /// Interpreted by ApplyParameters as pixels or as percents of the source size, depending on
        /// sizeUnits. It only takes effect when changeSize is true.
        /// </summary>
        private Size targetSize = new Size(16, 16);
        private SizeUnits sizeUnits;
        private bool lockAspectRatio = true;
        /// <summary>
        /// DrawObject reads the rotation angle from here, as a constant or as a data column.
        /// DrawImageWithScaleAndRotation uses Center as the pivot, measured from the drawing point.
        /// </summary>
        private RotateSettings rotateSettings = new RotateSettings();
        /// <summary>
        /// Screen-space shift added to each drawing point. DrawObject skips it in Web mode, while
        /// DoRenderCluster always applies it to the cluster centre.
        /// </summary>
        private double offsetX;
        private double offsetY;
        #endregion
        #region Свойства

        public override UserControl UserControl
        {
            get
            {
                if (userControl == null)
                {
                    userControl = new Renderer_Point_Image_UC();
                }

                // Rebinding on every read keeps the shared control attached to the renderer
                // currently being edited.
                userControl.Renderer = this;
                return userControl;
            }
        }

        /// <summary> Матрица, задающая дополнительное масштабирование и сдвиг для объекта. </summary>
        [Obsolete()]
        public System.Drawing.Drawing2D.Matrix Transform
        {
            get { return this.transform; }
            internal set
            {
                if (this.transform == value)
                    return;

                this.transform = value;
                this.OnPropertyChanged("Transform");
            }
        }

        /// <summary> Смещение объекта по X.</summary>
        public double OffsetX
        {
            get { return offsetX; }
            // Like the other settings below, the setter is internal and raises OnPropertyChanged
            // only when the new value differs. Assigning an equal value returns before any
            // notification.
            internal set
            {
                if (offsetX == value)
                    return;

                offsetX = value;
                this.OnPropertyChanged("OffsetX");
            }
        }


        /// <summary> Смещение объекта по Y.</summary>
        public double OffsetY
        {
            get { return offsetY; }
            internal set
            {
                if (offsetY == value)
                    return;

                offsetY = value;
                this.OnPropertyChanged("OffsetY");
            }
        }


        /// <summary> Рисовать изображение, если возможно, то взять его из таблицы. </summary>
        public bool FromDataRow
        {
            get { return fromDataRow; }
            internal set
            {
                if (this.fromDataRow == value)
                    return;

                this.fromDataRow = value;
                this.OnPropertyChanged("FromDataRow");
            }
        }


        /// <summary> Название поля, которое содержит изображение в базе данных. </summary>
        public string FieldName
        {
            get { return fieldName; }
            internal set
            {
                if (fieldName == value)
                    return;

                fieldName = value;
                this.OnPropertyChanged("FieldName");
            }
        }


        /// <summary> Картинка. </summary>
        public Image Image
        {
            get { return image; }
            internal set
            {
                // The setter only swaps the reference and does not dispose the previous Image.
                // Dispose releases whatever image is held at that moment.
                if (this.image == value)
                    return;

                image = value;
                this.OnPropertyChanged("Image");
            }
        }


        /// <summary> Нужно ли масштабировать изображение. </summary>
        public bool ChangeSize
        {
            get { return changeSize; }
            internal set
            {
                if (this.changeSize == value)
                    return;

                this.changeSize = value;
                this.OnPropertyChanged("ChangeSize");
            }
        }


        /// <summary> Требуемый размер.</summary>
        public Size TargetSize
        {
            get { return targetSize; }
            internal set
            {
                if (this.targetSize == value)
                    return;

                this.targetSize = value;
                this.OnPropertyChanged("TargetSize");
            }
        }


        /// <summary> Единицы измерения размера. </summary>
        public SizeUnits SizeUnits
        {
            get { return sizeUnits; }
            internal set
            {
                if (sizeUnits == value)
                    return;

                sizeUnits = value;
                this.OnPropertyChanged("SizeUnits");
            }
        }


        /// <summary> Используется для блокировки соотношения сторон. </summary>
        public bool LockAspectRatio
        {
            get { return lockAspectRatio; }
            internal set
            {
                if (this.lockAspectRatio == value)
                    return;

                this.lockAspectRatio = value;
                this.OnPropertyChanged("LockAspectRatio");
            }
        }


        /// <summary> Возвращает параметры поворотов сиимвола. </summary>
        public RotateSettings RotateSettings
        {
            get { return rotateSettings; }
            internal set
            {
                if (this.rotateSettings == value)
                    return;

                this.rotateSettings = value;
                this.OnPropertyChanged("RotateSettings");
            }
        }

        /// <summary>
        /// Created in both constructors. The clustering properties below forward straight to it
        /// without a null check, so it must exist before any of them is read or written.
        /// </summary>
        protected Clusterizer Clusterizer { get; set; }

        /// <summary> Включены ли кластеры </summary>
        public bool IsClusteringEnabled
        {
            // Clustering state lives in the Clusterizer, not in a field of this class.
            // IsReentarable and the Begin/End hooks read it from there.
            get { return this.Clusterizer.IsClusteringEnabled; }
            set
            {
                // При установке таких значений ничего не изменяется, нет повода
                // для события
                if (value == this.Clusterizer.IsClusteringEnabled)
                    return;

                this.Clusterizer.IsClusteringEnabled = value;
                this.OnPropertyChanged("IsClusteringEnabled");
            }
        }

        /// <summary> Радиус, в котором происходит объединение кластеров </summary>
        public double ClusteringRadius
        {
            get { return this.Clusterizer.ClusteringRadius; }
            set
            {
                // При установке таких значений ничего не изменяется, нет повода
                // для события
                if (value == this.Clusterizer.ClusteringRadius)
                    return;

                this.Clusterizer.ClusteringRadius = value;
                this.OnPropertyChanged("ClusteringRadius");
            }
        }

        /// <summary> Имя поля, содержащего приоритет объекта </summary>
        public string PriorityFieldName
        {
            get { return this.Clusterizer.PriorityFieldName; }
            set
            {
                // При установке таких значений ничего не изменяется, нет повода
                // для события
                if (value == this.Clusterizer.PriorityFieldName)
                    return;

                this.Clusterizer.PriorityFieldName = value;
                this.OnPropertyChanged("PriorityFieldName");
            }
        }
        #endregion

        /// <summary> Отрисовывает объекты как растровое изображение. </summary>
        public Renderer_Point_Image()
        {
            this.transform = new System.Drawing.Drawing2D.Matrix();
            this.Clusterizer = new Clusterizer();
        }

        #region Сериализация

        /// <summary>
        /// Restores the fields written by GetObjectData under the same keys. Fields are filled
        /// directly rather than through the property setters, so restoring them raises no change
        /// events.
        /// </summary>
        protected Renderer_Point_Image(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // Notifications stay suppressed for the whole restore. They resume in the finally
            // block even if decoding the image throws.
            SupressPropertyChanged();

            // The matrix is rebuilt by DeserializeMatrix, the counterpart of SerializeMatrix used
            // in GetObjectData.
            transform = DeserializeMatrix(information);
            information.TryGetValue("OffsetX", ref offsetX);
            information.TryGetValue("OffsetY", ref offsetY);
            information.TryGetValue("FromDataRow", ref fromDataRow);
            information.TryGetValue("FieldName", ref fieldName);
            information.TryGetValue("ChangeSize", ref changeSize);
            information.TryGetValue("TargetSize", ref targetSize);
            information.TryGetValue("SizeUnits", ref sizeUnits);
            information.TryGetValue("LockAspectRatio", ref lockAspectRatio);
            // A fresh Clusterizer is built from the stored clustering settings, with fallback
            // values false, 32 and null passed as the second arguments.
            this.Clusterizer = new Clusterizer()
                {
                    IsClusteringEnabled = information.TryGetValue("IsClusteringEnabled", false),
                    ClusteringRadius = information.TryGetValue("ClusteringRadius", 32d),
                    PriorityFieldName = information.TryGetValue("PriorityFieldName", (string)null),
                };

            // Read under rotateSettingsField, the same key GetObjectData writes the RotateSettings
            // object with.
            rotateSettings = DeserializeRotateSettings(information, rotateSettingsField, null);

            try
            {
                // There are three outcomes. A missing or null value logs a warning and leaves
                // image null. An empty array, which GetObjectData writes when there is no Bitmap
                // or Metafile, leaves image null silently. Any other array is decoded into an
                // Image.
                byte[] data = information.TryGetValue("Image", (byte[])null);
                if (data == null)
                {
                    Log.Warn("Поле 'Image' содержит null");
                }
                else if (data.Length > 0)
                {
                    image = Cylevo.Sys.Utilities.Painting.ImageFromArray(data);
                }
            }
            catch (ArgumentException e)
            {
                // Only ArgumentException from decoding is swallowed, leaving image null. Other
                // exceptions propagate after the finally block has resumed notifications.
                e.Ignore("Неправильный формат данных изображения");
            }
            finally
            {
                ResumePropertyChanged();
            }
        }

        private static readonly string MATRIX_ELEMENT = "MatrixElement{0}";

        private static readonly string ROTATE_FIELD = "rotateField";
        /// <summary>
        /// Key shared by GetObjectData and the serialization constructor for the RotateSettings
        /// object.
        /// </summary>
        private static readonly string rotateSettingsField = "rotateSettings";
        #endregion

        /// <summary>
        /// Draws the bitmap at natural size, centred on point, with its top-left corner rounded to
        /// a whole pixel. For example, a 15-pixel-wide image at X = 100.3 gives 100.3 − 7.5 = 92.8,
        /// rounded to 93. Outside Unix, both the source and target rectangles are then shifted by
        /// −0.5, so the target X becomes 92.5. On PlatformID.Unix no half-pixel shift is applied.
        /// </summary>
        protected void DrawImage(Graphics graphics, Bitmap image, PointF point)
        {
            RectangleF targetRectangle;
            RectangleF sourceRectangle;

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                sourceRectangle = new RectangleF(0, 0, image.Width, image.Height);
                targetRectangle = new RectangleF(
                    (float)Math.Round(point.X - image.Width * 0.5f),
                    (float)Math.Round(point.Y - image.Height * 0.5f),
                    image.Width,
                    image.Height);
            }
            else
            {
                sourceRectangle = new RectangleF(-0.5f, -0.5f, image.Width, image.Height);
                targetRectangle = new RectangleF(
                    (float)Math.Round(point.X - image.Width * 0.5f) - 0.5f,
                    (float)Math.Round(point.Y - image.Height * 0.5f) - 0.5f,
                    image.Width,
                    image.Height);
            }


            graphics.DrawImage(image, targetRectangle, sourceRectangle, GraphicsUnit.Pixel);
        }

        /// <summary> Рисует растровое изображение с заданым масштабом и дополнительным поворотом. </summary>
        /// <param name="graphics"> Графический контекст. </param>
        /// <param name="image"> Изображение для рисования. </param>
        /// <param name="point"> Точка, в которую ставится изображение. </param>
        /// <param name="scale"> Масштаб. </param>
        /// <param name="angle"> Угол в градусах. </param>
        protected void DrawImageWithScaleAndRotation(Graphics graphics, Bitmap image, PointF point, float scale, float angle)
        {
            // The current transform is saved so it can be restored after drawing. GDI+ prepends
            // each operation by default, so the image drawn around the origin is in effect scaled
            // first, then passed through this.transform, then rotated about rotateSettings.Center,
            // and finally moved to point.
            var oldTransform = graphics.Transform;
            graphics.TranslateTransform(point.X, point.Y);

            if (angle != 0)
            {
                using (var matrix = new System.Drawing.Drawing2D.Matrix())
                {
                    // The angle is in degrees, and Center is relative to the drawing point because
                    // the translation has already been applied.
                    matrix.RotateAt(angle, this.rotateSettings.Center);

                    graphics.MultiplyTransform(matrix);
                }
            }

            graphics.MultiplyTransform(this.transform);

            // ScaleTransform is skipped at exactly 1 to leave the matrix untouched in the common
            // case.
            if (scale != 1)
                graphics.ScaleTransform(scale, scale);

            RectangleF sourceRectangle;
            RectangleF targetRectangle;
            sourceRectangle = new RectangleF(-0.5f, -0.5f, image.Width, image.Height);
            // Width/2 is integer division, so a 15-pixel image starts at −7 − 0.5 = −7.5 and a
            // 16-pixel one at −8.5. The source rectangle carries the same −0.5 shift.
            targetRectangle = new RectangleF(-image.Width / 2 - 0.5f, -image.Height / 2 - 0.5f, image.Width, image.Height);

            graphics.DrawImage(image, targetRectangle, sourceRectangle, GraphicsUnit.Pixel);

            // Восстановим трансформацию
            graphics.Transform = oldTransform;
        }

        /// <summary>
        /// Рисует изображение с заданной прозрачностью.
        /// </summary>
        /// <param name="graphics">Графический контекст.</param>
        /// <param name="bitmap">Битмап для отображения. ВАЖНО! без масштабирования. Пока без поддержки</param>
        /// <param name="x">координата верхней левой точки</param>
        /// <param name="y">координата верхней левой точки</param>
        /// <param name="alpha">degree of transparency (0 to 1)</param>
        protected void DrawImageWithAlpha(Graphics graphics, Bitmap bitmap, int x, int y, double alpha)
        {
            // Alpha at or below 0 draws nothing. Alpha at or above 1 takes the plain DrawImage
            // path. Only values strictly between 0 and 1 pay for a colour matrix.
            if (alpha <= 0)
            {
                return;
            }

            if (alpha >= 1)
            {
                graphics.DrawImage(bitmap, x, y);
                return;
            }

            // An identity colour matrix except that the alpha channel is multiplied by alpha. With
            // alpha 0.5, a pixel with alpha 200 is drawn with alpha 100.
            float[][] conversionMatrixElements =
            {
                new float[] { 1f, 0,  0,  0, 0 },
                new float[] { 0,  1f, 0,  0, 0 },
                new float[] { 0,  0,  1f, 0, 0 },
                new float[] { 0,  0,  0,  (float)alpha, 0 },
                new float[] { 0,  0,  0,  0, 1f }
            };

            ColorMatrix conversionMatrix = new ColorMatrix(conversionMatrixElements);

            ImageAttributes imageAttributes = new ImageAttributes();
            imageAttributes.SetColorMatrix(conversionMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            // The target rectangle is the bitmap's own size at (x, y), so no scaling happens. The
            // colour matrix only changes opacity.
            var tr = new Rectangle(x, y, bitmap.Width, bitmap.Height);
            graphics.DrawImage(
                bitmap,
                tr,
                0, 0, bitmap.Width, bitmap.Height,
                GraphicsUnit.Pixel,
                imageAttributes);
        }

        /// <summary>
        /// Draws up to MaxObjectsInStack pictures of a cluster as a diagonal stack around the
        /// cluster centre. With FromDataRow, each stacked object supplies its own picture;
        /// otherwise every layer reuses one bitmap built from the stored image. All bitmaps created
        /// here are released in the finally block.
        /// </summary>
        protected virtual void DoRenderCluster(Graphics graphics, Cluster cluster, DrawMode drawMode)
        {
            ObjectHolder<Image> im = null;
            ObjectHolder<Bitmap> bb = null;
            ObjectHolder<Bitmap>[] bbmulti = null;

            var c = cluster.Objects.Count;
            // c is the cluster size and c2 is the number of layers actually drawn. For example, 10
            // objects with MaxObjectsInStack 3 give c2 = 3.
            var c2 = Math.Min(c, this.Clusterizer.MaxObjectsInStack);
            var xStep = Clusterizer.StackXOffset;
            var yStep = Clusterizer.StackYOffset;

            // An empty cluster returns before any array is allocated or any picture is built.
            if (c == 0) return;

            try
            {
                MapObject[] singleMapObjs = new MapObject[c2];
                // A single-layer cluster uses the original object. Several layers use clones whose
                // geometry is moved to the cluster centre, so the originals stay unchanged.
                if (c2 == 1)
                {
                    singleMapObjs[0] = cluster.Objects[0];
                }
                else
                {
                    for (int i = 0; i < c2; i++)
                    {
                        MapObject tmapObject = cluster.Objects[i].Clone();
                        tmapObject.Geometry = PrimitiveFactory.Point(cluster.Center.ToPointF());
                        singleMapObjs[i] = tmapObject;
                    }
                }

                int maxW = 0;
                int maxH = 0;
                if (FromDataRow)
                {
                    bbmulti = new ObjectHolder<Bitmap>[c2];
                    for (int i = 0; i < c2; i++)
                    {
                        var mo = singleMapObjs[i];
                        var o = mo.Semantics.TryGetValue(FieldName);
                        // The previous source picture is released before im is overwritten; the
                        // last one is released in finally.
                        ObjectHolder.SafeDispose(im);
                        // The field value is read per object, so objects without a picture leave a
                        // holder with a null Object. That layer is then skipped while drawing.
                        im = null;
                        im = SymanticUtils.TryGetImageFromRowField(o);
                        // Each layer's bitmap has ApplyParameters run on it separately. maxW and
                        // maxH collect the largest width and height so the stack can be centred as
                        // a whole.
                        var b = ApplyParameters(im, drawMode);
                        bbmulti[i] = new ObjectHolder<Bitmap>(b, im.Object as Bitmap);

                        if (b != null)
                        {
                            maxW = Math.Max(maxW, b.Width);
                            maxH = Math.Max(maxH, b.Height);
                        }
                    }
                }
                else
                {
                    // One processed bitmap serves every layer, wrapped in a single holder that the
                    // finally block releases.
                    var b = ApplyParameters(image, drawMode);
                    bb = new ObjectHolder<Bitmap>(b, true);
                    if (b != null)
                    {
                        maxW = b.Width;
                        maxH = b.Height;
                    }
                }

                // When no layer produced a picture with a non-zero size, nothing is drawn.
                if (maxW == 0 || maxH == 0)
                    return;

                // бОльшие по размеру и более прозрачные закрывают меньшие
                var maxSize = new Size(maxW + (c2 - 1) * xStep, maxH + (c2 - 1) * yStep);
                var pp = this.PointToScreen(cluster.Center.ToPointF());
                pp.X += (float)OffsetX;
                pp.Y += (float)OffsetY;

                // Layers are drawn from the last to the first, so layer 0 is painted last and ends
                // up on top.
                for (int i = c2 - 1; i >= 0; i--)
                {
                    // Only the bottom layer can be half transparent, and only when the cluster
                    // holds more objects than are stacked. With c = 10 and c2 = 3, layer 2 gets
                    // alpha 0.5. With c = 3, every layer is opaque.
                    var alpha = i < c2 - 1 || c == c2
                        ? 1.0
                        : 0.5;

                    Bitmap drawableImage = null;
                    if (bb != null)
                    {
                        drawableImage = bb.Object;
                    }
                    else if (bbmulti != null)
                    {
                        drawableImage = bbmulti[i].Object;
                    }

                    if (drawableImage != null)
                    {
                        // The stack's top-left corner is the centre minus half of maxSize. Each
                        // layer is then moved by i steps, so layers of different sizes share one
                        // top-left origin rather than one centre.
                        DrawImageWithAlpha(graphics, drawableImage,
                            (int)pp.X - maxSize.Width / 2 + i * xStep,
                            (int)pp.Y - maxSize.Height / 2 + i * yStep,
                            alpha
                            );
                    }
                }
            }
            finally
            {
                // This releases the last per-object source picture, the shared holder and every
                // per-layer holder. It runs whether drawing succeeded, returned early or threw.
                ObjectHolder.SafeDispose(im);
                ObjectHolder.SafeDispose(bb);
                if (bbmulti != null)
                {
                    for (int i = 0; i < bbmulti.Length; i++)
                    {
                        ObjectHolder.SafeDispose(bbmulti[i]);
                    }
                }
            }
        }

        #region IDisposable реализация

        /// <summary>
        /// The stored Image is the only resource this class releases itself. Everything else is
        /// left to the base Dispose.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            this.image?.Dispose();
        }

        /// <summary> Освобождает объект из памяти. </summary>
        public override void Dispose()
        {
            this.ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Reports false while clustering is enabled. Drawing then depends on Clusterizer state
        /// that is built up between BeginDraw and EndDraw.
        /// </summary>
        protected override bool IsReentarable
        {
            get { return !this.IsClusteringEnabled; }
        }

        /// <summary> Копирует дополнительные данные из объекта src в текущий объект. </summary>
        /// <param name="source"> Исходный объект. </param>
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            // The source must be a Renderer_Point_Image, since the result of the as-cast is
            // dereferenced right away. The matrix, RotateSettings and image are cloned, so
            // disposing one renderer does not affect the other's image. The three clustering
            // settings go through their properties, so they can raise change events, whereas the
            // field copies raise none.
            base.CopyPropertiesFrom(source);

            var src = source as Renderer_Point_Image;
            this.transform = src.transform.Clone();
            this.fromDataRow = src.fromDataRow;
            this.fieldName = src.fieldName;
            if (src.image != null)
            {
                this.image = src.image.Clone() as Image;
            }
            this.changeSize = src.changeSize;
            this.targetSize = src.targetSize;
            this.sizeUnits = src.sizeUnits;
            this.lockAspectRatio = src.lockAspectRatio;
            this.rotateSettings = src.rotateSettings.Clone();
            this.offsetX = src.offsetX;
            this.offsetY = src.offsetY;
            this.IsClusteringEnabled = src.IsClusteringEnabled;
            this.ClusteringRadius = src.ClusteringRadius;
            this.PriorityFieldName = src.PriorityFieldName;
        }

        /// <summary> Применяет к изображению пользовательские изменения рисунка. </summary>
        /// <param name="image"> Изображение, для которого необменимо применить пользовательские изменения рисунка. </param>
        /// <param name="drawType"> Тип рисования. </param>
        /// <returns> Изменённое изображение. </returns>
        protected Bitmap ApplyParameters(Image image, DrawMode drawType)
        {
            // Returns a new Bitmap the caller must dispose, or null for a null image. The source
            // itself is never modified.
            if (image == null)
                return null;

            Bitmap tmpImg = null;

            if (changeSize)
            {
                Size size;
                if (sizeUnits == SizeUnits.Pixels)
                {
                    if (lockAspectRatio)
                    {
                        // Pixel box with locked aspect ratio: the image is fitted inside
                        // targetSize using the smaller ratio. For example, 64×32 into 16×16 gives
                        // ratios 0.25 and 0.5, and the result is 16×8. Each side is at least 1
                        // pixel.
                        double persWidth = (float)targetSize.Width / (float)image.Width;
                        double persHeight = (float)targetSize.Height / (float)image.Height;
                        double minPers = Math.Min(persWidth, persHeight);
                        size = new Size(Math.Max(1, (int)(image.Width * minPers)), Math.Max(1, (int)(image.Height * minPers)));
                    }
                    else
                        size = new Size(targetSize.Width, targetSize.Height);
                }
                else if (sizeUnits == SizeUnits.Percents)
                {
                    if (lockAspectRatio)
                    {
                        // Percent box with locked aspect ratio: the smaller of the two percentages
                        // applies to both sides. Target 50×80 turns 64×32 into 32×16.
                        double k = Math.Min(targetSize.Width, targetSize.Height) / 100f;
                        size = new Size(Math.Max(1, (int)(image.Width * k)), Math.Max(1, (int)(image.Height * k)));
                    }
                    else
                        size = new Size(
                                   image.Width * targetSize.Width / 100,
                                   image.Height * targetSize.Height / 100);
                }
                else
                    throw new Exception();

                if (image is Bitmap)
                    tmpImg = new Bitmap(image, size);
                else if (image is Metafile)
                    tmpImg = EmfLoader.LoadEmf((Metafile)image, size);
            }
            else
            {
                // Even without resizing, a copy is made, so callers can always dispose the result
                // without touching the stored or source image.
                if (image is Bitmap)
                    tmpImg = new Bitmap(image);
                else if (image is Metafile)
                    tmpImg = EmfLoader.LoadEmf((Metafile)image);
            }

            // Highlighting wraps the image in a bevel of width 3. It uses the thematic map's
            // HighlightColor when a layer and map are attached, and red otherwise. The
            // intermediate bitmap is disposed once replaced.
            if (drawType == DrawMode.Highlight)
            {
                var color = Color.Red;

                if (this.ThematicLayer != null && this.ThematicLayer.ThematicMap != null)
                {
                    color = this.ThematicLayer.ThematicMap.HighlightColor;
                }

                var tmpImg2 = Cylevo.Sys.Utilities.Painting.CreateBeveledBitmap(tmpImg, color, 3);
                tmpImg.Dispose();
                tmpImg = tmpImg2;
            }

            // In the three mask modes, the bitmap is recoloured with the colour GetColorForMode
            // gives for that mode. This happens only when the renderer is attached to a thematic
            // layer.
            var isMask = drawType == DrawMode.Mask
                || drawType == DrawMode.MaskSmoothed
                || drawType == DrawMode.PlacerMask;
            if (isMask && ThematicLayer != null)
            {
                var color = GetColorForMode(Color.Empty, drawType);
                var tmpImg2 = Cylevo.Sys.Utilities.Painting.CreateColoredBitmap(tmpImg, color);
                tmpImg.Dispose();
                tmpImg = tmpImg2;
            }

            return tmpImg;
        }

        public override string ToString()
        {
            // Display name of the renderer.
            return "Изображение";
        }

        /// <summary> Позволяет указать, может ли генератор рисования объект переданного типа.</summary>
        /// <param name="geometryType"> Тип объекта. </param>
        public override bool CanDraw(GeometryType geometryType)
        {
            // Only point geometry can be drawn by this renderer.
            return geometryType == GeometryType.Point;
        }

        /// <summary>Добавляет объект тематического слоя. </summary>
        /// <param name="thematicLayer"> Тематический слой.</param>
        /// <param name="renderContext"> Контекст рисования. </param>
        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            // The Clusterizer is started before the base BeginDraw so that DrawObject calls during
            // the pass can feed it.
            if (IsClusteringEnabled)
            {
                this.Clusterizer.Begin(thematicLayer, renderContext);
            }

            base.BeginDraw(thematicLayer, renderContext);
        }

        /// <summary> Рисует указанный объект. </summary>
        /// <param name="graphics"> Графический контекст. </param>
        /// <param name="mapObject"> Объект, который необходимо нарисовать. </param>
        /// <param name="drawMode"> Режим рисования. </param>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            // When clustering is enabled and the Clusterizer accepts the object, the object is
            // deferred to cluster rendering. Otherwise it is drawn directly below.
            if (IsClusteringEnabled && this.Clusterizer.AddObject(graphics, mapObject, drawMode))
                return;

            ObjectHolder<Image> im = null;
            ObjectHolder<Bitmap> bb = null;
            try
            {
                Bitmap imgBitmap;
                // With FromDataRow, the picture comes from the object's semantic field each time,
                // so the processed bitmap is rebuilt per object. Otherwise the stored image is
                // processed. Both holders are released in finally.
                if (FromDataRow)
                {
                    var o = mapObject.Semantics.TryGetValue(FieldName);
                    im = SymanticUtils.TryGetImageFromRowField(o);
                    imgBitmap = ApplyParameters(im, drawMode);
                    bb = new ObjectHolder<Bitmap>(imgBitmap, im.Object as Bitmap);
                }
                else
                {
                    imgBitmap = ApplyParameters(image, drawMode);
                    bb = new ObjectHolder<Bitmap>(imgBitmap, image as Bitmap);
                }

                // Objects without a usable picture are skipped silently.
                if (imgBitmap == null)
                    return;

                var angle = 0f;
                // Web mode ignores rotation, and also scale and offsets below.
                if (drawMode != DrawMode.Web)
                {
                    // From a data column, the angle is the field value converted to float degrees.
                    // A missing value leaves 0, and a failed conversion is logged as a warning and
                    // also leaves 0.
                    if (rotateSettings.IsDataColumn == true)
                    {
                        try
                        {
                            object valObj;
                            if (mapObject.Semantics.TryGetValue(this.rotateSettings.DataColumn, out valObj))
                            {
                                angle = Convert.ToSingle(valObj);
                            }
                        }
                        catch (Exception e)
                        {
                            e.LogWarning();
                        }
                    }
                    else
                        angle = rotateSettings.Angle;
                }

                // Scaling is used only for scalable renderers whose CurrentScale differs from 1 by
                // more than 0.01. For example, 1.005 counts as 1.
                var scale = 1f;
                if (drawMode != DrawMode.Web)
                    if (this.Scalable)
                        if (Math.Abs(this.CurrentScale - 1) > 0.01)
                            scale = this.CurrentScale;

                // Every point of every part gets its own copy of the picture, so a multipoint
                // object is drawn once per point.
                foreach (var parts in this.PrimitiveToScreen(mapObject.Geometry))
                {
                    for (int i = 0; i < parts.Count; i++)
                    {
                        var p = parts[i];
                        if (drawMode != DrawMode.Web)
                        {
                            p.X += (float)OffsetX;
                            p.Y += (float)OffsetY;
                        }

                        // The transformed path is taken when either the angle or the scale is
                        // non-trivial. In Preview mode the scale passed is 1 even when the check
                        // selected this path.
                        if (angle != 0 || scale != 1)
                            DrawImageWithScaleAndRotation(graphics, imgBitmap, p,
                                this.Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview ? this.CurrentScale : 1f,
                                angle);
                        else
                            DrawImage(graphics, imgBitmap, p);
                    }
                }
            }
            finally
            {
                ObjectHolder.SafeDispose(bb);
                ObjectHolder.SafeDispose(im);
            }
        }

        /// <summary> Заканчивает рисовать слой. </summary>
        public override void EndDraw()
        {
            // The Clusterizer is ended with this renderer before the base EndDraw runs, while the
            // drawing context is still active.
            if (IsClusteringEnabled)
            {
                this.Clusterizer.End(this);
            }

            base.EndDraw();
        }

        #region Сериализация и создание

        /// <summary> Используется в процессе сериализации. Заполняет данными SerializationInfo. </summary>
        /// <param name="info"> Хранит данные для сериализации или десериализации. </param>
        /// <param name="context">  Источник и потоковый контекст для данного сериализационного потока.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes every key the serialization constructor reads. ClusteringRadius is stored
            // explicitly as a double.
            base.GetObjectData(info, context);

            SerializeMatrix(transform, info);
            info.AddValue("OffsetX", offsetX);
            info.AddValue("OffsetY", offsetY);
            info.AddValue("FromDataRow", fromDataRow);
            info.AddValue("FieldName", fieldName);
            info.AddValue("ChangeSize", changeSize);
            info.AddValue("TargetSize", targetSize);
            info.AddValue("SizeUnits", sizeUnits);
            info.AddValue("LockAspectRatio", lockAspectRatio);
            info.AddValue(rotateSettingsField, this.rotateSettings);
            info.AddValue("IsClusteringEnabled", IsClusteringEnabled);
            info.AddValue("ClusteringRadius", (double)ClusteringRadius);
            info.AddValue("PriorityFieldName", PriorityFieldName);

            // Bitmaps and metafiles are serialized by different helpers. A null image, or any
            // other image type, is stored as an empty array, which the constructor reads back as
            // no image.
            byte[] data = null;
            if (image is Bitmap)
            {
                data = Sys.Utilities.Painting.ImageToArray(image);
            }
            else if (image is Metafile)
            {
                data = MetaFileManager.SerializeMetafile((Metafile)image);
            }

            if (data == null)
            {
                data = new byte[0];
            }

            info.AddValue("Image", data);
        }
        #endregion


        /// <summary> Possible bounding box (in screen coordinates). </summary>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            // The bounds are centred on the object's screen point and have the size of the
            // processed picture in Standard mode. Rotation, offsets and scale are not included.
            // Width/2 is integer division, so a 15-pixel picture starts at −7.
            ObjectHolder<Image> im = null;
            ObjectHolder<Bitmap> bb = null;
            try
            {
                Bitmap image;
                if (FromDataRow)
                {
                    var o = mapObject.Semantics.TryGetValue(FieldName);
                    im = SymanticUtils.TryGetImageFromRowField(o);
                    image = ApplyParameters(im, DrawMode.Standard);
                    bb = new ObjectHolder<Bitmap>(image, im.Object as Bitmap);
                }
                else
                {
                    image = ApplyParameters(this.image, DrawMode.Standard);
                    bb = new ObjectHolder<Bitmap>(image, this.image as Bitmap);
                }

                // An object without a usable picture has empty bounds.
                if (image == null)
                    return RectangleF.Empty;

                var result = new RectangleF(
                    -image.Width / 2,
                    -image.Height / 2,
                    image.Width,
                    image.Height);

                return result;
            }
            finally
            {
                ObjectHolder.SafeDispose(bb);
                ObjectHolder.SafeDispose(im);
            }
        }

        public override void SpecifyPreviewMapObjectRow(MapObject previewMapObject, Size size, DrawMode drawMode = DrawMode.Preview)
        {
            // A preview object that lacks a picture in the image field gets the placeholder image,
            // so the preview shows something. Existing values are kept. The base always receives
            // DrawMode.Preview, whatever drawMode was passed.
            if (FromDataRow && FieldName != "" && previewMapObject.Semantics.TryGetValue(FieldName) == null)
            {
                previewMapObject[FieldName] = Images.PreviewImage;
            }

            base.SpecifyPreviewMapObjectRow(previewMapObject, size, DrawMode.Preview);
        }
        /// <summary>
        /// Marks the rotation pivot with a red dot, 4 pixels across, placed at
        /// rotateSettings.Center relative to the first point of the object's first part.
        /// </summary>
        private void DrawCenters(Graphics graphics, MapObject mapObject)
        {
            var pos = mapObject.Geometry[0][0];

            var oldTransform = graphics.Transform;
            graphics.TranslateTransform(pos.X, pos.Y);

            const float d = 2f;
            graphics.FillEllipse(System.Drawing.Brushes.Red, -d + rotateSettings.Center.X, -d + rotateSettings.Center.Y, d * 2f, d * 2f);
            graphics.Transform = oldTransform;
        }

        /// <summary>
        /// Создает превью.
        /// </summary>
        /// <param name="width">Ширина.</param>
        /// <param name="height">Высота.</param>
        /// <param name="drawMode">Режим рисования.</param>
        /// <param name="mapObject">Объект.</param>
        /// <param name="thematicLayer">Тематический слой.</param>
        /// <param name="placer">признак работы с данными в окне редактирования положения меток</param>
        /// <param name="viewTransform">Определяет отображение слоев, параметры карты.</param>
        /// <returns>Изображение превью.</returns>
        public override Bitmap CreatePreview(int width, int height, DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer, IPlacer placer, IViewTransform viewTransform)
        {
            // Steps run in this order: fill the preview row, BeginDraw (which starts the
            // Clusterizer if enabled), tune the graphics, mark the centre, draw the object, and
            // EndDraw in finally. The caller owns the returned bitmap.
            Bitmap bmp = new Bitmap(width, height);
            SpecifyPreviewMapObjectRow(mapObject, bmp.Size, DrawMode.Preview);
            using (Graphics graphics = Graphics.FromImage(bmp))
            {
                try
                {
                    var renderContext = new RenderContext(graphics, Color.Gray, placer, viewTransform);
                    this.BeginDraw(thematicLayer, renderContext);
                    graphics.TuneGraphics(drawMode);
                    DrawCenters(graphics, mapObject);
                    this.Draw(mapObject, drawMode);
                }
                finally
                {
                    this.EndDraw();
                }
            }

            return bmp;
        }

        #region IClusterizingRenderer Members

        /// <summary>
        /// Forwards cluster drawing to the virtual DoRenderCluster, so derived renderers can change
        /// how a stack is drawn.
        /// </summary>
        void IClusterizingRenderer.RenderCluster(Graphics graphics, Cluster cluster, DrawMode drawMode)
        {
            DoRenderCluster(graphics, cluster, drawMode);
        }
        #endregion
    }
}
