/*
 * Read-only grid view that adds a cone to a relief grid: each value is the relief value plus the
 * distance from a centre point times a slope. Cell indexers measure that distance in cells from
 * the centre's fractional row and column. GetBilinear instead measures it in coordinate units at
 * the given point. Geometry, extent and index conversions pass through to the wrapped relief, and
 * every write, lock or grid export throws NotSupportedException.
 */
using System;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Hydrology
{
	public class SlopifiedReliefGrid : IGridF
	{
		private readonly IGridF          _Relief;
		private readonly PointD          _Center;
		private readonly double          _Slope;
		private readonly double          _CenterRow, _CenterCol;
		private readonly double          _SlopePerCell;

		public PointD Center => _Center;

		public double Slope => _Slope;

		public string Name { get; set; }

		public string ValueUnits { get; set; }

		public SlopifiedReliefGrid(IGridF relief, PointD center, double slope)
		{
			_Relief = relief;
			_Center = center;
			_Slope  = slope;
			// This is the fractional cell index of the centre. The 0.5 shift lines an integer
			// index up with that cell's middle, so the cell holding the centre gets a distance
			// under one cell.
			_CenterRow = (center.Y - _Relief.StartPoint.Y) / _Relief.StepY - 0.5;
			_CenterCol = (center.X - _Relief.StartPoint.X) / _Relief.StepX - 0.5;
			// StepX reads _Relief, so _Relief must be assigned first. Row and column offsets are
			// both scaled by StepX: with StepX 10 and slope 0.01, the value rises 0.1 per cell of
			// distance.
			_SlopePerCell = _Slope * StepX;
		}
		
		double IGrid.GetBilinear(PointD point)
			=> GetBilinear(point);

		/// <summary>
		/// The nearest cell is found on the relief, then read through this view so the cone is
		/// included.
		/// </summary>
		public float GetNearest(PointD point)
		{
			var pos = _Relief.GetNearestPosition(point);
			return this[pos];
		}

		LockedGridF IGridF.Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode)
			=> throw new NotSupportedException();

		void IGridF.Unlock(LockedGridF lockedGrid)
			=> throw new NotSupportedException();

		public float this[int row, int col]
		{
			get
			{
				// Example: 3 rows and 4 columns from the centre give dist 5, and with
				// _SlopePerCell 0.1 the value rises by 0.5.
				var dist = Math.Sqrt(((double)row - _CenterRow) * ((double)row - _CenterRow) + ((double)col - _CenterCol) * ((double)col - _CenterCol));
				// The cone term is cast to float before it is added to the float relief value.
				return _Relief[row, col] + (float)(dist * _SlopePerCell);
			}
			set => throw new NotSupportedException();
		}

		public float this[Pos2I pos]
		{
			get
			{
				var dist = Math.Sqrt(((double)pos.Row - _CenterRow) * ((double)pos.Row - _CenterRow) + ((double)pos.Col - _CenterCol) * ((double)pos.Col - _CenterCol));
				return _Relief[pos] + (float)(dist * _SlopePerCell);
			}
			set => throw new NotSupportedException();
		}

		public float GetBilinear(PointD point)
		{
			// Distance is in coordinate units, so _Slope is used directly; the relief is
			// interpolated and the cone is added at the exact point.
			var dist = Math.Sqrt((point.Y - _Center.Y) * (point.Y - _Center.Y) + (point.X - _Center.X) * (point.X - _Center.X));
			return _Relief.GetBilinear(point) + (float)(dist * _Slope);
		}

		double IGrid.GetNearest(PointD point) => GetNearest(point);

		void IGrid.SetNearest(PointD point, double value) => throw new NotSupportedException();

		public int GetRowIndex(PointD point)
			=> _Relief.GetRowIndex(point);

		public int GetColIndex(PointD point)
			=> _Relief.GetColIndex(point);

		public int GetRowIndex(double y)
			=> _Relief.GetRowIndex(y);

		public int GetColIndex(double x)
			=> _Relief.GetColIndex(x);

		public PointD GetPoint(int row, int col)
			=> _Relief.GetPoint(row, col);

		LockedGrid IGrid.Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode)
			=> throw new NotSupportedException();

		void IGrid.Unlock(LockedGrid lockedGrid)
			=> throw new NotSupportedException();

		Grid IGrid.ToGrid(int startRow, int startCol, int numRows, int numCols) => throw new NotSupportedException();

		GridF IGrid.ToGridF(int startRow, int startCol, int numRows, int numCols) => throw new NotSupportedException();

		double IGrid.this[int row, int col]
		{
			get
			{
				var dist = Math.Sqrt(((double)row - _CenterRow) * ((double)row - _CenterRow) + ((double)col - _CenterCol) * ((double)col - _CenterCol));
				// Same formula as the float indexer, but the sum stays in double.
				return _Relief[row, col] + dist * _SlopePerCell;
			}
			set => throw new NotSupportedException();
		}

		double IGrid.this[Pos2I pos]
		{
			get
			{
				var dist = Math.Sqrt(((double)pos.Row - _CenterRow) * ((double)pos.Row - _CenterRow) + ((double)pos.Col - _CenterCol) * ((double)pos.Col - _CenterCol));
				return _Relief[pos] + dist * _SlopePerCell;
			}
			set => throw new NotSupportedException();
		}

		double        IGrid.ScaleX          => _Relief.StepX;
		double        IGrid.ScaleY          => _Relief.StepY;

		public double StepX           => _Relief.StepX;
		public double StepY           => _Relief.StepY;
		public ExtentD       Extent      => _Relief.Extent;
		public PointD        StartPoint  => _Relief.StartPoint;
		public int           StartRow    => _Relief.StartRow;
		public int           StartCol    => _Relief.StartCol;
		public int           EndRow      => _Relief.EndRow;
		public int           EndCol      => _Relief.EndCol;
		/// <summary>
		/// Always true, to match the setters that throw.
		/// </summary>
		public bool          IsReadonly  => true;
		public bool          IsAutoExpand => _Relief.IsAutoExpand;

		public int CoordinateSystemCode => _Relief.CoordinateSystemCode;
	}
}
