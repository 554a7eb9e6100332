/*
 * Draws a two-line fraction label on the map: a numerator and a denominator text, each produced by
 * a RendererTextParser, stacked above and below a separator line inside a filled, outlined box.
 * The box is centered on a point's first vertex or on a polygon's center. BeginDraw works out the
 * texts that need no object data once per pass, and DrawObject works out the column-based texts
 * for each object, so BeginDraw must run first. getSize and drawFraction use the same padding,
 * which keeps the measured box and the drawn text lined up. Settings round-trip through
 * GetObjectData and the serialization constructor under matching keys.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Cylevo.InterMap.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using Cylevo.Sys.Extensions;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
  [Serializable]
  public class Renderer_Fraction : Renderer
  {
    #region Static Fields ............................................................
    /// <summary>
    /// One editor control shared by every instance; the UserControl getter rebinds it to whichever
    /// renderer asked for it last.
    /// </summary>
    static Renderer_Fraction_UC userControl;
    #endregion
    #region Fields ...................................................................
    /// <summary>
    /// Parsers for the two texts; a parser whose text has column names is evaluated per object from
    /// its semantics, otherwise once in BeginDraw.
    /// </summary>
    private RendererTextParser _numeratorTextParser = new RendererTextParser();
    private RendererTextParser _denominatorTextParser = new RendererTextParser();
    /// <summary>
    /// Text drawn for the current object: set in BeginDraw for constant texts and overwritten in
    /// DrawObject for column-based ones, so a constant text keeps its value across all objects of a
    /// pass.
    /// </summary>
    private string _numeratorString = string.Empty;
    private string _denominatorString = string.Empty;
    #endregion

    #region Properties ...............................................................
    /// <summary>
    /// Шрифт.
    /// </summary>
    public Font Font
    {
      get
      {
        return _font;
      }
      internal set
      {
        // The change notification is raised only when the new value differs, so assigning the
        // current value again triggers no refresh.
        if (_font != value)
        {
          _font = value;
          OnRendererPropertyChanged();
        }
      }
    }

    private System.Drawing.Font _font;

    /// <summary>
    /// Толщина линии.
    /// </summary>
    public float LineWidth
    {
      get
      {
        return _lineWidth;
      }
      internal set
      {
        if (_lineWidth != value)
        {
          _lineWidth = value;
          OnRendererPropertyChanged();
        }
      }
    }
    private float _lineWidth;

    /// <summary>
    /// Цвет фона.
    /// </summary>
    public Color BackGroundColor
    {
      get
      {
        return _backGroundColor;
      }
      internal set
      {
        if (_backGroundColor != value)
        {
          _backGroundColor = value;
          OnRendererPropertyChanged();
        }
      }
    }
    private Color _backGroundColor;

    /// <summary>
    /// Цвет текста.
    /// </summary>
    public Color TextColor
    {
      get
      {
        return _textColor;
      }
      internal set
      {
        if (_textColor != value)
        {
          _textColor = value;
          OnRendererPropertyChanged();
        }
      }
    }
    private Color _textColor;

    /// <summary>
    /// Цвет линии.
    /// </summary>
    public Color LineColor
    {
      get
      {
        return _lineColor;
      }
      internal set
      {
        if (_lineColor != value)
        {
          _lineColor = value;
          OnRendererPropertyChanged();
        }
      }
    }
    private Color _lineColor;


    public RendererTextParser NumeratorTextParser
    {
      get
      {
        return _numeratorTextParser;
      }
      internal set
      {
        if (_numeratorTextParser != value)
        {
          _numeratorTextParser = value;
          OnRendererPropertyChanged();
        }
      }
    }

    public RendererTextParser DenominatorTextParser
    {
      get
      {
        return _denominatorTextParser;
      }
      internal set
      {
        if (_denominatorTextParser != value)
        {
          _denominatorTextParser = value;
          OnRendererPropertyChanged();
        }
      }
    }

    public override System.Windows.Forms.UserControl UserControl
    {
      get
      {
        // Created lazily on the first request; later calls reuse the same control and only
        // reassign its Renderer.
        if (userControl == null)
        {
          userControl = new Renderer_Fraction_UC();
        }
        userControl.Renderer = this;
        return userControl;
      }
    }
    #endregion
    #region INamedObject Management ..................................................
    public override string Name
    {
      get
      {
        return "Отрисовщик дроби";
      }
    }

    public override string Description
    {
      get
      {
        return "Служит для отрисовки дроби";
      }
    }
    #endregion
    #region Constructors ..............................................................
    public Renderer_Fraction()
    {
      setDefaultFieldValue();
    }

    /// <summary>
    /// Restores the settings written by GetObjectData. Defaults are applied first, and the font is
    /// rebuilt only when all three font keys are read.
    /// </summary>
    protected Renderer_Fraction(System.Runtime.Serialization.SerializationInfo information, System.Runtime.Serialization.StreamingContext context)
      : base(information, context)
    {
      setDefaultFieldValue();

      float fontSize = 8f;
      FontStyle fontStyle = FontStyle.Regular;
      string fontFamilyName = "Arial";
      // The && chain stops at the first missing key, so a partial font description keeps the Arial
      // 10 font set by setDefaultFieldValue rather than the local fallbacks.
      bool haveFont = information.TryGetValue("FontSize", ref fontSize);

      int tmpFontStyle = 0;
      haveFont = haveFont && information.TryGetValue("FontStyle", ref tmpFontStyle);
      haveFont = haveFont && information.TryGetValue("FontFamilyName", ref fontFamilyName);

      if (haveFont)
      {
        // Any exception from the enum conversion is swallowed and the style stays Regular, so a
        // bad style value does not fail the whole load.
        try
        {
          fontStyle = (FontStyle)Enum.ToObject(typeof(FontStyle), tmpFontStyle);
        }
        catch
        {
        }
        _font = new Font(fontFamilyName, fontSize, fontStyle);
      }
      // Цвет линии
      information.TryGetValue("LineColor", ref _lineColor);
      // Ширина линии
      information.TryGetValue("SeparatorWidth", ref _lineWidth);
      // Цвет текста
      information.TryGetValue("TextColor", ref _textColor);
      // Цвет фона
      information.TryGetValue("BackGroundColor", ref _backGroundColor);

      // The texts are stored as design strings; a missing key parses an empty string.
      _numeratorTextParser = RendererTextParser.Parse(information.TryGetValue("NumeratorValue", ""));
      _denominatorTextParser = RendererTextParser.Parse(information.TryGetValue("DenominatorValue", ""));
    }

    #endregion

    #region Private methods.
    /// <summary>
    /// Anchor point in screen coordinates: the first vertex of the first part for a point, the
    /// computed center for a polygon. Any other geometry type throws, which matches the types
    /// CanDraw accepts.
    /// </summary>
    private PointF getLocation(Primitive primitive)
    {
      PointF point = PointF.Empty;
      if (primitive.GeometryType == GeometryType.Point)
      {
        point = PointToScreen(primitive[0][0]);
      }
      else
        if (primitive.GeometryType == GeometryType.Polygon)
        {
          point = PointToScreen(PrimitiveOp.GetCenter(primitive));
        }
        else
        {
          throw new Exception("Не поддерживаемый тип геометрии: " + primitive.GeometryType.ToString() + ".");
        }
      return point;
    }

    /// <summary>
    /// Box size for the two texts: the wider text's width plus 10, and the sum of both heights plus
    /// the line width plus 8. Example: texts of 30×15 and 40×15 with line width 2 give 50×40. The
    /// extra 10 leaves 5 on each side, matching the +5 offset that DrawObject passes to
    /// drawFraction.
    /// </summary>
    private SizeF getSize(Graphics gr, Font font, string s1, string s2)
    {
      SizeF sz1 = gr.MeasureString(s1, font);
      SizeF sz2 = gr.MeasureString(s2, font);

      if (sz2.Width > sz1.Width)
      {
        sz1.Width = sz2.Width;
      }
      sz1.Height += sz2.Height;

      // Увеличиваем размер подложки на размер отступов. 
      sz1.Width += 10;
      sz1.Height += (_lineWidth + 8);

      return sz1;
    }

    /// <summary>
    /// Draws both texts centered on the wider one's width, starting at (x, y). Example: widths 30
    /// and 40 give depthNumber 40, so the numerator starts at x + 5 and the denominator at x. The
    /// numerator sits at y, the separator at y + numerator height + 1, and the denominator two
    /// pixels below that line.
    /// </summary>
    private void drawFraction(Graphics gr, Font font, Brush brush, Pen pen, string s1, string s2, float x, float y)
    {
      SizeF sz1 = gr.MeasureString(s1, font);
      SizeF sz2 = gr.MeasureString(s2, font);

      float posX1, posY1;
      float depthNumber = 0;
      if (sz1.Width > sz2.Width)
      {
        depthNumber = sz1.Width;
      }
      else
      {
        depthNumber = sz2.Width;
      }
      // Вычисляем положение текста.
      posX1 = x + depthNumber / 2 - sz1.Width / 2;
      posY1 = y;

      using (GraphicsPath gp = new GraphicsPath())
      {
        gp.AddString(s1, font.FontFamily, (int)font.Style, font.SizeInPoints, new PointF(posX1, posY1), StringFormat.GenericDefault);

        // Each text path is stroked with a 3-pixel white pen and then filled, which gives the
        // glyphs a white halo against the separator and the background.
        using (Pen p = new Pen(Color.White, 3))
        {
          gr.DrawPath(p, gp);
        }
        gr.FillPath(brush, gp);
      }

      // With a line width of 0 no separator is drawn, and the texts keep the same positions.
      if (pen.Width > 0)
      {
        gr.DrawLine(pen, x, sz1.Height + 1 + y, depthNumber + x, sz1.Height + 1 + y);
      }
      // Вычисляем положение текста.
      posX1 = x + (depthNumber / 2) - (sz2.Width / 2);
      posY1 = sz1.Height + 2 + y + 1;

      using (GraphicsPath gp = new GraphicsPath())
      {
        gp.AddString(s2, font.FontFamily, (int)font.Style, font.Size, new PointF(posX1, posY1), StringFormat.GenericDefault);

        using (Pen p = new Pen(Color.White, 3))
        {
          gr.DrawPath(p, gp);
        }
        gr.FillPath(brush, gp);
      }
    }

    /// <summary>
    /// Defaults shared by both constructors; they are in place before any serialized values are
    /// read.
    /// </summary>
    private void setDefaultFieldValue()
    {
      _font = new Font("Arial", 10);
      _lineWidth = 2;
      _backGroundColor = System.Drawing.Color.Yellow;
      _textColor = System.Drawing.Color.Black;
      _lineColor = System.Drawing.Color.Black;
    }
    #endregion

    #region Override methods.
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      // The keys written here are the ones the serialization constructor reads. The font is split
      // into family name, size and integer style, and the parsers are stored as design strings so
      // they can be parsed again.
      base.GetObjectData(info, context);

      info.AddValue("FontFamilyName", _font.FontFamily.Name);
      info.AddValue("FontSize", _font.Size);
      info.AddValue("FontStyle", (int)_font.Style);
      info.AddValue("BackGroundColor", _backGroundColor);

      info.AddValue("LineColor", _lineColor);
      info.AddValue("SeparatorWidth", _lineWidth);
      info.AddValue("TextColor", _textColor);

      info.AddValue("NumeratorValue", _numeratorTextParser.GetDesignString());
      info.AddValue("DenominatorValue", _denominatorTextParser.GetDesignString());
    }

    /// <summary>
    /// Measures the texts on a throwaway 10×10 bitmap, because no target surface is available here;
    /// both texts are evaluated against the object's semantics.
    /// </summary>
    public override RectangleF GetBounds(MapObject mapObject)
    {
      SizeF size;
      var numString = _numeratorTextParser.GetString(mapObject.Semantics);
      var denString = _denominatorTextParser.GetString(mapObject.Semantics);
      using (Bitmap bitmap = new Bitmap(10, 10))
      {
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
          GraphicsHelper.TuneGraphics(graphics);
          // размер шрифта
          size = getSize(graphics, _font, numString, denString);
        }
      }
      PointF findPoint;
      // Without a render context the box is centered on (0,0); CreatePreview uses that box to work
      // out the shift that places the drawing inside its bitmap.
      if (base.RenderContext == null)
      {
        findPoint = PointF.Empty;
      }
      else
      {
        findPoint = getLocation(mapObject.Geometry);
      }
      return new RectangleF(findPoint.X - size.Width / 2, findPoint.Y - size.Height / 2, size.Width, size.Height);
    }

    public override bool CanDraw(GeometryType geometryType)
    {
      return ((geometryType == GeometryType.Point) ||
              (geometryType == GeometryType.Polygon));
    }

    /// <summary>
    /// Constant texts are resolved once per drawing pass here. DrawObject resolves only the
    /// column-based ones per object, so it depends on this running first.
    /// </summary>
    public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
    {
      base.BeginDraw(thematicLayer, renderContext);
      if (!_numeratorTextParser.HasColumnNames)
      {
        _numeratorString = _numeratorTextParser.GetString();
      }
      if (!_denominatorTextParser.HasColumnNames)
      {
        _denominatorString = _denominatorTextParser.GetString();
      }
    }

    protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
    {
      if (_numeratorTextParser.HasColumnNames)
      {
        _numeratorString = _numeratorTextParser.GetString(mapObject.Semantics);
      }

      if (_denominatorTextParser.HasColumnNames)
      {
        _denominatorString = _denominatorTextParser.GetString(mapObject.Semantics);
      }

      PointF findPoint = getLocation(mapObject.Geometry);
      // размер шрифта
      SizeF size = getSize(graphics, _font, _numeratorString, _denominatorString);

      // Mask modes fill only the box with the mask color; every other mode draws the background,
      // the border and the fraction.
      if ((drawMode != DrawMode.Mask && drawMode != DrawMode.MaskSmoothed))
      {
        Brush brushBackGround = new SolidBrush(this._backGroundColor);
        Brush textColor = new SolidBrush(this._textColor);
        Pen linePen = new Pen(this._lineColor, this._lineWidth);

        Pen maskPen = linePen;

        // Standard and Preview outline the box with the line pen; any other non-mask mode outlines
        // it in the context's mask color.
        switch (drawMode)
        {
          case DrawMode.Standard:
          case DrawMode.Preview:
            break;
          default:
            maskPen = new Pen(base.RenderContext.MaskColor, this._lineWidth);
            break;
        }

        RectangleF bounds = new RectangleF(findPoint.X - size.Width / 2, findPoint.Y - size.Height / 2, size.Width, size.Height);
        graphics.FillRectangle(brushBackGround, bounds);
        graphics.DrawRectangle(maskPen, bounds.X, bounds.Y, bounds.Width, bounds.Height);

        // The 5-pixel offset matches the 5 pixels that getSize reserves on each side horizontally.
        this.drawFraction(graphics, this._font, textColor, linePen, _numeratorString, _denominatorString, bounds.X + 5, bounds.Y + 5);
        brushBackGround.Dispose();
        textColor.Dispose();
        // maskPen may be the same object as linePen, so it is disposed separately only when it was
        // created here; this keeps the shared pen from being disposed twice.
        if (maskPen != linePen)
        {
          maskPen.Dispose();
        }
        linePen.Dispose();
      }
      else
      {
        var bounds = new RectangleF(findPoint.X - size.Width / 2, findPoint.Y - size.Height / 2, size.Width, size.Height);
        using (Brush maskBrush = new SolidBrush(RenderContext.MaskColor))
        {
          graphics.FillRectangle(maskBrush, bounds);
        }
      }
      graphics.Flush();
    }

    public override void EndDraw()
    {
      base.EndDraw();
    }

    /// <summary>
    /// The copy refers to the same Font and parser objects as the source instead of new instances.
    /// </summary>
    protected override void CopyPropertiesFrom(InterMapObject source)
    {
      base.CopyPropertiesFrom(source);
      Renderer_Fraction rendererFraction = source as Renderer_Fraction;
      this._backGroundColor = rendererFraction._backGroundColor;
      this._font = rendererFraction._font;
      this._lineColor = rendererFraction._lineColor;
      this._lineWidth = rendererFraction._lineWidth;
      this._textColor = rendererFraction._textColor;

      this._numeratorTextParser = rendererFraction.NumeratorTextParser;
      this._denominatorTextParser = rendererFraction.DenominatorTextParser;
    }

    /// <summary>
    /// Builds preview semantics in which each column name used by either text maps to its own name,
    /// so the preview shows the names in place of data. Empty names and literal pieces are skipped,
    /// and a name used in both texts ends up as one entry.
    /// </summary>
    protected IMapObjectSemantics CreatePreviewDataRow(Size size)
    {
      var mapObject = new MapObject();

      if (_numeratorTextParser.HasColumnNames || _denominatorTextParser.HasColumnNames)
      {
        foreach (var textPair in _numeratorTextParser.Pairs)
        {
          if (textPair.Value != string.Empty && textPair.Type == TextType.ColumnName)
          {
            mapObject[textPair.Value] = textPair.Value;
          }
        }
        foreach (var textPair in _denominatorTextParser.Pairs)
        {
          if (textPair.Value != string.Empty && textPair.Type == TextType.ColumnName)
          {
            mapObject[textPair.Value] = textPair.Value;
          }
        }
      }
      return mapObject.Semantics;
    }

    public override Bitmap CreatePreview(int width, int height, DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer, IPlacer placer, IViewTransform viewTransform)
    {
      // The sample point sits at the origin, so the bounds computed next describe a box around
      // (0,0).
      MapObject previewObject = new MapObject(PrimitiveFactory.Point(0f, 0f), CreatePreviewDataRow(new Size(width, height)));
      RectangleF bounds = GetBounds(previewObject);
      // Rounded box size plus one pixel.
      int imageWidth = Convert.ToInt32(bounds.Width) + 1;
      int imageHeight = Convert.ToInt32(bounds.Height) + 1;
      // Moving the point to (-Left, -Top), which is half the box size in each direction for a box
      // centered on the origin, puts the box's top-left corner at the bitmap's origin.
      previewObject.Geometry = PrimitiveFactory.Point(-bounds.Left, -bounds.Top);
      Bitmap bitmap = new Bitmap(imageWidth, imageHeight);
      try
      {
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
          RenderContext renderContext = new RenderContext(graphics, Color.Gray, placer, viewTransform);
          BeginDraw(thematicLayer, renderContext);
          GraphicsHelper.TuneGraphics(graphics, drawMode);
          Draw(previewObject, drawMode);
        }
      }
      finally
      {
        // EndDraw runs in finally, so the drawing pass is closed even when drawing throws.
        EndDraw();
      }
      // Вписываем изображение в заданный размер с сохранением пропорций.
      Size size = default(Size);
      // Scales the image to fit width×height while keeping its aspect ratio. The side with the
      // larger ratio is fitted exactly, and the other side is derived from the aspect ratio plus
      // one pixel. Example: a 51×41 image in 100×100 has ratios 0.51 and 0.41, so the result is
      // 100 × ((int)(100 / 1.2439) + 1) = 100×81.
      double widthRatio = (double)imageWidth / (double)width;
      double heightRatio = (double)imageHeight / (double)height;
      double aspect = (double)imageWidth / (double)imageHeight;
      if (widthRatio >= heightRatio)
      {
        size.Width = width;
        size.Height = (int)((double)width / aspect) + 1;
      }
      else
      {
        size.Width = (int)((double)height * aspect) + 1;
        size.Height = height;
      }
      return new Bitmap(bitmap, size);
    }
    #endregion
  }
}
