/*
 * Draws region objects by filling their outline and layering further decoration on top, in this
 * order: a solid or hatched fill, tiles or a scatter of a point symbol, clipped parallel stroke
 * lines, an outline pen, a highlight, and finally a line symbol along the border. A draw pass
 * calls BeginDraw once to build the shared brush and pen and start the symbols, then DrawObject
 * for each object, then EndDraw to dispose what BeginDraw made. The fill colour can come from each
 * object's semantic field instead of BrushColor. The class also covers serialization, deep
 * copying, remapping its symbols to a project's symbols on paste (after which they are not
 * disposed here), and forwarding redraw requests raised by its own symbols.
 */
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Renderer that fills the object's outline with a color or a symbol.
    /// </summary>
    [Serializable]
    public sealed class Renderer_Fill : Renderer, IPen
    {
        private const int SELECTED_PATTERN_SIZE = 16;
        private const int SELECTED_PATTERN_LINE_WIDTH = 1;
        private const int SELECTED_PATTERN_LINE_STEP = 8;

        /// <summary>
        /// One editor control is shared by every instance; the UserControl getter rebinds it to
        /// whichever renderer asked last.
        /// </summary>
        private static UI.Renderer_Fill_UC userControl;

        #region Constructors

        /// <summary>
        /// Create a new default instance. BrushColor is white, PenColor is black.
        /// </summary>
        public Renderer_Fill()
        {
            // Starts as the identity matrix, so fills are unrotated and unshifted until FillMatrix
            // is set.
            _FillMatrix = new Matrix();

            // The delegate is kept in a field so that ReleaseUnmanagedResources can unsubscribe
            // the same instance it subscribed.
            interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
            InterMapObject.NeedDraw += interMapObject_NeedDraw;
        }

        #endregion

        #region Serialization

        private Renderer_Fill(SerializationInfo information, StreamingContext context) : base(information, context)
        {
            // Keys here match the names written by GetObjectData. A stored or fallback 0 gives a
            // fully transparent colour, and BeginDraw then creates no solid brush for it.
            _BrushColor = Color.FromArgb(information.TryGetValue("Color", 0));

            _PenColor = Color.FromArgb(information.TryGetValue("PenColor", 0));

            information.TryGetValue("FillColorFieldName", ref _FillColorFieldName);

            information.TryGetValue("LineSymbol", ref _LineSymbol);
            information.TryGetValue("PenWidth", ref _PenWidth);

            // A missing key falls back to 0, which casts to DashStyle.Solid.
            _DashStyle = (DashStyle) information.TryGetValue("DashStyle", 0);

            // GetObjectData writes DashPattern only for custom dashes, so it is read back only in
            // that case and otherwise keeps its default of { 1, 1 }.
            if (_DashStyle == DashStyle.Custom)
            {
                information.TryGetValue("DashPattern", ref _DashPattern);
            }

            information.TryGetValue("PointSymbol", ref _PointSymbol);
            information.TryGetValue("Space", ref _Space);
            information.TryGetValue("DoFillSymbols", ref _DoFillSymbols);
            information.TryGetValue("DoFillLines", ref _DoFillLines);
            information.TryGetValue("StrokeSymbol", ref _StrokeSymbol);
            information.TryGetValue("StrokeDistance", ref _StrokeDistance);
            information.TryGetValue("Random", ref _Random);
            information.TryGetValue("RandomRatio", ref _RandomRatio);

            // -1 marks "no hatch", because a nullable enum is stored as a plain int; any other
            // value is cast back to a HatchStyle.
            int hatch = information.TryGetValue("HatchStyle", -1);
            if (hatch == -1)
            {
                HatchStyle = null;
            }
            else
            {
                HatchStyle = (HatchStyle)hatch;
            }

            // The matrix is rebuilt here with the helper that GetObjectData uses to write it.
            _FillMatrix = DeserializeMatrix(information);

            // Deserialization skips the public constructor, so the NeedDraw subscription has to be
            // repeated here.
            interMapObject_NeedDraw = new EventHandler(InterMapObject_NeedDraw);
            InterMapObject.NeedDraw += interMapObject_NeedDraw;
        }


        #endregion

        #region Destructor and Dispose

        /// <summary>
        /// Destructor
        /// </summary>
        ~Renderer_Fill()
        {
            ReleaseUnmanagedResources();
        }

        /// <summary>
        /// Shared by Dispose and the finalizer. Symbols are disposed only while this renderer still
        /// owns them; once OnPaste has handed them to a project, _SymbolsShared keeps them alive.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            InterMapObject.NeedDraw -= interMapObject_NeedDraw;

            _SolidBrush?.Dispose();

            _TempPen?.Dispose();

            _FillMatrix?.Dispose();
            if (!_SymbolsShared)
            {
                _LineSymbol?.Dispose();
                _PointSymbol?.Dispose();
                _StrokeSymbol?.Dispose();
            }
        }

        /// <summary>
        /// Releases resources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            ReleaseUnmanagedResources();
            // Cleanup has already run, so the finalizer is suppressed to avoid releasing
            // everything a second time.
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Invoked when renderer was pasted into collection
        /// </summary>
        /// <param name="collection">Collection to which you are pasting renderer</param>
        public override void OnPaste(InterMapCollection collection)
        {
            // Each symbol is first swapped for the project's symbol with the same Id, when one of
            // the right type exists. Only symbols still missing from the project are pasted into
            // it, so the project ends up holding every symbol this renderer refers to.
            base.OnPaste(collection);
            if (_LineSymbol != null)
            {
                if (collection.OwnerProject.Symbols[_LineSymbol.Id] is LineSymbol lineSymbol)
                {
                    _LineSymbol = lineSymbol;
                }
            }

            if (_PointSymbol != null)
            {
                if (collection.OwnerProject.Symbols[_PointSymbol.Id] is PointSymbol pointSymbol)
                {
                    _PointSymbol = pointSymbol;
                }
            }

            if (_StrokeSymbol != null)
            {
                if (collection.OwnerProject.Symbols[_StrokeSymbol.Id] is LineSymbol lineSymbol)
                {
                    _StrokeSymbol = lineSymbol;
                }
            }


            if (_LineSymbol != null && !collection.OwnerProject.Symbols.Contains(_LineSymbol))
            {
                collection.OwnerProject.Symbols.Paste(_LineSymbol);
            }

            if (_PointSymbol != null && !collection.OwnerProject.Symbols.Contains(_PointSymbol))
            {
                collection.OwnerProject.Symbols.Paste(_PointSymbol);
            }

            if (_StrokeSymbol != null && !collection.OwnerProject.Symbols.Contains(_StrokeSymbol))
            {
                collection.OwnerProject.Symbols.Paste(_StrokeSymbol);
            }

            // The symbols now belong to the project, so this renderer does not dispose them.
            _SymbolsShared = true;
        }

        /// <exclude />
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            // The cast assumes the source is also a Renderer_Fill; any other type throws
            // InvalidCastException.
            Renderer_Fill otherRenderer = (Renderer_Fill)source;

            _BrushColor = otherRenderer._BrushColor;
            HatchStyle = otherRenderer.HatchStyle;
            _FillColorFieldName = otherRenderer._FillColorFieldName;

            _PenColor = otherRenderer._PenColor;
            _PenWidth = otherRenderer._PenWidth;

            _DashStyle = otherRenderer._DashStyle;
            _DashPattern = otherRenderer._DashPattern;

            // The matrix and symbols are cloned so that the copy owns separate instances, and
            // disposing one renderer leaves the other intact. A symbol that is null in the source
            // leaves this renderer's current symbol unchanged.
            _FillMatrix = otherRenderer._FillMatrix.Clone();

            _Space = otherRenderer._Space;

            _DoFillSymbols = otherRenderer._DoFillSymbols;
            _DoFillLines = otherRenderer._DoFillLines;

            _Random = otherRenderer._Random;
            _RandomRatio = otherRenderer._RandomRatio;

            _StrokeDistance = otherRenderer._StrokeDistance;

            if (otherRenderer._LineSymbol != null)
            {
                _LineSymbol = otherRenderer._LineSymbol.CreateClone() as LineSymbol;
            }

            if (otherRenderer._PointSymbol != null)
            {
                _PointSymbol = otherRenderer._PointSymbol.CreateClone() as PointSymbol;
            }

            if (otherRenderer._StrokeSymbol != null)
            {
                _StrokeSymbol = otherRenderer._StrokeSymbol.CreateClone() as LineSymbol;
            }
        }

        /// <summary>
        /// Get a string representation of the object.
        /// </summary>
        /// <returns>a string representation of the object</returns>
        public override string ToString()
        {
            return "Заливка";
        }

        /// <summary>
        /// Check if the renderer can draw a primitive type.
        /// </summary>
        /// <param name="primitiveType">a primitive type to check</param>
        /// <returns>True for regions</returns>
        public override bool CanDraw(GeometryType primitiveType)
        {
            // Only GeoRegion geometry has an outline that can be filled; every other type is
            // refused.
            return primitiveType == GeometryType.GeoRegion;
        }

        /// <summary>
        /// Start drawing objects.
        /// </summary>
        /// <param name="thematicLayer">a thematic layer</param>
        /// <param name="renderContext">Process context</param>
        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            base.BeginDraw(thematicLayer, renderContext);

            // The brush starts with an empty colour because _FillSolid sets its colour again for
            // each object, which may use a per-object field colour. A transparent BrushColor means
            // no brush, and DrawObject then skips the solid and hatched fill.
            if (BrushColor.A > 0)
            {
                _SolidBrush = new SolidBrush(Color.Empty);
            }

            // The outline pen exists only when it would be visible: non-zero alpha and a positive
            // width.
            if (_PenColor.A > 0 && _PenWidth > 0)
            {
                _TempPen = new Pen(_PenColor, _PenWidth);
                _TempPen.DashStyle = _DashStyle;

                if (_DashStyle == DashStyle.Custom)
                {
                    _TempPen.DashPattern = _DashPattern;
                }
                // A miter limit of 2 keeps sharp corners of the outline from spiking far past the
                // vertex.
                _TempPen.MiterLimit = 2;
            }

            _LineSymbol?.BeginDraw(thematicLayer, renderContext);

            // The stroke symbol is started only when line filling is on; EndDraw checks the same
            // flag before ending it.
            if (_DoFillLines)
            {
                _StrokeSymbol?.BeginDraw(thematicLayer, renderContext);
            }
        }

        /// <summary>
        /// Chooses whether clipping is needed, fetches the prepared geometry, builds one
        /// GraphicsPath from it, and layers the enabled fills on that path. The path is disposed
        /// before the outline line symbol draws the object.
        /// </summary>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            bool needClip;
            // Clipping is requested when something can spill past the outline: randomly scattered
            // symbols or stroke lines. needClip is passed to PrepareGeometry.
            if (_DoFillSymbols && _PointSymbol != null && _Random)
            {
                needClip = true;
            }
            else if (_DoFillLines && _StrokeSymbol != null)
            {
                needClip = true;
            }
            else
            {
                needClip = false;
            }

            var geometry = PrepareGeometry(mapObject, RenderContext, needClip);
            if (geometry == null)
            {
                return;
            }

            using (GraphicsPath path = _GeneratePath(geometry))
            {
                // A path whose bounds are under half a pixel in both width and height is skipped,
                // so specks produce no fill, outline or line symbol at all.
                if (_CheckIsSmall(path))
                {
                    return;
                }

                // draw solid color
                if (_SolidBrush != null && drawMode != DrawMode.Highlight)
                {
                    _FillSolid(graphics, mapObject, drawMode, path);
                }

                // draw fill symbols
                if (_DoFillSymbols && _PointSymbol != null)
                {
                    _FillSymbols(graphics, mapObject, drawMode, path);
                }

                // draw fill lines
                if (_DoFillLines && _StrokeSymbol != null)
                {
                    _FillLines(graphics, mapObject, drawMode, path, geometry);
                }

                // draw outline
                if (_TempPen != null)
                {
                    _DrawPath(graphics, mapObject, drawMode, path);
                }

                if (drawMode == DrawMode.Highlight)
                {
                    _DrawHighlight(graphics, mapObject, drawMode, path);
                }
            }

            // draw outline symbol
            _LineSymbol?.Draw(mapObject, drawMode);
        }

        /// <summary>
        /// End drawing.
        /// </summary>
        public override void EndDraw()
        {
            base.EndDraw();

            // The brush and pen are released and set to null, so a later pass starts clean and
            // DrawObject's null checks skip them if BeginDraw has not run.
            if (_SolidBrush != null)
            {
                _SolidBrush.Dispose();
                _SolidBrush = null;
            }

            if (_TempPen != null)
            {
                _TempPen.Dispose();
                _TempPen = null;
            }

            _LineSymbol?.EndDraw();

            if (_DoFillLines)
            {
                _StrokeSymbol?.EndDraw();
            }
        }

        /// <inheritdoc />
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Colours are stored as ARGB ints, and DashPattern only for custom dashes, to match
            // the deserialization constructor.
            info.AddValue("Color", _BrushColor.ToArgb());
            info.AddValue("FillColorFieldName", _FillColorFieldName);

            info.AddValue("LineSymbol", _LineSymbol);
            info.AddValue("PenColor", _PenColor.ToArgb());
            info.AddValue("PenWidth", _PenWidth);

            info.AddValue("DashStyle", (int)_DashStyle);
            if (_DashStyle == DashStyle.Custom)
            {
                info.AddValue("DashPattern", _DashPattern);
            }

            info.AddValue("PointSymbol", _PointSymbol);
            SerializeMatrix(_FillMatrix, info);
            info.AddValue("Space", _Space);
            info.AddValue("DoFillSymbols", _DoFillSymbols);
            info.AddValue("DoFillLines", _DoFillLines);

            info.AddValue("StrokeDistance", _StrokeDistance);
            info.AddValue("StrokeSymbol", _StrokeSymbol);

            info.AddValue("Random", _Random);
            info.AddValue("RandomRatio", _RandomRatio);

            // A null HatchStyle is written as -1, which the deserialization constructor maps back
            // to null.
            if (HatchStyle == null)
            {
                info.AddValue("HatchStyle", -1);
            } else
                info.AddValue("HatchStyle", (int)HatchStyle);
        }

        /// <summary>
        /// Return empty rectangle
        /// </summary>
        /// <param name="mapObject">the object to analyze</param>
        /// <returns>Empty rectangle</returns>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            // Always an empty rectangle, whatever the object.
            return RectangleF.Empty;
        }

        /// <summary>
        /// Set mapObject's FillColorFieldName value to fillColor
        /// </summary>
        public void SetMapObjectFillColor(MapObject mapObject, Color fillColor)
        {
            // The field name accepts either "[Name]" or a bare name. For example, "[ Colour ]"
            // writes to the field Colour, while "Colour" with no brackets is used as it is.
            if (_FillColorFieldName == null)
            {
                throw new Exception();
            }

            // The match is not anchored, so brackets anywhere in the string are enough for the
            // inner word to be used.
            Match fieldMatch = Regex.Match(_FillColorFieldName, @"\[\s*(?<FieldName>\w+)\s*\]");
            mapObject[fieldMatch.Success ? fieldMatch.Groups["FieldName"].Value : _FillColorFieldName] = fillColor;
        }

        #region Private _Draw methods

        /// <summary>
        /// Each part becomes its own polygon in one path. Parts with two points or fewer are left
        /// out, since they enclose no area.
        /// </summary>
        private GraphicsPath _GeneratePath(Primitive geometry)
        {
            GraphicsPath path = new GraphicsPath();
            foreach (Part part in geometry)
            {
                if (part.Count > 2) //Если угол не спрямился в 1 точку
                {
                    path.AddPolygon(part.Points);
                }
            }

            return path;
        }

        private bool _CheckIsSmall(GraphicsPath path)
        {
            RectangleF bounds = path.GetBounds();
            // Both sides have to be under 0.5 for the path to count as small; a thin sliver that
            // is long in one direction is still drawn.
            return bounds.Width < 0.5f && bounds.Height < 0.5f;
        }

        private void _FillSolid(Graphics graphics, MapObject mapObject, DrawMode drawMode, GraphicsPath path)
        {
            //BrushColor or color in field
            //FillColorFieldName may be set to "[FieldName]"
            //example  [Проект_Цвет]
            Color fillColor = BrushColor;
            // A null field name becomes "", which fails the match and leaves colorField null, so
            // BrushColor is used.
            Match fieldMatch = Regex.Match(_FillColorFieldName ?? "", @"\[\s*(?<FieldName>\w+)\s*\]");
            string colorField = fieldMatch.Success ? fieldMatch.Groups["FieldName"].Value : _FillColorFieldName;
            // The key has to exist, compared with exact string equality, before any conversion is
            // tried. The stored value is then read as a Color, then an int ARGB, then a string. A
            // value that none of these parse into keeps BrushColor.
            if (colorField != null && mapObject.Semantics.Any(pair => pair.Key.Equals(colorField)))
            { 
                if (mapObject.Semantics.TryGetValue(colorField, out Color tempcolor))
                {
                    fillColor = tempcolor;
                }
                else if (mapObject.Semantics[colorField] is int && mapObject.Semantics.TryGetValue(colorField, out int TempValueColor))
                {
                    fillColor = Color.FromArgb(TempValueColor);
                }
                else if (mapObject.Semantics.TryGetValue(colorField, out string hex))
                {
                    hex = hex.Trim();
                    // "#FF8000" gives red 255, green 128 and blue 0, fully opaque. Only the six
                    // digits after "#" are read, so any further characters such as alpha digits
                    // are ignored, and a non-hex pair leaves BrushColor in place.
                    if (hex.StartsWith("#") && hex.Length >= 7)
                    {
                        var ok = int.TryParse(hex.Substring(1, 2), NumberStyles.AllowHexSpecifier, null, out int red);
                        ok &= int.TryParse(hex.Substring(3, 2), NumberStyles.AllowHexSpecifier, null, out int green);
                        ok &= int.TryParse(hex.Substring(5, 2), NumberStyles.AllowHexSpecifier, null, out int blue);
                        if (ok)
                        {
                            fillColor = Color.FromArgb(red, green, blue);
                        }
                    }
                    else if (hex.StartsWith("rgba", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var regex = new Regex(@"^rgba?\((\d+),\s*(\d+),\s*(\d+)(?:,\s*(\d*(?:\.\d+)?))?\)$");
                        var match = regex.Match(hex);
                        // The alpha number is parsed with "." as the decimal separator whatever
                        // the current culture, so "50.5" parses the same way everywhere.
                        var nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
                        if (match.Success)
                        {
                            int red = int.Parse(match.Groups[1].Value);
                            int green = int.Parse(match.Groups[2].Value);
                            int blue = int.Parse(match.Groups[3].Value);
                            string alphaText = match.Groups[4].Value;
                            // When the fourth number is missing, the colour is opaque. Otherwise
                            // the number is read as a percentage of 255, so "50" gives alpha 127.
                            // A value above 100 is capped at 255.
                            int alpha = string.IsNullOrEmpty(alphaText)
                                ? 255
                                : Math.Min(255, (int)(double.Parse(alphaText, nfi) / 100.0 * 255));
                            fillColor = Color.FromArgb(alpha, red, green, blue);
                        }
                     }
                }
            }

            // A hatch uses the resolved colour as foreground and an empty background, so the gaps
            // between hatch lines stay unpainted.
            if (HatchStyle != null)
            {
                using (HatchBrush br = new HatchBrush(HatchStyle.Value, GetColorForMode(fillColor, drawMode), Color.Empty))
                    graphics.FillPath(br, path);
            }
            else
            {
                // The brush made once in BeginDraw is recoloured here for each object instead of
                // being created again.
                _SolidBrush.Color = GetColorForMode(fillColor, drawMode);
                graphics.FillPath(_SolidBrush, path);
            }
        }

        private void _FillSymbols(Graphics graphics, MapObject mapObject, DrawMode drawMode, GraphicsPath path)
        {
            // Mask modes draw no point symbols.
            if (drawMode == DrawMode.Mask || drawMode == DrawMode.MaskSmoothed)
            {
                return;
            }

            // A point object at the world position of the pixel origin, carrying a copy of the
            // object's semantics, is built so the symbol can render a bitmap that depends on the
            // object's data.
            MapObject virtualObject = new MapObject(
                PrimitiveFactory.Point(PointToWorld(PointF.Empty)), mapObject.Semantics.Clone()
                );

            Bitmap symbolBitmap = _PointSymbol.CreateBitmap(virtualObject, drawMode, ThematicLayer);
            if (symbolBitmap != null)
            {
                // The symbol is redrawn at the top-left of a blank bitmap of size _Space, so each
                // tile cell is exactly Space in size. A symbol larger than Space is cropped, and a
                // smaller one leaves transparent spacing around it.
                Bitmap fixedSymbolBitmap = new Bitmap(_Space.Width, _Space.Height);
                using (Graphics g = Graphics.FromImage(fixedSymbolBitmap))
                {
                    g.DrawImage(symbolBitmap, 0, 0);
                }
                symbolBitmap.Dispose();
                symbolBitmap = fixedSymbolBitmap;

                if (_Random)
                {
                    // The container restores the clip and transform changed below when
                    // EndContainer runs.
                    GraphicsContainer container = graphics.BeginContainer();
                    graphics.SetClip(path, CombineMode.Intersect);
                    // Symbols are placed in fill space. The path bounds are therefore mapped
                    // through the inverse matrix, and the axis-aligned box of the four mapped
                    // corners is taken, so that the grid covers the whole region after rotation.
                    graphics.MultiplyTransform(_FillMatrix);

                    RectangleF bounds = path.GetBounds();

                    // Determine rotated bound rectangle
                    PointF p0 = new PointF(bounds.Left, bounds.Top);
                    PointF p1 = new PointF(bounds.Right, bounds.Top);
                    PointF p2 = new PointF(bounds.Right, bounds.Bottom);
                    PointF p3 = new PointF(bounds.Left, bounds.Bottom);
                    PointF[] points = new PointF[] { p0, p1, p2, p3 };

                    using (Matrix invertedMatrix = new Matrix())
                    {
                        invertedMatrix.Multiply(_FillMatrix);
                        invertedMatrix.Invert();
                        invertedMatrix.TransformPoints(points);
                    }

                    p0 = points[0]; p1 = points[1]; p2 = points[2]; p3 = points[3];
                    float left = (float)Math.Min(Math.Min(p0.X, p1.X), Math.Min(p2.X, p3.X));
                    float top = (float)Math.Min(Math.Min(p0.Y, p1.Y), Math.Min(p2.Y, p3.Y));
                    float right = (float)Math.Max(Math.Max(p0.X, p1.X), Math.Max(p2.X, p3.X));
                    float bottom = (float)Math.Max(Math.Max(p0.Y, p1.Y), Math.Max(p2.Y, p3.Y));
                    bounds = new RectangleF(left, top, right - left, bottom - top);

                    // With a 32x32 cell and RandomRatio 0.25, each tile is moved by an offset from
                    // -8 up to 7 on each axis, because Random.Next excludes its upper bound.
                    int maxRandomX = (int)(symbolBitmap.Width * _RandomRatio);
                    int maxRandomY = (int)(symbolBitmap.Height * _RandomRatio);

                    // A grid step equals the cell size, and each tile is drawn at its jittered
                    // position truncated to whole pixels. The clip set above cuts off tiles that
                    // fall outside the outline.
                    for (float x = bounds.Left; x < bounds.Right; x += symbolBitmap.Width)
                    {
                        for (float y = bounds.Top; y < bounds.Bottom; y += symbolBitmap.Height)
                        {
                            float randX = x + Renderer.Random.Next(-maxRandomX, maxRandomX);
                            float randY = y + Renderer.Random.Next(-maxRandomY, maxRandomY);
                            graphics.DrawImage(symbolBitmap, (int) randX, (int) randY);
                        }
                    }
                    graphics.EndContainer(container);
                }
                else
                {
                    // Without random placement, a texture brush tiles the cell. Multiplying the
                    // brush transform by the fill matrix sets the origin and orientation of the
                    // pattern.
                    using (TextureBrush texture = new TextureBrush(symbolBitmap))
                    {
                        texture.MultiplyTransform(_FillMatrix);
                        graphics.FillPath(texture, path);
                    }
                }
                // The cropped bitmap is disposed here; the symbol's own bitmap was already
                // disposed after it was copied.
                symbolBitmap.Dispose();
            }
        }

        private void _FillLines(Graphics graphics, MapObject mapObject, DrawMode drawMode, GraphicsPath path, Primitive geometry)
        {
            // The container undoes the graphics tuning and clip when the lines are done.
            GraphicsContainer container = graphics.BeginContainer();
            GraphicsHelper.TuneGraphics(graphics, drawMode);

            graphics.SetClip(path, CombineMode.Intersect);

            Primitive clippingRegion;
            // Stroke lines are built as horizontal lines in fill space. For a non-identity matrix,
            // a clone of the geometry is moved into that space with the inverse matrix, and the
            // original geometry is left untouched.
            if (_FillMatrix.IsIdentity)
            {
                clippingRegion = geometry;
            }
            else
            {
                clippingRegion = geometry.Clone();

                Matrix matrixInv = _FillMatrix.Clone();
                matrixInv.Invert();
                PrimitiveOp.Transform(clippingRegion, matrixInv);
                matrixInv.Dispose();
            }

            ExtentF extent = clippingRegion.Extent;

            Primitive template = new Primitive(GeometryType.GeoMultiLine, 0);
            // Lines start at the bottom of the extent, one every _StrokeDistance. An extent from Y
            // 0 to 25 with distance 10 gives lines at 0, 10 and 20. Each line spans the full width
            // of the extent.
            for (float y = extent.YMin; y < extent.YMax; y += _StrokeDistance)
            {
                Part part = new Part();
                part.Reserve(2);
                part.AddPoint(extent.XMin, y);
                part.AddPoint(extent.XMax, y);
                template.AddPart(part);
            }
            // Intersecting with the region cuts each line down to the parts inside the outline,
            // holes included.
            template = PrimitiveOp.Intersection(template, clippingRegion);

            if (_FillMatrix.IsIdentity == false)
            {
                // The finished lines are moved back out of fill space, so they take on the
                // matrix's rotation or shift.
                PrimitiveOp.Transform(template, _FillMatrix);
            }

            if (RenderContext?.ViewTransform != null)
            {
                // The lines are in the same pixel coordinates as the geometry. They are converted
                // to world coordinates here because the stroke symbol draws a map object.
                template = RenderContext.ViewTransform.PixelToWorld(template);
            }

            // The virtual object carries the original data row, so any data-driven styling of the
            // stroke symbol still sees this object's fields.
            MapObject virtualObject = new MapObject(template, mapObject.Semantics.DataRow);

            _StrokeSymbol.Draw(virtualObject, drawMode);

            graphics.EndContainer(container);
        }

        private void _DrawPath(Graphics graphics, MapObject mapObject, DrawMode drawMode, GraphicsPath path)
        {
            // The width is scaled only for this one draw and then put back; otherwise each object
            // would multiply the width again. For example, width 2 at scale 1.5 draws at 3 and
            // returns to 2.
            float oldPenWidth = _TempPen.Width;

            // Scaling is skipped in Web and Preview modes, so the outline keeps its nominal width
            // there.
            if (Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview)
            {
                _TempPen.Width *= CurrentScale;
            }
            _TempPen.Color = GetColorForMode(PenColor, drawMode);

            graphics.DrawPath(_TempPen, path);

            _TempPen.Width = oldPenWidth;
        }

        private void _DrawHighlight(Graphics graphics, MapObject mapObject, DrawMode drawMode, GraphicsPath path)
        {
            // The highlight uses the pen colour: a fill at alpha 64 (about a quarter opacity),
            // then a 2-pixel round-joined outline drawn over it.
            Color color = GetColorForMode(PenColor, drawMode);

            using (var brush = new SolidBrush(Color.FromArgb(64, color)))
                graphics.FillPath(brush, path);

            using (var pen = new Pen(color, 2))
            {
                pen.LineJoin = LineJoin.Round;
                graphics.DrawPath(pen, path);
            }
        }
        #endregion

        /// <summary>
        /// Lists each symbol this renderer refers to, followed by the symbols that symbol uses in
        /// turn. The same symbol can appear more than once if it is referenced twice.
        /// </summary>
        internal override Symbol[] UsedSymbols
        {
            get
            {
                List<Symbol> list = new List<Symbol>();

                if (_LineSymbol != null)
                {
                    list.Add(_LineSymbol);
                    list.AddRange(_LineSymbol.UsedSymbols);
                }

                if (_PointSymbol != null)
                {
                    list.Add(_PointSymbol);
                    list.AddRange(_PointSymbol.UsedSymbols);
                }

                if (_StrokeSymbol != null)
                {
                    list.Add(_StrokeSymbol);
                    list.AddRange(_StrokeSymbol.UsedSymbols);
                }

                return list.ToArray();
            }
        }

        /// <inheritdoc />
        public override UserControl UserControl {
            get
            {
                if (userControl == null)
                {
                    userControl = new UI.Renderer_Fill_UC();
                }

                userControl.Renderer = this;

                return userControl;
            }
        }

        /// <summary>
        /// The setter returns early on an unchanged value, so PropertyChanged is raised only on a
        /// real change. The other properties below follow the same rule.
        /// </summary>
        public Color BrushColor
        {
            get { return _BrushColor; }
            set
            {
                if (value == _BrushColor)
                {
                    return;
                }

                _BrushColor = value;
                OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>
        /// Gets or sets the line symbol to draw borders around the area.
        /// </summary>
        public LineSymbol LineSymbol
        {
            get
            {
                return _LineSymbol;
            }
            internal set
            {
                if (_LineSymbol != value)
                {
                    _LineSymbol = value;
                    OnPropertyChanged("LineSymbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets the outline pen color.
        /// </summary>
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

        /// <summary>
        /// Get or set the outline width in pixels.
        /// </summary>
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

        /// <summary>
        /// Get or seta  dash style of outline.
        /// </summary>
        public DashStyle DashStyle
        {
            get
            {
                return _DashStyle;
            }
            set
            {
                if (_DashStyle == value)
                {
                    return;
                }

                _DashStyle = value;
                OnPropertyChanged("DashStyle");
            }
        }

        public LineCap LineCapStyle
        {
            get
            {
                return _lineCapStyle;
            }
            set
            {
                if (_lineCapStyle == value)
                {
                    return;
                }

                _lineCapStyle = value;
                OnPropertyChanged("LineCapStyle");
            }
        }

        /// <summary>
        /// Get or set the custom dash pattern of outline.
        /// </summary>
        public float[] DashPattern
        {
            get
            {
                return _DashPattern;
            }
            set
            {
                if (_DashPattern != value)
                {
                    _DashPattern = value;
                    OnPropertyChanged("DashPattern");
                }
            }
        }

        /// <summary>
        /// Gets or sets the point symbol.
        /// </summary>
        public PointSymbol PointSymbol
        {
            get
            {
                return _PointSymbol;
            }
            internal set
            {
                if (_PointSymbol != value)
                {
                    _PointSymbol = value;
                    OnPropertyChanged("PointSymbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets a transformation matrix that determines the origin and the orientation of the fill.
        /// </summary>
        public Matrix FillMatrix
        {
            get
            {
                return _FillMatrix;
            }
            internal set
            {
                // The comparison is by reference, so changing the current matrix in place raises
                // no PropertyChanged. The same applies to DashPattern, whose array is also
                // compared by reference.
                if (_FillMatrix != value)
                {
                    _FillMatrix = value;
                    OnPropertyChanged("FillMatrix");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance between symbols of areal object.
        /// </summary>
        public Size Space
        {
            get
            {
                return _Space;
            }
            internal set
            {
                // Space also sets the size of each point-symbol cell in _FillSymbols.
                if (_Space != value)
                {
                    _Space = value;
                    OnPropertyChanged("Space");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to place point symbols along inner surface.
        /// </summary>
        public bool DoFillSymbols
        {
            get
            {
                return _DoFillSymbols;
            }
            internal set
            {
                if (_DoFillSymbols != value)
                {
                    _DoFillSymbols = value;
                    OnPropertyChanged("DoFillSymbols");
                }
            }
        }

        /// <summary>
        /// Get or set a value indicating whether to place line symbols along inner surface of area.
        /// </summary>
        public bool DoFillLines
        {
            get
            {
                return _DoFillLines;
            }
            internal set
            {
                if (_DoFillLines != value)
                {
                    _DoFillLines = value;
                    OnPropertyChanged("DoFillLines");
                }
            }
        }

        /// <summary>
        /// Gets or seta the stroke line symbol.
        /// </summary>
        public LineSymbol StrokeSymbol
        {
            get
            {
                return _StrokeSymbol;
            }
            internal set
            {
                if (_StrokeSymbol != value)
                {
                    _StrokeSymbol = value;
                    OnPropertyChanged("StrokeSymbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance between stroke lines.
        /// </summary>
        public float StrokeDistance
        {
            get
            {
                return _StrokeDistance;
            }
            internal set
            {
                if (_StrokeDistance != value)
                {
                    _StrokeDistance = value;
                    OnPropertyChanged("StrokeDistance");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to place symbols along inner surface off area in pseudorandom order.
        /// </summary>
        public bool Random
        {
            get
            {
                return _Random;
            }
            internal set
            {
                if (_Random != value)
                {
                    _Random = value;
                    OnPropertyChanged("Random");
                }
            }
        }

        public float RandomRatio
        {
            get
            {
                return _RandomRatio;
            }
            internal set
            {
                if (_RandomRatio != value)
                {
                    _RandomRatio = value;
                    OnPropertyChanged("RandomRatio");
                }
            }
        }

        public string FillColorFieldName
        {
            get
            {
                return _FillColorFieldName;
            }
            set
            {
                if (value == _FillColorFieldName)
                {
                    return;
                }
                // An empty string is rejected, but null is accepted and means that BrushColor is
                // always used.
                if (value == "")
                {
                    throw new ArgumentException("value");
                }

                _FillColorFieldName = value;
                OnPropertyChanged("FillColorFieldName");
            }
        }

        /// <summary>
        /// An auto property, so a change raises no PropertyChanged. A non-null value switches the
        /// solid fill to a hatch brush.
        /// </summary>
        public HatchStyle? HatchStyle { get; set; }

        #region Fields

        private Color _PenColor = Color.Black;
        private Color _BrushColor = Color.White;
        private float _PenWidth = 1f;
        private float[] _DashPattern = new float[] { 1f, 1f };
        /// <summary>
        /// The default cell of 32x32 pixels matches the default grid step for point symbols.
        /// </summary>
        private Size _Space = new Size(32, 32);
        private float _StrokeDistance = 10f;
        /// <summary>
        /// 0.25 lets random placement move each symbol by up to a quarter of the cell size.
        /// </summary>
        private float _RandomRatio = 0.25f;

        /// <summary>
        /// The brush and pen exist only between BeginDraw and EndDraw and are never serialized.
        /// </summary>
        [NonSerialized]
        private SolidBrush _SolidBrush;

        [NonSerialized]
        private Pen _TempPen;

        private LineSymbol _LineSymbol;
        private DashStyle _DashStyle;
        private PointSymbol _PointSymbol;
        private Matrix _FillMatrix;
        private bool _DoFillSymbols;
        private bool _DoFillLines;
        private LineSymbol _StrokeSymbol;
        private bool _Random;
        private string _FillColorFieldName;
        /// <summary>
        /// Set by OnPaste once the symbols belong to a project. While it is true,
        /// ReleaseUnmanagedResources leaves the symbols undisposed.
        /// </summary>
        private bool _SymbolsShared;

        private EventHandler interMapObject_NeedDraw;
        private LineCap _lineCapStyle;

        private void InterMapObject_NeedDraw(object sender, EventArgs e)
        {
            // Redraw requests are passed on only when the sender is one of this renderer's three
            // symbols; events from any other object are ignored.
            if (sender is Symbol)
            {
                if ((sender == _StrokeSymbol)
                    || (sender == _PointSymbol)
                    || sender == _LineSymbol
                    )
                {
                    OnNeedDraw();
                }
            }
        }
        #endregion
    }
}
