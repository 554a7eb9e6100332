/*
 * Places a text label beside each vertex of point objects. DrawObject resolves and measures the
 * label text, then draws it once under each matrix from _Place. _Place asks the placer for a free
 * position around each screen-space point, or simply translates to the point when there is no
 * placer. Results go into the placer cache, keyed by layer and object id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.InterMap.DynamicPlacing;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
    [Serializable]
    [DynamicAnno]
    [Anno]
    public sealed class Renderer_Point_DynamicText : Renderer_Text
    {
        /// <summary>
        /// Created lazily and shared by all instances; the UserControl getter rebinds it to the
        /// requesting renderer.
        /// </summary>
        private static Renderer_Point_DynamicText_UC userControl;

        #region Public properties

        /// <summary>
        /// Truncated to an int when handed to the placer, so 2.9 acts as 2.
        /// </summary>
        private float _Distance;

        /// <summary>
        /// Расстояние до точки (радиус от точки)
        /// </summary>
        public float Distance
        {
            get { return _Distance; }
            internal set
            {
                if (_Distance != value)
                {
                    _Distance = value;
                    OnPropertyChanged("Distance");
                }
            }
        }


        public override UserControl UserControl
        {
            get
            {
                if (userControl == null)
                    userControl = new Renderer_Point_DynamicText_UC();

                userControl.Renderer = this;
                return userControl;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса Renderer_Point_DynamicText 
        /// </summary>
        public Renderer_Point_DynamicText()
        {
            SetCanDraw(DrawMode.Mask, false);
            SetCanDraw(DrawMode.MaskSmoothed, false);
        }
        #endregion

        #region Deserialization

        /// <summary>
        /// Initializes a new instance of the Renderer_Point_DynamicText class.
        /// </summary>
        private Renderer_Point_DynamicText(SerializationInfo information, StreamingContext context)
            : base(information, context)
        {
            // Read under the same key that GetObjectData writes.
            information.TryGetValue("Distance", ref _Distance);
        }
        #endregion

        /// <summary>
        /// Returns one matrix per point that received a label, or null when none did or the placer
        /// is locked; a cached entry, null included, is returned without placing again.
        /// </summary>
        private ListPlacement<LabelPlacementNode> _Place(MapObject mapObject, Size size)
        {
            var placer = RenderContext.Placer;

            Placement p;
            if (placer?.PlacerCache != null && placer.PlacerCache.TryGet(ThematicLayer.Id, mapObject.Id, out p))
            {
                return p as ListPlacement<LabelPlacementNode>;
            }

            var list = new List<LabelPlacementNode>();

            try
            {
                // Each vertex of each part gets its own attempt, so an object with several points
                // can carry several labels.
                foreach (var r in PrimitiveToScreen(mapObject.Geometry))
                {
                    foreach (PointF pt in r)
                    {
                        Matrix matrix;
                        if (placer == null)
                        {
                            // Without a placer the label sits at the point itself, with no
                            // collision check and no caching.
                            matrix = new Matrix();
                            matrix.Translate(pt.X, pt.Y);
                        }
                        else
                        {
                            matrix = new Matrix();
                            // The text size is passed so the placer reserves that area around the
                            // point; a point the placer rejects is skipped.
                            if (!placer.PlacePointLabel(ThematicLayer.PlacerObjectsMaskArray, ThematicLayer.PlacerColor, pt,
                                size, (int)_Distance,
                                out matrix))
                            {
                                matrix = null;
                            }
                        }

                        if (matrix != null)
                        {
                            list.Add(new LabelPlacementNode(matrix));
                        }
                    }
                }

                // An empty result is stored as null, so later calls return it from the cache.
                if (list.Count == 0)
                    p = null;
                else
                    p = new ListPlacement<LabelPlacementNode>(list.ToArray());

                placer?.PlacerCache?.Add(ThematicLayer.Id, mapObject.Id, p);

                return p as ListPlacement<LabelPlacementNode>;
            }
            catch (PlacerLockedException)
            {
                return null;
            }
        }

        #region Override

        /// <summary>
        /// Отключает возможность рисования аннотаций в одном экземпляре существует в нескольких копиях
        /// </summary>
        protected override bool IsReentarable
        {
            get { return false; }
        }

        protected override void CopyPropertiesFrom(InterMapObject source)
        {
            base.CopyPropertiesFrom(source);

            Renderer_Point_DynamicText rDynAnno = source as Renderer_Point_DynamicText;
            _Distance = rDynAnno._Distance;
        }

        public override String ToString() { return "Динамическая аннотация"; }

        public override bool CanDraw(Geometry.GeometryType geometryType)
        {
            return geometryType == Geometry.GeometryType.Point;
        }

        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            string text = GetString(mapObject.Semantics, true);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The size is measured once and used both for placement and for drawing every copy of
            // the label.
            Size textSize = MeasureText(text);

            ListPlacement<LabelPlacementNode> list = _Place(mapObject, textSize);

            if (list != null)
            {
                var original = graphics.Transform;

                for (int i = 0; i < list.Count; i++)
                {
                    graphics.MultiplyTransform(list[i].Matrix);
                    DrawText(graphics, text, drawMode, textSize);
                    // A placement matrix not held by the placer cache is disposed after drawing and
                    // the original transform restored before the next label.
                    if (RenderContext.Placer?.PlacerCache == null)
                        list[i].Matrix.Dispose();
                    graphics.Transform = original;
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only Distance is added here; the deserializing constructor reads it back under the
            // same key.
            info.AddValue("Distance", _Distance);
        }
        #endregion
    }
}
