/*
 * Finds the points where polygon edges cross, using one shared vertex array in which an edge is
 * named by its start vertex i and runs from i to i + 1. FindCrosses and FindSelfCrosses split an
 * index array of edge starts around the midline of a bounding box. Edges that straddle the midline
 * are tested directly with ProcessCross, and each side is then searched recursively, with one side
 * optionally run as a task kept in _Tasks. FindDegenerateCrossesEnd and
 * FindDegenerateCrossesCoincidence pair contour end points that lie on other edges or share a
 * start point. Every cross pair is created through AddCross and ConnectCrosses under the _Sync
 * lock, because recursive calls can run on several threads at once.
 */
namespace Cylevo.InterMap.Geometry.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Threading.Tasks;
	using Cylevo.InterMap.Implementation;

	internal partial class GeometryProcessor
	{
		#region Fields

		/// <summary>
		/// A Matrix built with the default constructor, which in System.Drawing.Drawing2D is the
		/// identity transform.
		/// </summary>
		public readonly Matrix IdentityMatrix = new Matrix();

		/// <summary>
		/// Holds the tasks started for the low half of a split. It is a ConcurrentBag because tasks
		/// add further tasks from pool threads. The crosses are only complete once every task in
		/// the bag has finished.
		/// </summary>
		private ConcurrentBag<Task> _Tasks = new ConcurrentBag<Task>();
		/// <summary>
		/// When false, every recursive half runs on the calling thread.
		/// </summary>
		private bool _IsParallel = true;

		private List<int[]> _AllocatedIntArrays = new List<int[]>();

		#endregion

		#region Intialization

		/// <summary>
		/// Preallocates the working buffers at their starting sizes. PartAddPoint grows _PartPoints
		/// by doubling when it is full, so these sizes are not limits. _Sync is the lock object
		/// that serialises cross creation across parallel tasks.
		/// </summary>
		public GeometryProcessor()
		{
			_Vertices = new Vertex[VERTICES_INITAL_CAPACITY];
			_Crosses = new Cross[CROSSES_INITAL_CAPACITY];
			_Contours = new Contour[CONTOURS_INITAL_CAPACITY];
			_PartPoints = new PointF[PART_POINTS_INITIAL_CAPACITY];
			_ClipCrosses = new ClipCross[CLIP_CROSSES_INITIAL_CAPACITY];
			_Points = new PointF[POINTS_INITIAL_CAPACITY];
			_IndexA = new int[INDEX_INITIAL_SIZE];
			_IndexB = new int[INDEX_INITIAL_SIZE];
			_SortStack = new int[SORT_STACK_SIZE];

			_Sync = new object();
			_Random = new Random();
		}

		/// <summary>
		/// Stores the per-run settings: the int array pool, the offset split into its X and Y
		/// parts, the coordinate system code and the noise level.
		/// </summary>
		public void Begin(ArrayPool<int> intArrayPool,
		                  int coordinateSystemCode = 0, PointF offset = default(PointF), float noiseLevel = 0f)
		{
			_IntArrayPool = intArrayPool;
			_OffsetX = offset.X;
			_OffsetY = offset.Y;
			// Load info
			_CoordinateSystemCode = coordinateSystemCode;
			_NoiseLevel = noiseLevel;
		}

		/// <summary>
		/// Clears only the pool and the coordinate system code. Offset and noise level keep their
		/// values until the next Begin.
		/// </summary>
		public void End()
		{
			_IntArrayPool = null;
			_CoordinateSystemCode = 0;
		}

		#endregion

		#region Init

		/// <summary>
		/// Resets the counts so the existing arrays are reused. Old entries stay in place and are
		/// overwritten as the counts grow again.
		/// </summary>
		private void Init()
		{
			// Intermediate values
			_VerticesCount = 0;
			_CrossesCount = 0;
			_ContoursCount = 0;
		}

		#endregion

		#region Part

		/// <summary>
		/// The previous point is reset to (0,0), but the duplicate check in PartAddPoint needs at
		/// least one stored point, so a first point at (0,0) is still kept.
		/// </summary>
		private void PartBegin()
		{
			_PartPointsCount = 0;
			_PartPrevX = 0;
			_PartPrevY = 0;
		}

		/// <summary>
		/// Appends a point unless it equals the one added just before, so consecutive duplicates
		/// collapse: adding (1,2), (1,2), (3,4) stores two points. Growth is checked before the
		/// duplicate test, so the buffer can double even when the point is then dropped.
		/// </summary>
		private void PartAddPoint(float x, float y)
		{
			if (_PartPointsCount >= _PartPoints.Length)
			{
				PointF[] currentPartPoints = _PartPoints;
				_PartPoints = new PointF[_PartPoints.Length * 2];
				Array.Copy(currentPartPoints, _PartPoints, _PartPointsCount);
			}

			if (x == _PartPrevX && y == _PartPrevY && _PartPointsCount >= 1) return;
			_PartPrevX = x;
			_PartPrevY = y;
			_PartPoints[_PartPointsCount++] = new PointF(x, y);
		}

		/// <summary>
		/// Same behaviour as the float overload, taking the coordinates from a PointF.
		/// </summary>
		private void PartAddPoint(PointF point)
		{
			if (_PartPointsCount >= _PartPoints.Length)
			{
				PointF[] currentPartPoints = _PartPoints;
				_PartPoints = new PointF[_PartPoints.Length * 2];
				Array.Copy(currentPartPoints, _PartPoints, _PartPointsCount);
			}

			if (point.X == _PartPrevX && point.Y == _PartPrevY && _PartPointsCount >= 1) return;
			_PartPrevX = point.X;
			_PartPrevY = point.Y;
			_PartPoints[_PartPointsCount++] = point;
		}

		#endregion

		#region Find Degenerate Crosses

		/// <summary>
		/// Finds contour end vertices (indexA holds contour indices) that lie on edges of B (indexB
		/// holds edge start indices). The threshold comes from B's sampled bounds. A is split by
		/// contour end. B is split by start and then by end into three parts: [sb,smb) lies wholly
		/// below the threshold, [smb,emb) straddles it, and [emb,eb) lies wholly at or above it.
		/// </summary>
		private void FindDegenerateCrossesEnd(int[] indexA, int sa, int ea,
		                                      int[] indexB, int sb, int eb, Operand operandB)
		{
			// Small ranges are checked by brute force, testing each A end against every B edge.
			if (ea - sa < MIN_VERTICES_TO_SPLIT || (eb - sb < MIN_VERTICES_TO_SPLIT))
			{
				ProcessDegenerateCrossesEnd(indexA, sa, ea, indexB, sb, eb, operandB);
				return;
			}

			float threshold;
			SplitDirection splitDir = SelectSplitThreshold(indexB, sb, eb, out threshold);

			int sma;
			int smb;
			int emb;

			if (splitDir == SplitDirection.Horizontal)
			{
				sma = SplitContoursByEX(indexA, sa, ea, threshold);

				int midb = SplitVerticesBySX(indexB, sb, eb, threshold);
				smb = SplitVerticesByEX(indexB, sb, midb, threshold);
				emb = SplitVerticesByEX(indexB, midb, eb, threshold);
			}
			else if (splitDir == SplitDirection.Vertical)
			{
				sma = SplitContoursByEY(indexA, sa, ea, threshold);

				int midb = SplitVerticesBySY(indexB, sb, eb, threshold);
				smb = SplitVerticesByEY(indexB, sb, midb, threshold);
				emb = SplitVerticesByEY(indexB, midb, eb, threshold);
			}
			else throw new Exception();

			// If all vertices of one polygon are skewed to one side
			if (sma == sa || sma == ea)
				if (emb == sb || emb == eb)
					if (emb == sb || emb == eb)
					{
						// The split did not divide the ranges, so recursing would repeat the same
						// ranges; brute force ends the recursion instead.
						ProcessDegenerateCrossesEnd(indexA, sa, ea, indexB, sb, eb, operandB);
						return;
					}

			// Every A end is tested against the straddling B edges, since those can reach points
			// on either side. After that, low ends only need low edges and high ends only need
			// high edges: a point at or above the threshold cannot lie on an edge whose two ends
			// are both below it.
			ProcessDegenerateCrossesEnd(indexA, sa, ea, indexB, smb, emb, operandB);

			// The low half becomes a task when either range exceeds the parallel limit; the high
			// half always continues on the current thread.
			if (_IsParallel && ((ea - sa) > MIN_VERTICES_TO_PARALLELLIZE || (eb - sb) > MIN_VERTICES_TO_PARALLELLIZE))
				_Tasks.Add(Task.Run(() =>
				                    {
					                    // N * Log(N)
					                    FindDegenerateCrossesEnd(indexA, sa, sma, indexB, sb, smb, operandB);
				                    }));
			else FindDegenerateCrossesEnd(indexA, sa, sma, indexB, sb, smb, operandB); // N * Log(N)

			FindDegenerateCrossesEnd(indexA, sma, ea, indexB, emb, eb, operandB); // N * Log(N)
		}

		/// <summary>
		/// Pairs contours whose start vertices are at exactly the same point, using an
		/// open-addressed hash table keyed on the start coordinates. Capacity is the smallest power
		/// of two from 16 upward that is at least 1.5 times the range: for 20 contours that is 32.
		/// The table therefore always has empty slots, and the probe loop always ends.
		/// </summary>
		private void FindDegenerateCrossesCoincidence(int[] index, int s, int e)
		{
			int capacity = 0x10;
			while (capacity < (e - s) * 1.5) capacity *= 2;

			int[] map = _AllocateIntArray(capacity);
			// -1 marks an empty slot. Stored values are contour indices, so they are never
			// negative.
			for (int i = 0; i < capacity; i++) map[i] = -1;

			for (int i = s; i < e; i++)
			{
				Contour contour = _Contours[index[i]];
				float x = _Vertices[contour.S].X;
				float y = _Vertices[contour.S].Y;
				// Masking with capacity - 1 keeps the slot in range even when GetHashCode returns
				// a negative value.
				int hashCode1 = x.GetHashCode() & capacity - 1;
				int hashCode2 = y.GetHashCode() & capacity - 1;
				// An odd step against a power-of-two capacity visits every slot before repeating,
				// so probing always reaches an empty slot.
				if ((hashCode2 & 1) == 0) hashCode2 += 1;
				int n = hashCode1;

				while (true)
				{
					int j = map[n];
					if (j == -1)
					{
						map[n] = index[i];
						break;
					}

					Contour other = _Contours[j];
					float ox = _Vertices[other.S].X;
					float oy = _Vertices[other.S].Y;
					if (ox == x && oy == y)
					{
						// Locked because this can run alongside search tasks that also add
						// crosses.
						lock (_Sync)
						{
							int crossA = AddCross(0, contour.S, contour.Operand);
							int crossB = AddCross(0, other.S, other.Operand);
							ConnectCrosses(crossA, crossB);
						}
					}
					// Probing continues past a match, so each contour is paired with every earlier
					// contour that has the same start. With k such contours that gives k(k-1)/2
					// pairs.
					n += hashCode2;
					if (n >= capacity) n -= capacity;
				}
			}
		}

		/// <summary>
		/// Tests each A contour's start vertex against the B edges in [sb,eb).
		/// </summary>
		private void ProcessDegenerateCrossesStart(int[] indexA, int sa, int ea,
		                                           int[] indexB, int sb, int eb, Operand operandB)
		{
			for (int ia = sa; ia < ea; ia++)
			{
				Contour contourA = _Contours[indexA[ia]];
				ProcessCrossesStart(contourA.S, contourA.Operand, indexB, sb, eb, operandB);
			}
		}

		/// <summary>
		/// Tests each A contour's end vertex against the B edges in [sb,eb).
		/// </summary>
		private void ProcessDegenerateCrossesEnd(int[] indexA, int sa, int ea,
		                                         int[] indexB, int sb, int eb, Operand operandB)
		{
			for (int ia = sa; ia < ea; ia++)
			{
				Contour contourA = _Contours[indexA[ia]];
				ProcessCrossesEnd(contourA.E, contourA.Operand, indexB, sb, eb, operandB);
			}
		}

		#endregion

		#region Process Crosses

		/// <summary>
		/// Intersects edge A (a to b) with edge B (c to d) by solving a + t1(b - a) = c + t2(d - c)
		/// with Cramer's rule, so t1 = detT1/det and t2 = detT2/det. Example: A (0,0)-(2,0) and B
		/// (1,-1)-(1,1) give det = -4 and detT1 = detT2 = -2, so t1 = t2 = 0.5.
		/// </summary>
		private void ProcessCross(int vertexA, Operand operandA, int vertexB, Operand operandB)
		{
			// A: vertexA -> vertexA + 1
			// B: vertexB -> vertexB + 1
			float ax = _Vertices[vertexA].X;
			float ay = _Vertices[vertexA].Y;
			float bx = _Vertices[vertexA + 1].X;
			float by = _Vertices[vertexA + 1].Y;
			float cx = _Vertices[vertexB].X;
			float cy = _Vertices[vertexB].Y;
			float dx = _Vertices[vertexB + 1].X;
			float dy = _Vertices[vertexB + 1].Y;

			double det = Det(bx - ax, cx - dx,
			                 by - ay, cy - dy);
			double detT1 = Det(cx - ax, cx - dx,
			                   cy - ay, cy - dy);
			double detT2 = Det(bx - ax, cx - ax,
			                   by - ay, cy - ay);

			// Both edges start at the same point. The previous vertices vertexA - 1 and vertexB -
			// 1 are read, so both edges need a vertex before them. A cross is skipped only when
			// the two paths run through the point together, either next-with-next and
			// previous-with-previous collinear and pointing the same way, or next-with-previous
			// crosswise. Otherwise the paths meet at this point and a cross is recorded.
			if (detT1 == 0 && ax == cx && ay == cy)
			{
				float ax1x = _Vertices[vertexA - 1].X;
				float ax1y = _Vertices[vertexA - 1].Y;
				float ax2x = _Vertices[vertexB - 1].X;
				float ax2y = _Vertices[vertexB - 1].Y;
				double ddet = Det(bx - ax, dx - cx,
				                  by - ay, dy - cy);
				double ddetT1 = Det(ax1x - ax, ax2x - cx,
				                    ax1y - ay, ax2y - cy);
				double ddetT2 = Det(bx - ax, ax2x - cx,
				                    by - ay, ax2y - cy);
				double ddetT3 = Det(ax1x - ax, dx - cx,
				                    ax1y - ay, dy - cy);
				double dot1 = (bx - ax) * (dx - cx) + (by - ay) * (dy - cy);
				double dot2 = (ax1x - ax) * (ax2x - cx) + (ax1y - ay) * (ax2y - cy);
				double dot3 = (bx - ax) * (ax2x - cx) + (by - ay) * (ax2y - cy);
				double dot4 = (ax1x - ax) * (dx - cx) + (ax1y - ay) * (dy - cy);

				if (ddet != 0 || dot1 < 0 || ddetT1 != 0 || dot2 < 0)
					if (ddetT2 != 0 || dot3 < 0 || ddetT3 != 0 || dot4 < 0)
					{
						lock (_Sync)
						{
							int crossA = AddCross(0, vertexA, operandA);
							int crossB = AddCross(0, vertexB, operandB);
							ConnectCrosses(crossA, crossB);
						}
					}

				return;
			}

			// A's start lies on B's line. Projecting it onto B gives B's parameter, and only
			// strictly interior points count. Example: C (0,0), D (4,0), A (1,0) give length 16
			// and scalar 4, so t = 0.25.
			if (detT1 == 0)
			{
				double length = (dx - cx) * (dx - cx) + (dy - cy) * (dy - cy);
				double scalar = (ax - cx) * (dx - cx) + (ay - cy) * (dy - cy);
				if (scalar > 0 && scalar < length)
				{
					float t = (float)(scalar / length);
					lock (_Sync)
					{
						int crossA = AddCross(t, vertexB, operandB);
						int crossB = AddCross(0, vertexA, operandA);
						ConnectCrosses(crossA, crossB);
					}
				}
			}

			// B's start lies on A's line. The same projection is done, with the parameter taken
			// along A.
			if (detT2 == 0)
			{
				double length = (bx - ax) * (bx - ax) + (by - ay) * (by - ay);
				double scalar = (cx - ax) * (bx - ax) + (cy - ay) * (by - ay);
				if (scalar > 0 && scalar < length)
				{
					lock (_Sync)
					{
						int crossA = AddCross((float)(scalar / length), vertexA, operandA);
						int crossB = AddCross(0, vertexB, operandB);
						ConnectCrosses(crossA, crossB);
					}

					return;
				}
			}

			// 0.....det...
			if (det > 0)
			{
				// 0.detT1..det...
				if (detT1 > 0 && detT1 < det)
					// 0.detT1.detT2.det...
					if (detT2 > 0 && detT2 < det)
					{
						// 0<t<1
						lock (_Sync)
						{
							// Both parameters are strictly between 0 and 1, so touching at end
							// points is left to the collinear and shared-start cases. Parallel
							// edges (det of 0) that are not collinear match neither sign branch
							// and give no cross.
							int crossA = AddCross((float)(detT1 / det), vertexA, operandA);
							int crossB = AddCross((float)(detT2 / det), vertexB, operandB);
							ConnectCrosses(crossA, crossB);
						}
					}

				return;
			}

			// ...det.0...
			if (det < 0)
			{
				// ...det.detT1.0
				if (detT1 < 0 && detT1 > det)
					// ...det.detT1.0.detT2
					if (detT2 < 0 && detT2 > det)
					{
						// 0<t<1
						lock (_Sync)
						{
							int crossA = AddCross((float)(detT1 / det), vertexA, operandA);
							int crossB = AddCross((float)(detT2 / det), vertexB, operandB);
							ConnectCrosses(crossA, crossB);
						}
					}

				return;
			}
		}

		/// <summary>
		/// Records vertexA, with t of 0 on its own edge, wherever it lies on a B edge. The B edge
		/// that starts at vertexA is skipped. Since scalar may be 0 but must be below length, a hit
		/// at a B edge's start counts and a hit at its end does not.
		/// </summary>
		private void ProcessCrossesStart(int vertexA, Operand operandA,
		                                 int[] indexB, int startB, int endB, Operand operandB)
		{
			// A: vertexA -> vertexA + 1
			// B: vertexB -> vertexB + 1
			float ax = _Vertices[vertexA].X;
			float ay = _Vertices[vertexA].Y;

			for (int ib = startB; ib < endB; ib++)
			{
				int vertexB = indexB[ib];
				if (vertexB == vertexA) continue;
				float cx = _Vertices[vertexB].X;
				float cy = _Vertices[vertexB].Y;
				float dx = _Vertices[vertexB + 1].X;
				float dy = _Vertices[vertexB + 1].Y;

				double detT1 = Det(ax - cx, dx - cx,
				                   ay - cy, dy - cy);
				if (detT1 != 0) continue;
				{
					double length = (dx - cx) * (dx - cx) + (dy - cy) * (dy - cy);
					double scalar = (ax - cx) * (dx - cx) + (ay - cy) * (dy - cy);
					if (scalar < 0 || scalar >= length) continue;
					float t = (float)(scalar / length);
					lock (_Sync)
					{
						int crossA = AddCross(0, vertexA, operandA);
						int crossB = AddCross(t, vertexB, operandB);
						ConnectCrosses(crossA, crossB);
					}
				}
			}
		}

		/// <summary>
		/// vertexA is an end vertex here, so the A side is recorded as t of 1 on edge vertexA - 1.
		/// The B edge that ends at vertexA is skipped.
		/// </summary>
		private void ProcessCrossesEnd(int vertexA, Operand operandA,
		                               int[] indexB, int startB, int endB, Operand operandB)
		{
			// A: vertexA -> vertexA + 1
			// B: vertexB -> vertexB + 1
			float ax = _Vertices[vertexA].X;
			float ay = _Vertices[vertexA].Y;

			for (int ib = startB; ib < endB; ib++)
			{
				int vertexB = indexB[ib];
				if (vertexB == vertexA - 1) continue;
				float cx = _Vertices[vertexB].X;
				float cy = _Vertices[vertexB].Y;
				float dx = _Vertices[vertexB + 1].X;
				float dy = _Vertices[vertexB + 1].Y;

				double detT1 = Det(ax - cx, dx - cx,
				                   ay - cy, dy - cy);
				if (detT1 != 0)
					continue;
				{
					double length = (dx - cx) * (dx - cx) + (dy - cy) * (dy - cy);
					double scalar = (ax - cx) * (dx - cx) + (ay - cy) * (dy - cy);
					if (scalar < 0 || scalar >= length)
						continue;
					float t = (float)(scalar / length);
					lock (_Sync)
					{
						int crossA = AddCross(1, vertexA - 1, operandA);
						int crossB = AddCross(t, vertexB, operandB);
						ConnectCrosses(crossA, crossB);
					}
				}
			}
		}

		#endregion

		#region Find Crosses

		/// <summary>
		/// Splits along the longer side of the given box at its exact midpoint, not at a sampled
		/// one. Each index is partitioned into low [s,sm), straddling [sm,d) and high [d,e) parts.
		/// Straddling A edges are tested against all of B, and low and high A edges against the
		/// straddling B edges. The search then recurses on low-low and high-high, because a low
		/// edge and a high edge lie on opposite sides of the midline and cannot cross.
		/// </summary>
		private void FindCrosses(int[] indexA, int sa, int ea, Operand operandA,
		                         int[] indexB, int sb, int eb, Operand operandB,
		                         float minX, float minY, float maxX, float maxY)
		{
			int sma;
			int smb;

			// Small ranges are checked by brute force, testing every A edge against every B edge.
			if (ea - sa < MIN_VERTICES_TO_SPLIT || (eb - sb < MIN_VERTICES_TO_SPLIT))
			{
				ProcessCrosses(indexA, sa, ea, operandA, indexB, sb, eb, operandB);
				return;
			}

			if (maxX - minX > maxY - minY)
			{
				float midX = 0.5f * (maxX + minX);
				int ma = SplitVerticesBySX(indexA, sa, ea, midX);
				sma = SplitVerticesByEX(indexA, sa, ma, midX);
				int da = SplitVerticesByEX(indexA, ma, ea, midX);
				int mb = SplitVerticesBySX(indexB, sb, eb, midX);
				smb = SplitVerticesByEX(indexB, sb, mb, midX);
				int db = SplitVerticesByEX(indexB, mb, eb, midX);

				// If all vertices of one polygon are skewed to one side
				if (sma == sa || sma == ea)
					if (da == sa || da == ea)
						if (db == sb || db == eb)
							if (db == sb || db == eb)
							{
								// The split did not divide either range, so the ranges are checked
								// by brute force instead of recursing forever.
								ProcessCrosses(indexA, sa, ea, operandA,
								               indexB, sb, eb, operandB);
								return;
							}

				ProcessCrosses(indexA, sma, da, operandA,
				               indexB, sb, eb, operandB);
				ProcessCrosses(indexA, sa, sma, operandA,
				               indexB, smb, db, operandB);
				ProcessCrosses(indexA, da, ea, operandA,
				               indexB, smb, db, operandB);

				// The low half becomes a task when either range exceeds the parallel limit; the
				// high half always continues on the current thread.
				if (_IsParallel && ((ea - sa) > MIN_VERTICES_TO_PARALLELLIZE || (eb - sb) > MIN_VERTICES_TO_PARALLELLIZE))
					_Tasks.Add(Task.Run(() =>
					                    {
						                    FindCrosses(indexA, sa, sma, operandA,
						                                indexB, sb, smb, operandB,
						                                minX, minY, midX, maxY);
						                    // N * Log(N)
					                    }));
				else FindCrosses(indexA, sa, sma, operandA,
				                 indexB, sb, smb, operandB,
				                 minX, minY, midX, maxY);

				// The high half gets the box from midX to maxX.
				FindCrosses(indexA, da, ea, operandA,
				            indexB, db, eb, operandB,
				            midX, minY, maxX, maxY);
			}
			else
			{
				// Same scheme as above, split along Y.
				float midY = 0.5f * (maxY + minY);
				int ma = SplitVerticesBySY(indexA, sa, ea, midY);
				sma = SplitVerticesByEY(indexA, sa, ma, midY);
				int da = SplitVerticesByEY(indexA, ma, ea, midY);
				int mb = SplitVerticesBySY(indexB, sb, eb, midY);
				smb = SplitVerticesByEY(indexB, sb, mb, midY);
				int db = SplitVerticesByEY(indexB, mb, eb, midY);

				// If all vertices of one polygon are skewed to one side
				if (sma == sa || sma == ea)
					if (da == sa || da == ea)
						if (db == sb || db == eb)
							if (db == sb || db == eb)
							{
								ProcessCrosses(indexA, sa, ea, operandA,
								               indexB, sb, eb, operandB);
								return;
							}

				ProcessCrosses(indexA, sma, da, operandA,
				               indexB, sb, eb, operandB);
				ProcessCrosses(indexA, sa, sma, operandA,
				               indexB, smb, db, operandB);
				ProcessCrosses(indexA, da, ea, operandA,
				               indexB, smb, db, operandB);

				if (_IsParallel && ((ea - sa) > MIN_VERTICES_TO_PARALLELLIZE || (eb - sb) > MIN_VERTICES_TO_PARALLELLIZE))
					_Tasks.Add(Task.Run(() =>
					                    {
						                    FindCrosses(indexA, sa, sma, operandA,
						                                indexB, sb, smb, operandB,
						                                minX, minY, maxX, midY);
						                    // N * Log(N)
					                    }));
				else FindCrosses(indexA, sa, sma, operandA,
				                 indexB, sb, smb, operandB,
				                 minX, minY, maxX, midY);

				FindCrosses(indexA, da, ea, operandA,
				            indexB, db, eb, operandB,
				            minX, midY, maxX, maxY);
			}
		}

		#endregion

		#region Basic Algorithm

		/// <summary>
		/// Applies the FindCrosses split to a single polygon's edges. Edges whose start indices
		/// differ by exactly 1 share a vertex and are never tested: edges 4 and 5 meet at vertex 5.
		/// </summary>
		private void FindSelfCrosses(int[] index, int s, int e, Operand operand, float minX, float minY, float maxX, float maxY)
		{
			if (e - s < MIN_VERTICES_TO_SPLIT)
			{
				ProcessSelfCrosses(index, s, e, operand);
				return;
			}

			if (maxX - minX > maxY - minY)
			{
				float midX = 0.5f * (maxX + minX);
				int ma = SplitVerticesBySX(index, s, e, midX);
				int sm = SplitVerticesByEX(index, s, ma, midX);
				int dm = SplitVerticesByEX(index, ma, e, midX);

				// If all vertices are skewed to one side
				if (sm == s || sm == e)
					if (dm == s || dm == e)
					{
						ProcessSelfCrosses(index, s, e, operand);
						return;
					}

				// Each straddling edge is tested against every low edge. It is also tested against
				// every later entry, which covers the other straddling edges once each and all
				// high edges.
				for (int i = sm; i < dm; i++)
				{
					int vertexA = index[i];
					for (int j = s; j < sm; j++)
					{
						int vertexB = index[j];
						if (vertexA - vertexB > 1 || vertexB - vertexA > 1)
							ProcessCross(vertexA, operand, vertexB, operand);
					}

					for (int j = i + 1; j < e; j++)
					{
						int vertexB = index[j];
						if (vertexA - vertexB > 1 || vertexB - vertexA > 1)
							ProcessCross(vertexA, operand, vertexB, operand);
					}
				}

				if (_IsParallel && ((e - s) > MIN_VERTICES_TO_PARALLELLIZE))
					_Tasks.Add(Task.Run(() =>
					                    {
						                    FindSelfCrosses(index, s, sm, operand,
						                                    minX, minY, midX, maxY);
						                    // N * Log(N)
					                    }));
				else FindSelfCrosses(index, s, sm, operand,
				                     minX, minY, midX, maxY);

				// The high half goes on the current thread. Low and high halves never need to be
				// tested against each other.
				FindSelfCrosses(index, dm, e, operand,
				                midX, minY, maxX, maxY); // N * Log(N)
			}
			else
			{
				float midY = 0.5f * (maxY + minY);

				int ma = SplitVerticesBySY(index, s, e, midY);
				int sm = SplitVerticesByEY(index, s, ma, midY);
				int dm = SplitVerticesByEY(index, ma, e, midY);

				// If all vertices are skewed to one side
				if (sm == s || sm == e)
					if (dm == s || dm == e)
					{
						ProcessSelfCrosses(index, s, e, operand);
						return;
					}

				for (int i = sm; i < dm; i++)
				{
					int vertexA = index[i];
					for (int j = s; j < sm; j++)
					{
						int vertexB = index[j];
						if (vertexA - vertexB > 1 || vertexB - vertexA > 1)
							ProcessCross(vertexA, operand, vertexB, operand);
					}

					for (int j = i + 1; j < e; j++)
					{
						int vertexB = index[j];
						if (vertexA - vertexB > 1 || vertexB - vertexA > 1)
							ProcessCross(vertexA, operand, vertexB, operand);
					}
				}

				if (_IsParallel && ((e - s) > MIN_VERTICES_TO_PARALLELLIZE))
					_Tasks.Add(Task.Run(() =>
					                    {
						                    FindSelfCrosses(index, s, sm, operand,
						                                    minX, minY, maxX, midY);
						                    // N * Log(N)
					                    }));
				else FindSelfCrosses(index, s, sm, operand,
				                     minX, minY, maxX, midY);

				FindSelfCrosses(index, dm, e, operand,
				                minX, midY, maxX, maxY); // N * Log(N)
			}
		}

		/// <summary>
		/// Brute force N by M test of every A edge against every B edge, skipped when B is empty.
		/// </summary>
		private void ProcessCrosses(int[] indexA, int sa, int ea, Operand operandA,
		                            int[] indexB, int sb, int eb, Operand operandB)
		{
			if (sb == eb) return;

			for (int ia = sa; ia < ea; ia++)
				for (int ib = sb; ib < eb; ib++)
					ProcessCross(indexA[ia], operandA, indexB[ib], operandB); // N * M
		}

		/// <summary>
		/// Tests every unordered pair once, leaving out edges that are next to each other.
		/// </summary>
		private void ProcessSelfCrosses(int[] index, int s, int e, Operand operand)
		{
			for (int i = s; i < e; i++)
				for (int j = i + 1; j < e; j++)
				{
					int vertexA = index[i];
					int vertexB = index[j];
					if (vertexA - vertexB > 1 || vertexB - vertexA > 1)
						ProcessCross(vertexA, operand, vertexB, operand); // N * M
				}
		}

		#endregion

		#region Split

		/// <summary>
		/// Estimates bounds from the start vertices of every third entry (s, s+3, ...) and returns
		/// the midpoint of the longer extent. Example: sampled X from 0 to 10 and Y from 0 to 4
		/// give Horizontal with a threshold of 5. When the extents are equal, Vertical is chosen.
		/// </summary>
		private SplitDirection SelectSplitThreshold(int[] index, int s, int e, out float threshold)
		{
			double minOfMinX = double.PositiveInfinity;
			double minOfMinY = double.PositiveInfinity;
			double maxOfMaxX = double.NegativeInfinity;
			double maxOfMaxY = double.NegativeInfinity;
			for (int i = s; i < e; i += 3)
			{
				Vertex vertex = _Vertices[index[i]];
				if (vertex.X < minOfMinX) minOfMinX = vertex.X;
				if (vertex.X > maxOfMaxX) maxOfMaxX = vertex.X;
				if (vertex.Y < minOfMinY) minOfMinY = vertex.Y;
				if (vertex.Y > maxOfMaxY) maxOfMaxY = vertex.Y;
			}

			if (maxOfMaxX - minOfMinX > maxOfMaxY - minOfMinY)
			{
				threshold = (float)(minOfMinX + maxOfMaxX) * 0.5f;
				return SplitDirection.Horizontal;
			}

			threshold = (float)(minOfMinY + maxOfMaxY) * 0.5f;
			return SplitDirection.Vertical;
		}

		/// <summary>
		/// Returns the midpoint of the Y extent, sampled from every third entry in the same way.
		/// </summary>
		private float SelectSplitThresholdY(int[] index, int s, int e)
		{
			double minOfMinY = double.PositiveInfinity;
			double maxOfMaxY = double.NegativeInfinity;
			for (int i = s; i < e; i += 3)
			{
				Vertex vertex = _Vertices[index[i]];
				if (vertex.Y < minOfMinY) minOfMinY = vertex.Y;
				if (vertex.Y > maxOfMaxY) maxOfMaxY = vertex.Y;
			}

			return (float)(minOfMinY + maxOfMaxY) * 0.5f;
		}

		/// <summary>
		/// Partitions in place, in the Hoare style, so that [s, result) has start X below the
		/// threshold and [result, e) has start X at or above it. Order within each part is not
		/// kept. Example: X values 7, 2, 9, 1 with a threshold of 5 swap 7 and 1 and return s + 2.
		/// </summary>
		private int SplitVerticesBySX(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[index[i]].X < threshold) i++;
				while (i <= j && _Vertices[index[j]].X >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition, keyed on the edge's end vertex (index + 1).
		/// </summary>
		private int SplitVerticesByEX(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[index[i] + 1].X < threshold) i++;
				while (i <= j && _Vertices[index[j] + 1].X >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition, keyed on the start vertex's Y.
		/// </summary>
		private int SplitVerticesBySY(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[index[i]].Y < threshold) i++;
				while (i <= j && _Vertices[index[j]].Y >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition, keyed on the end vertex's Y.
		/// </summary>
		private int SplitVerticesByEY(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[index[i] + 1].Y < threshold) i++;
				while (i <= j && _Vertices[index[j] + 1].Y >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition over contour indices, keyed on the X of each contour's start vertex S.
		/// </summary>
		private int SplitContoursBySX(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[_Contours[index[i]].S].X < threshold) i++;
				while (i <= j && _Vertices[_Contours[index[j]].S].X >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition over contour indices, keyed on the Y of each contour's start vertex S.
		/// </summary>
		private int SplitContoursBySY(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[_Contours[index[i]].S].Y < threshold) i++;
				while (i <= j && _Vertices[_Contours[index[j]].S].Y >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition over contour indices, keyed on the X of each contour's end vertex E.
		/// </summary>
		private int SplitContoursByEX(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[_Contours[index[i]].E].X < threshold) i++;
				while (i <= j && _Vertices[_Contours[index[j]].E].X >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		/// <summary>
		/// Same partition over contour indices, keyed on the Y of each contour's end vertex E.
		/// </summary>
		private int SplitContoursByEY(int[] index, int s, int e, float threshold)
		{
			int i = s;
			int j = e - 1;
			while (i <= j)
			{
				while (i <= j && _Vertices[_Contours[index[i]].E].Y < threshold) i++;
				while (i <= j && _Vertices[_Contours[index[j]].E].Y >= threshold) j--;
				if (i < j)
				{
					int temp = index[i];
					index[i] = index[j];
					index[j] = temp;
					i++;
					j--;
				}
			}

			return i;
		}

		#endregion
	}
}
