/*
 * Draws a point symbol repeatedly along polyline objects, at positions chosen by the render
 * context's placer. DrawObject measures the symbol, asks _Place for one matrix per accepted
 * position, and draws the symbol once under each matrix. _Place clips the screen-space line to the
 * placer area, offers each clipped part to the placer, and stores the outcome in the placer cache
 * keyed by layer and object id. A null is stored when nothing was placed. BeginDraw and EndDraw
 * forward to the symbol so that its drawing state brackets the per-object calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.InterMap.DynamicPlacing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Динамический символ изображения линейного объекта
    /// </summary>
    [Serializable]
    [DynamicAnno]
    public class Renderer_Line_DynamicSymbol : Renderer
    {
        private const string MATRIX_ELEMENT = "MatrixElement{0}";

        /// <summary>
        /// Created lazily on the first UserControl request and shared by all instances of this
        /// renderer.
        /// </summary>
        private static Renderer_Line_DynamicSymbol_UC userControl;

        #region Public properties

        private PointSymbol symbol;
        private PolylineLabelAlignment alignment;
        /// <summary>
        /// Passed to the placer in _Place; in this class only the initializer and
        /// CopyPropertiesFrom assign it.
        /// </summary>
        private PolylineLabelDirection direction = PolylineLabelDirection.ForwardLeftToRight;
        /// <summary>
        /// Passed to PlacePolylineSymbol unchanged, unlike the line text renderer, which multiplies
        /// its distance by the font height.
        /// </summary>
        private float distance;

        /// <summary>
        /// Выравнивание аннотации относительно линии
        /// </summary>
        public PolylineLabelAlignment Alignment
        {
            get { return alignment; }
            internal set
            {
                // Change notification fires only when the value actually differs, so assigning the
                // current value is silent; the other setters follow the same rule.
                if (alignment != value)
                {
                    alignment = value;
                    this.OnPropertyChanged("Alignment");
                }
            }
        }

        public override UserControl UserControl
        {
            get
            {
                if (userControl == null)
                    userControl = new Renderer_Line_DynamicSymbol_UC();

                // Rebinding on every access points the shared control at whichever renderer asked
                // for it last.
                userControl.Renderer = this;
                return userControl;
            }
        }

        /// <summary>
        /// Изображение символа
        /// </summary>
        public PointSymbol PointSymbol
        {
            get { return symbol; }
            internal set
            {
                if (symbol != value)
                {
                    symbol = value;
                    this.OnPropertyChanged("PointSymbol");
                }
            }
        }

        /// <summary>
        /// Расстояние до линии в высотах буквы
        /// </summary>
        public float Distance
        {
            get { return distance; }
            internal set
            {
                if (distance != value)
                {
                    distance = value;
                    this.OnPropertyChanged("Distance");
                }
            }
        }


        internal override Symbol[] UsedSymbols
        {
            get
            {
                // Lists the symbol itself before the symbols it uses in turn; with no symbol the
                // result is an empty array.
                List<Symbol> list = new List<Symbol>();
                if (symbol != null)
                {
                    list.Add(symbol);
                    list.AddRange(symbol.UsedSymbols);
                }

                return list.ToArray();
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса Renderer_Line_DynamicSymbol 
        /// </summary>
        public Renderer_Line_DynamicSymbol()
        {
            //рисовать в маске не будем
            SetCanDraw(DrawMode.Mask, false);
            SetCanDraw(DrawMode.MaskSmoothed, false);
        }
        #endregion

        #region Deserialization

        /// <summary>
        /// Initializes a new instance of the Renderer_Line_DynamicSymbol class.
        /// </summary>
        private Renderer_Line_DynamicSymbol(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // Keys match those written by GetObjectData; Alignment was stored as an int and is
            // read back with 0 as the fallback.
            information.TryGetValue("Symbol", ref symbol);
            information.TryGetValue("Distance", ref distance);
            alignment = (PolylineLabelAlignment)information.TryGetValue("Alignment", 0);
        }
        #endregion

        /// <summary>
        /// Returns the placement matrices for one object, or null when there is no placer, the
        /// placer is locked, or nothing fits. A cached entry is returned as is, so a stored null
        /// stops later calls from trying again for the same layer and object.
        /// </summary>
        private ListPlacement<LabelPlacementNode> _Place(MapObject mapObject, Rectangle symbolBounds)
        {
            var placer = this.RenderContext.Placer;

            if (placer == null)
                return null;

            Placement p;
            if (placer.PlacerCache != null && placer.PlacerCache.TryGet(ThematicLayer.Id, mapObject.Id, out p))
            {
                return p as ListPlacement<LabelPlacementNode>;
            }

            try
            {
                var list = new List<LabelPlacementNode>();

                // The clip rectangle spans the placer's whole area from the screen origin, so only
                // the part of the line inside it is offered for placement.
                var points = new PointF[] { new PointF(0, 0), new PointF(placer.Size.Width, placer.Size.Height) };
                var clipRect = new RectangleF(points[0].X, points[0].Y, points[1].X, points[1].Y);

                var clippedPrimitive = PrimitiveOp.Clip(this.PrimitiveToScreen(mapObject.Geometry), clipRect);

                // Parts are tried from last to first. The symbol bounds and half their width are
                // passed along with distance, direction and alignment, and each part the placer
                // accepts adds one matrix, so a line can carry several copies of the symbol.
                for (int i = clippedPrimitive.Count - 1; i >= 0; i--)
                {
                    Matrix matrix;
                    if (placer.PlacePolylineSymbol(ThematicLayer.PlacerObjectsMaskArray, ThematicLayer.PlacerColor,
                        clippedPrimitive[i],
                        symbolBounds,
                        distance,
                        symbolBounds.Width / 2,
                        direction, alignment, out matrix))
                    {
                        list.Add(new LabelPlacementNode(matrix));
                    }
                }

                // An empty result is stored as null, which the cache then returns on later calls
                // without placing again.
                if (list.Count == 0)
                    p = null;
                else
                    p = new ListPlacement<LabelPlacementNode>(list.ToArray());

                if (placer != null && placer.PlacerCache != null)
                {
                    placer.PlacerCache.Add(ThematicLayer.Id, mapObject.Id, p);
                }

                return p as ListPlacement<LabelPlacementNode>;
            }
            catch (PlacerLockedException)
            {
                // A locked placer yields no symbols for this call and nothing is cached, so the
                // next call tries again.
                return null;
            }
        }

        private void ReleaseUnmanagedResources()
        {
            // The symbol belongs to this renderer; CopyPropertiesFrom clones it, so each copy
            // disposes only its own instance.
            if (symbol != null)
                symbol.Dispose();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
            base.Dispose();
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
            Renderer_Line_DynamicSymbol rDynSymbol = source as Renderer_Line_DynamicSymbol;
            symbol = rDynSymbol.symbol != null ? rDynSymbol.symbol.CreateClone() as PointSymbol : null;
            direction = rDynSymbol.direction;
            alignment = rDynSymbol.alignment;
            distance = rDynSymbol.distance;
        }


        public override String ToString() { return "Динамический символ для линейного объекта"; }

        public override bool CanDraw(Geometry.GeometryType geometryType)
        {
            return geometryType == GeometryType.Polyline;
        }

        public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
        {
            // Base state is prepared before the symbol's; EndDraw releases them in the opposite
            // order.
            base.BeginDraw(thematicLayer, renderContext);

            if (symbol != null)
                symbol.BeginDraw(thematicLayer, renderContext);
        }

        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            if (symbol == null)
                return;

            RectangleF r = symbol.GetBounds(mapObject);
            // Bounds are floored to whole pixels; for example left 1.7, top -3.2, right 12.6,
            // bottom 4.9 gives the rectangle from (1, -4) to (12, 4), 11 wide and 8 high.
            Rectangle symbolBounds = Rectangle.FromLTRB((int)Math.Floor(r.Left), (int)Math.Floor(r.Top),
              (int)Math.Floor(r.Right), (int)Math.Floor(r.Bottom));
            ListPlacement<LabelPlacementNode> list = this._Place(mapObject, symbolBounds);

            if (list != null)
            {
                var original = graphics.Transform;

                for (int i = 0; i < list.Count; i++)
                {
                    graphics.MultiplyTransform(list[i].Matrix);

                    // A temporary point object is placed at the integer centre of the bounds,
                    // which is (5, 4) for the 11 by 8 example. It is converted to world
                    // coordinates and carries a copy of the source semantics, so the symbol is
                    // drawn relative to the placement origin.
                    MapObject newMapObject = new MapObject(PrimitiveFactory.Point(PointToWorld(new Point(symbolBounds.Width /2 , symbolBounds.Height /2))),
                        mapObject.Semantics.Clone());

                    symbol.Draw(newMapObject, drawMode);

                    // Placement matrices are disposed after drawing only when no placer cache
                    // keeps them for later redraws.
                    if (this.RenderContext.Placer.PlacerCache == null)
                        list[i].Matrix.Dispose();
                    // Restoring the saved transform keeps each placement matrix from compounding
                    // with the one before it.
                    graphics.Transform = original;
                }
            }
        }

        public override void EndDraw()
        {
            if (symbol != null)
                symbol.EndDraw();

            base.EndDraw();
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Alignment is written as an int; the deserializing constructor reads these same three
            // keys.
            base.GetObjectData(info, context);
            info.AddValue("Symbol", symbol);
            info.AddValue("Distance", distance);
            info.AddValue("Alignment", (int)alignment);
        }

        /// <summary>
        /// Функция возвращает ограничивающий прямоугольник
        /// </summary>
        /// <param name="mapObject">Объект данных</param>
        /// <returns>Ограничивающий прямоугольник</returns>
        public override RectangleF GetBounds(MapObject mapObject)
        {
            // Positions exist only after the placer has run during drawing, so no extent is
            // reported in advance.
            return RectangleF.Empty;
        }
        #endregion
    }
}
