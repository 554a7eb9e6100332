/*
 * Draws a text annotation at each point of a point geometry, placed on the side of the point named
 * by a ContentAlignment and pushed outward by Distance. DrawObject takes the text from the
 * object's semantics and measures it once. For each screen point it resets the graphics transform,
 * translates by the offset from CalculateTextOffset and calls DrawText, then restores the original
 * transform at the end. Distance and alignment are serialized as a float and an int and copied by
 * CopyPropertiesFrom.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Текстовая аннотация в точечном слое.
	/// </summary>
	[Serializable, Anno]
    public sealed class Renderer_Point_StaticText : Renderer_Text
    {
        #region Constructors
        //-----------------------------------------------------------------------------------------
        public Renderer_Point_StaticText()
        {
        }

        /// <param name="information">Информация о сериализированном объекте.</param>
        /// <param name="context">Поток, в котором сериализовался объект.</param>
        private Renderer_Point_StaticText(
                SerializationInfo information,
                StreamingContext context)
            : base(information, context)
        {
            // _distance has no initializer, so it starts at 0 before this read.
            information.TryGetValue<float>("Distance", ref _distance);
            // A missing alignment value falls back to MiddleCenter.
            this.contentAlignment = (ContentAlignment)information.TryGetValue<int>("ContentAlignment", (int)ContentAlignment.MiddleCenter);
        }
        #endregion

        #region Overrides
        //-----------------------------------------------------------------------------------------
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            Renderer_Point_StaticText obj = source as Renderer_Point_StaticText;
            this._distance = obj._distance;
            this.contentAlignment = obj.contentAlignment;
        }
        /// <summary>
        /// Возвращает строковое представление объекта.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString()
        {
            return "Аннотация";
        }
        public override bool CanDraw(GeometryType geometryType)
        {
            return geometryType == GeometryType.Point;
        }
        /// <summary>
        /// Панель для отображения и редактирования свойств данного объекта.
        /// </summary>
		private static Renderer_Point_StaticText_UC userControl;
		/// <summary>
		/// The panel is static and shared by every instance. Each get rebinds it to this renderer,
		/// so it edits whichever renderer asked last.
		/// </summary>
		public override UserControl UserControl
        {
            get
            {
                if (userControl == null)
                {
                    userControl = new Renderer_Point_StaticText_UC();
                }
				userControl.Renderer = this;
                return userControl;
            }
        }
        /// <summary>
        /// Null or empty text draws nothing.
        /// </summary>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            string text = GetString(mapObject.Semantics, true);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Size textSize = MeasureText(text);

            Matrix currentTransform = graphics.Transform;
            Matrix transform = graphics.Transform;
            foreach (Part part in PrimitiveToScreen(mapObject.Geometry))
            {
                foreach (PointF point in part)
                {
                    // Resetting before each point keeps the translations from adding up from one
                    // point to the next.
                    graphics.Transform = transform;

                    PointF offset = CalculateTextOffset(textSize, contentAlignment, _distance);
                    graphics.TranslateTransform(point.X + offset.X, point.Y + offset.Y);
                    DrawText(graphics, text, drawMode, textSize);
                }
            }

            graphics.Transform = currentTransform;
        }
        /// <summary>
        /// Сериализует объект, сохраняя всю необходимую для последующего восстановления информацию.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Distance", _distance);
            // The alignment is stored as its integer value and read back with a cast in the
            // serialization constructor.
            info.AddValue("ContentAlignment", (int)contentAlignment);
        }
        #endregion

        #region Public variables
        //-----------------------------------------------------------------------------------------
		private float _distance;
        /// <summary>
        /// Расстояние от точки объекта до аннотации.
        /// </summary>
		public float Distance
		{
			get
			{
				return _distance;
			}
			internal set
			{
				// A notification is raised only when the value actually changes.
				if (_distance != value)
				{
					_distance = value;
					this.OnPropertyChanged("Distance");
				}
			}
		}

		private ContentAlignment contentAlignment = ContentAlignment.MiddleCenter;
        public ContentAlignment ContentAlignment
        {
            get
            {
                return this.contentAlignment;
            }
            internal set
            {
                if (this.contentAlignment != value)
                {
                    this.contentAlignment = value;
                    this.OnPropertyChanged("ContentAlignment");
                }
            }
        }
        #endregion

        //-----------------------------------------------------------------------------------------
        internal PointF CalculateTextOffset(Size size, ContentAlignment alignment, float distance)
        {
            // MiddleCenter centres the box on the point and returns before the distance is
            // applied, so Distance has no effect here.
            if (alignment == ContentAlignment.MiddleCenter)
            {
                return new PointF(-size.Width * 0.5f, -size.Height * 0.5f);
            }

            float x, y, deltaX, deltaY;
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    x = -size.Width;
                    y = -size.Height;
                    deltaX = -1;
                    deltaY = -1;
                    break;
                case ContentAlignment.TopCenter:
                    x = -size.Width * 0.5f;
                    y = -size.Height;
                    deltaX = 0;
                    deltaY = -1;
                    break;
                case ContentAlignment.TopRight:
                    x = 0;
                    y = -size.Height;
                    deltaX = 1;
                    deltaY = -1;
                    break;

                case ContentAlignment.MiddleLeft:
                    x = -size.Width;
                    y = -size.Height * 0.5f;
                    deltaX = -1;
                    deltaY = 0;
                    break;
                case ContentAlignment.MiddleRight:
                    x = 0;
                    y = -size.Height * 0.5f;
                    deltaX = 1;
                    deltaY = 0;
                    break;

                case ContentAlignment.BottomLeft:
                    x = -size.Width;
                    y = 0;
                    deltaX = -1;
                    deltaY = 1;
                    break;
                case ContentAlignment.BottomCenter:
                    x = -size.Width * 0.5f;
                    y = 0;
                    deltaX = 0;
                    deltaY = 1;
                    break;
                case ContentAlignment.BottomRight:
                    x = 0;
                    y = 0;
                    deltaX = 1;
                    deltaY = 1;
                    break;
                default:
                    // Any value other than the nine named alignments throws.
                    throw new Exception();
            }

            if (distance != 0)
            {
                // At least one delta is nonzero here, so the length is 1 for side cases and about
                // 1.414 for corners. Diagonals therefore move by distance, not by distance on each
                // axis.
                float length = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                deltaX /= length;
                deltaY /= length;
                x += deltaX * distance;
                y += deltaY * distance;
            }

            return new PointF(x, y);
        }
    }
}
