/*
 * Maps between world coordinates and the pixel coordinates of a view using a scale and an offset
 * on each axis: pixel = world * scale + offset. An optional vertical flip makes the Y scale
 * negative. Each public setter or zoom call takes the optional write lock and routes through
 * _ZoomToScale, which clamps the scale, centres a world point in the view, derives the visible
 * world rectangle and shifts it inside the world bounds. The call then releases the lock and
 * raises TransformChanged only if two tracked corner points moved on screen. Conversions read the
 * scale and offset fields directly, while the Primitive overloads and matrix properties use GDI+
 * matrices rebuilt lazily after a zoom.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Cylevo.Synchronization;
using Cylevo.InterMap.Geometry;


namespace Cylevo.InterMap
{
	#region ViewTransform

	/// <summary>
	/// Класс, трансформирующий мировые координаты в координаты на виде и обратно
	/// </summary>
	public class ViewTransform : IViewTransform
	{
		#region Constants

		private const float DEFAULT_VIEW_WIDTH = 256;
		private const float DEFAULT_VIEW_HEIGHT = 256;
		private const double DEFAULT_MIN_SCALE = 0.0000000001;
		private const double DEFAULT_MAX_SCALE = 10000000000.0;
		private const double METERES_PER_INCH = 0.0254;
		private const double INCHES_PER_METER = 39.37007874015748;
		/// <summary>
		/// The two world corners of the visible rectangle are tracked, and a move of more than
		/// CHECK_DELTA pixels on either axis counts as a transform change.
		/// </summary>
		private const int NUM_CHECK_POINTS = 2;
		private const double CHECK_DELTA = 0.1;
		/// <summary>
		/// Sentinel meaning the bounds scale must be recomputed before the next clamp; real scales
		/// are always positive.
		/// </summary>
		private const double INVALID_BOUNDS_SCALE = -1;
		private const double DEFAULT_RESOLUTION = 96;

		#endregion Constants

		#region Static fields

		/// <summary>
		/// Screen DPI captured once by the static constructor and copied into each new instance.
		/// </summary>
		private static double _DefaultHorizontalResolution;
		private static double _DefaultVerticalResolution;

		#endregion Static fields

		#region Fields

		ExtentD _ViewRect;
		ExtentD _WorldBounds;
		bool _IsVerticalFlip;
		double _HorizontalResolution;
		double _VerticalResolution;
		double _MinScale;
		double _MaxScale;

		/// <summary>
		/// Forward mapping per axis is pixel = world * _ScaleX + _OffsetX. _ScaleY is negative when
		/// the vertical flip is on.
		/// </summary>
		double _OffsetX;
		double _OffsetY;
		double _ScaleX;
		double _ScaleY;
		/// <summary>
		/// Reciprocals of the scales, kept so the inverse mapping is (pixel - offset) * inverse.
		/// </summary>
		double _InvScaleX;
		double _InvScaleY;
		/// <summary>
		/// Map-scale figure derived from _ScaleX and the horizontal resolution; it is the value
		/// clamped to the min, max and bounds limits.
		/// </summary>
		double _Scale;
		/// <summary>
		/// World region currently covered by _ViewRect, always stored with min below max.
		/// </summary>
		ExtentD _WorldRect;

		double _BoundsScale;

		/// <summary>
		/// Set inside the lock by _ZoomToScale, then read and cleared after the lock is released,
		/// when the event is raised.
		/// </summary>
		bool _IsTransformChanged;
		/// <summary>
		/// Null means stale; these are rebuilt on demand by _UpdateMatrices.
		/// </summary>
		Matrix _MatrixWorldToPixel;
		Matrix _MatrixPixelToWorld;

		/// <summary>
		/// World corners of the last world rectangle and the pixel positions they had when
		/// recorded; _CheckTranformChanged compares against these.
		/// </summary>
		PointD[] _CurWorldCheckPoints;
		PointD[] _CurPixelCheckPoints;

		ReaderWriterFixerLock _LockObject;


		#endregion Fields

		#region Constructors/Destructors/Initializers

		/// <summary>
		/// Starts as an identity mapping (scale 1, offset 0) over a 256 by 256 view, so the world
		/// rectangle equals the view rectangle.
		/// </summary>
		public ViewTransform()
		{
			_HorizontalResolution = _DefaultHorizontalResolution;
			_VerticalResolution = _DefaultVerticalResolution;
			_WorldBounds = ExtentD.Infinite;
			_BoundsScale = INVALID_BOUNDS_SCALE;
			_IsVerticalFlip = false;
			_OffsetX = 0.0;
			_OffsetY = 0.0;
			_ScaleX = 1.0;
			_ScaleY = 1.0;
			_InvScaleX = 1.0;
			_InvScaleY = 1.0;
			_MinScale = DEFAULT_MIN_SCALE;
			_MaxScale = DEFAULT_MAX_SCALE;
			_Scale = _CalcScaleFromScaleX(_ScaleX);
			_ViewRect = new ExtentD(0, 0, DEFAULT_VIEW_WIDTH, DEFAULT_VIEW_HEIGHT);
			_WorldRect = _ViewRect;
			_CurWorldCheckPoints = new PointD[NUM_CHECK_POINTS];
			_CurPixelCheckPoints = new PointD[NUM_CHECK_POINTS];
			_IsTransformChanged = false;
			// The result is ignored here; the call only records the current corners as the
			// baseline for later change checks.
			_CheckTranformChanged();
		}

		/// <summary>
		/// Reads the desktop DPI through GDI+ and falls back to 96 if a value is zero or the query
		/// throws, for example where no display is available.
		/// </summary>
		static ViewTransform()
		{
			try
			{
				using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
				{
					_DefaultHorizontalResolution = g.DpiX;
					if (_DefaultHorizontalResolution == 0.0)
						_DefaultHorizontalResolution = DEFAULT_RESOLUTION;

					_DefaultVerticalResolution = g.DpiY;
					if (_DefaultVerticalResolution == 0.0)
						_DefaultVerticalResolution = DEFAULT_RESOLUTION;
				}
			}
			catch
			{
				_DefaultHorizontalResolution = DEFAULT_RESOLUTION;
				_DefaultVerticalResolution = DEFAULT_RESOLUTION;
			}
		}

		#endregion Constructors/Destructors/Initializers

		#region Utilites

		/// <summary>
		/// Treats a world unit as one metre. At 96 dpi, one pixel per unit gives 1 * 96 * 39.37 ≈
		/// 3779.5.
		/// </summary>
		private double _CalcScaleFromScaleX(double scaleX)
		{
			return (1d / scaleX) * _HorizontalResolution * INCHES_PER_METER;
		}

		private double _CalcScaleFromScaleY(double scaleY)
		{
			// Abs is used because the Y scale is negative under the vertical flip, while the map
			// scale is always positive.
			return Math.Abs(1d / scaleY) * _VerticalResolution * INCHES_PER_METER;
		}

		private double _CalcScaleFromInvScaleX(double invScaleX)
		{
			return (invScaleX * _HorizontalResolution * INCHES_PER_METER);
		}

		private double _CalcScaleFromInvScaleY(double invScaleY)
		{
			return Math.Abs(invScaleY) * _VerticalResolution * INCHES_PER_METER;
		}

		/// <summary>
		/// Inverse of _CalcScaleFromScaleX: at 96 dpi a scale of 3779.5 gives back 1 pixel per
		/// unit.
		/// </summary>
		private double _CalcScaleX(double scale)
		{
			return (1d / scale) * _HorizontalResolution * INCHES_PER_METER;
		}

		/// <summary>
		/// Carries the flip into the sign, so every conversion that uses _ScaleY inverts the Y axis
		/// without separate branches.
		/// </summary>
		private double _CalcScaleY(double scale)
		{
			double tScaleY = ((1d / scale) * _VerticalResolution * INCHES_PER_METER);
			if (_IsVerticalFlip)
				return -tScaleY;
			else
				return tScaleY;
		}

		/// <summary>
		/// The inverse translation is -offset * inverse, obtained by solving pixel = s * world + o
		/// for world. The float casts lose precision compared with the double-based point
		/// conversions.
		/// </summary>
		private void _UpdateMatrices()
		{
			_MatrixWorldToPixel = new Matrix((float)_ScaleX, 0, 0, (float)_ScaleY,
				(float)_OffsetX, (float)_OffsetY);
			_MatrixPixelToWorld = new Matrix((float)_InvScaleX, 0, 0, (float)_InvScaleY,
				(float)(-_OffsetX * _InvScaleX), (float)(-_OffsetY * _InvScaleY));
		}

		private void _OnTransformChanged()
		{
			// The flag is cleared before handlers run, so a handler that changes the transform
			// again can raise a new event.
			_IsTransformChanged = false;
			if (TransformChanged != null)
				TransformChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// First projects the previously recorded world corners through the new transform and
		/// reports a change if either moved more than 0.1 pixel. It then records the corners of the
		/// current world rectangle for the next call. Because the baseline is replaced each time,
		/// several steps that are each under 0.1 pixel never raise the event.
		/// </summary>
		private bool _CheckTranformChanged()
		{
			bool isChanged = false;
			for (int i = 0; i < NUM_CHECK_POINTS; ++i)
			{
				PointD oldChk = _CurPixelCheckPoints[i];
				PointD worldChk = _CurWorldCheckPoints[i];
				PointD newChk = WorldToPixel(worldChk);
				double dx = newChk.X - oldChk.X;
				double dy = newChk.Y - oldChk.Y;
				if (Math.Abs(dx) > CHECK_DELTA || Math.Abs(dy) > CHECK_DELTA)
					isChanged = true;
			}
			_CurWorldCheckPoints[0] = new PointD(_WorldRect.XMin, _WorldRect.YMin);
			_CurWorldCheckPoints[1] = new PointD(_WorldRect.XMax, _WorldRect.YMax);
			for (int i = 0; i < NUM_CHECK_POINTS; ++i)
			{
				PointD worldChk = _CurWorldCheckPoints[i];
				PointD pixelChk = WorldToPixel(worldChk);
				_CurPixelCheckPoints[i] = pixelChk;
			}
			return isChanged;
		}

		/// <summary>
		/// Fits the whole extent into the view at the larger per-axis scale and centres it on the
		/// extent's midpoint.
		/// </summary>
		private void _ZoomToExtent(ExtentD worldExtent, bool isMeasureCall)
		{
			double scale = CalcScaleForExtent(worldExtent);
			double worldCenterX = (worldExtent.XMin + worldExtent.XMax) * 0.5;
			double worldCenterY = (worldExtent.YMin + worldExtent.YMax) * 0.5;
			_ZoomToScale(scale, new PointD(worldCenterX, worldCenterY), isMeasureCall);
		}

		/// <summary>
		/// A non-positive scale is ignored silently here. The public ZoomToScale overloads reject
		/// it with an exception, but ZoomToExtent can reach this point with 0 for a zero-size
		/// extent, and then nothing changes.
		/// </summary>
		private void _ZoomToScale(double scale, PointD worldCenter, bool isMeasureCall)
		{
			if (scale <= 0.0)
				return;

			_Scale = scale;
			// The bounds scale is cached and recomputed only after SetViewRect, SetResolution or
			// SetWorldBounds reset it to INVALID_BOUNDS_SCALE; it depends on the view size, bounds
			// and resolution.
			if (_BoundsScale == INVALID_BOUNDS_SCALE)
				if (_WorldBounds.IsFinite)
					_BoundsScale = CalcScaleForExtent(_WorldBounds);
				else
					_BoundsScale = Double.PositiveInfinity;
			// Order matters: the bounds limit is applied first, so the min and max scales override
			// it if they conflict.
			if (_Scale > _BoundsScale)
				_Scale = _BoundsScale;

			if (_Scale < _MinScale)
				_Scale = _MinScale;
			if (_Scale > _MaxScale)
				_Scale = _MaxScale;

			// Uses the resolution and flip state current at this moment, which is why
			// SetResolution and SetVerticalFlip call back into this method.
			double scaleX = _CalcScaleX(_Scale);
			double scaleY = _CalcScaleY(_Scale);

			_ScaleX = scaleX;
			_ScaleY = scaleY;
			_InvScaleX = 1.0 / _ScaleX;
			_InvScaleY = 1.0 / _ScaleY;

			double viewCenterX = (_ViewRect.XMin + _ViewRect.XMax) * 0.5;
			double viewCenterY = (_ViewRect.YMin + _ViewRect.YMax) * 0.5;

			// Places worldCenter at the view centre. Example: a 256 by 256 view with scaleX 1 and
			// centre X 100 gives offsetX = 128 - 100 = 28, and the world rectangle X runs from -28
			// to 228.
			_OffsetX = viewCenterX - worldCenter.X * _ScaleX;
			_OffsetY = viewCenterY - worldCenter.Y * _ScaleY;

			// With the flip, the bottom pixel edge YMax maps to the smaller world Y, so the view's
			// Y edges are swapped to keep the world rectangle ordered.
			if (_IsVerticalFlip)
				_WorldRect = new ExtentD((_ViewRect.XMin - _OffsetX) * _InvScaleX, (_ViewRect.YMax - _OffsetY) * _InvScaleY, (_ViewRect.XMax - _OffsetX) * _InvScaleX, (_ViewRect.YMin - _OffsetY) * _InvScaleY);
			else
				_WorldRect = new ExtentD((_ViewRect.XMin - _OffsetX) * _InvScaleX, (_ViewRect.YMin - _OffsetY) * _InvScaleY, (_ViewRect.XMax - _OffsetX) * _InvScaleX, (_ViewRect.YMax - _OffsetY) * _InvScaleY);

			_ApplyWorldBoundsOnWorldRect();

			// A measuring call leaves the matrices and check points untouched, so
			// CalcZoomToExtentResult can restore the state by restoring only the scalar fields.
			if (isMeasureCall)
				return;

			_MatrixPixelToWorld = null;
			_MatrixWorldToPixel = null;
			if (_CheckTranformChanged())
				_IsTransformChanged = true;
		}

		/// <summary>
		/// Works per axis. If the rectangle is larger than the bounds, it is centred on them;
		/// otherwise it is shifted just enough to stop sticking out. Example: bounds X 0..1000 and
		/// rectangle X -28..228 give xDelta = 28, a new X range of 0..256, and offsetX = 128 - 128
		/// * 1 = 0.
		/// </summary>
		private void _ApplyWorldBoundsOnWorldRect()
		{
			double xDelta;
			if (_WorldRect.Width > _WorldBounds.Width)
				xDelta = (_WorldBounds.XMin + _WorldBounds.XMax) * 0.5 - (_WorldRect.XMin + _WorldRect.XMax) * 0.5;
			else if (_WorldRect.XMin < _WorldBounds.XMin)
				xDelta = _WorldBounds.XMin - _WorldRect.XMin;
			else if (_WorldRect.XMax > _WorldBounds.XMax)
				xDelta = _WorldBounds.XMax - _WorldRect.XMax;
			else
				xDelta = 0.0;

			double yDelta;
			if (_WorldRect.Height > _WorldBounds.Height)
				yDelta = (_WorldBounds.YMin + _WorldBounds.YMax) * 0.5 - (_WorldRect.YMin + _WorldRect.YMax) * 0.5;
			else if (_WorldRect.YMin < _WorldBounds.YMin)
				yDelta = _WorldBounds.YMin - _WorldRect.YMin;
			else if (_WorldRect.YMax > _WorldBounds.YMax)
				yDelta = _WorldBounds.YMax - _WorldRect.YMax;
			else
				yDelta = 0.0;

			_WorldRect.Offset(xDelta, yDelta);

			// Only the offset is recomputed, from the shifted centre; the scale is kept, so
			// clamping to the bounds pans but never zooms.
			if (xDelta != 0.0)
			{
				double viewCenterX = (_ViewRect.XMin + _ViewRect.XMax) * 0.5;
				double worldCenterX = (_WorldRect.XMin + _WorldRect.XMax) * 0.5;
				_OffsetX = viewCenterX - worldCenterX * _ScaleX;
			}
			if (yDelta != 0.0)
			{
				double viewCenterY = (_ViewRect.YMin + _ViewRect.YMax) * 0.5;
				double worldCenterY = (_WorldRect.YMin + _WorldRect.YMax) * 0.5;
				_OffsetY = viewCenterY - worldCenterY * _ScaleY;
			}
		}

		#endregion Utilites

		#region trasformation methods

		#region WorldToPixel

		/// <summary>
		/// Converts a length using the horizontal scale only, so it matches vertical lengths only
		/// when both resolutions are equal.
		/// </summary>
		public double WorldToPixel(double len)
		{
			return len * _ScaleX;
		}

		public PointF WorldToPixel(PointF point)
		{
			PointF pt = new PointF(
				(float)(point.X * _ScaleX + _OffsetX),
				(float)(point.Y * _ScaleY + _OffsetY)
			);
			return pt;
		}

		public PointD WorldToPixel(PointD point)
		{
			PointD pt = new PointD(
				point.X * _ScaleX + _OffsetX,
				point.Y * _ScaleY + _OffsetY
			);
			return pt;
		}

		public PointF[] WorldToPixel(PointF[] points)
		{
			PointF[] pts = new PointF[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				PointF wpt = points[i];
				PointF pt = new PointF(
					(float)(wpt.X * _ScaleX + _OffsetX),
					(float)(wpt.Y * _ScaleY + _OffsetY)
				);
				pts[i] = pt;
			}
			return pts;
		}

		/// <summary>
		/// Works on a clone, so the caller's primitive is left unchanged; the ref overload below
		/// transforms in place instead.
		/// </summary>
		public Primitive WorldToPixel(Primitive primitive)
		{
			if (_MatrixWorldToPixel == null)
				_UpdateMatrices();
			Primitive prim = primitive.Clone();
			PrimitiveOp.Transform(prim, _MatrixWorldToPixel);
			return prim;
		}

		public RectangleF WorldToPixel(RectangleF rect)
		{
			// Under the flip, the rectangle's top world edge (Y + Height) becomes the top pixel
			// edge, and negating _ScaleY keeps the height positive.
			if (_IsVerticalFlip)
				return new RectangleF((float)(rect.X * _ScaleX + _OffsetX),
					(float)((rect.Y + rect.Height) * _ScaleY + _OffsetY),
					(float)(rect.Width * _ScaleX),
					(float)(rect.Height * -_ScaleY));
			else
				return new RectangleF((float)(rect.X * _ScaleX + _OffsetX),
					(float)(rect.Y * _ScaleY + _OffsetY),
					(float)(rect.Width * _ScaleX),
					(float)(rect.Height * _ScaleY));
		}

		public ExtentD WorldToPixel(ExtentD extent)
		{
			// Under the flip, YMin and YMax swap roles so the pixel extent keeps min below max.
			if (_IsVerticalFlip)
				return new ExtentD(extent.XMin * _ScaleX + _OffsetX,
					extent.YMax * _ScaleY + _OffsetY,
					extent.XMax * _ScaleX + _OffsetX,
					extent.YMin * _ScaleY + _OffsetY);
			else
				return new ExtentD(extent.XMin * _ScaleX + _OffsetX,
					extent.YMin * _ScaleY + _OffsetY,
					extent.XMax * _ScaleX + _OffsetX,
					extent.YMax * _ScaleY + _OffsetY);
		}

		/// <summary>
		/// Overwrites the caller's array element by element instead of allocating a new one.
		/// </summary>
		public void WorldToPixel(ref PointF[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				PointF p = points[i];
				points[i] = new PointF((float)(p.X * _ScaleX + _OffsetX), (float)(p.Y * _ScaleY + _OffsetY));
			}
		}

		public void WorldToPixel(ref Primitive primitive)
		{
			if (_MatrixWorldToPixel == null)
				_UpdateMatrices();
			PrimitiveOp.Transform(primitive, _MatrixWorldToPixel);
		}

		#endregion WorldToPixel

		#region PixelToWorld

		/// <summary>
		/// Uses the horizontal inverse scale only, mirroring the length overload of WorldToPixel.
		/// </summary>
		public double PixelToWorld(double len)
		{
			return len * _InvScaleX;
		}

		public PointF PixelToWorld(PointF point)
		{
			PointF pt = new PointF(
				(float)((point.X - _OffsetX) * _InvScaleX),
				(float)((point.Y - _OffsetY) * _InvScaleY)
			);
			return pt;
		}

		public PointD PixelToWorld(PointD point)
		{
			PointD pt = new PointD(
				(point.X - _OffsetX) * _InvScaleX,
				(point.Y - _OffsetY) * _InvScaleY
			);
			return pt;
		}

		public PointF[] PixelToWorld(PointF[] points)
		{
			PointF[] pts = new PointF[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				PointF wpt = points[i];
				PointF pt = new PointF(
					(float)((wpt.X - _OffsetX) * _InvScaleX),
					(float)((wpt.Y - _OffsetY) * _InvScaleY)
				);
				pts[i] = pt;
			}
			return pts;
		}

		public Primitive PixelToWorld(Primitive primitive)
		{
			if (_MatrixPixelToWorld == null)
				_UpdateMatrices();
			Primitive prim = primitive.Clone();
			PrimitiveOp.Transform(prim, _MatrixPixelToWorld);
			return prim;
		}

		public RectangleF PixelToWorld(RectangleF rect)
		{
			// Under the flip, the bottom pixel edge gives the smallest world Y, and negating the
			// inverse scale keeps the height positive.
			if (_IsVerticalFlip)
			{
				double tmpY = (rect.Y + rect.Height - _OffsetY) * _InvScaleY;
				return new RectangleF((float)((rect.X - _OffsetX) * _InvScaleX),
					(float)(tmpY),
					(float)(rect.Width * _InvScaleX), (float)(rect.Height * -_InvScaleY));
			}
			else
				return new RectangleF((float)((rect.X - _OffsetX) * _InvScaleX),
					(float)((rect.Y - _OffsetY) * _InvScaleY),
					(float)(rect.Width * _InvScaleX), (float)(rect.Height * _InvScaleY));
		}

		/// <summary>
		/// Same edge swap as the extent overload of WorldToPixel, so results stay ordered under the
		/// flip.
		/// </summary>
		public ExtentD PixelToWorld(ExtentD extent)
		{
			if (_IsVerticalFlip)
				return new ExtentD((extent.XMin - _OffsetX) * _InvScaleX,
					(extent.YMax - _OffsetY) * _InvScaleY,
					(extent.XMax - _OffsetX) * _InvScaleX,
					(extent.YMin - _OffsetY) * _InvScaleY);
			else
				return new ExtentD((extent.XMin - _OffsetX) * _InvScaleX,
					(extent.YMin - _OffsetY) * _InvScaleY,
					(extent.XMax - _OffsetX) * _InvScaleX,
					(extent.YMax - _OffsetY) * _InvScaleY);
		}

		public void PixelToWorld(ref PointF[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				PointF p = points[i];
				points[i] = new PointF((float)((p.X - _OffsetX) * _InvScaleX), (float)((p.Y - _OffsetY) * _InvScaleY));
			}
		}

		public void PixelToWorld(ref Primitive primitive)
		{
			if (_MatrixPixelToWorld == null)
				_UpdateMatrices();
			PrimitiveOp.Transform(primitive, _MatrixPixelToWorld);
		}

		#endregion PixelToWorld

		#endregion trasformation methods

		#region IViewTransform implementation

		#region Setting properties

		/// <summary>
		/// Re-fits the previously visible world rectangle into the new view size, so that region
		/// stays fully visible after a resize.
		/// </summary>
		public void SetViewRect(ExtentD viewRect)
		{
			if (_ViewRect == viewRect)
				return;

			// The lock is optional. It is read once into a local so the same object is locked and
			// unlocked even if LockObject is replaced during the call.
			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_ViewRect = viewRect;
				_BoundsScale = INVALID_BOUNDS_SCALE;
				_ZoomToExtent(_WorldRect, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			// The event is raised after the lock is released, so handlers run without holding the
			// write lock.
			if (_IsTransformChanged)
				_OnTransformChanged();
		}
		
		public void SetResolution(double horizontalResolution, double verticalResolution)
		{
			// The unchanged check comes before validation, so repeating the current values never
			// throws.
			if (horizontalResolution == _HorizontalResolution && verticalResolution == _VerticalResolution)
				return;
			if (horizontalResolution <= 0.0)
				throw new ArgumentOutOfRangeException("horizontalResolution");
			if (verticalResolution <= 0.0)
				throw new ArgumentOutOfRangeException("verticalResolution");
			
			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_HorizontalResolution = horizontalResolution;
				_VerticalResolution = verticalResolution;
				_BoundsScale = INVALID_BOUNDS_SCALE;
				_ZoomToExtent(_WorldRect, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}
			
			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		public void SetVerticalFlip(bool isVerticalFlip)
		{
			if (_IsVerticalFlip == isVerticalFlip)
				return;

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_IsVerticalFlip = isVerticalFlip;
				// The bounds scale is not reset here because it depends only on magnitudes, which
				// the flip does not change.
				_ZoomToExtent(_WorldRect, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		public void SetScaleRange(double minScale, double maxScale)
		{
			if (_MinScale == minScale && _MaxScale == maxScale)
				return;
			if (minScale <= 0.0)
				throw new ArgumentOutOfRangeException("minScale");
			// Equal minimum and maximum scales are accepted, which pins the scale to one value.
			if (maxScale < minScale)
				throw new Exception("minScale должен быть меньше чем maxScale");

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_MinScale = minScale;
				_MaxScale = maxScale;

				PointD worldCenter = new PointD(
					(_WorldRect.XMin + _WorldRect.XMax) * 0.5,
					(_WorldRect.YMin + _WorldRect.YMax) * 0.5
				);

				// Re-zooms only when the current scale falls outside the new range, keeping the
				// current world centre.
				if (_Scale < _MinScale)
					_ZoomToScale(_MinScale, worldCenter, false);
				else
					if (_Scale > _MaxScale)
						_ZoomToScale(_MaxScale, worldCenter, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}
			
			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		/// <summary>
		/// Keeps the current world centre; the final scale may differ from the argument after
		/// clamping.
		/// </summary>
		public void ZoomToScale(double scale)
		{
			if (scale <= 0.0)
				throw new ArgumentOutOfRangeException("scale");

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				double worldCenterX = (_WorldRect.XMin + _WorldRect.XMax) * 0.5;
				double worldCenterY = (_WorldRect.YMin + _WorldRect.YMax) * 0.5;
				_ZoomToScale(scale, new PointD(worldCenterX, worldCenterY), false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		/// <summary>
		/// The requested centre may still be moved by the world bounds clamp.
		/// </summary>
		public void ZoomToScale(double scale, PointD worldCenter)
		{
			if (scale <= 0.0)
				throw new ArgumentOutOfRangeException("scale");

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_ZoomToScale(scale, worldCenter, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		public void ZoomToScale(double scale, PointF worldCenter)
		{
			if (scale <= 0.0)
				throw new ArgumentOutOfRangeException("scale");

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_ZoomToScale(scale, (PointD)worldCenter, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		/// <summary>
		/// No validation is done here; a zero-size extent produces scale 0, which _ZoomToScale
		/// ignores.
		/// </summary>
		public void ZoomToExtent(ExtentD worldExtent)
		{
			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				_ZoomToExtent(worldExtent, false);
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		public void SetWorldBounds(ExtentD worldBounds)
		{
			if (worldBounds.Width <= 0.0 || worldBounds.Height <= 0.0)
				throw new ArgumentException("Параметр worldBounds не может задавать пустой прямоугольник", "worldBounds");

			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				// The return runs inside try, so finally still releases the lock and the event
				// check is skipped.
				if (_WorldBounds == worldBounds)
					return;
				
				_WorldBounds = worldBounds;
				_BoundsScale = INVALID_BOUNDS_SCALE;
				// If the visible rectangle already fits the new bounds, nothing moves; the new
				// bounds scale is only checked on the next zoom.
				bool isOutOfBounds = !_WorldBounds.Contains(_WorldRect);
				if (isOutOfBounds)
				{
					double worldCenterX = (_WorldRect.XMin + _WorldRect.XMax) * 0.5;
					double worldCenterY = (_WorldRect.YMin + _WorldRect.YMax) * 0.5;
					// Reuses the current scale, which _ZoomToScale then clamps to the new bounds
					// scale before shifting the rectangle inside.
					_ZoomToScale(_Scale, new PointD(worldCenterX, worldCenterY), false);
				}
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}

			if (_IsTransformChanged)
				_OnTransformChanged();
		}

		#endregion Setting properties

		#region Calculating methods

		/// <summary>
		/// Takes the larger per-axis scale so the whole extent fits. Example at 96 dpi with a 256
		/// by 256 view and a 512 by 256 extent: X gives 2 units per pixel, about 7559, and Y gives
		/// 1, about 3779.5, so the result is about 7559.
		/// </summary>
		public double CalcScaleForExtent(ExtentD worldExtent)
		{
			double scaleX = _CalcScaleFromInvScaleX((worldExtent.XMax - worldExtent.XMin) / (_ViewRect.XMax - _ViewRect.XMin));
			double scaleY = _CalcScaleFromInvScaleY((worldExtent.YMax - worldExtent.YMin) / (_ViewRect.YMax - _ViewRect.YMin));
			return Math.Max(scaleX, scaleY);
		}

		/// <summary>
		/// Solves viewPoint = worldPoint * s + viewCenter - center * s for the centre. Zooming to
		/// the result at that scale puts worldInvariantPoint under viewInvariantPoint. Only the min
		/// and max clamps are applied, not the bounds, which can still shift the result.
		/// </summary>
		public PointD CalcCenterForZoom(PointD viewInvariantPoint, PointD worldInvariantPoint, double scale)
		{
			double currentScale = scale;
			if (currentScale < _MinScale)
				currentScale = _MinScale;
			else if (currentScale > _MaxScale)
				currentScale = _MaxScale;

			double viewCenterX = (_ViewRect.XMin + _ViewRect.XMax) * 0.5;
			double viewCenterY = (_ViewRect.YMin + _ViewRect.YMax) * 0.5;

			double currentScaleX = _CalcScaleX(currentScale);
			double currentScaleY = _CalcScaleY(currentScale);

			double worldCenterX = worldInvariantPoint.X + (viewCenterX - viewInvariantPoint.X) / currentScaleX;
			double worldCenterY = worldInvariantPoint.Y + (viewCenterY - viewInvariantPoint.Y) / currentScaleY;

			PointD worldCenter = new PointD(worldCenterX, worldCenterY);

			return worldCenter;
		}

		public ExtentD CalcZoomToExtentResult(ExtentD worldExtent)
		{
			// A write lock is needed because the method mutates fields temporarily while
			// measuring.
			ReaderWriterFixerLock lockObj = _LockObject;
			if (lockObj != null)
				lockObj.LockWrite();
			try
			{
				double offsetX = _OffsetX;
				double offsetY = _OffsetY;
				double scaleX = _ScaleX;
				double scaleY = _ScaleY;
				double invScaleX = _InvScaleX;
				double invScaleY = _InvScaleY;
				double scale = _Scale;
				ExtentD worldRect = _WorldRect;
				double boundsScale = _BoundsScale;
				bool isTransformChanged = _IsTransformChanged;

				// Runs the real zoom in measuring mode, then restores every field it can change,
				// so neither the transform nor the event state is affected.
				_ZoomToExtent(worldExtent, true);
				ExtentD result = _WorldRect;

				_OffsetX = offsetX;
				_OffsetY = offsetY;
				_ScaleX = scaleX;
				_ScaleY = scaleY;
				_InvScaleX = invScaleX;
				_InvScaleY = invScaleY;
				_Scale = scale;
				_WorldRect = worldRect;
				_BoundsScale = boundsScale;
				_IsTransformChanged = isTransformChanged;

				return result;
			}
			finally
			{
				if (lockObj != null)
					lockObj.UnlockWrite();
			}
		}

		#endregion Calculating methods

		#region Getting properties

		public double Scale
		{
			get { return _Scale; }
		}

		public double MinScale
		{
			get { return _MinScale; }
		}

		public double MaxScale
		{
			get { return _MaxScale; }
		}

		/// <summary>
		/// Returns the cached instance, not a copy, and rebuilds it only after a zoom has nulled
		/// it.
		/// </summary>
		public Matrix MatrixWorldToPixel
		{
			get
			{
				if (_MatrixWorldToPixel == null)
					_UpdateMatrices();
				return _MatrixWorldToPixel;
			}
		}

		public Matrix MatrixPixelToWorld
		{
			get
			{
				if (_MatrixPixelToWorld == null)
					_UpdateMatrices();
				return _MatrixPixelToWorld;
			}
		}

		public ExtentD ViewRect
		{
			get { return _ViewRect; }
		}

		public ExtentD WorldRect
		{
			get { return _WorldRect; }
		}

		public ExtentD WorldBounds
		{
			get { return _WorldBounds; }
		}

		public double HorizontalResolution
		{
			get { return _HorizontalResolution; }
		}

		public double VerticalResolution
		{
			get { return _VerticalResolution; }
		}

		public bool IsVerticalFlip
		{
			get { return _IsVerticalFlip; }
		}

        #endregion Getting properties

        #region Locking

		/// <summary>
		/// When null, every setter runs without locking; the conversion methods never take this
		/// lock.
		/// </summary>
		public ReaderWriterFixerLock LockObject
		{
			get { return _LockObject; }
			set { _LockObject = value; }
		}

		#endregion Locking

		#region Events

		/// <summary>
		/// Raised after a setter or zoom when a tracked corner moved more than 0.1 pixel; it is
		/// never raised while the lock is held.
		/// </summary>
		public event EventHandler TransformChanged;

		#endregion Events

		#endregion IViewTransform implementation
    }

	#endregion ViewTransform
}
