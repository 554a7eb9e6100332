/*
 * Draws a text label at the end of a polyline map object, with the line running up to a filled,
 * outlined box with rounded corners around the text. BeginDraw creates a pen, font and brush that
 * every DrawObject call in a pass shares, and EndDraw disposes them, so DrawObject works only
 * between those two calls. The style settings raise change notifications through their setters.
 * They are also copied by CopyPropertiesFrom and round-trip through GetObjectData and the
 * serialization constructor under matching keys. Each instance subscribes to the static NeedDraw
 * event through a weak wrapper and unsubscribes in its finalizer.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	[Serializable]
	public sealed class Renderer_LeaderLine : Renderer
	{
		public override UserControl UserControl
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Drawing resources that exist only between BeginDraw and EndDraw; DrawObject sets their
		/// colors for each object.
		/// </summary>
		Pen _Pen;
		SolidBrush _Brush;
		Font _Font;

		public Renderer_LeaderLine()
		{

			_RoundRadius = 5;
			_PenColor = Color.Black;
			_PenWidth = 1;
			_TextColor = Color.Black;
			_FillColor = Color.White;
			_LeaderTextFieldName = "Text";
			_FontStyle = FontStyle.Regular;
			_FontFamilyName = "Calibri";
			_FontSize = 10;

			// The handler holds this renderer only weakly, so the static event does not keep it
			// alive; otherwise the finalizer that removes the handler could never run.
			interMapObject_NeedDraw = WeakNeedDraw(this);
			InterMapObject.NeedDraw += interMapObject_NeedDraw;
		}

		private Renderer_LeaderLine(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{

			// A missing color key gives ARGB 0, which is fully transparent black, not the public
			// constructor's default colors.
			_PenColor = Color.FromArgb(information.TryGetValue<Int32>("PenColor", 0));
			information.TryGetValue<float>("PenWidth", ref _PenWidth);
			information.TryGetValue<float>("RoundRadius", ref _RoundRadius);
			_TextColor = Color.FromArgb(information.TryGetValue<Int32>("TextColor", 0));
			_FillColor = Color.FromArgb(information.TryGetValue<Int32>("FillColor", 0));
			information.TryGetValue<string>("LeaderTextFieldName", ref _LeaderTextFieldName);
			information.TryGetValue<FontStyle>("FontStyle", ref _FontStyle);
			information.TryGetValue<string>("FontFamilyName", ref _FontFamilyName);
			information.TryGetValue<float>("FontSize", ref _FontSize);

            // Subscribes here too, because deserialization does not run the public constructor.
            interMapObject_NeedDraw = WeakNeedDraw(this);
            InterMapObject.NeedDraw += interMapObject_NeedDraw;

		}

		/// <summary>
		/// Runs only once the renderer is unreachable, which the weak handler makes possible.
		/// </summary>
		~Renderer_LeaderLine()
		{
			InterMapObject.NeedDraw -= interMapObject_NeedDraw;
		}

		protected override void CopyPropertiesFrom(InterMapObject source)
		{
			base.CopyPropertiesFrom(source);

			// Copies the same nine settings the serializer writes; a new setting has to be added
			// in both places.
			Renderer_LeaderLine src = source as Renderer_LeaderLine;
			
			_PenColor = src._PenColor;
			_PenWidth = src._PenWidth;
			_RoundRadius = src._RoundRadius;
			_TextColor = src._TextColor;
			_FillColor = src._FillColor;
			_LeaderTextFieldName = src._LeaderTextFieldName;
			_FontStyle = src._FontStyle;
			_FontFamilyName = src._FontFamilyName;
			_FontSize = src._FontSize;
			
		}

		private Color _PenColor;
		public Color PenColor
		{
			get
			{
				return _PenColor;
			}
			set
			{
				if (_PenColor != value)
				{
					_PenColor = value;
					OnPropertyChanged("PenColor");
				}
			}
		}

		private float _PenWidth;
		public float PenWidth
		{
			get
			{
				return _PenWidth;
			}
			set
			{
				if (_PenWidth != value)
				{
					_PenWidth = value;
					OnPropertyChanged("PenWidth");
				}
			}
		}

		private float _RoundRadius;
		public float RoundRadius
		{
			get
			{
				return _RoundRadius;
			}
			set
			{
				if (_RoundRadius != value)
				{
					_RoundRadius = value;
					OnPropertyChanged("RoundRadius");
				}
			}
		}

		private string _LeaderTextFieldName;
		public string LeaderTextFieldName
		{
			get
			{
				return _LeaderTextFieldName;
			}
			set
			{
				// Only the empty string is rejected; null is stored, and SetMapObjectLeaderText
				// then throws for it.
				if (value == "") throw new ArgumentException("value");
				_LeaderTextFieldName = value;
			}
		}

		private string _FontFamilyName;
		public string FontFamilyName
		{
			get
			{
				return _FontFamilyName;
			}
			set
			{
				if (_FontFamilyName != value)
				{
					_FontFamilyName = value;
                    OnPropertyChanged("FontFamilyName");
				}
			}
		}

		private float _FontSize;
		public float FontSize
		{
			get
			{
				return _FontSize;
			}
			set
			{
				if (_FontSize != value)
				{
					_FontSize = value;
					OnPropertyChanged("FontSize");
				}
			}
		}

		private FontStyle _FontStyle;
		public FontStyle FontStyle
		{
			get
			{
				return _FontStyle;
			}
			set
			{
				if (_FontStyle != value)
				{
					_FontStyle = value;
					OnPropertyChanged("FontStyle");
				}
			}
		}

		private Color _TextColor;
		public Color TextColor
		{
			get
			{
				return _TextColor;
			}
			set
			{
				if (_TextColor != value)
				{
					_TextColor = value;
					OnPropertyChanged("TextColor");
				}
			}
		}

		private Color _FillColor;
		public Color FillColor
		{
			get
			{
				return _FillColor;
			}
			set
			{
				if (_FillColor != value)
				{
					_FillColor = value;
					OnPropertyChanged("FillColor");
				}
			}
		}

		public override string ToString()
		{
			return "Линия выноски";
		}

		/// <summary>
		/// Only multi-line geometry is accepted, since DrawObject anchors the label at a line
		/// vertex.
		/// </summary>
		public override bool CanDraw(GeometryType primitiveType)
		{
			return (primitiveType == GeometryType.MultiLineString);
		}

		public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
		{
			base.BeginDraw(thematicLayer, renderContext);

			// Colors and pen width are set for each object in DrawObject, but the font is fixed
			// for the whole pass, so a font change made mid-pass takes effect from the next
			// BeginDraw.
			_Pen = new Pen(Color.Black);
			_Font = new Font(_FontFamilyName, _FontSize, _FontStyle);
			_Brush = new SolidBrush(Color.Black);

		}

		protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
		{

			// In preview mode, an object with no text still shows the field name in brackets; in
			// other modes such an object draws nothing.
			string leaderText = (string)mapObject.Semantics.TryGetValue(_LeaderTextFieldName);
			if (drawMode == DrawMode.Preview && leaderText == null) leaderText = "[" + LeaderTextFieldName + "]";
			if (leaderText == null) return;

			Primitive prim = PrimitiveToScreen(mapObject.Geometry);

			{
				// The label is centred on the last vertex of the first part of the screen-space
				// geometry.
				Part partForLeader = prim[0];
				PointF point = partForLeader[partForLeader.Count - 1];
				// создаем текстовой прямоугольник
				SizeF textSize = graphics.MeasureString(leaderText, _Font);

				// создать путь для текстового прямоугольника
				Primitive areaForCut = new Primitive(GeometryType.Polygon, 0);
				// The octagon is the text box widened by RoundRadius on each side, with its
				// corners clipped. For example, point (100,50), text 40×12 and radius 5 give
				// (75,44),(80,39),(120,39),(125,44),(125,56),(120,61),(80,61),(75,56). It is
				// subtracted from the line so that the line stops at the label edge.
				PointF[] rect = new PointF[8];
				rect[0] = new PointF(point.X - textSize.Width * 0.5f - _RoundRadius, point.Y - textSize.Height * 0.5f);
				rect[1] = new PointF(point.X - textSize.Width * 0.5f, point.Y - textSize.Height * 0.5f - _RoundRadius);
				rect[2] = new PointF(point.X + textSize.Width * 0.5f, point.Y - textSize.Height * 0.5f - _RoundRadius);
				rect[3] = new PointF(point.X + textSize.Width * 0.5f + _RoundRadius, point.Y - textSize.Height * 0.5f);
				rect[4] = new PointF(point.X + textSize.Width * 0.5f + _RoundRadius, point.Y + textSize.Height * 0.5f);
				rect[5] = new PointF(point.X + textSize.Width * 0.5f, point.Y + textSize.Height * 0.5f + _RoundRadius);
				rect[6] = new PointF(point.X - textSize.Width * 0.5f, point.Y + textSize.Height * 0.5f + _RoundRadius);
				rect[7] = new PointF(point.X - textSize.Width * 0.5f - _RoundRadius, point.Y + textSize.Height * 0.5f);
				areaForCut.AddPart(rect);

				// выполнить вырезание
				prim = PrimitiveOp.Substruction(prim, areaForCut);

				// создать закругленный прямоугольник для вывода
				areaForCut = PrimitiveOp.Union(
					areaForCut,
					PrimitiveFactory.Circle(point.X - textSize.Width * 0.5f, point.Y - textSize.Height * 0.5f, _RoundRadius, GeometryType.Polygon)
					);
				// Each union adds a circle of radius RoundRadius centred on one text-box corner,
				// which fills the clipped corner into a rounded one.
				areaForCut = PrimitiveOp.Union(
					areaForCut,
					PrimitiveFactory.Circle(point.X + textSize.Width * 0.5f, point.Y - textSize.Height * 0.5f, _RoundRadius, GeometryType.Polygon)
					);
				areaForCut = PrimitiveOp.Union(
					areaForCut,
					PrimitiveFactory.Circle(point.X - textSize.Width * 0.5f, point.Y + textSize.Height * 0.5f, _RoundRadius, GeometryType.Polygon)
					);
				areaForCut = PrimitiveOp.Union(
					areaForCut,
					PrimitiveFactory.Circle(point.X + textSize.Width * 0.5f, point.Y + textSize.Height * 0.5f, _RoundRadius, GeometryType.Polygon)
					);

				GraphicsPath gp = new GraphicsPath();
				// Only the first part of the combined shape becomes the box path.
				gp.AddPolygon(areaForCut[0].Points);

				// The fill is drawn first, then the text, then the outline, so the outline lies
				// over the edge of the fill.
				_Brush.Color = GetColorForMode(_FillColor, drawMode);
				graphics.FillPath(_Brush, gp);

				_Brush.Color = GetColorForMode(this._TextColor, drawMode);
				graphics.DrawString(leaderText, _Font, _Brush, point.X - textSize.Width * 0.5f, point.Y - textSize.Height * 0.5f);

				// нарисовать линию
				_Pen.Color = GetColorForMode(this._PenColor, drawMode);
				_Pen.Width = this._PenWidth;
				// The outline is drawn with the same colour and width as the line.
				graphics.DrawPath(_Pen, gp);
				// Disposed here because a new path is built on every call.
				gp.Dispose();

				// The subtraction can leave no parts when the line lies wholly inside the label,
				// in which case only the label is drawn; otherwise only the first remaining part
				// is drawn.
				if (prim.Count > 0)
				{
					using (GraphicsPath gp2 = new GraphicsPath())
					{
						gp2.AddLines(prim[0].Points);
						graphics.DrawPath(_Pen, gp2);
					}
				}
			}

		}

		public override void EndDraw()
		{
			base.EndDraw();

			// Releases what BeginDraw created, so EndDraw must follow a BeginDraw.
			_Brush.Dispose();
			_Font.Dispose();
			_Pen.Dispose();

		}

        /// <summary>
        /// Keys and value forms must match the serialization constructor; colors are stored as ARGB
        /// integers and the font style as its integer value.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{

			base.GetObjectData(info, context);
			info.AddValue("PenColor", _PenColor.ToArgb());
			info.AddValue("PenWidth", _PenWidth);
			info.AddValue("RoundRadius", _RoundRadius);
			info.AddValue("TextColor", _TextColor.ToArgb());
			info.AddValue("FillColor", _FillColor.ToArgb());
			info.AddValue("LeaderTextFieldName", _LeaderTextFieldName);
			info.AddValue("FontStyle", (int)_FontStyle);
			info.AddValue("FontFamilyName", _FontFamilyName);
			info.AddValue("FontSize", _FontSize);
		}

		/// <summary>
		/// Returns an empty rectangle instead of computing a bounding box for the label.
		/// </summary>
		public override RectangleF GetBounds(MapObject mapObject)
		{
			return RectangleF.Empty; // no need to calculate
		}

		/// <summary>
		/// Stores the text under the same field name that DrawObject reads, so the object shows
		/// this label the next time it is drawn.
		/// </summary>
		public void SetMapObjectLeaderText(MapObject mapObject, string leaderText)
		{
			if (_LeaderTextFieldName == null) throw new Exception();
			mapObject[_LeaderTextFieldName] = leaderText;
		}

		EventHandler interMapObject_NeedDraw;

		/// <summary>
		/// Static so that the returned closure captures only the weak reference and never the
		/// renderer itself; once the renderer is collected, the handler ignores the event.
		/// </summary>
		private static EventHandler WeakNeedDraw(Renderer_LeaderLine owner)
		{
			WeakReference weak = new WeakReference(owner);
			return delegate(object sender, System.EventArgs e)
			{
				Renderer_LeaderLine target = weak.Target as Renderer_LeaderLine;
				if (target != null) target.InterMapObject_NeedDraw(sender, e);
			};
		}

		private void InterMapObject_NeedDraw(object sender, System.EventArgs e)
		{
		}

	}
}
