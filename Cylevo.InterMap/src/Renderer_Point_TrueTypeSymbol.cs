/*
 * Draws point map objects as one character of a symbol font, outlined with a bevel pen and filled
 * with a solid brush. The character and its rotation angle come either from fixed settings or from
 * a named field in each object's semantics. When both are fixed, BeginDraw builds a single glyph
 * path that DrawObject reuses; otherwise DrawObject rebuilds it for every object. BeginDraw must
 * run before DrawObject and EndDraw after it, because the pen, brush, font and cached path live in
 * fields between those calls. The glyph is shifted by a stored matrix, rotated about a centre
 * point, then translated to each screen point of the geometry.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.UI;
using Cylevo.Sys.Utilities;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Точечный объект в виде буквы символьного шрифта.
	/// </summary>
	[Serializable]
    public sealed class Renderer_Point_TrueTypeSymbol : Renderer_Text
    {
		#region Reference variables
		//-----------------------------------------------------------------------------------------
		private Matrix _Transform;
        /// <summary>
        /// Names a semantics field holding a per-object Color that overrides FillColor; null means
        /// no override, and the setter rejects an empty string.
        /// </summary>
        private string _FillColorFieldName;

        /// <summary>
        /// Pen, brush, font and path exist only during a drawing pass: BeginDraw creates them and
        /// EndDraw disposes them and sets them back to null.
        /// </summary>
        private SolidBrush _Brush;
        private Pen _Pen;
        private System.Drawing.Drawing2D.GraphicsPath _GraphicsPath;
        private Font _Font;
        /// <summary>
        /// Keys passed to DeserializeRotateSettings; rotateSettingsField is also the key
        /// GetObjectData writes.
        /// </summary>
        private static readonly string rotateField = "rotateField";
        private static readonly string rotateSettingsField = "rotateSettings";

        private RotateSettings _RotateSettings = new RotateSettings();
		#endregion

		#region Constructors
		//-----------------------------------------------------------------------------------------
		public Renderer_Point_TrueTypeSymbol()
            : base()
        {
            IsConstructingOrCloning = true;
            _Transform = new Matrix();
            FontFamilyName = "Symbol";
            // Goes through the CharNumber setter, so Value becomes "#183", a fixed character
            // rather than a data column.
            CharNumber = 183;
            // Doubles whatever FontSize the base constructor set.
            FontSize *= 2;
            IsConstructingOrCloning = false;
        }

		/// <param name="information">Информация о сериализированном объекте.</param>
		/// <param name="context">Поток, в котором сериализовался объект.</param>
		private Renderer_Point_TrueTypeSymbol(
    		SerializationInfo information,
    		StreamingContext context)
    		: base(information, context)
        {
			_Transform = DeserializeMatrix(information);
            // Both the current key and rotateField are handed over, so the settings can be read
            // from either name.
            _RotateSettings = DeserializeRotateSettings(information, rotateSettingsField, rotateField);
            information.TryGetValue("FillColorFieldName", ref _FillColorFieldName);
		}
		#endregion

		#region Destructors
		//-----------------------------------------------------------------------------------------
		private void ReleaseUnmanagedResources()
		{
			// Only the matrix is released here; the pen, brush, font and path are released by
			// EndDraw.
			if (_Transform != null)
			{
                _Transform.Dispose();
            }
		}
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

            // The matrix and rotation settings are cloned rather than shared, so later changes to
            // the copy do not reach the source.
            Renderer_Point_TrueTypeSymbol obj = source as Renderer_Point_TrueTypeSymbol;
            // The matrix is copied here together with the rotation settings and the fill-colour
            // field name.
            _Transform = obj._Transform.Clone();
            _RotateSettings = obj._RotateSettings.Clone();
            _FillColorFieldName = obj._FillColorFieldName;
        }

		/// <summary>
		/// Возвращает строковое представление объекта.
		/// </summary>
		/// <returns>Строковое представление объекта.</returns>
		public override string ToString()
		{
			return "Символ TrueType шрифта";
		}
        public override bool CanDraw(GeometryType geometryType)
        {
            // Only point geometries are drawn by this renderer.
            return geometryType == GeometryType.Point;
        }

        /// <summary>
        /// Builds the glyph path for one object, or for all objects when mapObject is null. The
        /// semantics are read only when Value or the rotation names a data column, and BeginDraw
        /// passes null only when neither does. Without a font the result is an empty path.
        /// </summary>
        private GraphicsPath CreateGraphicsPath(MapObject mapObject)
        {
            if (_Font == null)
            {
                return new GraphicsPath();
            }

            string charToDisplay = " ";

            string value = Value;
            // A data-column Value takes the character code from the object's field; a missing or
            // non-int value leaves a space. For example, a field value of 65 gives "A".
            if (Renderer.IsDataColumn(value))
            {
                object o;
                if (mapObject.Semantics.TryGetValue(value, out o)
                    && o is int)
                {
                    charToDisplay = ((char)((int)o)).ToString();
                }
            }
            else
            {
                charToDisplay = Char.ToString();
            }

            GraphicsPath graphicsPath = TextDrawing.CreateStringPath(charToDisplay, _Font, 0);
            // The stored matrix is applied before the rotation, so the rotation centre is
            // expressed in already transformed coordinates.
            graphicsPath.Transform(_Transform);

            float angle = 0;
            if (_RotateSettings.IsDataColumn)
            {
                object o;
                if (mapObject.Semantics.TryGetValue(_RotateSettings.DataColumn, out o))
                {
                    try
                    {
                        // A missing field leaves the angle at 0; a value Convert cannot turn into
                        // a float is logged as a warning and also gives 0.
                        angle = Convert.ToSingle(o);
                    }
                    catch (Exception exception)
                    {
                        exception.LogWarning();
                        angle = 0;
                    }
                }
            }
            else
            {
                angle = _RotateSettings.Angle;
            }

            // A zero angle skips building a rotation matrix. RotateAt turns the path by that many
            // degrees about the configured centre.
            if (angle != 0)
            {
                using (Matrix rotation = new Matrix())
                {
                    rotation.RotateAt(angle, _RotateSettings.Center);
                    graphicsPath.Transform(rotation);
                }
            }

            return graphicsPath;
        }
        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            base.BeginDraw(thematicLayer, renderContext);

            // The pen is created only when the bevel is visible and has width; its colour is set
            // per object in DrawObject.
            if (this.BevelColor.A > 0 && this.BevelWidth > 0)
            {
                _Pen = new Pen(Color.Empty, this.BevelWidth);
                _Pen.LineJoin = LineJoin.Round;
            }
            // The brush is created only when the fill colour is not fully transparent.
            if (this.FillColor.A > 0)
            {
                _Brush = new SolidBrush(Color.Empty);
            }

            // The font is created only when the family supports the style; otherwise _Font stays
            // null and every glyph path is empty.
            if (new FontFamily(this.FontFamilyName).IsStyleAvailable(this.FontStyle))
            {
                _Font = new Font(this.FontFamilyName, this.FontSize, this.FontStyle, GraphicsUnit.Pixel);
            }

            string value = this.Value;
            // A fixed character with a fixed angle gives the same path for every object, so it is
            // built once here.
            if (!Renderer.IsDataColumn(value) && !_RotateSettings.IsDataColumn)
            {
                _GraphicsPath = CreateGraphicsPath(null);
            }
        }
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            string value = this.Value;
            // A data-driven character or angle needs a fresh path for this object; the previous
            // one is disposed first.
            if (Renderer.IsDataColumn(value) || _RotateSettings.IsDataColumn)
            {
                if (_GraphicsPath != null)
                {
                    _GraphicsPath.Dispose();
                }
                _GraphicsPath = CreateGraphicsPath(mapObject);
            }

            Matrix currentTransform = graphics.Transform;
            RectangleF rectangle = _GraphicsPath.GetBounds();

            // Objects whose path is under half a pixel in both dimensions are skipped, for example
            // the empty path produced when no font exists.
            if (rectangle.Width < 0.5f && rectangle.Height < 0.5f)
            {
                return;
            }

            Matrix originalTransform = graphics.Transform;

            foreach (Part part in PrimitiveToScreen(mapObject.Geometry))
            {
                foreach (PointF point in part)
                {
					// Reset before each point because the scaling below is applied on top of the
					// current transform.
					graphics.Transform = originalTransform;

                    // Cloned so the cached path stays at the origin for the next point and object.
                    GraphicsPath path = (GraphicsPath)_GraphicsPath.Clone();
                    using (Matrix translation = new Matrix())
                    {
                        translation.Translate(point.X, point.Y);
                        path.Transform(translation);
                        // These translated bounds feed the clip test; they do not include the
                        // CurrentScale scaling.
                        rectangle = path.GetBounds();
                    }

                    // Scaling happens about the point itself. With the point at (100,50) and
                    // CurrentScale 2, a glyph vertex at (110,50) is drawn at (120,50). Web and
                    // Preview modes are never scaled.
                    if (Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview)
                    {
                        graphics.TranslateTransform(point.X, point.Y);
                        graphics.ScaleTransform(CurrentScale, CurrentScale);
                        graphics.TranslateTransform(-point.X, -point.Y);
                    }

                    if (graphics.ClipBounds.IntersectsWith(rectangle))
                    {
                        Color color = FillColor;
                        Color colorFromField;
                        // A Color stored in the configured field takes priority over FillColor for
                        // this object.
                        if (_FillColorFieldName != null && mapObject.Semantics.TryGetValue<Color>(_FillColorFieldName, out colorFromField))
                        {
                            color = colorFromField;
                        }

                        // The outline is drawn before the fill, so the fill covers the inner half
                        // of the bevel stroke.
                        if (_Pen != null)
                        {
                            _Pen.Color = GetColorForMode(this.BevelColor, drawMode);
                            graphics.DrawPath(_Pen, path);
                        }

                        if (_Brush != null)
                        {
                            _Brush.Color = GetColorForMode(color, drawMode);
                            graphics.FillPath(_Brush, path);
                        }
                    }

                    path.Dispose();
				}
			}

			// Restores the transform saved before the loop, undoing the per-point scaling.
			graphics.Transform = currentTransform;

            // The per-object path is disposed only when the character comes from the data. A path
            // rebuilt only because of a data-driven angle is kept until the next object or EndDraw.
            if (Renderer.IsDataColumn(value))
            {
                _GraphicsPath.Dispose();
                _GraphicsPath = null;
            }
        }
        public override void EndDraw()
        {
            // Each resource is checked before disposal because BeginDraw may not have created it;
            // setting it to null lets a repeated call skip it.
            if (_Pen != null)
            {
                _Pen.Dispose();
                _Pen = null;
            }
            if (_Brush != null)
            {
                _Brush.Dispose();
                _Brush = null;
            }

            if (_Font != null)
            {
                _Font.Dispose();
                _Font = null;
            }
            if (_GraphicsPath != null)
            {
                _GraphicsPath.Dispose();
                _GraphicsPath = null;
            }

            base.EndDraw();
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
            base.GetObjectData(info, context);

            info.AddValue(rotateSettingsField, _RotateSettings);
            info.AddValue("FillColorFieldName", _FillColorFieldName);
            // Written by SerializeMatrix and read back by DeserializeMatrix in the deserialization
            // constructor.
            SerializeMatrix(_Transform, info);
        }
        public override RectangleF GetBounds(MapObject mapObject)
        {
            // Uses the cached path when present; otherwise builds a temporary path for this object
            // and disposes it before returning. The bounds are relative to the object's point
            // because no translation is applied.
            GraphicsPath graphicsPath = _GraphicsPath;
            if (graphicsPath == null)
            {
                graphicsPath = CreateGraphicsPath(mapObject);
            }
            RectangleF rectangle = graphicsPath.GetBounds();
            // Grows each side by BevelWidth; bounds of 10×12 with BevelWidth 2 become 14×16.
            rectangle.Inflate(this.BevelWidth, this.BevelWidth);

            if (_GraphicsPath == null)
            {
                graphicsPath.Dispose();
            }

            return rectangle;
        }
        public override void SpecifyPreviewMapObjectRow(MapObject previewMapObject, Size size, DrawMode drawMode = DrawMode.Preview)
        {
            // When Value names a column, the preview row gets code 0x41 in that column and the
            // base preview row is not filled in.
            if (Renderer.IsDataColumn(this.Value))
            {
                string valueColumnName = Renderer.GetColumnName(this.Value);
                if (valueColumnName != string.Empty)
                {
                    previewMapObject[valueColumnName] = 0x41;
                    return;
                }
            }

            // The base method always receives DrawMode.Preview, whatever drawMode was passed in.
            base.SpecifyPreviewMapObjectRow(previewMapObject, size, DrawMode.Preview);
        }
        /// <summary>
        /// Marks the rotation centre with a red dot of radius 2, offset from the first point of the
        /// first part of the geometry.
        /// </summary>
        private void DrawCenters(Graphics graphics, MapObject mapObject)
        {
            PointF point = mapObject.Geometry[0][0];

            Matrix currentTransform = graphics.Transform;
            graphics.TranslateTransform(point.X, point.Y);

            float radius = 2;
            graphics.FillEllipse(Brushes.Red, -radius + _RotateSettings.Center.X, -radius + _RotateSettings.Center.Y, radius * 2, radius * 2);

            graphics.Transform = currentTransform;
        }
        public override Bitmap CreatePreview(int width, int height,
            DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer,
            IPlacer placer, IViewTransform viewTransform)
        {
            // The caller owns the returned bitmap. EndDraw runs in the finally block, so pass
            // resources are released even if drawing throws.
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

                    // The centre marker is drawn before the symbol, so the glyph paints over it.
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
        public void SetMapObjectFillColor(MapObject mapObject, Color fillColor)
        {
            // Setting a per-object colour requires a configured field name.
            if (_FillColorFieldName == null)
            {
                throw new Exception();
            }
            mapObject[_FillColorFieldName] = fillColor;
        }

        #region Public variables
        //-----------------------------------------------------------------------------------------
		private static Renderer_Point_TrueTypeSymbol_UC userControl = null;
        /// <summary>
        /// Панель для отображения и редактирования свойств данного объекта.
        /// </summary>
        public override UserControl UserControl
        {
            get
            {
                // A single static panel is shared by all instances; each access rebinds it to this
                // renderer.
                if (userControl == null)
                {
                    userControl = new Renderer_Point_TrueTypeSymbol_UC();
                }
				userControl.Renderer = this;
                return userControl;
            }
		}
        
        public char Char
        {
            get
            {
                return (char)CharNumber;
            }
        }

        public System.Drawing.Drawing2D.Matrix Transform
        {
            get
            {
                return this._Transform;
            }
            set
            {
                if (!object.ReferenceEquals(this._Transform, value))
                {
                    this._Transform = value;
                    this.OnPropertyChanged("Transform");
                }
            }
        }

        public int CharNumber
        {
            get
            {
                // Value "#65" yields 65; any other Value, including "#" followed by non-digits,
                // yields 32, the space character.
                if (Value.StartsWith("#"))
                {
                    string charNumberString = Value.Substring(1);
                    int charNumber;
                    if (Int32.TryParse(charNumberString, out charNumber))
                    {
                        return charNumber;
                    }
                }

                return 32;
            }
            set
            {
                // Writing a number makes Value a literal "#n" form, replacing any data-column
                // binding.
                Value = string.Format("#{0}", value);
            }
        }

        public Renderer.RotateSettings RotateSettings
        {
            get
            {
                return this._RotateSettings;
            }
            set
            {
                if (!object.ReferenceEquals(this._RotateSettings, value))
                {
                    this._RotateSettings = value;
                    this.OnPropertyChanged("RotateSettings");
                }
            }
        }

        public string FillColorFieldName
        {
            get
            {
                return this._FillColorFieldName;
            }
            set
            {
                // Null is accepted and turns the per-object colour off; only an empty string is
                // rejected.
                if (value == "")
                {
                    throw new ArgumentException("value");
                }
                this._FillColorFieldName = value;
            }
        }
        #endregion
    }
}
