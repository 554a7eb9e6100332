/*
 * Draws a raster image kept in one field of a surface map object, clipped to the object's polygon
 * and stretched into a rectangle decoded from another field. That field holds four floats: xMin,
 * yMin, xMax and yMax. DrawObject decodes this extent, turns it into pixels through the view
 * transform and snaps it to half-pixel edges. It moves the polygon by the same transform and clips
 * to it, then either fills a mask or draws the image. The transparent colour and a highlight
 * overlay are applied when set. SpecifyPreviewMapObjectRow writes a preview image and an extent in
 * the same byte layout that DrawObject reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    using ProjectionEngine;
    using Cylevo.InterMap.UI;

    [Serializable]
    public sealed class Renderer_Fill_GridRasters : Renderer
    {
		/// <summary>
		/// One editor control is shared by all instances and rebound to the renderer that asks for
		/// it.
		/// </summary>
		private static Renderer_Fill_GridRasters_UC userControl;

		#region RendererInetrface

        public override UserControl UserControl
        {
            get
            {
                if (userControl == null)
                    userControl = new Renderer_Fill_GridRasters_UC();
                userControl.Renderer = this;
                return userControl;
            }
        }


		string extentFieldName = String.Empty;

		public string ExtentFieldName
		{
			get { return extentFieldName; }
			internal set
			{
				if (extentFieldName != value)
				{
					extentFieldName = value;
					OnPropertyChanged("ExtentFieldName");
					// Cached images come from these field settings, so any change drops them.
					imageCache.Clear();
				}
			}
		}


		string imageFieldName = String.Empty;

		public string ImageFieldName
		{
			get { return imageFieldName; }
			internal set
			{
				if (imageFieldName != value)
				{
					imageFieldName = value;
					OnPropertyChanged("ImageFieldName");
					imageCache.Clear();
				}
			}
		}


        /// <summary>
        /// Color.Empty means no colour is made transparent.
        /// </summary>
        Color transparentColor = Color.Empty;

		public Color TransparentColor
		{
			get { return transparentColor; }
			internal set
			{
				if (transparentColor != value)
				{
					transparentColor = value;
					OnPropertyChanged("TransparentColor");
					imageCache.Clear();
				}
			}
		}

        #endregion RendererInetrface


        #region Fields

		// Хеш, временно хранящий загруженные картинки.
        Dictionary<MapObject, Image> imageCache = new Dictionary<MapObject, Image>();
        MipMapTile tile;
        bool resetImageCache;

        #endregion Fields


		public Renderer_Fill_GridRasters()
		{
		}


		#region Serialize & Copy

		Renderer_Fill_GridRasters( SerializationInfo information, StreamingContext context )
			: base(information, context)
		{
			information.TryGetValue("ExtentFieldName", ref extentFieldName);
			information.TryGetValue("ImageFieldName", ref imageFieldName);
            var transparent = 0;
            information.TryGetValue("TransparentColor", ref transparent);
            // A stored 0 leaves Color.Empty. GetObjectData writes Color.Empty.ToArgb(), which is
            // 0, so the empty setting survives a round trip.
            if (transparent != 0)
                transparentColor = Color.FromArgb(transparent);
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData(info, context);

			info.AddValue("ExtentFieldName", extentFieldName);
			info.AddValue("ImageFieldName", imageFieldName);
            info.AddValue("TransparentColor", transparentColor.ToArgb());
		}

		protected override void CopyPropertiesFrom(InterMapObject source)
		{
			base.CopyPropertiesFrom(source);
			// The source must be a Renderer_Fill_GridRasters; any other type gives null here and
			// the next reads fail.
			var src = source as Renderer_Fill_GridRasters;
			extentFieldName = src.extentFieldName;
            imageFieldName = src.imageFieldName;
            transparentColor = src.transparentColor;
		}

		#endregion Serialize & Copy



		public override string ToString()
		{
			return "Планшеты по сетке";
		}

		public override bool CanDraw(GeometryType primitiveType)
		{
            return primitiveType == GeometryType.Surface;
		}


		#region Drawing stuff

		public override void BeginDraw( ThematicLayer thematicLayer, RenderContext renderContext )
		{
			base.BeginDraw(thematicLayer, renderContext);
		}

		protected override void DrawObject( Graphics graphics, MapObject mapObject, DrawMode drawMode )
		{
			var primitive = PrimitiveToScreen( mapObject.Geometry );

			// Считать extent из ячейки.
			ExtentF extent;
			try
			{
				var extentBytes = mapObject.Semantics.TryGetValue(extentFieldName);
				if (extentBytes != null)
				{
					// Field values that are not byte arrays fall back to the polygon's own screen
					// extent.
					var positionBytes = extentBytes as byte[];
					if (positionBytes != null)
					{
						using (var ms = new MemoryStream(positionBytes))
						using (var br = new BinaryReader(ms))
						{
							// Reads four singles, 16 bytes in all; a shorter array throws
							// EndOfStreamException, which the catch below turns into the polygon
							// extent.
							var xMin = br.ReadSingle();
							var yMin = br.ReadSingle();
							var xMax = br.ReadSingle();
							var yMax = br.ReadSingle();

							extent = new ExtentF(xMin, yMin, xMax, yMax);

							// перевод в экранные координаты
							var viewTransform = RenderContext.ViewTransform;
							// Without a view transform the stored values are used as they are, as
							// pixel coordinates.
							if( viewTransform != null )
							{
								var pixelRect = viewTransform.WorldToPixel( new RectangleF( extent.XMin, extent.YMin, extent.Width, extent.Height ) );
								// Необходимо округлить т.к. внутренние мат. вычисления в IViewTransform работают с float
								var r = Rectangle.Round( pixelRect );
								extent = new ExtentF( r.Left, r.Top, r.Right, r.Bottom );
							}
						}
					}
					else
						extent = primitive.Extent;
				}
				else
					extent = primitive.Extent;
				
			}
			catch (Exception ex)
			{
				ex.LogWarning("Не удалось прочитать свойство Extent из поля {0}", ExtentFieldName);
				extent = primitive.Extent;
			}

            var oldMode = graphics.InterpolationMode;
			// Nearest-neighbour sampling copies source pixels without blending them; the old mode
			// is restored at the end.
			graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

			var oldRect = new RectangleF( extent.XMin, extent.YMin, extent.Width, extent.Height );
			// Each edge is rounded and shifted by half a pixel, e.g. left 10.2 becomes 10.5 and
			// right 110.6 becomes 111.5.
			var rect = RectangleF.FromLTRB(
				(float)Math.Round(oldRect.Left) + 0.5f,
				(float)Math.Round(oldRect.Top) + 0.5f,
				(float)Math.Round(oldRect.Right) + 0.5f,
				(float)Math.Round(oldRect.Bottom) + 0.5f );

			var transform = TransformFromRectangles( oldRect, rect );
			// The polygon gets the same mapping as the extent, so the clip region lines up with
			// the snapped image rectangle.
			PrimitiveOp.Transform( primitive, transform );

			using (var path = new GraphicsPath())
			{
				foreach (var part in primitive)
					path.AddPolygon(part.Points);

				// The current clip is saved here and put back after drawing.
				var clip = graphics.Clip;
				graphics.Clip = new Region(path);

				// Mask passes fill the polygon with the mask colour and never load the image.
				var drawDirty = drawMode == DrawMode.Mask || drawMode == DrawMode.MaskSmoothed || drawMode == DrawMode.PlacerMask;
				if (drawDirty)
				{
					using (SolidBrush brush = new SolidBrush(GetColorForMode(Color.Empty, DrawMode.Mask)))
					{
						graphics.FillPath(brush, path);
					}
				}
				else
				{
					Image image = null;
                    var cache = ThematicLayer?.ObjectClass?.Layer != null && ThematicLayer.ObjectClass.Layer.Caching;

					// Кеширует картинки
                    // ВНИМАНИЕ !!! Временно отключено кеширование планшетов по сетке
                    cache = false;

                    if (cache)
					{
						if (imageCache.ContainsKey(mapObject))
						{
							image = imageCache[mapObject];
						}
						else
						{
							var imageBytes = mapObject.Semantics.TryGetValue(imageFieldName);
							var imageHolden = SymanticUtils.TryGetImageFromRowField(imageBytes);
							
							// The clone lets the holder be disposed while the cached copy stays
							// usable.
							image = (Image)imageHolden.Object.Clone();
							var bmp = image as Bitmap;
							if (bmp != null && !transparentColor.IsEmpty)
								bmp.MakeTransparent(transparentColor);
							imageCache.Add(mapObject, image);
							imageHolden.Dispose();
						}
					}
					else
					{
						var imageBytes = mapObject.Semantics.TryGetValue(imageFieldName);
						// Without a field value there is no image, and only the clip setup and
						// restore run.
						if (imageBytes != null)
							image = SymanticUtils.TryGetImageFromRowField(imageBytes).Object;
					}

					if (image != null)
					{
						var bmp = image as Bitmap;
						if (bmp != null && !transparentColor.IsEmpty)
							bmp.MakeTransparent(transparentColor);

						// The source rectangle begins half a pixel before the image origin,
						// matching the half-pixel shift of the destination edges.
						var imageRectangle = new RectangleF( -0.5f, -0.5f, image.Width, image.Height );
						// Draws only when the unsnapped extent meets the current clip bounds.
						if (graphics.ClipBounds.IntersectsWith(oldRect))
						{
                            graphics.DrawImage(image, rect, imageRectangle, GraphicsUnit.Pixel);
							if (drawMode == DrawMode.Highlight)
							{
								var color = GetColorForMode(Color.Empty, DrawMode.Highlight);
								// Highlight lays the highlight colour over the extent at alpha
								// 128, about half opacity.
								using (var br = new SolidBrush(Color.FromArgb(128, color)))
								{
									graphics.FillRectangle(br, oldRect);
								}
							}
						}

						// Images not held in imageCache are disposed after each draw.
						if (!cache)
							image.Dispose();
					}
				}

            graphics.Clip.Dispose();
            // Puts back the clip saved before the polygon clip was set.
            graphics.Clip = clip;

            graphics.InterpolationMode = oldMode;
			}
        }

		public override void EndDraw()
		{
			base.EndDraw();
		}

		#endregion Drawing stuff

        #region Продвинутые функции

        public override RectangleF GetBounds(MapObject mapObject)
		{
			// No bounds are reported; the result is always RectangleF.Empty.
			return RectangleF.Empty;
		}

		/// <summary>
		/// Описывает свойства объекта предварительного просмотра, - маску, которая отображается в панели символов слоя.
		/// </summary>
		/// <param name="previewMapObject"></param>
		/// <param name="size"></param>
		/// <param name="drawMode"></param>
		public override void SpecifyPreviewMapObjectRow(MapObject previewMapObject, Size size, DrawMode drawMode = DrawMode.Preview)
		{
			// If either field name is unset there is nowhere to store preview data, so the base
			// preview is used.
			if (imageFieldName == String.Empty || extentFieldName == String.Empty)
			{
				base.SpecifyPreviewMapObjectRow( previewMapObject, size, DrawMode.Preview );
			}
			else
			{
				Bitmap bmp = null;
				try
				{
					// A missing resource gives a null stream, and any load failure is swallowed;
					// both leave bmp null, and null is still stored.
					var stream = GetType().Assembly.GetManifestResourceStream("Cylevo.InterMap.Images.PreviewImage.bmp");
					if (stream != null)
						bmp = (Bitmap)Image.FromStream(stream);
				}
				catch
				{
					// Для GAC ничего нет и это normal :
				}
                previewMapObject[imageFieldName] = bmp;

				using (var ms = new MemoryStream())
				using (var bw = new BinaryWriter(ms))
				{
					// The extent covers the middle 80% of the preview, e.g. size 50x40 gives 5,4
					// to 45,36.
					var xMin = 0.1f * size.Width;
					var yMin = 0.1f * size.Height;
					var xMax = 0.9f * size.Width;
					var yMax = 0.9f * size.Height;

					// The write order matches the read order in DrawObject.
					bw.Write(xMin);
					bw.Write(yMin);
					bw.Write(xMax);
					bw.Write(yMax);

                    previewMapObject[extentFieldName] = ms.ToArray();
				}
			}
		}

        /// <summary>
        /// Builds a scale-and-offset matrix mapping srcRect onto destRect. For src left 10.2, width
        /// 100.4 and dest left 10.5, width 101: ratioX is about 1.006 and offsetX about 0.239, so
        /// 10.2 maps to 10.5. A zero source width gives a float infinity or NaN instead of an
        /// exception.
        /// </summary>
        public static Matrix TransformFromRectangles(RectangleF srcRect, RectangleF destRect)
        {
            var ratioX = destRect.Width / srcRect.Width;
            var ratioY = destRect.Height / srcRect.Height;

            var offsetX = destRect.Left - srcRect.Left * ratioX;
            var offsetY = destRect.Top - srcRect.Top * ratioY;

            return new Matrix(ratioX, 0, 0, ratioY, offsetX, offsetY);
        }

        #endregion
    }
}
