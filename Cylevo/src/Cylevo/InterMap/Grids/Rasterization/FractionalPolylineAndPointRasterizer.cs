/*
 * Rasterizes polylines and points into per-cell weights. Begin builds an axis-aligned map from
 * world coordinates to cell units and a clip box in cell indices. ProcessPrimitive moves vertices
 * through a 16-slot buffer and clips each polyline edge. It splits each edge into one piece per
 * crossed cell, weighted by the length inside that cell; each point instead adds weight 1. The
 * pieces are sorted by row, then column, and each cell's summed weight goes to the given
 * IScanlineProcedure as a one-cell span. Begin must come before ProcessPrimitive and End.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Rasterization
{
	/// <summary>
	/// Растеризатор полилиний, основанный на аппроксимации примитивов с точностью до половинки ячейки с заливкой области покрытия. Растеризует также точки
	/// </summary>
	class FractionalPolylineAndPointRasterizer : IPrimitiveRasterizer
	{
		/// <summary>
		/// Procedure passed to ProcessPrimitive; it is held only while that call runs and is set to
		/// null afterwards.
		/// </summary>
		private IScanlineProcedure _RasterizingProcessor;
		/// <summary>
		/// Set by Begin and cleared by End; ProcessPrimitive and End throw
		/// InvalidOperationException while it is false.
		/// </summary>
		private bool _IsProcessing;

		/// <summary>
		/// Coefficients of the affine map to cell units: x' = x*_M11 + y*_M21 + _DX and y' = x*_M12
		/// + y*_M22 + _DY.
		/// </summary>
		private double _M11;

		private double _M12;

		private double _M21;

		private double _M22;

		private double _DX;

		private double _DY;

		/// <summary>
		/// Clip box in cell indices: polyline edges are cut to it, and only rows in [_ClipSY,
		/// _ClipEY) and columns in [_ClipSX, _ClipEX) are emitted.
		/// </summary>
		private int _ClipSX;

		private int _ClipSY;

		private int _ClipEX;

		private int _ClipEY;

		#region Реализация IGridProcessor

		public void Begin(IGrid grid)
		{
			// An auto-expanding grid gets an infinite extent, so nothing is clipped.
			this.Begin(grid.IsAutoExpand ? ExtentD.Infinite : grid.Extent, grid.StepX, grid.StepY, grid.StartPoint.X, grid.StartPoint.Y);
		}

		public void End()
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException();
			}
			_IsProcessing = false;
		}

		#endregion

		#region Реализация IPrimitiveRasterizer

		/// <summary>
		/// Подготавливает объект к началу растеризации
		/// </summary>
		/// <param name="extent">Область растеризации</param>
		/// <param name="stepX">Шаг сетки по X</param>
		/// <param name="stepY">Шаг сетки по Y</param>
		/// <param name="startX">Координата той точки geomPosition, которая должна соответствовать вершине левой нижней ячейки (с индексами [0, 0])</param>
		/// <param name="startY">Координата той точки geomPosition, которая должна соответствовать вершине левой нижней ячейки (с индексами [0, 0])</param>
		/// <remarks>Примечание: положительное u соответствует движению направо (по ряду), положительное v - вверх (по колонке)</remarks>
		public void Begin(ExtentD extent, double stepX = 1.0, double stepY = 1.0, double startX = 0.0, double startY = 0.0)
		{
			// A repeated Begin only warns, then overwrites the transform and clip box.
			if (_IsProcessing)
			{
				Trace.TraceWarning("Метод Begin() был вызыван повторно без метода End()");
			}

			if (stepX <= 0.0 || stepY <= 0.0)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Инверсныые шаги растра
			_M11 = 1.0 / stepX;
			// Begin keeps the map axis-aligned, with no rotation or shear terms.
			_M12 = 0.0;
			_M21 = 0.0;
			_M22 = 1.0 / stepY;

			// Смещение начала координат растра
			_DX = -startX * _M11;
			// Example: stepX 10 and startX 100 give _M11 0.1 and _DX -10, so x = 125 maps to 2.5,
			// inside column 2; Y works the same way.
			_DY = -startY * _M22;

			if (extent.IsInfinite)
			{
				// The full int range stands for no clipping.
				_ClipSX = int.MinValue;
				_ClipSY = int.MinValue;
				_ClipEX = int.MaxValue;
				_ClipEY = int.MaxValue;
			}
			else
			{
				// Extent bounds are rounded to the nearest cell line; e.g. XMin 104 with stepX 10
				// and startX 0 gives _ClipSX 10.
				_ClipSX = (int)Math.Round(extent.XMin * _M11 + _DX);
				_ClipSY = (int)Math.Round(extent.YMin * _M22 + _DY);
				_ClipEX = (int)Math.Round(extent.XMax * _M11 + _DX);
				_ClipEY = (int)Math.Round(extent.YMax * _M22 + _DY);
			}

			_IsProcessing = true;
		}

		public void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure)
		{
			throw new NotSupportedException();
		}

		public void ProcessPrimitive(Primitive primitive, IScanlineProcedure procedure)
		{
			if (!_IsProcessing)
			{
				throw new InvalidOperationException();
			}
			if (primitive.GeometryType != GeometryType.Polyline && primitive.GeometryType != GeometryType.Point)
			{
				throw new ArgumentException("Недопустимый тип геометрии примитива", "primitive");
			}

			_RasterizingProcessor = procedure;

			#region Подготовка: преобразование векторного объекта в отрезки растра

			// векторные объекты, которые мы хотим растеризовать
			_Segments.Clear();

			// Each part of the primitive is a separate vertex array, and pieces from all parts go
			// into one list, so overlapping parts add their weights in the same cell.
			if (primitive.GeometryType == GeometryType.Polyline)
			{
				for (int i = 0; i < primitive.Count; i++)
				{
					_AddPolylineSegments(primitive[i].Points);
				}
			}
			else if (primitive.GeometryType == GeometryType.Point)
			{
				for (int i = 0; i < primitive.Count; i++)
				{
					_AddPointSegments(primitive[i].Points);
				}
			}
			else
			{
				throw new Exception();
			}

			// Sorting by row, then column (Segment.CompareTo) lets _ProcessScanLines group rows
			// and _ProcessScanLine merge pieces of the same cell.
			_Segments.Sort();
			#endregion

			_ProcessScanLines();

			_RasterizingProcessor = null;
		}

		#endregion

		#region Вспомогательные методы растеризации

		/// <summary>
		/// Converts one vertex array into per-cell pieces. Vertices are copied into _PointsBuf and
		/// transformed a chunk at a time, and srcPoint carries the last vertex across chunks, so an
		/// edge that spans two chunks is kept. An array with a single vertex yields nothing.
		/// </summary>
		private void _AddPolylineSegments(PointF[] points)
		{
			int count = Math.Min(_PointsBuf.Length, points.Length);
			Array.Copy(points, 0, _PointsBuf, 0, count);
			_TransformPointsBuf(count);

			int srcStart = count;
			int cpInx = 1;
			PointF srcPoint = _PointsBuf[0];

			while (true)
			{
				// The current chunk is used up: load the next one, or stop when no vertices
				// remain.
				if (cpInx >= count)
				{
					count = Math.Min(_PointsBuf.Length, points.Length - srcStart);
					if (count == 0)
					{
						break;
					}
					Array.Copy(points, srcStart, _PointsBuf, 0, count);
					_TransformPointsBuf(count);
					srcStart += count;
					cpInx = 0;
				}

				// The start lies outside the clip box: skip vertices until an edge re-enters, then
				// replace the start by the crossing on the clip line. cpInx is not advanced on the
				// break, so the entering vertex becomes the end of the next edge.
				if (srcPoint.Y < _ClipSY)
				{
					while (cpInx < count)
					{
						var src = srcPoint;
						srcPoint = _PointsBuf[cpInx];
						if (srcPoint.Y > _ClipSY)
						{
							srcPoint = _GetCrossHorz(_ClipSY, src, srcPoint);
							break;
						}
						cpInx++;
					}
				}
				else if (srcPoint.Y > _ClipEY)
				{
					while (cpInx < count)
					{
						var src = srcPoint;
						srcPoint = _PointsBuf[cpInx];
						if (srcPoint.Y < _ClipEY)
						{
							srcPoint = _GetCrossHorz(_ClipEY, src, srcPoint);
							break;
						}
						cpInx++;
					}
				}
                else if (srcPoint.X > _ClipEX)
				{
					while (cpInx < count)
					{
						var src = srcPoint;
						srcPoint = _PointsBuf[cpInx];
						if (srcPoint.X < _ClipEX)
						{
							srcPoint = _GetCrossVert(_ClipEX, src, srcPoint);
							break;
						}
						cpInx++;
					}
				}
				else if (srcPoint.X < _ClipSX)
				{
					while (cpInx < count)
					{
						var src = srcPoint;
						srcPoint = _PointsBuf[cpInx];
						if (srcPoint.X > _ClipSX)
						{
							srcPoint = _GetCrossVert(_ClipSX, src, srcPoint);
							break;
						}
						cpInx++;
					}
				}
				else
				{
					// The start is inside: take the next vertex as the end of the edge.
					var src = srcPoint;
					srcPoint = _PointsBuf[cpInx];
					var dst = srcPoint;
					cpInx++;
					// Zero-length edges add nothing.
					if (srcPoint != src)
					{
						// определить грани отсечения
						if (dst.X < _ClipSX)
						{
							// Only the end is clipped, first against X, then against Y. srcPoint
							// keeps the unclipped vertex, so the next edge starts from it and goes
							// through the outside branches if needed.
							dst = _GetCrossVert(_ClipSX, src, dst);
						}
						else if (dst.X > _ClipEX)
						{
							dst = _GetCrossVert(_ClipEX, src, dst);
						}
						if (dst.Y < _ClipSY)
						{
							dst = _GetCrossHorz(_ClipSY, src, dst);
						}
						else if (dst.Y > _ClipEY)
						{
							dst = _GetCrossHorz(_ClipEY, src, dst);
						}

						// упорядочить точки по x
						float srcx = src.X;
						float srcy = src.Y;
						float dstx = dst.X;
						float dsty = dst.Y;
						// Ordering by x keeps tx non-negative; dy records whether y grows (+1) or
						// falls (-1) along the ordered edge.
						if (srcx > dstx)
						{
							srcx = dst.X;
							srcy = dst.Y;
							dstx = src.X;
							dsty = src.Y;
						}
						int dy;
						if (srcy < dsty)
						{
							dy = 1;
						}
						else
						{
							dy = -1;
						}

						// округленные координаты клеток, в которые попали концы отрезка
						int srow = (int)srcy, scol = (int)srcx, drow = (int)dsty, dcol = (int)dstx;
						// The casts truncate toward zero, so negative fractions are stepped down
						// to the floor: -0.3 becomes 0, then -1.
						if (srow > srcy)
						{
							srow--;
						}
						if (scol > srcx)
						{
							scol--;
						}
						if (drow > dsty)
						{
							drow--;
						}
						if (dcol > dstx)
						{
							dcol--;
						}

						// dx is the edge length in cell units and (tx, ty) its unit direction;
						// every weight below is a length along the edge, so an edge's weights add
						// up to dx.
						float dx = (float)Math.Sqrt((dstx - srcx) * (dstx - srcx) + (dsty - srcy) * (dsty - srcy));
						float tx = (dstx - srcx) / dx;
						float ty = (dsty - srcy) / dx;

						if (scol == dcol)
						{
							// Both ends lie in one cell, so the whole length goes to it.
							if (srow == drow)
							{
								// все точки целиком лежат внутри клетки растра
								var segment = new Segment {Line = srow, X = scol, Weight = dx};
								_Segments.Add(segment);
							}
							else
							{
								// Vertical run inside one column: dty is the edge length per unit
								// of y, with the sign of ty; multiplying by dy keeps each weight
								// positive.
								var dty = 1.0f / ty;
								var row = srow;
								float weight;

								if (dy > 0)
								{
									// The first cell gets the length up to its upper line; e.g.
									// srcy 0.25 with ty 1 gives 0.75.
									weight = (srow + 1 - srcy) * dty;
									var segment = new Segment {Line = srow, X = scol, Weight = weight};
									_Segments.Add(segment);
									row += dy;

									while (row != drow)
									{
										segment = new Segment {Line = row, X = scol, Weight = dty * dy};
										_Segments.Add(segment);
										weight += dty * dy;
										row += dy;
									}
								}
								else
								{
									// Going down, the first cell gets the length down to its lower
									// line at srow.
									weight = (srow - srcy) * dty;
									var segment = new Segment {Line = srow, X = scol, Weight = weight};
									_Segments.Add(segment);
									row += dy;

									while (row != drow)
									{
										segment = new Segment {Line = row, X = scol, Weight = dty * dy};
										_Segments.Add(segment);
										weight += dty * dy;
										row += dy;
									}
								}

								// The last cell takes whatever is left of the total length.
								if (dx > weight)
								{
									var segment = new Segment {Line = drow, X = dcol, Weight = dx - weight};
									_Segments.Add(segment);
								}
							}
						}
						else if (srow == drow)
						{
							// Horizontal run inside one row. Example: (0.5, 0.5) to (2.5, 0.5)
							// gives dx 2 and dtx 1, so the weights are 0.5 in column 0, 1 in
							// column 1 and the remaining 0.5 in column 2.
							var dtx = 1.0f / tx;
							var col = scol;
							var weight = (scol + 1 - srcx) * dtx;
							var segment = new Segment {Line = srow, X = scol, Weight = weight};
							_Segments.Add(segment);
							col++;

							while (col < dcol)
							{
								segment = new Segment {Line = srow, X = col, Weight = dtx};
								_Segments.Add(segment);
								weight += dtx;
								col++;
							}

							if (dx > weight)
							{
								segment = new Segment {Line = drow, X = dcol, Weight = dx - weight};
								_Segments.Add(segment);
							}
						}
						else
						{
							// General case: walk through the cells the edge passes.
							var dtx = 1.0f / tx;
							var dty = 1.0f / ty;

							var row = srow;
							var col = scol;
							var prow = 0f;

							while (true)
							{
								// pcol and provv are the distances along the edge to the next
								// column line and to the next row line (upper when going up, lower
								// when going down); the nearer one is where the edge leaves the
								// current cell.
								var pcol = (col + 1 - srcx) * dtx;
								var provv = (row + (dy > 0 ? 1 : 0) - srcy) * dty;

								var brow = row;
								var bcol = col;
								var bprow = prow;

								// Step into the column or row that is crossed first; stop once
								// that step would pass the end cell, whose remainder is added
								// after the loop.
								if (pcol < provv)
								{
									if (col == dcol)
									{
										break;
									}
									col++;
									prow = pcol;
								}
								else
								{
									if (row == drow)
									{
										break;
									}
									row += dy;
									prow = provv;
								}

								// The piece between the previous crossing and this one belongs to
								// the cell just left; zero-length pieces are skipped.
								if (prow > bprow)
								{
									var segment = new Segment {Line = brow, X = bcol, Weight = prow - bprow};
									_Segments.Add(segment);
								}
							}

							if (dx > prow)
							{
								var segment = new Segment {Line = drow, X = dcol, Weight = dx - prow};
								_Segments.Add(segment);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each point inside the half-open clip box adds weight 1 to its cell, so several points in
		/// one cell add up; buffering works as in _AddPolylineSegments.
		/// </summary>
		private void _AddPointSegments(PointF[] points)
		{
			int count = Math.Min(_PointsBuf.Length, points.Length);
			Array.Copy(points, 0, _PointsBuf, 0, count);
			_TransformPointsBuf(count);

			int srcStart = count;
			int cpInx = 0;

			while (true)
			{
				if (cpInx >= count)
				{
					count = Math.Min(_PointsBuf.Length, points.Length - srcStart);
					if (count == 0)
					{
						break;
					}
					Array.Copy(points, srcStart, _PointsBuf, 0, count);
					_TransformPointsBuf(count);
					srcStart += count;
					cpInx = 0;
				}
				
				var p = _PointsBuf[cpInx];

				if (p.X >= _ClipSX &&
					p.Y >= _ClipSY &&
					p.X < _ClipEX &&
					p.Y < _ClipEY)
				{
					// The same floor rule as for edge ends applies: y -0.5 gives row -1.
					int row = (int)p.Y; // row, в который попала точка
					int col = (int)p.X;
					if (row > p.Y)
						row--;
					if (col > p.X)
						col--;
					var segment = new Segment {Line = row, X = col, Weight = 1};
					_Segments.Add(segment);
				}

				cpInx++;
			}
		}

		/// <summary>
		/// Linear interpolation of x at height y along the line through s and e.
		/// </summary>
		private PointF _GetCrossHorz(float y, PointF s, PointF e)
		{
			var x = s.X + (y - s.Y) * (e.X - s.X) / (e.Y - s.Y);
			return new PointF(x, y);
		}

		/// <summary>
		/// Same as above for a vertical line at x; results near zero are snapped the same way as in
		/// _TransformPointsBuf.
		/// </summary>
		private PointF _GetCrossVert(float x, PointF s, PointF e)
		{
			float y = s.Y + (x - s.X) * (e.Y - s.Y) / (e.X - s.X);
			if (y > -1f && y < 1f)
			{
				// Значения в районе 0 округляются математической библиотекой не всегда одинаково: что-то округляется к 1E-8, а что-то - наоборот, к -1E-8.
				// Добавляем 2 в пределах (-1, 1) для того, чтобы все такие значения стали одинаковыми - 2E-8
				y = y - 2f + 2f;
			}
			return new PointF(x, y);
		}

		/// <summary>
		/// Maps the first n buffered points to cell units in place, choosing the loop by the
		/// coefficients; every branch applies the near-zero Y snap.
		/// </summary>
		private void _TransformPointsBuf(int n)
		{
			if (_M11 == 1.0 && (_M12 == 0.0 || _M21 == 0.0) && _M22 == 1.0 && _DX == 0 && _DY == 0)
			{
				// частный случай вырожденного геометрического преобразования
				for (int i = 0; i < n; i++)
				{
					var point = _PointsBuf[i];
					if (point.Y > -1 && point.Y < 1)
					{
						// Значения в районе 0 округляются математической библиотекой не всегда одинаково: что-то округляется к 1E-8, а что-то - наоборот, к -1E-8.
						// Добавляем 2 в пределах (-1, 1) для того, чтобы все такие значения стали одинаковыми - 2E-8
						point.Y = (float)(point.Y + 2) - 2;
					}
					_PointsBuf[i] = point;
				}
			}
			else if (_M12 != 0.0 && _M21 != 0.0)
			{
				// угловой случай: полный аффинный базис
				for (int i = 0; i < n; i++)
				{
					var point = _PointsBuf[i];
					point = new PointF((float)(point.X * _M11 + point.Y * _M21 + _DX), (float)(point.X * _M12 + point.Y * _M22 + _DY));
					if (point.Y > -1 && point.Y < 1)
					{
						// Значения в районе 0 округляются математической библиотекой не всегда одинаково: что-то округляется к 1E-8, а что-то - наоборот, к -1E-8.
						// Добавляем 2 в пределах (-1, 1) для того, чтобы все такие значения стали одинаковыми - 2E-8
						point.Y = (float)(point.Y + 2) - 2;
					}
					_PointsBuf[i] = point;
				}
			}
			else
			{
				// обыкновенный случай: вектора осей растра собраны из ортов (вырожденность кроется в возможном отсутсвии сдвига)
				for (int i = 0; i < n; i++)
				{
					var point = _PointsBuf[i];
					point = new PointF((float)(point.X * _M11 + _DX), (float)(point.Y * _M22 + _DY));
					if (point.Y > -1 && point.Y < 1)
					{
						// Значения в районе 0 округляются математической библиотекой не всегда одинаково: что-то округляется к 1E-8, а что-то - наоборот, к -1E-8.
						// Добавляем 2 в пределах (-1, 1) для того, чтобы все такие значения стали одинаковыми - 2E-8
						point.Y = (float)(point.Y + 2) - 2;
					}
					_PointsBuf[i] = point;
				}
			}
		}

		/// <summary>
		/// Splits the sorted piece list into runs of equal Line and hands each run to
		/// _ProcessScanLine as the index range [ss, cs).
		/// </summary>
		private void _ProcessScanLines()
		{
			int cs = 0;
			int ss = 0;
			int lastLine = -1;

			for (; cs < _Segments.Count; cs++)
			{
				var segment = _Segments[cs];
				if (segment.Line != lastLine)
				{
					if (cs > ss)
					{
						_ProcessScanLine(lastLine, ss, cs);
					}
					lastLine = segment.Line;
					ss = cs;
				}
			}

			if (cs > ss)
			{
				_ProcessScanLine(lastLine, ss, cs);
			}
		}

		/// <summary>
		/// Adds up the weights of pieces in the same column and reports each column as the one-cell
		/// span [col, col+1). Rows outside [_ClipSY, _ClipEY) are dropped and columns below _ClipSX
		/// are skipped. Because columns ascend, the first column at _ClipEX or beyond ends the row.
		/// </summary>
		private void _ProcessScanLine(int line, int si, int ei)
		{
			if (line < _ClipSY || line >= _ClipEY)
			{
				return;
			}

			int i = si;
			var segment = _Segments[i];
			int l = segment.Line;

			while (i < ei)
			{
				int col = segment.X;
				float weight = segment.Weight;

				// After the inner loop, segment already holds the first piece of the next column,
				// which the outer loop then reads.
				i++;
				for (; i < ei; i++)
				{
					segment = _Segments[i];
					if (segment.X != col)
					{
						break;
					}
					weight += segment.Weight;
				}

				var pos = col;
				if (pos >= _ClipSX)
				{
					if (pos >= _ClipEX)
					{
						break;
					}
					_RasterizingProcessor.ProcessScanLine(l, pos, pos + 1, weight);
				}
			}
		}

		#endregion

		/// <summary>
		/// One weighted piece: a cell (Line is the row, X the column) and the length or point count
		/// it adds.
		/// </summary>
		private struct Segment : IComparable<Segment>
		{
			public int Line;

			public int X;

			public float Weight;

			public int CompareTo(Segment other)
			{
				if (this.Line < other.Line)
				{
					return -1;
				}
				if (this.Line > other.Line)
				{
					return 1;
				}
				if (this.X < other.X)
				{
					return -1;
				}
				if (this.X > other.X)
				{
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Reused across calls and cleared at the start of each ProcessPrimitive.
		/// </summary>
		private List<Segment> _Segments = new List<Segment>();

		/// <summary>
		/// Vertices are transformed here in place, 16 at a time.
		/// </summary>
		private PointF[] _PointsBuf = new PointF[16];
	}
}
