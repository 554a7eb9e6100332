/*
 * Draws map objects as lines, or polygon outlines, using a GDI+ pen, with optional point symbols
 * repeated along each line and separate symbols at its start and end. A draw pass runs in three
 * steps: BeginDraw builds a working pen from the stored pen, DrawObject is called for each object,
 * and EndDraw disposes that pen and ends the symbols' passes. DrawObject can shift each part
 * sideways first (OffsetedLines), strokes it, spaces the point symbols along it (DrawSymbols),
 * then places the end symbols (DrawSymbol). Settings round-trip through GetObjectData and the
 * serialization constructor under the same keys. The renderer also listens to the static NeedDraw
 * event so that changes to its symbols cause a redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.UI;
using Cylevo.InterMap.Geometry.Utilities;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Представляет линейный объект. Тип геометрии <see cref="MapObject"/>: <see cref="GeometryType.MultiLine"/>,
    /// <see cref="GeometryType.Polygon"/>.
    /// </summary>
    /// <remarks>
    /// Свойства объекта рисуются для каждой линии. При использовании объекта для рисования полигонов
    /// отображается только контур полигона.
    /// </remarks>
    /// 
    [Serializable]
    public sealed class Renderer_Line : Renderer, IPen
    {
        /// <summary>
        /// One editor control shared by every Renderer_Line instance; the UserControl getter binds
        /// it to whichever renderer asked last.
        /// </summary>
        private static Renderer_Line_UC userControl;

        /// <summary>
        /// Stored pen that holds the configured color, width, dash and caps; it is never drawn with
        /// directly and is only copied into _TempPen in BeginDraw.
        /// </summary>
        private Pen _Pen;
        /// <summary>
        /// Working pen, live only between BeginDraw and EndDraw; DrawObject scales its width and
        /// recolors it for each object. It stays null when the stored pen is invisible.
        /// </summary>
        private Pen _TempPen;
        private PointSymbol _StartSymbol;
        private PointSymbol _PointSymbol;
        private PointSymbol _FinishSymbol;
        /// <summary>
        /// Set by OnPaste once the symbols belong to the project's symbol collection; it stops
        /// ReleaseUnmanagedResources from disposing them.
        /// </summary>
        private bool _SymbolsShared;
        private bool _RotateSymbols = true;
        private float _SymbolStep = 10f;
        private float _SymbolStartSpace;
        private float _SymbolFinishSpace;
        /// <summary>
        /// Run lengths of drawn and skipped symbol slots, starting with drawn; the default {1,1}
        /// draws every other slot.
        /// </summary>
        private float[] _SymbolPattern = { 1, 1 };
        private float _Offset;
        private string _PenColorFieldName;

        /// <summary>
        /// The handler is kept in a field so that ReleaseUnmanagedResources removes the same
        /// delegate that the constructors added.
        /// </summary>
        private EventHandler interMapObject_NeedDraw;

        /// <summary>
        /// Direction from p1 to p2 in radians, in the range -π to π; DrawSymbols and DrawSymbol
        /// turn it into degrees for Matrix.Rotate.
        /// </summary>
        private static double VectorAngle(PointF p1, PointF p2)
        {
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        /// <summary>
        /// Euclidean distance between the points, e.g. (0,0) to (3,4) gives 5.
        /// </summary>
        private static float VectorLength(PointF p1, PointF p2)
        {
            double ac = Math.Pow(p2.X - p1.X, 2);
            double cb = Math.Pow(p2.Y - p1.Y, 2);
            return (float)Math.Sqrt(ac + cb);
        }

        /// <summary>
        /// Converts polar to Cartesian: angle 0 and length 5 give (5,0), angle π/2 gives about
        /// (0,5).
        /// </summary>
        private static PointF Vector(double angle, double length)
        {
            float x = (float)(length * Math.Cos(angle)), y = (float)(length * Math.Sin(angle));
            return new PointF(x, y);
        }

        /// <summary>
        /// Получает ломаные линии, описывающие линии смещенные относительно заданной ломаной.
        /// </summary>
        /// <param name="points">Массив точек, описывающих ломаную.</param>
        /// <param name="lineOffset">Расстояние линии смещения.</param>
        /// <param name="geometryType">Тип геометрии</param>
        /// <returns>Массив массив точек, описывающих смещенные линии.</returns>
        public static PointF[][] OffsetedLines(PointF[] points, float lineOffset, GeometryType geometryType)
        {
            // pts stays the caller's array unless a polygon ring must be closed, so the
            // zero-offset returns can hand back the input array itself.
            PointF[] pts = points;
            if (geometryType == GeometryType.Polygon)
            {
                // An open polygon ring gets a copy of its first point appended, so the shift also
                // covers the closing edge.
                if (points[0].X != points[points.Length - 1].X || points[0].Y != points[points.Length - 1].Y)
                {
                    pts = new PointF[points.Length + 1];
                    Array.Copy(points, pts, points.Length);
                    pts[pts.Length - 1] = new PointF(points[0].X, points[0].Y);
                }
            }
            // A zero offset, or a line whose total length is zero, returns the points unchanged as
            // a single part and is not passed to ShiftLine.
            if (lineOffset == 0)
                return new[] { pts };
            double length = 0;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                double dX = pts[i + 1].X - pts[i].X;
                double dY = pts[i + 1].Y - pts[i].Y;
                length += Math.Sqrt(dX * dX + dY * dY);
            }
            if (length == 0)
                return new[] { pts };
            // The third ShiftLine argument grows with the offset size: an offset of 3 gives 4 + 6
            // = 10, and -2.7 gives 4 + 5.4 = 9.4, which is truncated to 9.
            int fp = (int)(4 + 2 * Math.Abs(lineOffset));
            return LineUtilities.ShiftLine(pts, lineOffset, fp);
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Renderer_Line"/>.
        /// </summary>
        public Renderer_Line()
            : base()
        {
            // New renderers start with a one-unit black pen, while the field initializers set the
            // other symbol defaults.
            _Pen = new Pen(Color.Black);
            interMapObject_NeedDraw = InterMapObject_NeedDraw;
            InterMapObject.NeedDraw += interMapObject_NeedDraw;
        }

        /// <summary>
        /// Rebuilds the renderer from the keys that GetObjectData writes. If Color is missing it
        /// reads as ARGB 0, which has zero alpha, so BeginDraw creates no pen and only symbols are
        /// drawn.
        /// </summary>
        private Renderer_Line(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            _Pen = new Pen(Color.Black)
            {
                Color = Color.FromArgb(information.TryGetValue<int>("Color", 0)),
                Width = information.TryGetValue<float>("Width", 1),
                DashStyle = (DashStyle)information.TryGetValue<int>("DashStyle", 0),
            };
            // A dash pattern is stored only for Custom dashes, so it is read back only in that
            // case.
            if (_Pen.DashStyle == DashStyle.Custom)
            {
                _Pen.DashPattern = information.TryGetValue<float[]>("DashPattern", null);
            }
            // The cap style is applied to both ends of the pen here, because the LineCapStyle
            // setter is not used during deserialization.
            _lineCapStyle = (LineCap)information.TryGetValue<int>("LineCapStyle", (int)LineCap.Round);
            _Pen.SetLineCap(_lineCapStyle, _lineCapStyle, DashCap.Flat);

            // Field initializers run before this body, so _RotateSymbols = true, _SymbolStep = 10
            // and _SymbolPattern = {1,1} are the values these reads start from.
            information.TryGetValue("RotateSymbols", ref _RotateSymbols);
            information.TryGetValue("StartSymbol", ref _StartSymbol);
            information.TryGetValue("PointSymbol", ref _PointSymbol);
            information.TryGetValue("FinishSymbol", ref _FinishSymbol);
            information.TryGetValue("SymbolStep", ref _SymbolStep);
            information.TryGetValue("SymbolStartSpace", ref _SymbolStartSpace);
            information.TryGetValue("SymbolFinishSpace", ref _SymbolFinishSpace);
            information.TryGetValue("SymbolPattern", ref _SymbolPattern);
            information.TryGetValue("Offset", ref _Offset);
            // The deserialized renderer subscribes to NeedDraw just like one created with the
            // public constructor.
            interMapObject_NeedDraw = InterMapObject_NeedDraw;
            InterMapObject.NeedDraw += interMapObject_NeedDraw;
        }

        /// <summary>
        /// Выполняет освобождение неуправляемых ресурсов, связанных с объектом и при необходимости  -
        /// также освобождает управляемые ресурсы.
        /// </summary>
        ~Renderer_Line()
        {
            // Only the finalizer path; Dispose calls the same release and then suppresses
            // finalization.
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources()
        {
            // NeedDraw is static, so this subscription ties the renderer to the event until it is
            // removed here.
            InterMapObject.NeedDraw -= interMapObject_NeedDraw;
            if (_Pen != null)
                _Pen.Dispose();
            if (_TempPen != null)
                _TempPen.Dispose();
            // After a paste the symbols belong to the project and are left to it.
            if (_SymbolsShared)
                return;
            if (_StartSymbol != null)
                _StartSymbol.Dispose();
            if (_PointSymbol != null)
                _PointSymbol.Dispose();
            if (_FinishSymbol != null)
                _FinishSymbol.Dispose();
        }

        /// <summary>Освобождает все ресурсы, используемые средством отображения.</summary>
        public override void Dispose()
        {
            // Resources are released before base.Dispose runs, and finalization is suppressed so
            // that the release does not run a second time.
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        /// <summary>Обработчик вставки данного объекта из буфера обмена в коллекцию <paramref name="collection"/>.</summary>
        public override void OnPaste(InterMapCollection collection)
        {
            // Each symbol is first replaced by the project's instance with the same Id when the
            // lookup gives a PointSymbol, so pasted renderers share symbols that already exist.
            base.OnPaste(collection);
            if (_StartSymbol != null)
            {
                var ss = collection.OwnerProject.Symbols[_StartSymbol.Id] as PointSymbol;
                if (ss != null)
                    _StartSymbol = ss;
            }
            if (_PointSymbol != null)
            {
                var ss = collection.OwnerProject.Symbols[_PointSymbol.Id] as PointSymbol;
                if (ss != null)
                    _PointSymbol = ss;
            }
            if (_FinishSymbol != null)
            {
                var ss = collection.OwnerProject.Symbols[_FinishSymbol.Id] as PointSymbol;
                if (ss != null)
                    _FinishSymbol = ss;
            }
            // Symbols the project does not contain yet are added to it, so after a paste every
            // symbol lives in the project's collection.
            if (_StartSymbol != null && !collection.OwnerProject.Symbols.Contains(_StartSymbol))
                collection.OwnerProject.Symbols.Paste(_StartSymbol);
            if (_PointSymbol != null && !collection.OwnerProject.Symbols.Contains(_PointSymbol))
                collection.OwnerProject.Symbols.Paste(_PointSymbol);
            if (_FinishSymbol != null && !collection.OwnerProject.Symbols.Contains(_FinishSymbol))
                collection.OwnerProject.Symbols.Paste(_FinishSymbol);
            // From here on the project owns these symbols, and disposing this renderer no longer
            // disposes them.
            _SymbolsShared = true;
        }

        /// <summary>Присваивает свойствам данного объекта свойства другого объекта <see cref="Renderer_Line"/>.</summary>
        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);
            Renderer_Line rendererLine = source as Renderer_Line;
            if (rendererLine != null)
            {
                // The pen is cloned and the symbols get CreateClone copies, so the copy owns its
                // own instances and disposes them independently of the source.
                _Pen = rendererLine._Pen.Clone() as Pen;
                _RotateSymbols = rendererLine._RotateSymbols;
                if (rendererLine._StartSymbol != null)
                {
                    _StartSymbol = rendererLine._StartSymbol.CreateClone() as PointSymbol;
                }
                if (rendererLine._PointSymbol != null)
                {
                    _PointSymbol = rendererLine._PointSymbol.CreateClone() as PointSymbol;
                }
                if (rendererLine._FinishSymbol != null)
                {
                    _FinishSymbol = rendererLine._FinishSymbol.CreateClone() as PointSymbol;
                }
                _SymbolStep = rendererLine._SymbolStep;
                _SymbolStartSpace = rendererLine._SymbolStartSpace;
                _SymbolFinishSpace = rendererLine._SymbolFinishSpace;
                // The pattern array is assigned by reference, so both renderers point to the same
                // array until one of them is given a new one through the setter.
                _SymbolPattern = rendererLine._SymbolPattern;
                _Offset = rendererLine._Offset;
            }
        }

        /// <summary>
        /// Places _PointSymbol at even intervals along the polyline, beginning _SymbolStartSpace
        /// from its start and stopping _SymbolFinishSpace before its end. Slots are turned on or
        /// off according to _SymbolPattern. Callers call it only when _PointSymbol is set.
        /// </summary>
        private void DrawSymbols(Graphics graphics, PointF[] points, MapObject mapObject, DrawMode drawMode)
        {
            // Turns the run lengths into one flag per slot, truncating each entry to an int:
            // {2,1,3} becomes [on,on,off,on,on,on].
            int symbolsCount = _SymbolPattern.Sum(t => (int)t);
            bool[] spPattern = new bool[symbolsCount];
            int ind = 0;
            bool last = true;
            for (int i = 0; i < _SymbolPattern.Length; i++)
            {
                for (int j = 0; j < (int)_SymbolPattern[i]; j++)
                {
                    spPattern[ind] = last;
                    ind++;
                }
                last = !last;
            }
            float symbolStartSpace = _SymbolStartSpace;
            float symbolFinishSpace = _SymbolFinishSpace;
            float symbolStep = _SymbolStep;
            // Spacing is given in map units and scaled to the view, except in Web and Preview
            // modes, which use the raw values; DrawObject scales the pen width under the same
            // condition.
            if (Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview)
            {
                symbolStep *= CurrentScale;
                symbolStartSpace *= CurrentScale;
                symbolFinishSpace *= CurrentScale;
            }
            float[] partLength = new float[points.Length - 1];
            for (int i = 0; i < points.Length - 1; i++)
                partLength[i] = VectorLength(points[i], points[i + 1]);
            float r = 0;
            r += symbolStartSpace;
            int spInd = 0;
            // With a two-entry pattern the slot step is half of SymbolStep, so with the default
            // {1,1} and a step of 10 the slots fall every 5 and a symbol is drawn every 10.
            float stepNormal = symbolStep;
            if (_SymbolPattern.Length == 2)
                stepNormal /= 2;
            // The symbol is drawn at the view origin, and the graphics transform set up per slot
            // moves it into place. It gets a copy of the object's attributes.
            var mapObject2 = new MapObject(PrimitiveFactory.Point(PointToWorld(PointF.Empty)), mapObject.Semantics.Clone());
            for (int i = 0; i < points.Length - 1; i++)
            {
                // r is the distance from the start of segment i to the next slot; r0 then moves
                // through that segment one slot at a time.
                float r0 = r;
                double angle = VectorAngle(points[i], points[i + 1]);
                float curPar = partLength[i];
                // A segment shorter than the remaining distance just uses up part of it. For
                // example, if r is 7 and the segment is 4 long, the next segment starts with r =
                // 3.
                if (curPar < r)
                    r -= curPar;
                else
                {
                    PointF normal = Vector(angle, stepNormal);
                    // Both offsets are computed while angle is still in radians; it is turned into
                    // degrees only afterwards for Rotate.
                    PointF cur = Vector(angle, r);
                    PointF point = new PointF(points[i].X + cur.X, points[i].Y + cur.Y);
                    angle *= (180 / Math.PI);
                    while (true)
                    {
                        if (spPattern[spInd])
                        {
                            // The transform is saved and restored around each symbol so that the
                            // next slot and the rest of the drawing use the unchanged transform.
                            Matrix oldMatrix2 = graphics.Transform;
                            using (Matrix transMatrix = new Matrix())
                            {
                                transMatrix.Translate(point.X, point.Y);
                                if (_RotateSymbols)
                                    transMatrix.Rotate((float)angle);
                                graphics.MultiplyTransform(transMatrix);
                            }
                            _PointSymbol.Draw(mapObject2, drawMode);
                            graphics.Transform = oldMatrix2;
                        }
                        r0 += stepNormal;
                        point = new PointF(point.X + normal.X, point.Y + normal.Y);
                        spInd++;
                        if (spInd == spPattern.Length)
                            spInd = 0;
                        // Walks back from the last segment, subtracting segment lengths from the
                        // finish space, until kn is the segment where placement must stop and bb
                        // is the distance before that segment's end.
                        int kn = points.Length - 2;
                        float bb = symbolFinishSpace;
                        while (kn > 0 && bb > partLength[kn])
                        {
                            bb -= partLength[kn];
                            kn--;
                        }
                        // Once the next slot lies inside the finish space of the stop segment, the
                        // method returns, so no later segment receives a symbol.
                        if (curPar - r0 < bb && kn == i)
                            return;
                        // The slot position left over carries into the next segment. For segments
                        // 12 and 8 with a slot step of 5, slots fall at 0, 5 and 10, then 15 - 12
                        // = 3 is the first position on the second segment.
                        if (r0 >= curPar)
                        {
                            r = r0 - curPar;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one symbol at a view point, rotated by a radian angle when _RotateSymbols is set,
        /// keeping the graphics transform unchanged afterwards.
        /// </summary>
        private void DrawSymbol(PointSymbol symbol, PointF point, float angle, MapObject mapObject, Graphics graphics,
                                DrawMode drawMode)
        {
            Matrix oldMatrix = graphics.Transform;
            using (Matrix transMatrix = new Matrix())
            {
                transMatrix.Translate(point.X, point.Y);
                if (_RotateSymbols)
                    transMatrix.Rotate((float)(180 / Math.PI * angle));
                graphics.MultiplyTransform(transMatrix);
            }
            var mapObject2 = new MapObject(PrimitiveFactory.Point(PointToWorld(PointF.Empty)), mapObject.Semantics.Clone());
            symbol.Draw(mapObject2, drawMode);
            graphics.Transform = oldMatrix;
        }

        /// <summary>Возвращает строковое представление объекта.</summary>
        public override string ToString()
        {
            return "Линия";
        }

        /// <summary>
        /// Возвращает признак поддержки данным средством отображения объектов указанного типа геометрии.
        /// </summary>
        /// <returns>Если данное средство отображения поддерживает рисование объектов указанного типа,
        /// возвращается значение true, в противном случае - false.</returns>
        public override bool CanDraw(GeometryType geometryType)
        {
            return (geometryType == GeometryType.MultiLine);
        }

        /// <summary>
        /// Выполняет действия перед началом отображения объектов.
        /// </summary>
        /// <param name="thematicLayer">Тематичеcкий слой, к которому относится данный объект отображения.</param>
        /// <param name="renderContext">Контекст отображения.</param>
        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            base.BeginDraw(thematicLayer, renderContext);
            // A working pen is made only if the line is visible, meaning its alpha and width are
            // above zero; otherwise _TempPen stays null and DrawObject draws symbols alone.
            if (_Pen.Color.A > 0 && _Pen.Width > 0)
            {
                // The color is left empty here because DrawObject sets it for each object.
                _TempPen = new Pen(Color.Empty, _Pen.Width)
                {
                    DashStyle = _Pen.DashStyle
                };
                if (_TempPen.DashStyle == DashStyle.Custom)
                {
                    _TempPen.DashPattern = _Pen.DashPattern;
                }
                _TempPen.MiterLimit = 2;
                _TempPen.StartCap = _lineCapStyle;
                _TempPen.EndCap = _lineCapStyle;
            }
            // Each symbol that is set starts its own draw pass with the same layer and context,
            // and EndDraw ends those passes.
            if (_StartSymbol != null)
                _StartSymbol.BeginDraw(thematicLayer, renderContext);
            if (_PointSymbol != null)
                _PointSymbol.BeginDraw(thematicLayer, renderContext);
            if (_FinishSymbol != null)
                _FinishSymbol.BeginDraw(thematicLayer, renderContext);
        }

        /// <summary>Отображает объект.</summary>
        /// <param name="mapObject">Объект для отображения.</param>
        /// <param name="graphics">Графический контекст отображения.</param>
        /// <param name="drawMode">Режим отображения.</param>
        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            // simpleLine is true whenever a point symbol is set; with no point symbol and a
            // non-solid or missing working pen, it is also set when the object is much larger than
            // the view.
            bool simpleLine = _PointSymbol != null;
            if (_TempPen?.DashStyle != DashStyle.Solid && !simpleLine)
            {
                ExtentF mapObjectExtent = mapObject.Geometry.Extent;
                ExtentD drawBounds = RenderContext.ViewTransform.WorldRect;
                double excentricity = Math.Max(mapObjectExtent.Width, mapObjectExtent.Height);
                double rangeMax = Math.Max(drawBounds.Width, drawBounds.Height);
                // "Much larger" means the larger side of the object's extent is over 100 times the
                // larger side of the visible world rectangle. For example, an object 5000 wide in
                // a 40 by 30 view qualifies, because 5000 > 4000.
                if (excentricity > rangeMax * 100)
                    simpleLine = true;
            }
            Primitive primitive = PrepareGeometry(mapObject, RenderContext, simpleLine);
            if (primitive == null)
                return;
            // The offset is in map units and is multiplied by the current scale. Each part can
            // become several shifted parts, and these are collected into a new primitive of the
            // same geometry type.
            if (_Offset != 0)
            {
                float offset = _Offset * CurrentScale;
                Primitive primitiveOffseted = new Primitive(primitive.GeometryType, 0);
                foreach (var part in primitive)
                {
                    var resultPoints = OffsetedLines(part.Points, offset, primitive.GeometryType);
                    foreach (var points in resultPoints)
                        primitiveOffseted.AddPart(points);
                }
                primitive = primitiveOffseted;
            }
            using (GraphicsPath gpath = new GraphicsPath())
            {
                for (int i = 0; i < primitive.Count; i++)
                {
                    Part part = primitive[i];
                    gpath.Reset();
                    if (part.Count > 1)
                    {
                        if (mapObject.Geometry.GeometryType == GeometryType.MultiLine)
                            gpath.AddLines(part.Points);
                        if (mapObject.Geometry.GeometryType == GeometryType.Polygon)
                            gpath.AddPolygon(part.Points);
                    }
                    if (_TempPen != null)
                    {
                        // The color comes from the object's attribute named by PenColorFieldName
                        // when that field is set and holds a Color; otherwise PenColor is used.
                        // GetColorForMode then adjusts it for the draw mode.
                        Color penColor = PenColor;
                        if (_PenColorFieldName != null && mapObject.Semantics.TryGetValue(_PenColorFieldName, out Color fieldPenColor))
                            penColor = fieldPenColor;
                        _TempPen.Color = GetColorForMode(penColor, drawMode);
                        // The width is scaled just for this object and restored afterwards. A pen
                        // of width 2 at scale 1.5 draws 3 wide and then goes back to 2, so the
                        // scaling does not build up across objects.
                        float pw = _Pen.Width;
                        if (Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview)
                            _TempPen.Width *= CurrentScale;
                        _TempPen.LineJoin = LineJoin.Round;
                        _TempPen.SetLineCap(_Pen.StartCap, _Pen.EndCap, DashCap.Flat);
                        switch (primitive.GeometryType)
                        {
                            case GeometryType.MultiLine:
                                graphics.DrawLines(_TempPen, part.Points);
                                break;
                            case GeometryType.Polygon:
                                graphics.DrawPolygon(_TempPen, part.Points);
                                break;
                        }
                        if (Scalable && drawMode != DrawMode.Web && drawMode != DrawMode.Preview)
                        {
                            _TempPen.Width = pw;
                        }
                    }
                    if (_PointSymbol != null)
                    {
                        switch (mapObject.Geometry.GeometryType)
                        {
                            case GeometryType.MultiLine:
                                DrawSymbols(graphics, part.Points, mapObject, drawMode);
                                break;
                            case GeometryType.Polygon:
                                // Polygon parts get their first point appended so that symbols
                                // also run along the closing edge.
                                PointF[] pointsPol = new PointF[part.Count + 1];
                                Array.Copy(part.Points, pointsPol, part.Count);
                                pointsPol[pointsPol.Length - 1] = part.Points[0];
                                DrawSymbols(graphics, pointsPol, mapObject, drawMode);
                                break;
                        }
                    }
                    if (_FinishSymbol != null)
                    {
                        // End symbols point along the last segment and start symbols along the
                        // first one, so a part needs at least two points here.
                        double angle = VectorAngle(part[part.Count - 2], part[part.Count - 1]);
                        DrawSymbol(_FinishSymbol, part[part.Count - 1], (float)angle,
                            mapObject, graphics, drawMode);
                    }
                    if (_StartSymbol != null)
                    {
                        double angle = VectorAngle(part[0], part[1]);
                        DrawSymbol(_StartSymbol, part[0], (float)angle, mapObject, graphics, drawMode);
                    }
                }
            }
        }

        /// <summary>
        /// Cap style kept apart from the pen so that it can be serialized and applied to the
        /// working pen in BeginDraw.
        /// </summary>
        private LineCap _lineCapStyle = LineCap.Round;

        /// <summary>Стиль линии</summary>
        public LineCap LineCapStyle
        {
            get
            {
                return _lineCapStyle;
            }
            set
            {
                // Setting the same value does nothing and raises no change notification.
                if (Equals(_lineCapStyle, value))
                    return;
                _lineCapStyle = value;
                _Pen.StartCap = _lineCapStyle;
                _Pen.EndCap = _lineCapStyle;
                OnPropertyChanged(nameof(LineCapStyle));
            }
        }

        /// <summary>
        /// Выполняет действия после окончания отображения объектов.
        /// </summary>
        public override void EndDraw()
        {
            // Ends the pass of every symbol that BeginDraw started, then drops the working pen so
            // it is rebuilt from current settings on the next pass.
            if (_StartSymbol != null)
                _StartSymbol.EndDraw();
            if (_PointSymbol != null)
                _PointSymbol.EndDraw();
            if (_FinishSymbol != null)
                _FinishSymbol.EndDraw();
            if (_TempPen != null)
                _TempPen.Dispose();
            _TempPen = null;
            base.EndDraw();
        }

        /// <summary>
        /// Заполняет объект <see cref="SerializationInfo"/> данными, необходимыми для сериализации.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The color is stored as an ARGB int and the enums as ints, matching what the
            // serialization constructor reads back.
            info.AddValue("Color", _Pen.Color.ToArgb());
            info.AddValue("Width", _Pen.Width);
            info.AddValue("DashStyle", (int)_Pen.DashStyle);
            if (_Pen.DashStyle == DashStyle.Custom)
            {
                info.AddValue("DashPattern", _Pen.DashPattern);
            }
            info.AddValue("RotateSymbols", _RotateSymbols);
            info.AddValue("StartSymbol", _StartSymbol);
            info.AddValue("PointSymbol", PointSymbol);
            info.AddValue("FinishSymbol", _FinishSymbol);
            info.AddValue("SymbolStep", _SymbolStep);
            info.AddValue("SymbolStartSpace", _SymbolStartSpace);
            info.AddValue("SymbolFinishSpace", _SymbolFinishSpace);
            info.AddValue("SymbolPattern", _SymbolPattern);
            info.AddValue("Offset", _Offset);
            info.AddValue("LineCapStyle", (int)_lineCapStyle);
        }

        /// <summary>Ограничительный прямоугольник для выходных графических примитивов объекта <paramref name="mapObject"/>.</summary>
        /// <param name="mapObject">Объект отображения.</param>
        /// <returns>Ограничительный прямоугольник в видовых координатах.</returns>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            return RectangleF.Empty;
        }

        internal override Symbol[] UsedSymbols
        {
            get
            {
                // Each symbol is listed before the symbols it uses itself. Nothing is removed as a
                // duplicate, so a symbol that is used twice appears twice.
                List<Symbol> symbols = new List<Symbol>();
                if (_StartSymbol != null)
                {
                    symbols.Add(_StartSymbol);
                    symbols.AddRange(_StartSymbol.UsedSymbols);
                }
                if (_PointSymbol != null)
                {
                    symbols.Add(_PointSymbol);
                    symbols.AddRange(_PointSymbol.UsedSymbols);
                }
                if (_FinishSymbol != null)
                {
                    symbols.Add(_FinishSymbol);
                    symbols.AddRange(_FinishSymbol.UsedSymbols);
                }
                return symbols.ToArray();
            }
        }

        /// <summary>Получает средство пользовательского интерфейса отображения.</summary>
        [Browsable(false)]
        public override UserControl UserControl
        {
            get
            {
                // The control is created on first use and then reused; each access rebinds it to
                // this renderer.
                if (userControl == null)
                    userControl = new Renderer_Line_UC();
                userControl.Renderer = this;
                return userControl;
            }
        }

        /// <summary>Цвет линии</summary>
        /// <remarks>
        /// Значение свойства устанавливается равным <see cref="Color.Black"/> по умолчанию.
        /// </remarks>
        public Color PenColor
        {
            get
            {
                return _Pen.Color;
            }
            set
            {
                if (_Pen.Color != value)
                {
                    _Pen.Color = value;
                    OnPropertyChanged(nameof(PenColor));
                }
            }
        }

        /// <summary>Толщина линии</summary>
        /// <remarks>
        /// Значение свойства устанавливается равным 1.0f по умолчанию.
        /// </remarks>
        public float PenWidth
        {
            get
            {
                return _Pen.Width;
            }
            set
            {
                if (_Pen.Width != value)
                {
                    _Pen.Width = value;
                    OnPropertyChanged(nameof(PenWidth));
                }
            }
        }

        /// <summary>Стиль линии</summary>
        /// <remarks>
        /// Значение свойства устанавливается равным <see cref="DashStyle.Solid"/> по умолчанию.
        /// </remarks>
        public DashStyle DashStyle
        {
            get
            {
                return _Pen.DashStyle;
            }
            set
            {
                if (_Pen.DashStyle != value)
                {
                    _Pen.DashStyle = value;
                    OnPropertyChanged(nameof(DashStyle));
                }
            }
        }

        /// <summary>Шаблон пунктирной линии</summary>
        public float[] DashPattern
        {
            get
            {
                return _Pen.DashPattern;
            }
            set
            {
                // Arrays are compared by reference, so giving back the same array after editing it
                // raises no notification.
                if (_Pen.DashPattern != value)
                {
                    _Pen.DashPattern = value;
                    OnPropertyChanged(nameof(DashPattern));
                }
            }
        }

        /// <summary>Вращать символы линий</summary>
        public bool RotateSymbols
        {
            get
            {
                return _RotateSymbols;
            }

            internal set
            {
                if (_RotateSymbols != value)
                {
                    _RotateSymbols = value;
                    OnPropertyChanged(nameof(RotateSymbols));
                }
            }
        }

        /// <summary>Символ начала ломаной линии</summary>
        public PointSymbol StartSymbol
        {
            get
            {
                return _StartSymbol;
            }

            internal set
            {
                if (_StartSymbol != value)
                {
                    _StartSymbol = value;
                    OnPropertyChanged(nameof(StartSymbol));
                }
            }
        }

        /// <summary>Символ точки ломаной линии</summary>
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
                    OnPropertyChanged(nameof(PointSymbol));
                }
            }
        }

        /// <summary>Символ конца ломаной линии</summary>
        public PointSymbol FinishSymbol
        {
            get
            {
                return _FinishSymbol;
            }

            internal set
            {
                if (_FinishSymbol != value)
                {
                    _FinishSymbol = value;
                    OnPropertyChanged(nameof(FinishSymbol));
                }
            }
        }

        /// <summary>
        /// Шаг символов вдоль линии
        /// </summary>
        public float SymbolStep
        {
            get
            {
                return _SymbolStep;
            }

            internal set
            {
                // The step is at least 1: a value of 0.5 is stored as 1, so the slot spacing in
                // DrawSymbols stays positive.
                float val = Math.Max(value, 1.0f);
                if (_SymbolStep != val)
                {
                    _SymbolStep = val;
                    OnPropertyChanged(nameof(SymbolStep));
                }
            }
        }

        /// <summary>
        /// Расстояние от начала линии до первого символа
        /// </summary>
        public float SymbolStartSpace
        {
            get
            {
                return _SymbolStartSpace;
            }

            internal set
            {
                if (_SymbolStartSpace != value)
                {
                    _SymbolStartSpace = value;
                    OnPropertyChanged(nameof(SymbolStartSpace));
                }
            }
        }

        /// <summary>
        /// Расстояние от последнего символа до конца отрезка
        /// </summary>
        public float SymbolFinishSpace
        {
            get
            {
                return _SymbolFinishSpace;
            }

            internal set
            {
                if (_SymbolFinishSpace != value)
                {
                    _SymbolFinishSpace = value;
                    OnPropertyChanged(nameof(SymbolFinishSpace));
                }
            }
        }

        /// <summary>
        /// Паттерн расстановки точечных символов
        /// </summary>
        public float[] SymbolPattern
        {
            get
            {
                return _SymbolPattern;
            }

            internal set
            {
                if (_SymbolPattern != value)
                {
                    _SymbolPattern = value;
                    OnPropertyChanged(nameof(SymbolPattern));
                }
            }
        }

        /// <summary>Смещение линии</summary>
        public float Offset
        {
            get
            {
                return _Offset;
            }
            internal set
            {
                if (_Offset != value)
                {
                    _Offset = value;
                    OnPropertyChanged(nameof(Offset));
                }
            }
        }

        /// <summary>Имя поля объекта для определения цвета периметра</summary>
        public string PenColorFieldName
        {
            get
            {
                return _PenColorFieldName;
            }
            set
            {
                // An empty name is rejected, while null is allowed and turns off per-object pen
                // colors in DrawObject.
                if (value == "")
                    throw new ArgumentException(nameof(value));
                _PenColorFieldName = value;
            }
        }

        /// <summary>
        /// Устанавливает цвет периметра для заданного объекта
        /// </summary>
        /// <param name="mapObject">Объект отображения.</param>
        /// <param name="fillColor">Цвет периметра.</param>
        public void SetMapObjectPenColor(MapObject mapObject, Color fillColor)
        {
            // A field name must be set first; the color is written to that attribute, and
            // DrawObject reads it back from there.
            if (_PenColorFieldName == null)
                throw new Exception();
            mapObject[_PenColorFieldName] = fillColor;
        }

        private void InterMapObject_NeedDraw(object sender, EventArgs e)
        {
            // Of every NeedDraw raised anywhere, only those from this renderer's three symbols
            // make it request its own redraw.
            if (sender is Symbol)
            {
                if (sender == _StartSymbol || sender == _PointSymbol || sender == _FinishSymbol)
                {
                    OnNeedDraw();
                }
            }
        }
    }
}
