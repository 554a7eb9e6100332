/*
 * Draws a label string for surface map objects at a spot chosen by the render context's placer.
 * DrawObject gets and measures the string, then asks _Place for placement nodes. For each node it
 * draws an optional background box and the text under that node's matrix. _Place checks the placer
 * cache, keyed by thematic layer id and object id, before calling PlacePolygonLabel, and writes
 * its result back, including a null result. Distance, PlaceOnEdge, CanPlaceOnCenter and BkColor go
 * through serialization and CopyPropertiesFrom together.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.InterMap.DynamicPlacing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Managers;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Serialization;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
	/// <summary>
    /// Динамически размещаемый текст для полигональных объектов
	/// </summary>
	[AnnoAttribute, DynamicAnnoAttribute]
	[Serializable]
	public sealed class Renderer_Fill_DynamicText : Renderer_Text
	{
        // Min/Max границы для шага уменьшения шрифта при отрисовке объекта без размещения.
        private const int BEST_SIZE_MAX_STEP = 32;
        private const int BEST_SIZE_MIN_STEP = 1;
        #region Fields

        /// <summary>
        /// One editor control is shared by every instance; the UserControl getter rebinds it to
        /// whichever renderer asked last.
        /// </summary>
        private static Renderer_Fill_DynamicText_UC userControl;
		private float distance;
        private bool placeOnEdge;
	    private bool canPlaceOnCenter;
	    private Color bkColor;

        #endregion Fields



        #region RendererInetrface

		public override UserControl UserControl
		{
			get
			{
				if (userControl == null)
					userControl = new Renderer_Fill_DynamicText_UC();
				userControl.Renderer = this;
				return userControl;
			}
		}


		public float Distance
		{
            get { return distance; }
			internal set
			{
				// The setters raise PropertyChanged only on a real change, so assigning the same
				// value causes no notification.
				if (distance != value)
				{
					distance = value;
					OnPropertyChanged("Distance");
				}
			}
		}

		/// <summary>
		/// Задний цвет текста
		/// </summary>
		public Color BkColor
		{
			get { return bkColor; }
			internal set
			{
				if (bkColor != value)
				{
					bkColor = value;
					OnPropertyChanged("BkColor");
				}
			}
		}
	    
		/// <summary>
		/// Позволить размещать текст на границах полигона
		/// </summary>
        public bool PlaceOnEdge
        {
            get { return placeOnEdge; }
            internal set
            {
                if (placeOnEdge != value)
                {
                    placeOnEdge = value;
                    OnPropertyChanged("PlaceOnEdge");
                }
            }
        }

		/// <summary>
		/// Позволить размещать текст в центре полигона
		/// </summary>
	    public bool CanPlaceOnCenter
	    {
            get { return canPlaceOnCenter; }
            internal set
            {
                if (canPlaceOnCenter != value)
                {
                    canPlaceOnCenter = value;
                    OnPropertyChanged("CanPlaceOnCenter");
                }
            }
        }

	    #endregion RendererInetrface



		public Renderer_Fill_DynamicText()
		{
			// Mask and smoothed-mask passes are switched off, so this renderer contributes nothing
			// to those modes.
			SetCanDraw(DrawMode.Mask, false);
			SetCanDraw(DrawMode.MaskSmoothed, false);
		}


		#region Serialize & Copy

		Renderer_Fill_DynamicText( SerializationInfo information, StreamingContext context )
			: base(information, context)
		{
			information.TryGetValue("Distance", ref distance);
			information.TryGetValue("PlaceOnEdge", ref placeOnEdge);
			information.TryGetValue("CanPlaceOnCenter", ref canPlaceOnCenter);
		    // The colour is stored as an ARGB int with 0 as the fallback, which gives alpha 0;
		    // _DrawBackRectangle then draws no background.
		    bkColor = Color.FromArgb(information.TryGetValue("BkColor", 0));
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData(info, context);

			info.AddValue("Distance", distance);
			info.AddValue("PlaceOnEdge", placeOnEdge);
			info.AddValue("CanPlaceOnCenter", canPlaceOnCenter);
			// Written as ToArgb so that the deserializing constructor can rebuild it with
			// Color.FromArgb.
			info.AddValue("BkColor", bkColor.ToArgb());
		}

		protected override void CopyPropertiesFrom(InterMapObject source)
		{
			base.CopyPropertiesFrom(source);
			// The source must be a Renderer_Fill_DynamicText; for any other type the cast gives
			// null and the field reads below fail.
			var src = source as Renderer_Fill_DynamicText;
			this.distance = src.distance;
			this.placeOnEdge = src.placeOnEdge;
		    this.canPlaceOnCenter = src.canPlaceOnCenter;
		    this.bkColor = src.bkColor;
		}

		#endregion Serialize & Copy

		
		#region Placer

		/// <summary>
		/// Pairs the transform that moves the label box from its local origin onto the map with the
		/// label type the placer reported.
		/// </summary>
		struct PolygonLabelPlacementNode
        {
            public Matrix Matrix;
			public PolygonLabelType PolygonLabelType;

            public PolygonLabelPlacementNode(Matrix matrix, PolygonLabelType polygonLabelType)
            {
                this.Matrix = matrix;
				this.PolygonLabelType = polygonLabelType;
            }
        }

		ListPlacement<PolygonLabelPlacementNode> _Place(MapObject mapObject, Size size)
		{
			var placer = RenderContext.Placer;
			// Without a placer nothing is placed, and DrawObject draws nothing.
			if (placer == null)
				return null;

			Placement placement;
			// A cache hit is returned as is, and may be null when an earlier attempt found no
			// spot.
			if (placer.PlacerCache != null
				&& placer.PlacerCache.TryGet(ThematicLayer.Id, mapObject.Id, out placement))
				return (placement as ListPlacement<PolygonLabelPlacementNode>);

			var list = new System.Collections.Generic.List<PolygonLabelPlacementNode>();
			var primitive = PrimitiveToScreen( mapObject.Geometry );
			try
			{
				Matrix matrix;
				// The same size is passed as both size arguments, and distance is truncated to an
				// int, e.g. 2.7 becomes 2.
				var res = placer.PlacePolygonLabel(ThematicLayer.PlacerObjectsMaskArray, ThematicLayer.PlacerColor, primitive, size, size, (int)distance, placeOnEdge, canPlaceOnCenter, out matrix);
				if (res != PolygonLabelType.None)
					list.Add(new PolygonLabelPlacementNode(matrix, res));
			}
			catch(PlacerLockedException)
			{
				// Returns without caching, so a later draw tries the placement again.
				return null;
			}
			catch(Exception ex)
			{
				// Other failures are logged and reported, then fall through with an empty list,
				// which is cached as null.
				ex.LogError();
				MessageManager.AddMessage(ex);
			}
			placement = list.Count == 0 ? null : new ListPlacement<PolygonLabelPlacementNode>( list.ToArray() );
			// The result is cached even when it is null, so objects that could not be placed are
			// not retried while the cache lives.
			placer.PlacerCache?.Add(ThematicLayer.Id, mapObject.Id, placement);
			return placement as ListPlacement<PolygonLabelPlacementNode>;
		}
		#endregion Placer

		private void _DrawBackRectangle(Graphics graphics, RectangleF rect)
		{
			if (bkColor.A > 0)
			{
				// Coordinates are truncated to ints, then grown by BevelWidth on every side. For
				// example, 100x20 at 0,0 with BevelWidth 3 becomes -3,-3 with size 106x26.
				var bkRect = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
				bkRect.Inflate((int)BevelWidth, (int)BevelWidth);

				using (var brush = new SolidBrush(bkColor))
				{
					graphics.FillRectangle(brush, bkRect);
				}
				// The border uses the inverted RGB at the same alpha, e.g. fill 200,10,10 gets
				// border 55,245,245.
				using (Pen pen = new Pen(Color.FromArgb(bkColor.A, 255 - bkColor.R, 255 - bkColor.G, 255 - bkColor.B)))
					graphics.DrawRectangle(pen, bkRect);
			}
		}


		protected override bool IsReentarable
		{
			get { return false; }
		}

		public override string ToString()
		{
			return "Динамическая аннотация";
		}

		public override bool CanDraw( GeometryType geometryType )
		{
			// Only surface geometry gets a label.
			return geometryType == GeometryType.Surface;
		}

        protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
        {
            // 0. Получить строку
            var str = GetString(mapObject.Semantics, true);
            // An empty or null label string skips measuring and placement entirely.
            if (string.IsNullOrEmpty(str))
                return;

            // 1. Определить размер текста при максимальном шрифте (с подбором размера шрифта, при необходимости)
            var reqSize = MeasureText(str);

            // 2. Выяснить, возможно ли разместить текст
            var list = _Place(mapObject, reqSize);

            // 3. Отрисовать подложку + текст
            if (list != null)
            {
                // MultiplyTransform composes onto the current transform, so the original is saved
                // and restored after each node; otherwise a second node would stack on the first.
                var matrix0 = graphics.Transform;

                for (int i = 0; i < list.Count; i++)
                {
                    graphics.MultiplyTransform(list[i].Matrix);
                    // The box starts at the local origin with the measured size, matching the size
                    // the placer was given.
                    _DrawBackRectangle(graphics, new RectangleF(0, 0, reqSize.Width, reqSize.Height));
                    DrawText(graphics, str, drawMode, reqSize);

                    // The matrix is disposed only when no placer cache holds the node, since a
                    // cached node is reused on later draws.
                    if (RenderContext.Placer?.PlacerCache == null)
                        list[i].Matrix.Dispose();
                    graphics.Transform = matrix0;
                }
            }
        }

		#region Deprecated stuff

		
		[Obsolete]
		public bool FindBestSize
		{
			// The obsolete property is just another name for IsTextWrappingEnabled.
			get { return IsTextWrappingEnabled; }
			set { IsTextWrappingEnabled = value; }
		}

		[Obsolete]
		public StringAlignment StringAlignment
		{
            get
            {
                // Maps the three horizontal alignments to StringAlignment; any other value throws.
                if (TextAlignment == HorizontalTextAlignment.Left)
                    return StringAlignment.Near;
                else if (TextAlignment == HorizontalTextAlignment.Center)
                    return StringAlignment.Center;
                else if (TextAlignment == HorizontalTextAlignment.Right)
                    return StringAlignment.Far;
                else
                    throw new Exception();
            }
			internal set
			{
                if (value == StringAlignment.Near)
                    TextAlignment = HorizontalTextAlignment.Left;
                else if (value == StringAlignment.Center)
                    TextAlignment = HorizontalTextAlignment.Center;
                else if (value == StringAlignment.Far)
                    TextAlignment = HorizontalTextAlignment.Right;
                else
                    throw new Exception();
			}
		}

		#endregion Deprecated
	}
}
