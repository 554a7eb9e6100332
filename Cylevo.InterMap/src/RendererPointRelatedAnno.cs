/*
 * Draws annotation text, built from each map object's semantics, at every screen point of point
 * geometry, shifted by the DeltaX/DeltaY offsets. BeginDraw builds a translation matrix only when
 * an offset is nonzero. DrawObject applies that matrix to the text path once per object, then
 * moves the graphics origin to each point before drawing. EndDraw discards the matrix, so calls
 * must run in the order BeginDraw, DrawObject, EndDraw. The offsets survive serialization and
 * property copying.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.UI;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Отображение аннотационного слоя с привязкой к объекту.
	/// </summary>
	[Serializable]
	[DynamicAnno]
	[Anno]
	public sealed class RendererPointRelatedAnno : Renderer_Text
	{
		/// <summary>
		/// A single static control is shared by every instance, and the getter rebinds it to
		/// whichever renderer asked last.
		/// </summary>
		private static RendererPointRelatedAnno_UC userControl;

		public override UserControl UserControl
		{
			get
			{
				if (userControl == null)
				{
					userControl = new RendererPointRelatedAnno_UC();
				}
				userControl.Renderer = this;
				return userControl;
			}
		}

		#region Свойства

		private float deltaX;

		/// <summary>
		/// Горизонтальный сдвиг текста относительно точки вставки
		/// </summary>
		public float DeltaX
		{
			get { return deltaX; }
			// Change notification fires only when the value actually differs, so assigning the
			// current value raises nothing.
			internal set
			{
				if (deltaX != value)
				{
					deltaX = value;
					OnRendererPropertyChanged();
				}
			}
		}

		private float deltaY;

		/// <summary>
		/// Вертикальный сдвиг текста относительно точки вставки
		/// </summary>
		public float DeltaY
		{
			get { return deltaY; }
			internal set
			{
				if (deltaY != value)
				{
					deltaY = value;
					OnRendererPropertyChanged();
				}
			}
		}

		#endregion

		public RendererPointRelatedAnno()
		{
			SetCanDraw(DrawMode.Mask, false);
			SetCanDraw(DrawMode.MaskSmoothed, false);
		}

		#region ISerializable

		private RendererPointRelatedAnno(SerializationInfo information, StreamingContext context)
			: base(information, context)
		{
			information.TryGetValue("DeltaX", ref deltaX);
			information.TryGetValue("DeltaY", ref deltaY);
		}

		#endregion

		#region InterMapObject

		protected override bool IsReentarable
		{
			get { return false; }
		}

		protected override void CopyPropertiesFrom(InterMapObject source)
		{
			base.CopyPropertiesFrom(source);
			RendererPointRelatedAnno typedSource = source as RendererPointRelatedAnno;

			deltaX = typedSource.deltaX;
			deltaY = typedSource.deltaY;
		}

		#endregion

		#region Renderer

		public override string ToString()
		{
			return "Зависимая Аннотация";
		}

		public override bool CanDraw(GeometryType geometryType)
		{
			// Any geometry other than Point is refused.
			return geometryType == GeometryType.Point;
		}

		#region Отрисовка

		[NonSerialized]
		private bool isPreview = false;
		[NonSerialized]
		private Matrix shiftMatrix;

		public override void BeginDraw(ThematicLayer thematicLayer, RenderContext renderContext)
		{
			base.BeginDraw(thematicLayer, renderContext);

			// With both offsets zero, shiftMatrix stays null and DrawObject leaves the path
			// untouched. With DeltaX=5 and DeltaY=-3, the path moves 5 units right and 3 units
			// toward smaller y.
			if (deltaX != 0f || deltaY != 0f)
			{
				shiftMatrix = new Matrix();
				shiftMatrix.Translate(deltaX, deltaY);
			}
		}

		protected override void DrawObject(Graphics graphics, MapObject mapObject, DrawMode drawMode)
		{
			// Both variables capture the entry transform, because the Graphics.Transform getter
			// returns a copy. Resetting to identity before each point keeps translations from
			// piling up from one point to the next.
			Matrix backup = graphics.Transform;
			Matrix identity = graphics.Transform;
			using (GraphicsPath stringPath = CreateStringPath(mapObject.Semantics))
			{
				if (shiftMatrix != null)
				{
					stringPath.Transform(shiftMatrix);
				}

				IPlacer placer = RenderContext.Placer;
				foreach (Part part in PrimitiveToScreen(mapObject.Geometry))
				{
					foreach (PointF point in part)
					{
						graphics.Transform = identity;

						bool rotateProcessed = false; // изначально rotate не обработано

						if (!rotateProcessed)
						{
							graphics.TranslateTransform(point.X, point.Y);
						}
						// The Unix branch draws the plain string instead of stringPath, so the
						// shift matrix never reaches the text drawn there.
						if (Environment.OSVersion.Platform == PlatformID.Unix)
						{
							DrawText(graphics, GetString(mapObject.Semantics, false), drawMode);
						}
						else
						{
							DrawText(graphics, stringPath, drawMode);
						}
					}
				}
			}
			// The caller's transform is restored once every point has been drawn.
			graphics.Transform = backup;
		}

		public override void EndDraw()
		{
			// Clearing the matrix stops a later BeginDraw with zero offsets from reusing a stale
			// shift.
			shiftMatrix = null;
			base.EndDraw();
		}
		#endregion
		#endregion

		#region Файлы

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// These keys must match the ones read in the deserializing constructor.
			info.AddValue("DeltaX", deltaX);
			info.AddValue("DeltaY", deltaY);
		}

		#endregion

		public override Bitmap CreatePreview(int width, int height, DrawMode drawMode, MapObject mapObject, ThematicLayer thematicLayer, IPlacer placer, IViewTransform viewTransform)
		{
			isPreview = true;
			Bitmap retVal = base.CreatePreview(width, height, drawMode, mapObject, thematicLayer, placer, viewTransform);
			isPreview = false;
			return retVal;
		}
	}
}
