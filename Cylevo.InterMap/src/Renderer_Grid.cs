/*
 * Draws a grid of values held in a map object's field as a colored image stretched over the grid's
 * extent on screen, and can overlay level lines computed from that grid and drawn with a
 * LineSymbol. DrawObject copies per-object settings (an explicit value range, the levels and the
 * tolerance) into fields that drawGrid and the level-line code then read. BeginDraw supplies the
 * thematic layer the lines are drawn into. Level lines are reprojected when the grid's coordinate
 * system differs from the map's. Renderer_Grid_Log differs only in setting the flag that switches
 * to logarithmic coloring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Text;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.UI;
using Cylevo.Sys.Extensions;

namespace Cylevo.InterMap
{
  /// <summary>
  /// Отрисовщик матрицы. Используется при отрисовке изолиний, схем зондирования, и других данных, полученных из матрицы.
  /// </summary>
  [Serializable]
  public class Renderer_Grid : Renderer
  {
    #region Fields.
    /// <summary>
    /// Цвета, используемые для отрисовки матрицы.
    /// </summary>
    private Color[] _colors;

    /// <summary>
    /// Наименование поля, содержащего матрицу.
    /// </summary>
    private string _gridFieldName;

    /// <summary>
    /// Наименование поля, содержащего уровни.
    /// </summary>
    private string _levelsFieldName;

    /// <summary>
    /// Наименование поля, содержащего допуск уровня.
    /// </summary>
    private string _toleranceFieldName;

    /// <summary>
    /// Стиль отрисовки уровней.
    /// </summary>
    private LineSymbol _levelLineSymbol;

    /// <summary>
    /// Код системы координат данных, находящихся в Grid.
    /// </summary>
    private int _sourceCoordSysCode;

    /// <summary>
    /// Код системы координат карты. в которую происходит отрисовка.
    /// </summary>
    private int _destCoordSysCode;

    /// <summary>
    /// Текущий тематический слой.
    /// </summary>
    private ThematicLayer _thematicLayer;

    private IPlacer _placer;

    /// <summary>
    /// Shared by all instances. setDefaultFieldValue resets it to null, so after any renderer is
    /// constructed the next UserControl request creates a fresh control.
    /// </summary>
    private static Renderer_Grid_UC _userControl;

    /// <summary>
    /// Per-object value range: DrawObject sets it from the object's semantics and drawGrid reads
    /// it. When the flag is false, drawGrid uses the grid's own minimum and maximum. CreatePreview
    /// reuses whatever the last DrawObject left here.
    /// </summary>
    private bool _useMinMaxValue;
    private double _maxValue;
    private double _minValue;
    private Random _random;

    /// <summary>
    /// Признак логарифмической отрисовки.
    /// </summary>
    protected bool _isLog;
    #endregion

    #region Constructors .............................

    public Renderer_Grid()
    {
      _isLog = false;
      setDefaultFieldValue();
    }

    /// <summary>
    /// Restores the keys written by GetObjectData after the defaults are set. The logarithmic flag
    /// is not stored; it comes from the concrete class.
    /// </summary>
    protected Renderer_Grid(System.Runtime.Serialization.SerializationInfo information, System.Runtime.Serialization.StreamingContext context)
      : base(information, context)
    {
      _isLog = false;

      setDefaultFieldValue();

      information.TryGetValue("Colors", ref this._colors);
      information.TryGetValue("GridFieldName", ref this._gridFieldName);
      information.TryGetValue("LevelsFieldName", ref this._levelsFieldName);
      information.TryGetValue("ToleranceFieldName", ref this._toleranceFieldName);
      information.TryGetValue("LevelLineSymbol", ref this._levelLineSymbol);
      information.TryGetValue("SourceCoordSysCode", ref this._sourceCoordSysCode);
      information.TryGetValue("DestCoordSysCode", ref this._destCoordSysCode);
    }
    #endregion

    #region Properties ...............................................................
    /// <summary>
    /// Цвета, используемые для отрисовки матрицы.
    /// </summary>
    public System.Drawing.Color[] Colors
    {
      get
      {
        return _colors;
      }
      set
      {
        // Arrays are compared by reference, so assigning an equal but different array still raises
        // the change notification.
        if (_colors != value)
        {
          _colors = value;
          OnRendererPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Наименование поля, содержащего матрицу.
    /// </summary>
    public string GridFieldName
    {
      get
      {
        return _gridFieldName;
      }
      set
      {
        if (_gridFieldName != value)
        {
          _gridFieldName = value;
          OnRendererPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Наименование поля, содержащего уровни.
    /// </summary>
    public string LevelsFieldName
    {
      get
      {
        return _levelsFieldName;
      }
      set
      {
        if (_levelsFieldName != value)
        {
          _levelsFieldName = value;
          OnRendererPropertyChanged();
        }
      }
    }


    /// <summary>
    /// Наименование поля, содержащего допуск уровня.
    /// </summary>
    public string ToleranceFieldName
    {
      get
      {
        return _toleranceFieldName;
      }
      set
      {
        if (_toleranceFieldName != value)
        {
          _toleranceFieldName = value;
          OnRendererPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Стиль отрисовки уровней.
    /// </summary>
    public LineSymbol LevelLineSymbol
    {
      get
      {
        return _levelLineSymbol;
      }
      set
      {
        if (this._levelLineSymbol != value)
        {
          _levelLineSymbol = value;
          OnRendererPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Код системы координат данных, находящихся в Grid.
    /// </summary>
    public int SourceCoordSysCode
    {
      get
      {
        return _sourceCoordSysCode;
      }
      set
      {
        if (_sourceCoordSysCode != value)
        {
          _sourceCoordSysCode = value;
          OnRendererPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Код системы координат карты. в которую происходит отрисовка.
    /// </summary>
    [Obsolete()]
    public int DestCoordSysCode
    {
      get
      {
        return _destCoordSysCode;
      }
      set
      {
        if (_destCoordSysCode != value)
        {
          _destCoordSysCode = value;
          OnRendererPropertyChanged();
        }
      }
    }

    public override System.Windows.Forms.UserControl UserControl
    {
      get
      {
        // Created on first request and rebound to the calling renderer on every access.
        if (_userControl == null)
        {
          _userControl = new Renderer_Grid_UC();
        }
        _userControl.Renderer = this;
        return _userControl;
      }
    }
    #endregion
    #region INamedObject Management ..................................................
    public override string Name
    {
      get
      {
        return "Отрисовщик матрицы";
      }
    }

    public override string Description
    {
      get
      {
        return "Служит для отрисовки зоны и линий уровней, заданных матрицей";
      }
    }
    #endregion

    #region Private methods.
    /// <summary>
    /// Получает габаритный прямоугольник в пикселях.
    /// </summary>
    /// <param name="grid">Матрица, по которой происходит отрисовка</param>
    private RectangleF getBounds(Grid grid)
    {
      // The first corner takes X from the start point and Y from the end point, and the second
      // corner takes the opposite pair. So a grid with start (0, h) and end (w, 0) maps the world
      // corners (0, 0) and (w, h) to screen, and the size is their difference.
      PointF p1 = PointToScreen(new PointF((float)grid.StartPoint.X, (float)grid.EndPoint.Y));
      PointF p2 = PointToScreen(new PointF((float)grid.EndPoint.X, (float)grid.StartPoint.Y));

      SizeF sz = new SizeF(p2.X - p1.X, p2.Y - p1.Y);

      return new RectangleF(p1, sz);
    }

    /// <summary>
    /// Packs each double into 8 bytes in BitConverter's machine byte order; three values give 24
    /// bytes. DoubleFromByte reverses it.
    /// </summary>
    private byte[] DoubleToByte(double[] values)
    {
      List<byte> result = new List<byte>();
      for (int i = 0; i < values.Length; i++)
      {
        result.AddRange(BitConverter.GetBytes(values[i]));
      }
      return result.ToArray();
    }

    /// <summary>
    /// Reads one double from each 8-byte block; DrawObject uses it to decode the levels field. A
    /// length that is not a multiple of 8 makes BitConverter throw at the last, partial block.
    /// </summary>
    private double[] DoubleFromByte(byte[] values)
    {
      List<double> result = new List<double>();
      for (int i = 0; i < values.Length; i += 8)
      {
        result.Add(BitConverter.ToDouble(values, i));
      }
      return result.ToArray();
    }

    /// <summary>
    /// Defaults for both constructors: a red ramp from fully transparent to alpha 200, field names
    /// grid, levels and tolerance, and no level symbol. Source and map share the same coordinate
    /// system code, so level lines are reprojected only when a layer or map supplies a different
    /// code.
    /// </summary>
    private void setDefaultFieldValue()
    {
      _colors = new Color[] { Color.FromArgb(0, Color.Red), Color.FromArgb(200, Color.Red) };

      _gridFieldName = "grid";
      _levelsFieldName = "levels";
      _toleranceFieldName = "tolerance";
      _levelLineSymbol = null;

      _sourceCoordSysCode = 28467; // Идентификатор системы координат исходных данных	
      _destCoordSysCode = 28467; // Идентификатор системы координат карты

      _thematicLayer = null;
      _placer = null;

      _userControl = null;
      _minValue = _maxValue = 0;
      _useMinMaxValue = false;

      _random = new Random();
    }

    /// <summary>
    /// Chooses the value range, renders the grid to a bitmap and stretches that bitmap over the
    /// grid's screen bounds.
    /// </summary>
    private void drawGrid(Graphics graphics, Grid grid, bool needCoordTransform)
    {
      double maxZ = _maxValue;
      double minZ = _minValue;

      // Without an explicit range, the grid is marked modified before its MaxValue and MinValue
      // are read.
      if (!_useMinMaxValue)
      {
        grid.SetModified();

        maxZ = grid.MaxValue;
        minZ = grid.MinValue;
      }

      // For a flat grid, where min equals max, max is raised by 0.1 so the range passed to the
      // color mapping is not zero.
      if (minZ == maxZ)
      {
        maxZ += 0.1;
      }

      Bitmap image = null;
      // The logarithmic branch passes fixed arguments and does not use minZ or maxZ.
      if (_isLog)
      {
        image = GridDrawer.RenderLog(grid, 1, -3, 3, this._colors);
      }
      else
      {
        image = GridDrawer.Render(grid, minZ, maxZ, this._colors);
      }

      graphics.SmoothingMode = SmoothingMode.AntiAlias;
      RectangleF rectangle = new RectangleF(0, 0, image.Width, image.Height);
      RectangleF bounds = this.getBounds(grid);
      // Rotate180FlipX is the same as a vertical flip: the image rows are reversed top to bottom
      // before the image is drawn into bounds.
      image.RotateFlip(RotateFlipType.Rotate180FlipX);

      graphics.DrawImage(image, bounds, rectangle, GraphicsUnit.Pixel);
      image.Dispose();
    }

    /// <summary>
    /// Finds the column name that a dynamic-text renderer in the symbol expects: the text between
    /// the first '[' and the first ']' of its Value, so 'H = [level] m' gives 'level'. When several
    /// renderers match, the last one wins; with none, the result is empty and no level values are
    /// attached.
    /// </summary>
    private string getLevelFieldName(LineSymbol lineSymbol)
    {
      string result = string.Empty;
      foreach (Renderer renderer in lineSymbol.Renderers)
      {
        Renderer_Line_DynamicText textRenderer = renderer as Renderer_Line_DynamicText;
        if (textRenderer != null)
        {
          int starPos = textRenderer.Value.IndexOf('[');
          int finishPos = textRenderer.Value.IndexOf(']');

          if (starPos >= 0 && finishPos >= 0)
          {
            result = textRenderer.Value.Substring(starPos + 1, finishPos - starPos - 1);
          }
        }
      }
      return result;
    }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      // The logarithmic flag, the value range and the thematic layer are not written; only these
      // settings round-trip through the serialization constructor.
      base.GetObjectData(info, context);
      info.AddValue("Colors", this._colors);
      info.AddValue("GridFieldName", this._gridFieldName);
      info.AddValue("LevelsFieldName", this._levelsFieldName);
      info.AddValue("ToleranceFieldName", this._toleranceFieldName);
      info.AddValue("LevelLineSymbol", this._levelLineSymbol);
      info.AddValue("SourceCoordSysCode", this._sourceCoordSysCode);
      info.AddValue("DestCoordSysCode", this._destCoordSysCode);
    }
    #endregion

    #region Override methods.
    /// <summary>
    /// Bounds come from the grid field, not from the geometry; an object whose field does not hold
    /// a Grid throws.
    /// </summary>
    public override RectangleF GetBounds(MapObject mapObject)
    {
      var grid = mapObject[_gridFieldName] as Grid;
      if (grid == null) throw new Exception("Поле " + _gridFieldName + " не содержит Grid");
      return this.getBounds(grid);
    }

    /// <summary>
    /// Возвращает признак того, что отрисовщик может отобразить геометрию заданного типа.
    /// </summary>
    public override bool CanDraw(GeometryType geometryType)
    {
      // Any geometry type is accepted, because drawing uses only the grid field.
      return true;
    }

    public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
    {
      base.BeginDraw(thematicLayer, renderContext);
      _random = new Random();
      // Kept so that DrawObject can start the level-line symbol on this layer and read the map's
      // coordinate system from it.
      _thematicLayer = thematicLayer;
    }

    protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
    {
      var bounds = GetBounds(mapObject);
      // Mask modes only fill the grid's screen rectangle with the mask color, skipping the image
      // and the level lines.
      if (drawMode == DrawMode.Mask || drawMode == DrawMode.MaskSmoothed)
      {
        graphics.FillRectangle(new SolidBrush(this.RenderContext.MaskColor), bounds);
        graphics.Flush();
        return;
      }

      var grid = (Grid)mapObject[_gridFieldName];

      // When useMinMaxValue is true, the object must also carry maxValue and minValue as doubles;
      // the unboxing casts throw for any other type.
      _useMinMaxValue = mapObject.Semantics.TryGetValue("useMinMaxValue", false);
      if (_useMinMaxValue)
      {
        _maxValue = (double)mapObject["maxValue"];
        _minValue = (double)mapObject["minValue"];
      }
      drawGrid(graphics, grid, true);

      //Рисуем уровни
      if (_levelLineSymbol != null)
      {
        // The levels field holds doubles packed as bytes, and the tolerance field must be a boxed
        // double.
        var levelsArray = DoubleFromByte((byte[])mapObject[this._levelsFieldName]);
        var tolerance = (double)mapObject[this._toleranceFieldName];
        var sourceCoordSysCode = this._sourceCoordSysCode;
        // The source system comes from the object's layer when it has one, otherwise from the
        // configured code. The map system comes from the thematic map when one is present.
        if (mapObject.Layer != null)
        {
          sourceCoordSysCode = mapObject.Layer.Source.CoordSystem.Code;
        }
        var destCoordSysCode = this._destCoordSysCode;
        if (this._thematicLayer != null)
        {
          if (this._thematicLayer.ThematicMap != null)
            destCoordSysCode = _thematicLayer.ThematicMap.Map.CoordSystem.Code;
        }
        else
        {
          // Without a thematic layer, an empty one is created and kept, so the symbol's BeginDraw
          // below gets a layer.
          _thematicLayer = new ThematicLayer();
        }
        // Level lines are computed in grid coordinates and reprojected only when the two codes
        // differ.
        var levelLines = GridOp.GetLevelLines(grid, levelsArray, tolerance);
        if (sourceCoordSysCode != destCoordSysCode)
        {
          GeoTransform coordTransform = GeoTransform.FromCodes(sourceCoordSysCode, destCoordSysCode);
          coordTransform.Transform(levelLines);
        }
        string levelFieldName = this.getLevelFieldName(_levelLineSymbol);

        // One BeginDraw/Draw/EndDraw sequence of the symbol wraps all level lines of this object
        // and uses this renderer's context.
        _levelLineSymbol.BeginDraw(_thematicLayer, this.RenderContext);
        for (int i = 0; i < levelLines.Length; i++)
        {
          var levelLine = new MapObject(levelLines[i]);
          if (!string.IsNullOrEmpty(levelFieldName))
          {
            // Line i is labeled with levelsArray[i], so each line is paired with the level at the
            // same index.
            levelLine[levelFieldName] = levelsArray[i];
          }
          this._levelLineSymbol.Draw(levelLine, drawMode);
        }
        this._levelLineSymbol.EndDraw();
      }
      graphics.Flush();
    }

    protected override void CopyPropertiesFrom(InterMapObject source)
    {
      base.CopyPropertiesFrom(source);
      Renderer_Grid renderer = source as Renderer_Grid;
      // The colors array, the level symbol and the strings are taken by reference, and the
      // logarithmic flag is not copied.
      if (renderer == null) throw new Exception("Источник не является объектом Renderer_Grid");
      this._colors = renderer._colors;
      this._gridFieldName = renderer._gridFieldName;
      this._levelsFieldName = renderer._levelsFieldName;
      this._toleranceFieldName = renderer._toleranceFieldName;
      this._levelLineSymbol = renderer._levelLineSymbol;
      this._sourceCoordSysCode = renderer._sourceCoordSysCode;
      this._destCoordSysCode = renderer._destCoordSysCode;
    }

    /// <summary>
    /// Создает тестовое изображение.
    /// </summary>
    /// <returns>Тестовое изображение.</returns>
    public override Bitmap CreatePreview(int width, int height, DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer, IPlacer placer, IViewTransform viewTransform)
    {
      // A sample 5×5 grid of random values from 0 to 99, spanning width × height with start (0,
      // height) and end (width, 0).
      Grid grid = new Grid(new Size(5, 5));
      Random rnd = new Random();
      grid.StartPoint = new PointD(0, height);
      grid.EndPoint = new PointD(width, 0);
      for (int i = 0; i < grid.Width; i++)
      {
        for (int j = 0; j < grid.Height; j++)
        {
          grid[i, j] = rnd.Next(0, 100);
        }
      }

      Bitmap result = new Bitmap(width, height);
      using (Graphics graphics = Graphics.FromImage(result))
      {
        graphics.Clear(Color.White);
        this.drawGrid(graphics, grid, false);
        // When a level symbol is set, it draws a horizontal line across the middle with 5 pixels
        // of margin, labeled 50 when the symbol's text names a level column.
        if (_levelLineSymbol != null)
        {
          Primitive polyline = new Primitive(GeometryType.Polyline);
          Part part = new Part();

          part.AddPoint(new PointF(5, height / 2));
          part.AddPoint(new PointF(width - 5, height / 2));
          polyline.AddPart(part);

          // The DataTable supplies the row, so the level column exists before its value is set.
          DataTable dataTable = new DataTable();
          string levelFieldName = getLevelFieldName(_levelLineSymbol);
          if (!string.IsNullOrEmpty(levelFieldName))
          {
            dataTable.Columns.Add(levelFieldName);
          }
          RenderContext renderContext = new RenderContext(graphics, Color.Gray, placer, viewTransform);
          this._levelLineSymbol.BeginDraw(thematicLayer, renderContext);
          var polylineObject = new MapObject(polyline, dataTable.NewRow());
          if (!string.IsNullOrEmpty(levelFieldName))
          {
            polylineObject[levelFieldName] = 50;
          }
          _levelLineSymbol.Draw(polylineObject, drawMode);
          this._levelLineSymbol.EndDraw();
        }
      }
      return result;
    }
    #endregion
  }

  /// <summary>
  /// Отрисовщик матрицы логарифмический.
  /// </summary>
  [Serializable]
  public class Renderer_Grid_Log : Renderer_Grid
  {
    public Renderer_Grid_Log()
    {
      _isLog = true;
    }

    protected Renderer_Grid_Log(System.Runtime.Serialization.SerializationInfo information, System.Runtime.Serialization.StreamingContext context)
      : base(information, context)
    {
      // The base constructor clears the flag, so it is set again here.
      _isLog = true;
    }

    #region INamedObject Management ..................................................
    public override string Name
    {
      get
      {
        return "Отрисовщик матрицы (логарифмический)";
      }
    }
    #endregion
  }
}
