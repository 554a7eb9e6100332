/*
 * Turns fractional coverage into whole cells. Begin gets a pooled FractionalRasterizer and passes
 * it the extent and steps. ProcessPrimitive and ProcessRectangle rasterize into this object as the
 * scanline procedure, so coverage flows back through ProcessScanLine into _FullRuns and
 * _PartialCells. _Flush then sends the chosen cells with weight 1 to the caller's procedure and
 * clears both collections. End returns the rasterizer to its pool. The order of calls must be
 * Begin, any number of Process calls, then End.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Rasterization;

namespace Cylevo.InterMap.Rasterization
{
	/// <summary>
	/// Морфологический бинаризатор.
	/// Ячейка получает вес 1, если её покрытие не меньше порога, либо если покрытие ненулевое и не
	/// меньше покрытия соседей (4 соседа для Morphological4, 8 - для Morphological8). Так тонкие линии
	/// и точки, не набирающие порога ни в одной ячейке, сохраняют свои ячейки.
	/// </summary>
	internal class MorphologicalBinarizer : IPrimitiveRasterizer, IGridProcessor, IScanlineProcedure
	{
		#region -- Constructor --------------------------------------------------

		/// <summary>
		/// Конструктор.
		/// </summary>
		public MorphologicalBinarizer()
		{
			Mode = RasterizationFlags.Threshold50 | RasterizationFlags.Morphological8;
		}

		#endregion

		#region -- Properties ---------------------------------------------------

		/// <summary>
		/// Режим растеризации.
		/// Должен содержать закодированный порог бинаризации и один из флагов Morphological4 или Morphological8.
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
				// Bits 8–15 hold the threshold in 1/256 steps; for example, a field value of 128
				// gives a threshold of 0.5.
				var threshold = ((int)_Mode & 0xFF00) >> 8;
				if (threshold == 0)
				{
					throw new ArgumentException("Не задан порог бинаризации");
				}
				_Threshold = (float)threshold / 256f;
				bool is4 = (_Mode & RasterizationFlags.Morphological4) != 0;
				bool is8 = (_Mode & RasterizationFlags.Morphological8) != 0;
				// A mode with both neighbourhood flags, or with neither, is rejected, and so is
				// the Fractional flag.
				if ((_Mode & RasterizationFlags.Fractional) != 0 || is4 == is8)
				{
					throw new NotSupportedException("Заданный режим бинаризации не поддерживается классом MorphologicalBinarizer");
				}
				_IsEightNeighbours = is8;
			}
		}

		#endregion

		#region -- Implementation of IPrimitiveRasterizer -----------------------

		public void Begin(IGrid grid)
		{
			_Grid = grid;
			// For an auto-expanding grid the extent is infinite, so coverage outside the grid's
			// current extent is not clipped.
			Begin(grid.IsAutoExpand ? ExtentD.Infinite : grid.Extent,
				grid.StepX, grid.StepY, grid.StartPoint.X, grid.StartPoint.Y);
		}

		/// <summary>
		/// Начинает процесс бинаризации.
		/// </summary>
		public void Begin(ExtentD extent, double stepX = 1, double stepY = 1, double startX = 0, double startY = 0)
		{
			if (_IsProcessing)
			{
				Trace.TraceWarning("Метод Begin() был вызыван повторно без метода End()");
			}
			_IsProcessing = true;
			// The instance is owned from here until End hands it back through ReleaseInstance.
			_FractionalRasterizer = FractionalRasterizer.GetOrCreateInstance();
			_FractionalRasterizer.Begin(extent, stepX, stepY, startX, startY);
		}

		public void End()
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException("Метод End() вызван без вызова метода Begin()");
			}
			_Grid = null;
			_IsProcessing = false;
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
			// Passing this makes the coverage come back through ProcessScanLine. Flushing after
			// each primitive means local maxima are judged within one primitive only, never
			// against earlier ones.
			_FractionalRasterizer.ProcessPrimitive(primitive, this);
			_Flush(procedure);
		}

		public void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure)
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException("Метод ProcessRectangle() должен вызываться между вызовами Begin() и End()");
			}
			_FractionalRasterizer.ProcessRectangle(extent, this);
			_Flush(procedure);
		}

		#endregion

		#region -- Implementation of IScanlineProcedure -------------------------

		/// <summary>
		/// Собирает покрытие: отрезки, достигшие порога, хранятся целиком, частично покрытые ячейки - поштучно.
		/// </summary>
		void IScanlineProcedure.ProcessScanLine(int row, int startCol, int endCol, float weight)
		{
			// A run that reaches the threshold is stored as a start/end pair, with the end
			// exclusive.
			if (weight >= _Threshold)
			{
				List<int> runs;
				if (!_FullRuns.TryGetValue(row, out runs))
				{
					runs = new List<int>();
					_FullRuns.Add(row, runs);
				}
				runs.Add(startCol);
				runs.Add(endCol);
			}
			else if (weight > 0)
			{
				// Weights are summed per cell because several scanlines can touch one cell; for
				// example, 0.2 + 0.3 reaches a 0.5 threshold at flush time.
				for (int col = startCol; col < endCol; col++)
				{
					long key = _GetKey(row, col);
					float sum;
					_PartialCells.TryGetValue(key, out sum);
					_PartialCells[key] = sum + weight;
				}
			}
		}

		#endregion

		#region -- Private methods ----------------------------------------------

		/// <summary>
		/// Передает отобранные ячейки процедуре с весом 1 и очищает собранное покрытие.
		/// </summary>
		private void _Flush(IScanlineProcedure procedure)
		{
			var gridProcessor = procedure as IGridProcessor;
			// The target is only bracketed with Begin/End when Begin(IGrid) was used. The extent
			// overload leaves _Grid null.
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.Begin(_Grid);
			}
			foreach (var pair in _FullRuns)
			{
				for (int i = 0; i < pair.Value.Count; i += 2)
				{
					procedure.ProcessScanLine(pair.Key, pair.Value[i], pair.Value[i + 1], 1f);
				}
			}
			foreach (var pair in _PartialCells)
			{
				// The row comes from the high 32 bits. Truncating to int restores the column,
				// including negative ones: for key (2 << 32) | 0xFFFFFFFF the column is -1.
				int row = (int)(pair.Key >> 32);
				int col = (int)pair.Key;
				// A partial cell can reach the threshold only through summed weights.
				if (pair.Value >= _Threshold || _IsLocalMaximum(row, col, pair.Value))
				{
					procedure.ProcessScanLine(row, col, col + 1, 1f);
				}
			}
			if (gridProcessor != null && _Grid != null)
			{
				gridProcessor.End();
			}
			_FullRuns.Clear();
			_PartialCells.Clear();
		}

		private bool _IsLocalMaximum(int row, int col, float weight)
		{
			for (int dr = -1; dr <= 1; dr++)
			{
				for (int dc = -1; dc <= 1; dc++)
				{
					if ((dr == 0 && dc == 0) || (!_IsEightNeighbours && dr != 0 && dc != 0))
					{
						continue;
					}
					// The comparison is strict, so equal neighbours both survive. A neighbour
					// inside a full run counts as 1, which is above any partial weight tested
					// here, so such a cell is never kept.
					if (_GetWeight(row + dr, col + dc) > weight)
					{
						return false;
					}
				}
			}
			return true;
		}

		private float _GetWeight(int row, int col)
		{
			float weight;
			// A partial entry takes precedence over a full run covering the same cell.
			if (_PartialCells.TryGetValue(_GetKey(row, col), out weight))
			{
				return weight;
			}
			List<int> runs;
			if (_FullRuns.TryGetValue(row, out runs))
			{
				for (int i = 0; i < runs.Count; i += 2)
				{
					if (col >= runs[i] && col < runs[i + 1])
					{
						return 1f;
					}
				}
			}
			return 0f;
		}

		private static long _GetKey(int row, int col)
		{
			// Casting to uint stops a negative column from sign-extending over the row bits.
			return ((long)row << 32) | (uint)col;
		}

		#endregion

		#region -- Private fields -----------------------------------------------

		private RasterizationFlags _Mode;
		private float _Threshold;
		private bool _IsEightNeighbours;
		private IGrid _Grid;
		private FractionalRasterizer _FractionalRasterizer;
		private bool _IsProcessing;
		/// <summary>
		/// Maps each row to a flat list of start/end column pairs.
		/// </summary>
		private readonly Dictionary<int, List<int>> _FullRuns = new Dictionary<int, List<int>>();
		/// <summary>
		/// Maps each packed row/column key to the summed coverage of cells below the threshold.
		/// </summary>
		private readonly Dictionary<long, float> _PartialCells = new Dictionary<long, float>();

		#endregion
	}
}
