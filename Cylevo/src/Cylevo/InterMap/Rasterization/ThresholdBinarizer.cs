/*
 * Turns fractional coverage into on/off coverage. A pooled FractionalRasterizer computes weighted
 * scanlines and reports them back to this object. This object forwards only the spans whose weight
 * reaches the threshold, with weight 1, to the caller's procedure. Calls go Begin, then any number
 * of ProcessPrimitive or ProcessRectangle, then End, which returns the rasterizer to its pool. The
 * threshold is carried inside the Mode flags.
 */
using System;
using System.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Rasterization;

namespace Cylevo.InterMap.Rasterization
{
	/// <summary>
	/// Бинаризатор по пороговому принципу.
	/// </summary>
	internal class ThresholdBinarizer : IPrimitiveRasterizer, IGridProcessor, IScanlineProcedure
	{
		#region -- Constructor --------------------------------------------------

		/// <summary>
		/// Конструктор.
		/// </summary>
		public ThresholdBinarizer()
		{
			Mode = RasterizationFlags.Threshold50;
		}

		#endregion

		#region -- Properties ---------------------------------------------------

		/// <summary>
		/// Режим растеризации.
		/// Должен содержать закодированный порог бинаризации.
		/// </summary>
		public RasterizationFlags Mode
		{
			get
			{
				return _Mode;
			}
			set
			{
				if (value == _Mode)
				{
					return;
				}
				_Mode = value;
				// Bits 8 to 15 hold the threshold as a byte: a byte of 128 gives 128/256 = 0.5,
				// and 255 gives about 0.996.
				var threshold = ((int)_Mode & 0xFF00) >> 8;
				if (threshold == 0)
				{
					throw new ArgumentException("Не задан порог бинаризации");
				}
				_Threshold = (float)threshold / 256f;
				// Only plain threshold modes are accepted; fractional or morphological flags
				// throw.
				if ((_Mode & RasterizationFlags.Fractional) != 0 ||
					((_Mode & RasterizationFlags.Morphological4) != 0 || (_Mode & RasterizationFlags.Morphological8) != 0))
				{
					throw new NotSupportedException("Заданный режим бинаризации не поддерживается классом ThresholdBinarizer");
				}
			}
		}

		#endregion

		#region -- Implementation of IGridRasterizer ----------------------------

		public void Begin(IGrid grid)
		{
			_Grid = grid;
			// An auto-expanding grid has no fixed bounds, so an infinite extent is passed to the
			// rasterizer.
			Begin(grid.IsAutoExpand ? ExtentD.Infinite : grid.Extent,
				grid.StepX, grid.StepY, grid.StartPoint.X, grid.StartPoint.Y);
		}

		public void End()
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException("Метод End() вызван без вызова метода Begin()");
			}
			_Grid = null;
			_IsProcessing = false;
			// The rasterizer is ended before being handed back to its pool, and the field is then
			// cleared so this object keeps no reference to the pooled instance.
			_FractionalRasterizer.End();
			FractionalRasterizer.ReleaseInstance(_FractionalRasterizer);
			_FractionalRasterizer = null;
		}

		public void ProcessPrimitive(Primitive primitive, IScanlineProcedure procedure)
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException("Метод ProcessPrimitive() должен вызываться между вызовами Begin() и End()");
			}

			// A procedure that is also a grid processor gets Begin and End on the grid around each
			// call, but only when this binarizer was started from a grid.
			var gridProcessor = procedure as IGridProcessor;
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.Begin(_Grid);
			}
			// The child is held only for the duration of the call, because the rasterizer reports
			// back through this object's ProcessScanLine, which forwards to it.
			_ChildProcedure = procedure;
			_FractionalRasterizer.ProcessPrimitive(primitive, this);
			_ChildProcedure = null;
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.End();
			}
		}

		public void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure)
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException("Метод ProcessPrimitive() должен вызываться между вызовами Begin() и End()");
			}

			var gridProcessor = procedure as IGridProcessor;
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.Begin(_Grid);
			}
			_ChildProcedure = procedure;
			_FractionalRasterizer.ProcessRectangle(extent, this);
			_ChildProcedure = null;
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.End();
			}
		}

		#endregion

		#region -- Private methods ----------------------------------------------

		/// <summary>
		/// Начинает процесс бинаризации.
		/// </summary>
		/// <param name="extent">
		/// Габарит границы пикселя растра. Для первого пикселя не должен содержать бесконечно больших координат.
		/// </param>
		/// <param name="stepX">Размер пикселя по X.</param>
		/// <param name="stepY">Размер пикселя по Y.</param>
		/// <param name="startX">Координата X точки NW первого пикселя.</param>
		/// <param name="startY">Координатава Y точки NW первого пикселя.</param>
		public void Begin(ExtentD extent, double stepX = 1, double stepY = 1, double startX = 0, double startY = 0)
		{
			if (_IsProcessing)
			{
				// A repeated Begin only warns and then takes a fresh rasterizer instance.
				Trace.TraceWarning("Метод Begin() был вызыван повторно без метода End()");
			}
			_IsProcessing = true;
			_FractionalRasterizer = FractionalRasterizer.GetOrCreateInstance();
			_FractionalRasterizer.Begin(extent, stepX, stepY, startX, startY);
		}

		#endregion

		#region -- Implementation of IScanlineProcedure -------------------------

		void IScanlineProcedure.ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			// With a 0.5 threshold, a span of weight 0.49 is dropped, while one of 0.5 is
			// forwarded as fully covered.
			if (weight >= _Threshold)
			{
				_ChildProcedure.ProcessScanLine(row, startCol, endCol, 1f);
			}
		}

		#endregion

		#region -- Private fields -----------------------------------------------

		private RasterizationFlags _Mode;
		/// <summary>
		/// Between 1/256 and 255/256 once Mode has accepted a value, since a zero threshold byte
		/// throws.
		/// </summary>
		private float _Threshold;
		private IScanlineProcedure _ChildProcedure;
		private IGrid _Grid;
		private FractionalRasterizer _FractionalRasterizer;
		private bool _IsProcessing;

		#endregion
	}
}
