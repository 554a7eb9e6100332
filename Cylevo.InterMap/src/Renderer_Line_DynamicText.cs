/*
 * Draws polyline labels letter by letter, and the render context's placer positions and rotates
 * each character. DrawObject only buffers one item per object id, holding the text and the draw
 * modes requested for it. EndDraw then works through each recorded mode. It either merges objects
 * with equal text into one joined geometry labelled once, or labels each object alone.
 * DoDrawObject gets per-letter matrices from _Place, which measures the characters, asks the
 * placer and caches the result. It then draws outlines and fills. BeginDraw must come before the
 * DrawObject calls and EndDraw after them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.InterMap.DynamicPlacing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.UI;
using Cylevo.InterMap.Utilities;
using Cylevo.Sys.Utilities;

namespace Cylevo.InterMap
{
    [Serializable]
    [DynamicAnno]
    [Anno]
    public sealed class Renderer_Line_DynamicText : Renderer_Text
    {
        private const int BEST_SIZE_MAX_STEP = 32;
        private const int BEST_SIZE_MIN_STEP = 1;


        /// <summary>
        /// Created lazily and shared by all instances; the UserControl getter rebinds it to the
        /// renderer that requests it.
        /// </summary>
        private static Renderer_Line_DynamicText_UC _userControl;

        /// <summary>
        /// Captured in BeginDraw and cleared in EndDraw; the non-joining branch of EndDraw locks
        /// and unlocks graphics through it.
        /// </summary>
        private RenderContext _renderContext;

        #region Public properties

        /// <summary>
        /// Multiplied by the font height in _Place: with font height 20 and a value of 0.5, the
        /// label moves a further 10 away from the line.
        /// </summary>
        private float _distance;

        /// <summary>
        /// Расстояние до линии в высотах буквы
        /// </summary>
        public float Distance
        {
            get { return _distance; }
            internal set
            {
                if (_distance != value)
                {
                    _distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        private PolylineLabelDirection _direction;

        /// <summary>
        /// Направление аннотации
        /// </summary>
        public PolylineLabelDirection Direction
        {
            get { return _direction; }
            internal set
            {
                if (_direction != value)
                {
                    _direction = value;
                    OnPropertyChanged(nameof(Direction));
                }
            }
        }

        private PolylineLabelAlignment _alignment;

        /// <summary>
        /// Выравнивание аннотации относительно линии
        /// </summary>
        public PolylineLabelAlignment Alignment
        {
            get { return _alignment; }
            internal set
            {
                if (_alignment != value)
                {
                    _alignment = value;
                    OnPropertyChanged(nameof(Alignment));
                }
            }
        }

        /// <summary>
        /// Режим сохранения направления линии
        /// </summary>
        public bool IsPreserveLineDirection
        {
            // Passed to LineJoinUtility as IsPreserveDirection when lines with equal text are
            // joined; GetObjectData does not write it.
            get; set;
        }

        /// <summary>
        /// Keyed by map object id, with "null" used for a missing id, so each object is buffered
        /// once however many modes draw it.
        /// </summary>
        private Dictionary<String, DrawItem> _drawItemsBuffer = new Dictionary<String, DrawItem>();

        /// <summary>
        /// Distinct draw modes in the order they were first requested; EndDraw locks graphics and
        /// draws once per entry.
        /// </summary>
        private List<DrawMode> _drawModes = new List<DrawMode>();

        public bool IsJoinPolylineParts
        {
            get; set;
        } = true;

        /// <summary>
        /// When true, EndDraw merges all buffered objects with equal text into one geometry and
        /// places that label once on the merged line.
        /// </summary>
        public bool IsJoinLinesWithSameText
        {
            get; set;
        } = true;

        /// <summary>
        /// Handed to LineJoinUtility as its Tolerance when joining geometries.
        /// </summary>
        public double LineJoinTolerance
        {
            get; set;
        } = 10d;


        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса Renderer_Line_DynamicText 
        /// </summary>
        public Renderer_Line_DynamicText()
        {
            SetCanDraw(DrawMode.Mask, false);
            SetCanDraw(DrawMode.MaskSmoothed, false);
        }
        #endregion

        #region Deserialization

        /// <summary>
        /// Initializes a new instance of the Renderer_Line_DynamicText class.
        /// </summary>
        private Renderer_Line_DynamicText(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // Direction and Alignment were written as ints and are read back with 0 as the
            // fallback.
            information.TryGetValue("Distance", ref _distance);
            _direction = (PolylineLabelDirection)information.TryGetValue("Direction", 0);
            _alignment = (PolylineLabelAlignment)information.TryGetValue("Alignment", 0);
        }
        #endregion

        public override UserControl UserControl
        {
            get
            {
                if (_userControl == null)
                    _userControl = new Renderer_Line_DynamicText_UC();

                _userControl.Renderer = this;
                return _userControl;
            }
        }

        /// <summary>
        /// Returns per-letter matrices for one label. Empty text gives an empty placement. The
        /// result is null when there is no placer, the placer is locked, or nothing fits. When
        /// lines are joined, EndDraw passes the label text as objectId, so the cache then holds one
        /// entry per text rather than one per object.
        /// </summary>
        private ListPlacement<LetterPlacementNode> _Place(String objectId, Primitive geometry, String labelText)
        {
            IPlacer placer = RenderContext.Placer;

            if (string.IsNullOrEmpty(labelText))
            {
                return new ListPlacement<LetterPlacementNode>(Array.Empty<LetterPlacementNode>());
            }

            if (placer == null)
                return null;

            Placement placement;
            // A cached null is returned as well, so a label that found no room is not placed again
            // under the same key.
            if (placer.PlacerCache != null && placer.PlacerCache.TryGet(ThematicLayer.Id, objectId, out placement))
            {
                return placement as ListPlacement<LetterPlacementNode>;
            }

            try
            {
                List<LetterPlacementNode> list = new List<LetterPlacementNode>();

                var points = new PointF[] { new PointF(0, 0), new PointF(placer.Size.Width, placer.Size.Height) };
                RectangleF clipRect = new RectangleF(points[0].X, points[0].Y, points[1].X, points[1].Y);

                Primitive clippedPrimitive = PrimitiveOp.Clip(PrimitiveToScreen(geometry), clipRect);

                float tfsize = Font.GetHeight();
                // scale converts font design units into the units of Font.GetHeight, so cellAscent
                // is the ascent at the drawn size.
                float scale = tfsize / Font.FontFamily.GetEmHeight(Font.Style);
                float cellAscent = Font.FontFamily.GetCellAscent(Font.Style) * scale;
                // Space is a percentage of the font height: Space 10 with height 20 adds 2 to each
                // letter's box.
                float spacingWidth = Space / 100F * tfsize;

                float absDistance = cellAscent * 0.5F;
                float distance;
                float alignment;

                switch (_alignment)
                {
                    case PolylineLabelAlignment.None:
                        {
                            distance = 0;
                            alignment = 0;
                            break;
                        }
                    case PolylineLabelAlignment.AboveLine:
                        {
                            // With cellAscent 15, Distance 0.5 and font height 20, the offset is
                            // -7.5 - 10 = -17.5; BelowLine gives +17.5, while None leaves both the
                            // offset and the alignment value at 0.
                            distance = -cellAscent * 0.5F - _distance * tfsize;
                            alignment = 2;
                            break;
                        }
                    case PolylineLabelAlignment.BelowLine:
                        {
                            distance = cellAscent * 0.5F + _distance * tfsize;
                            alignment = 2;
                            break;
                        }
                    default:
                        {
                            // An alignment outside the three handled values raises an exception
                            // that the catch below does not handle, so it reaches the caller.
                            throw new Exception("Недопустимое значение свойства Alignment");
                        }
                }

                int labelLength = labelText.Length;

                // Vertical shift applied to every glyph box and later prepended to each placement
                // matrix; with ascent 15 and descent 4 it is -(7.5 + 4) = -11.5.
                PointF translate = new PointF(0, -(cellAscent * 0.5F + Font.FontFamily.GetCellDescent(Font.Style) * scale));

                var totalWidth = 0f;

                RectangleF[] rects = new RectangleF[labelLength];
                // A 1 by 1 bitmap only supplies a pixel-unit Graphics for measuring; nothing is
                // drawn on it.
                using (Bitmap bmp = new Bitmap(1, 1))
                using (Graphics graphics = Graphics.FromImage(bmp))
                {
                    graphics.PageUnit = GraphicsUnit.Pixel;

                    for (int i = 0; i < labelLength; i++)
                    {
                        char ch = labelText[i];
                        if (ch == ' ')
                        {
                            // A space has no outline, so its path bounds would be empty; measuring
                            // '_' gives it a box of nonzero height for the placer.
                            ch = '_';
                        }

                        SizeF size = TextDrawing.MeasureChar(ch, Font, graphics);
                        var charRect = new RectangleF();
                        using (GraphicsPath path = TextDrawing.CreateStringPath(ch.ToString(), Font, 0, false))
                        {
                            charRect = path.GetBounds();
                        }

                        // Each box is the measured width plus spacing, centred with half the
                        // spacing on each side, and takes its top and height from the glyph
                        // outline shifted by translate.Y.
                        var rect = new RectangleF(translate.X - spacingWidth * 0.5F, charRect.Top + translate.Y, size.Width + spacingWidth, charRect.Height);

                        rects[i] = rect;
                        totalWidth += rect.Width;
                    }
                }

                // Reused for every part; when the placer accepts a part it supplies one matrix per
                // letter here.
                Matrix[] matrices = new Matrix[labelLength];
                // Размещаем аннотацию для каждой геометрической части объекта
                foreach (Part p in clippedPrimitive)
                {
                    if (placer.PlacePolylineLabel(ThematicLayer.PlacerObjectsMaskArray, ThematicLayer.PlacerColor, p, rects, distance, absDistance, alignment, _direction, matrices))
                    {
                        for (int j = 0; j < labelLength; j++)
                        {
                            Matrix m = matrices[j];
                            // Prepending applies the glyph shift in letter space, before the
                            // placer's rotation and position.
                            m.Translate(translate.X, translate.Y, MatrixOrder.Prepend);
                            // The letter index lets DoDrawObject pick the character; if several
                            // parts are accepted, the indexes repeat once per copy of the label.
                            list.Add(new LetterPlacementNode(matrices[j], j));
                        }
                    }
                }

                // An empty result becomes null, and the cache stores that null too.
                placement = list.Count == 0 ? null : new ListPlacement<LetterPlacementNode>(list.ToArray());
                placer.PlacerCache?.Add(ThematicLayer.Id, objectId, placement);
                return placement as ListPlacement<LetterPlacementNode>;
            }
            catch (PlacerLockedException)
            {
                // With a locked placer the label is skipped for this pass and nothing is cached.
                Log.Warn("Попытка использования заблокированного Placer-а");
                return null;
            }
        }

        #region Override

        /// <summary>
        /// Отключает возможность рисования точек в одном экземпляре существует в нескольких копиях
        /// </summary>
        protected override bool IsReentarable
        {
            get { return false; }
        }

        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            // A source of another type keeps only what the base class copied.
            if (!(source is Renderer_Line_DynamicText rDynAnno))
            {
                return;
            }

            _distance = rDynAnno._distance;
            _direction = rDynAnno._direction;
            _alignment = rDynAnno._alignment;
        }

        public override String ToString() { return "Динамическая аннотация"; }

        public override bool CanDraw(Geometry.GeometryType geometryType)
        {
            return geometryType == GeometryType.Polyline;
        }

        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            base.BeginDraw(thematicLayer, renderContext);
            // Clearing here ensures nothing buffered in an earlier pass is drawn again.
            _drawItemsBuffer.Clear();
            _drawModes.Clear();
            _renderContext = renderContext;
        }

        public override void EndDraw()
        {
            if (_drawModes.Count > 0)
            {

                if (IsJoinLinesWithSameText)
                {
                    var lineUtility = new LineJoinUtility
                    {
                        Tolerance = LineJoinTolerance,
                        IsPreserveDirection = IsPreserveLineDirection
                    };

                    // Items are grouped by text. Within a group, objects are reduced to distinct
                    // ids before their geometries go to JoinLines. The dictionary maps each text
                    // to its single group.
                    var mapObjectGroups = _drawItemsBuffer.Values.GroupBy(drawItem => drawItem.Text)
                        .Select(group => new MapObjectsGroup
                        {
                            FirstMapObject = group.First().MapObject,
                            JoinedGeometry = lineUtility.JoinLines(group
                                .Distinct(new ByKeyEqualityComparer<DrawItem, String>(pair => pair.MapObject.Id))
                                .Select(pair => pair.MapObject.Geometry)),
                            Text = group.Key
                        })
                        .ToDictionary(mapObjectsGroup => mapObjectsGroup.Text, g => g);

                    // Holds the groups already drawn in the current mode, since several buffered
                    // items can share one group; it is cleared after each mode so that every group
                    // is drawn again in the next.
                    var usedIds = new HashSet<MapObjectsGroup>();

                    foreach (DrawMode drawMode in _drawModes)
                    {
                        // Graphics is locked for each mode and unlocked in the finally block even
                        // when drawing throws.
                        var graphics = RenderContext.LockGraphics(drawMode);

                        try
                        {
                            foreach (var drawItem in _drawItemsBuffer.Values)
                            {
                                // An item is drawn in every mode contained in its accumulated
                                // flags.
                                if ((drawItem.DrawModes & drawMode) != drawMode)
                                    continue;

                                if (!mapObjectGroups.TryGetValue(drawItem.Text, out MapObjectsGroup mapObjectsGroup))
                                    continue;

                                if (!usedIds.Add(mapObjectsGroup))
                                    continue;

                                // The joined geometry is drawn once, triggered by the first
                                // buffered item of that text whose flags include this mode.
                                DoDrawObject(graphics, mapObjectsGroup.Text, mapObjectsGroup.Text, mapObjectsGroup.JoinedGeometry, drawMode);
                            }

                        }
                        finally
                        {
                            RenderContext.UnlockGraphics(graphics, drawMode);
                            usedIds.Clear();
                        }
                    }
                }
                else
                {
                    foreach (DrawMode drawMode in _drawModes)
                    {
                        var graphics = _renderContext.LockGraphics(drawMode);
                        try
                        {
                            foreach (var drawItem in _drawItemsBuffer.Values)
                            {
                                if ((drawItem.DrawModes & drawMode) == drawMode)
                                {
                                    // Without joining, each object is placed on its own geometry
                                    // and cached under its own id.
                                    DoDrawObject(graphics, drawItem.MapObject.Id, drawItem.Text, drawItem.MapObject.Geometry, drawMode);
                                }
                            }
                        }
                        finally
                        {
                            _renderContext.UnlockGraphics(graphics, drawMode);
                        }
                    }
                }
            }
            // The buffers and the captured context are released even when no mode was recorded.
            _drawItemsBuffer.Clear();
            _drawModes.Clear();
            _renderContext = null;
            base.EndDraw();
        }

        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            string id = mapObject.Id ?? "null";

            // A repeat call for the same object only adds the mode to its flags; DrawItem is a
            // struct, so the changed copy must be written back into the dictionary.
            if (_drawItemsBuffer.TryGetValue(id, out DrawItem di))
            {
                di.DrawModes |= drawMode;
                _drawItemsBuffer[id] = di;
            }
            else
            {
                // Text is resolved only on the first call for an object; an object with empty text
                // is neither buffered nor counted toward the modes.
                String text = GetString(mapObject.Semantics, false);

                if (string.IsNullOrEmpty(text))
                    return;

                _drawItemsBuffer[id] = new DrawItem
                {
                    MapObject = mapObject,
                    DrawModes = drawMode,
                    Text = text
                };
            }

            // Example: an object drawn in mode A and then mode B ends with flags A|B, and each
            // mode appears once in the list.
            if (!_drawModes.Contains(drawMode))
            {
                _drawModes.Add(drawMode);
            }
        }

        private void DoDrawObject(Graphics graphics, String id, String text, Primitive geometry, DrawMode drawMode)
        {

            ListPlacement<LetterPlacementNode> list = _Place(id, geometry, text);

            if (list == null)
            {
                return;
            }

            Matrix original = graphics.Transform;

            // One outline path per placed letter, chosen by its LetterIndex, serves both passes
            // below.
            GraphicsPath[] paths = new GraphicsPath[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                int j = list[i].LetterIndex;
                paths[i] = TextDrawing.CreateStringPath(text[j].ToString(), Font, 0F, false);
            }

            // All outlines are drawn before any fill, so the fills of neighbouring letters lie
            // above every outline. Outlines are skipped when the bevel colour is fully transparent
            // or the width is not positive.
            if (BevelColor.A > 0 && BevelWidth > 0F)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    graphics.MultiplyTransform(list[i].Matrix);
                    DrawOutline(graphics, paths[i], drawMode);
                    graphics.Transform = original;
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                graphics.MultiplyTransform(list[i].Matrix);
                FillPath(graphics, paths[i], drawMode);
                // Restoring the transform after each letter keeps the letter matrices from
                // compounding.
                graphics.Transform = original;
            }

            // Paths are disposed after drawing; matrices are disposed only when no placer cache
            // keeps them for later draws.
            bool isCached = RenderContext.Placer?.PlacerCache != null;
            for (int i = 0; i < list.Count; i++)//released
            {
                paths[i].Dispose();
                if (!isCached)
                    list[i].Matrix.Dispose();
            }


        }



        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Distance", _distance);
            // Enums are written as ints under the keys the deserializing constructor reads.
            info.AddValue("Direction", (int)_direction);
            info.AddValue("Alignment", (int)_alignment);
        }
        #endregion

        /// <summary>
        /// Buffered state for one object: the object, the union of draw modes requested for it, and
        /// its resolved label text.
        /// </summary>
        private struct DrawItem
        {
            public MapObject MapObject
            {
                get; set;
            }

            public DrawMode DrawModes
            {
                get; set;
            }

            public String Text
            {
                get; set;
            }
        }

        /// <summary>
        /// One instance per distinct label text; the HashSet in EndDraw compares instances by
        /// reference, which works because the dictionary always hands back the same instance.
        /// </summary>
        private class MapObjectsGroup
        {
            public MapObject FirstMapObject
            {
                get; set;
            }
            public Primitive JoinedGeometry
            {
                get; set;
            }

            public String Text
            {
                get; set;
            }
        }

        /// <summary>
        /// Treats two items as equal when their selected keys are equal under the key type's
        /// default comparer, and hashes the key the same way.
        /// </summary>
        private class ByKeyEqualityComparer<T, TKey> : IEqualityComparer<T>
        {
            private Func<T, TKey> _keySelector;
            private IEqualityComparer<TKey> _keyEqualityComparer;

            public ByKeyEqualityComparer(Func<T, TKey> keySelector)
            {
                _keySelector = keySelector;
                _keyEqualityComparer = EqualityComparer<TKey>.Default;
            }

            public bool Equals(T x, T y)
            {
                TKey xKey = _keySelector(x);
                TKey yKey = _keySelector(y);

                return _keyEqualityComparer.Equals(xKey, yKey);
            }

            public int GetHashCode(T obj)
            {
                TKey key = _keySelector(obj);
                return _keyEqualityComparer.GetHashCode(key);
            }
        }
    }
}
