/*
 * Runs geometry operations on Primitive objects using reusable scratch buffers: convex hull,
 * splitting a polyline at the point closest to a given point, normalizing polygons, polylines and
 * point sets, and touching and containment tests. Most operations follow one pipeline. Init resets
 * state, contours or vertices are loaded into _Vertices, then FindCrosses or IndexVertices runs,
 * then a selection step marks vertices or crosses, and finally a rebuild step writes the result.
 * The instance fields are shared by every operation and overwritten by each call, so one call must
 * finish before another starts on the same instance. Results built from stored vertices are
 * translated back by _OffsetX and _OffsetY.
 */
using System;
using System.Drawing;

using Cylevo.InterMap.Implementation;

namespace Cylevo.InterMap.Geometry.Implementation
{
	internal partial class GeometryProcessor
	{
		#region Constants

		/// <summary>
		/// NIL ends a cross chain: a cross whose Next equals NIL has no following cross, as the
		/// inside checks test.
		/// </summary>
		private const int NIL = -1;
		private const float STEP_SCALE = 1.1f;
		private const int VERTICES_INITAL_CAPACITY = 8192;
		private const int CROSSES_INITAL_CAPACITY = 1024;
		private const int CONTOURS_INITAL_CAPACITY = 256;
		private const int PART_POINTS_INITIAL_CAPACITY = 8192;
		private const int POINTS_INITIAL_CAPACITY = 1024;
		private const int CLIP_CROSSES_INITIAL_CAPACITY = 256;
		private const int INDEX_INITIAL_SIZE = 1024;
		private const int SORT_STACK_SIZE = 64;
		private const float U_SNAP_DISTANCE = 0.0000001f;

		private const int MIN_VERTICES_TO_SPLIT = 7;
		private const int MIN_VERTICES_TO_PARALLELLIZE = 32;

		private const float MIN_BUFFER_SEGMENT = 0.25f;

		private const int MAX_SCAN_LEVEL = 32;

		#endregion

		#region Sync Logic

		private object _Sync;

		#endregion

		#region Pool

		private ArrayPool<int> _IntArrayPool;

		#endregion

		#region Input Fields

		/// <summary>
		/// Results built from _Vertices subtract these offsets, as in FullNormalizePoint,
		/// BuildPolygonContours and BuildPrimitiveVertices, so stored vertex coordinates are held
		/// relative to them.
		/// </summary>
		private float _OffsetX;
		private float _OffsetY;
		private int _CoordinateSystemCode;

		private float _NoiseLevel;

		#endregion

		#region Internal Fields

		private System.Random _Random;

		/// <summary>
		/// Each cross carries Flags, a Vertex index, a U parameter along the segment from that
		/// vertex to the next one, and a Next link. Only the first _CrossesCount entries are live.
		/// </summary>
		private Cross[] _Crosses;
		private int _CrossesCount;
		/// <summary>
		/// Each vertex carries X, Y, ForwardCross and BackwardCross. The point builders treat
		/// ForwardCross == 0 as a vertex to keep, and the contour builder treats BackwardCross == 0
		/// as a break. Only the first _VerticesCount entries are live.
		/// </summary>
		private Vertex[] _Vertices;
		private int _VerticesCount;
		private Contour[] _Contours;
		private int _ContoursCount;
		/// <summary>
		/// Output buffer filled between PartBegin and PartEnd. ConvexHull reads _PartPointsCount to
		/// choose between a polygon and a polyline.
		/// </summary>
		private PointF[] _PartPoints;
		private int _PartPointsCount;
		private float _PartPrevX;
		private float _PartPrevY;
		private int _ContourStartVertex;
		private float _ContourPrevX;
		private float _ContourPrevY;

		private int _BufferRoundPointsCount;
		private float _BufferRoundPointsSqrStep;
		private float _BufferRoundCos;
		private float _BufferRoundSin;

		private int[] _IndexA;
		private int[] _IndexB;

		/// <summary>
		/// Scratch copy of all input points for ConvexHull, which reorders it in place while
		/// partitioning. It grows but never shrinks.
		/// </summary>
		private PointF[] _Points;
		private int _PointsCount;

		private ClipCross[] _ClipCrosses;
		private int _ClipCrossesCount;

		private int[] _SortStack;

		private PointF _ScanInternalPoint;
		private bool _ScanResult;
		private int _ScanMaxLevel;
		private bool _isScanFast;
		/// <summary>
		/// Filled by _FillCrossSelectionElements. Each element names a cross by CrossIndex and says
		/// whether it belongs to the first operand.
		/// </summary>
		private CrossSelectionElement[] _CrossSelection;

		#endregion

		#region Rectangle Zones

		/// <summary>
		/// Outer side of a rectangle that a point lies on, used by the rectangle touching tests.
		/// Top means Y below YMin and Bottom means Y above YMax. A point beyond a corner takes the
		/// first match in the order Left, Right, Top, Bottom.
		/// </summary>
		private enum RectangleZone
		{
			Left,
			Right,
			Top,
			Bottom
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Copies every point of every part into _Points, finds the two X-extreme points,
		/// partitions the rest by side of the line between them, and lets _BuildHull emit each
		/// side's hull vertices in walk order. The result is an empty polygon, a point, a two-point
		/// polyline or a polygon, depending on how many distinct hull vertices exist.
		/// </summary>
		public Primitive ConvexHull(Primitive primitive)
		{
			_PointsCount = 0;

			foreach (Part part in primitive)
			{
				if (_PointsCount + part.Count > _Points.Length)
				{
					// Capacity doubles, or jumps straight to the needed size when one large part
					// would outgrow the doubled buffer.
					Array.Resize(ref _Points, Math.Max(_Points.Length * 2, _PointsCount + part.Count));
				}

				foreach (PointF point in part)
				{
					_Points[_PointsCount] = point;
					_PointsCount++;
				}
			}

			if (_PointsCount == 0)
			{
				return PrimitiveFactory.EmptyPolygon(_CoordinateSystemCode);
			}

			// left has the smallest X (lowest Y on ties) and right the largest X (highest Y on
			// ties). Since left.X never exceeds right.X, a point can update only one of them.
			PointF left = _Points[0];
			PointF right = left;

			for (int i = 0; i < _PointsCount; i++)
			{
				PointF point = _Points[i];

				if (point.X < left.X || (point.X == left.X && point.Y < left.Y))
				{
					left = point;
				}
				else if (point.X > right.X || (point.X == right.X && point.Y > right.Y))
				{
					right = point;
				}
			}

			// Equal X means every point shares that X, so the hull is a single point or a vertical
			// segment from lowest to highest Y.
			if (left.X == right.X)
			{
				if (left.Y == right.Y)
				{
					return PrimitiveFactory.Point(_CoordinateSystemCode, left);
				}
				else
				{
					return PrimitiveFactory.Polyline(_CoordinateSystemCode, new PointF[] { left, right });
				}
			}

			// Afterwards [0, Middle) holds points on or left of the directed line left to right
			// (y-up axes) and [Middle, count) the rest. The second half is walked with the ends
			// swapped, so the same positive-side test finds points on the other side.
			int Middle = _SplitHullPoints(0, _PointsCount, left, right);

			// Points are emitted as left, the first chain, right, then the second chain, which
			// forms one ring.
			PartBegin();

			PartAddPoint(left);
			_BuildHull(0, Middle, left, right);
			PartAddPoint(right);
			_BuildHull(Middle, _PointsCount, right, left);

			Part hullPart = PartEnd(_PartPointsCount >= 3, false);

			// If no point lies off the line through left and right, neither half adds a point and
			// only two remain, so the result is a polyline.
			Primitive hull = new Primitive(_PartPointsCount >= 3 ? GeometryType.Polygon : GeometryType.Polyline, _CoordinateSystemCode);
			hull.AddPart(hullPart);
			return hull;
		}

		/// <summary>
		/// Finds in [s, e) the point farthest on the positive side of left to right, using the
		/// cross product of (right - left) with (point - left). It then partitions around the new
		/// edges left-Far and Far-right and recurses, adding Far between the two sub-chains so
		/// vertices come out in order. Points left in [RightMiddle, e) lie inside triangle
		/// left-Far-right and are dropped. Example: with left (0,0) and right (4,0), point (2,3)
		/// scores 12 and point (2,-1) scores -4, so (2,-1) is never chosen.
		/// </summary>
		private void _BuildHull(int s, int e, PointF left, PointF right)
		{
			if (e == s)
			{
				return;
			}

			float DY = left.Y - right.Y;
			float DX = right.X - left.X;

			double Best = 0;
			PointF Far = PointF.Empty;

			for (int i = s; i < e; i++)
			{
				PointF Point = _Points[i];
				double Proj = ( Point.X - left.X ) * DY + ( Point.Y - left.Y ) * DX;

				// The strict comparison means points exactly on the line, including left and
				// right, are never picked.
				if (Proj > Best)
				{
					Best = Proj;
					Far = Point;
				}
			}

			if (Best == 0)
			{
				// Not search direction found, all points are located on segment
				return;
			}

			// Far is on the line left-Far, so it lands in the first partition, where its score is
			// 0 and it cannot be picked again.
			int LeftMiddle = _SplitHullPoints(s, e, left, Far);
			int RightMiddle = _SplitHullPoints(LeftMiddle, e, Far, right);

			_BuildHull(s, LeftMiddle, left, Far);
			PartAddPoint(Far);
			_BuildHull(LeftMiddle, RightMiddle, Far, right);
		}

		/// <summary>
		/// Two-pointer in-place partition of _Points[s, e). Points whose X*DY + Y*DX is at least
		/// Bias, meaning on or left of left to right, move to the front and the others to the back.
		/// It returns the first back index: s when no point qualifies, e when all do. Example: left
		/// (0,0) and right (4,0) give DY 0, DX 4 and Bias 0; (2,3) scores 12 and stays in front,
		/// while (2,-1) scores -4 and goes back.
		/// </summary>
		private int _SplitHullPoints(int s, int e, PointF left, PointF right)
		{
			int Head = s;
			int Tail = e - 1;

			float DY = left.Y - right.Y;
			float DX = right.X - left.X;

			// Bias is the same expression evaluated at left, so comparing against it gives the
			// cross-product sign without subtracting left from every point.
			double Bias = left.X * DY + left.Y * DX;

			while (true)
			{
				while (Head <= Tail)
				{
					PointF Point = _Points[Head];

					if (Point.X * DY + Point.Y * DX < Bias)
					{
						break;
					}
					else
					{
						Head++;
					}
				}

				while (Head <= Tail)
				{
					PointF Point = _Points[Tail];

					if (Point.X * DY + Point.Y * DX >= Bias)
					{
						break;
					}
					else
					{
						Tail--;
					}
				}

				// After a swap both slots are known to be on the right side, so both pointers move
				// inward before the next scan.
				if (Head < Tail)
				{
					PointF Point = _Points[Head];
					_Points[Head] = _Points[Tail];
					_Points[Tail] = Point;
					Head++;
					Tail--;
				}
				else
				{
					break;
				}
			}

			return Head;
		}

		/// <summary>
		/// Finds the point of the polyline closest to point via _GetDividePoint, then sums segment
		/// lengths before and after it. When asked, it also builds head and tail polylines, with
		/// coordinate system code 0.
		/// </summary>
		public SplitLineResult SplitLine(PointF[] line, PointD point, Boolean isReturnSplittedParts)
		{
			int SplitIndex;
			double SplitRatio;

			double Distance = _GetDividePoint(out SplitIndex, out SplitRatio, line, point);

			// Compute length of the split segment
			double Dx = line[SplitIndex + 1].X - line[SplitIndex].X;
			double Dy = line[SplitIndex + 1].Y - line[SplitIndex].Y;
			// line[SplitIndex + 1] is read, so the line needs at least two points; SplitIndex
			// never exceeds line.Length - 2.
			double HeadSegment = Math.Sqrt(Dx * Dx + Dy * Dy);

			// Example: line (0,0),(3,4),(3,10) split on segment 0 at ratio 0.5. The segment is 5
			// long, so the head is 2.5 and the tail is 2.5 plus the 6 of the last segment, 8.5.
			double HeadLength = SplitRatio * HeadSegment;
			double TailLength = (1.0 - SplitRatio) * HeadSegment;

			for (int i = 0; i < SplitIndex; i++)
			{
				Dx = line[i + 1].X - line[i].X;
				Dy = line[i + 1].Y - line[i].Y;
				HeadLength += Math.Sqrt(Dx * Dx + Dy * Dy);
			}

			for (int i = SplitIndex + 1; i < line.Length - 1; i++)
			{
				Dx = line[i + 1].X - line[i].X;
				Dy = line[i + 1].Y - line[i].Y;
				TailLength += Math.Sqrt(Dx * Dx + Dy * Dy);
			}

			SplitLineResult Res = new SplitLineResult() { SplitIndex = SplitIndex, SplitRatio = SplitRatio, Distance = Distance, HeadLength = HeadLength, TailLength = TailLength };

			if (isReturnSplittedParts)
			{
				Res.Head = _SplitHead(line, SplitIndex, SplitRatio, 0);
				Res.Tail = _SplitTail(line, SplitIndex, SplitRatio, 0);
			}

			return Res;
		}

		/// <summary>
		/// Starts with vertex 0 at index 0 and ratio 0. For each segment Prev-Next it tests vertex
		/// Next, recorded as ratio 1 of that segment, and the perpendicular foot on the segment. It
		/// keeps the smallest squared distance and returns its square root; the ratio is held as a
		/// float.
		/// </summary>
		private double _GetDividePoint(out int splitIndex, out double splitRatio, PointF[] line, PointD point)
		{
			int Count = line.Length;
			PointF Prev = line[0];
			double Distance = (Prev.X - point.X) * (Prev.X - point.X) + (Prev.Y - point.Y) * (Prev.Y - point.Y);
			double ClosestDistance = Distance;
			int Index = 0;
			float Ratio = 0;
			PointF Next;

			for (int i = 1; i < Count; i++)
			{
				Next = line[i];
				Distance = (Next.X - point.X) * (Next.X - point.X) + (Next.Y - point.Y) * (Next.Y - point.Y);
				if (Distance < ClosestDistance)
				{
					Index = i - 1;
					Ratio = 1.0f;
					ClosestDistance = Distance;
				}

				// If Det(a, b, c, d) is a*d - b*c, den is the squared segment length and num is
				// the dot product of (point - Prev) with the segment, so num / den is the
				// projection parameter. A zero-length segment skips the foot test.
				double den = Det(Next.X - Prev.X, Prev.Y - Next.Y, Next.Y - Prev.Y, Next.X - Prev.X);

				if (den != 0)
				{
					double num = Det(point.X - Prev.X, Prev.Y - Next.Y, point.Y - Prev.Y, Next.X - Prev.X);
					// With den positive this holds exactly when 0 < num <= den, that is, when the
					// foot falls past Prev and no further than Next.
					if ((num > 0) ^ (num > den))
					{
						double ProjectDisatnce = Det(Next.X - Prev.X, point.X - Prev.X, Next.Y - Prev.Y, point.Y - Prev.Y);
						// Compares the squared perpendicular distance (ProjectDisatnce squared
						// over den) with the best so far by multiplying through by den, so
						// rejected segments need no division.
						if (ProjectDisatnce * ProjectDisatnce < ClosestDistance * den)
						{
							Index = i - 1;
							ClosestDistance = (ProjectDisatnce * ProjectDisatnce) / den;
							Ratio = (float) (num / den);
						}
					}
				}

				Prev = Next;
			}
			splitIndex = Index;
			splitRatio = Ratio;
			return Math.Sqrt(ClosestDistance);
		}


		/// <summary>
		/// Copies vertices 0..splitIndex and, when splitRatio &gt; 0, appends the interpolated
		/// point on segment splitIndex. Ratio 0 ends the head exactly at vertex splitIndex, and
		/// ratios outside [0, 1] throw.
		/// </summary>
		private Primitive _SplitHead(PointF[] line, int splitIndex, double splitRatio, int coordinateSystemCode)
		{
			if (splitRatio < 0 || splitRatio > 1)
			{
				throw new ArgumentOutOfRangeException();
			}

			int Length = splitIndex + 1;

			if (splitRatio > 0)
			{
				Length++;
			}

			PointF[] HeadLine = new PointF[Length];
			Array.Copy(line, 0, HeadLine, 0, splitIndex + 1);


			if (splitRatio > 0)
			{
				PointF Head = line[splitIndex];
				PointF Tail = line[splitIndex + 1];

				HeadLine[splitIndex + 1] = new PointF( (float) (Head.X + (Tail.X - Head.X) * splitRatio), (float) (Head.Y + (Tail.Y - Head.Y) * splitRatio));
			}

			return PrimitiveFactory.Polyline(coordinateSystemCode, HeadLine);
		}

		/// <summary>
		/// For a ratio below 1 the tail starts at the interpolated point, followed by vertex
		/// splitIndex+1 onward. Ratio 1 starts directly at vertex splitIndex+1, so no point is
		/// duplicated. Example: 4 vertices, splitIndex 1 and ratio 0.5 give the midpoint of segment
		/// 1, then vertices 2 and 3.
		/// </summary>
		private Primitive _SplitTail(PointF[] line, int splitIndex, double splitRatio, int coordinateSystemCode)
		{
			if (splitRatio < 0 || splitRatio > 1)
			{
				throw new ArgumentOutOfRangeException();
			}

			PointF[] TailLine;

			if (splitRatio < 1)
			{
				TailLine = new PointF[line.Length - splitIndex];

				PointF Head = line[splitIndex];
				PointF Tail = line[splitIndex + 1];

				TailLine[0] = new PointF( (float) (Head.X + (Tail.X - Head.X) * splitRatio), (float) (Head.Y + (Tail.Y - Head.Y) * splitRatio));
				Array.Copy(line, splitIndex + 1, TailLine, 1, TailLine.Length - 1);
			}
			else
			{
				TailLine = new PointF[line.Length - splitIndex - 1];
				Array.Copy(line, splitIndex + 1, TailLine, 0, TailLine.Length);
			}

			return PrimitiveFactory.Polyline(coordinateSystemCode, TailLine);
		}

		/// <summary>
		/// Euclidean distance, computed in double.
		/// </summary>
		private double _Distance(PointF first, PointF second)
		{
			double Dx = second.X - first.X;
			double Dy = second.Y - first.Y;

			return Math.Sqrt(Dx * Dx + Dy * Dy); 
		}

		/// <summary>
		/// Runs the selection setup steps in order, waits for outstanding work, then decides for
		/// each active forward cross, visited in _CrossSelection order, whether its edge is kept,
		/// flipped or disabled under the Xor rule over the first operand alone.
		/// </summary>
		private void SelectFullNormalizePolygon()
		{
			_FillCrossSelectionElements();

			int ContoursCount;
			int[] Contours = _BuildVertexIndexForOperand(out ContoursCount, Operand.First);

			FillIsReversedVertexFlags();

			CalculateCrossSelectionCount(_CrossSelection, 0, _CrossesCount, Contours, 0, ContoursCount, FillRules.Xor);

			// The loop below reads cross flags, so any work started by the preceding calls is
			// awaited first.
			_WaitForAllTasks();

			for (int i = 0; i < _CrossesCount; i++)
			{
				CrossSelectionElement Element = _CrossSelection[i];
				int CrossIndex = Element.CrossIndex;

				if ((_Crosses[CrossIndex].Flags & CrossFlags.ForwardActive) != 0)
				{
					int FirstCounter;
					int SecondCounter;

					GroupCrosses(out FirstCounter, out SecondCounter, CrossIndex);

					bool IsReversed = (_Crosses[CrossIndex].Flags & CrossFlags.Reversed) != 0;

					// An odd FirstCounter keeps the edge, flipped when IsInFirstOperand and the
					// Reversed flag disagree. An even FirstCounter cancels out under Xor, so the
					// edge is disabled.
					if ((FirstCounter & 1) != 0)
					{
						if (Element.IsInFirstOperand ^ IsReversed)
						{
							CrossFlipForward(CrossIndex);
						}
					}
					else
					{
						CrossDisableForward(CrossIndex);
					}
				}
			}
		}

		/// <summary>
		/// Only the effect of GroupCrosses on each active cross is needed here; the returned
		/// counters are not read.
		/// </summary>
		private void SelectFullNormalizePolyline()
		{
			for (int i = 0; i < _CrossesCount; i++)
			{
				if ((_Crosses[i].Flags & CrossFlags.ForwardActive) != 0)
				{
					// Calculate counters
					int FirstCounter;
					int SecondCounter;

					GroupCrosses(out FirstCounter, out SecondCounter, i);
				}
			}
		}

		/// <summary>
		/// Rebuilds primitive in place. Every part becomes a first-operand contour, FindCrosses
		/// works out the crossings, the selection decides which edges stay, and
		/// RebuildPolygonPrimitive writes the result back.
		/// </summary>
		public void FullNormalizePolygon(Primitive primitive)
		{
			Init();

			for (int Index = 0; Index < primitive.Count; Index++)
			{
				AddPolygonContour(primitive[Index].Points, Operand.First);
			}

			FindCrosses();
			SelectFullNormalizePolygon();
			RebuildPolygonPrimitive(primitive);
		}

		/// <summary>
		/// Same pipeline for polylines, using open contours and the polyline selection.
		/// </summary>
		public void FullNormalizePolyline(Primitive primitive)
		{
			Init();

			for (int Index = 0; Index < primitive.Count; Index++)
			{
				AddLineContour(primitive[Index].Points, Operand.First);
			}

			FindCrosses();
			SelectFullNormalizePolyline();
			RebuildPolylinePrimitive(primitive);
		}

		/// <summary>
		/// Removes duplicate points in place, leaving one point per part. Existing parts are filled
		/// first, surplus parts are removed, and extra points are appended as new parts. Example:
		/// parts {a, b} and {a} with a and b distinct leave two kept vertices, so each part
		/// receives one and no part is added or removed.
		/// </summary>
		public void FullNormalizePoint(Primitive primitive)
		{
			int PartsCount = primitive.Count;

			// Prevent crash
			if (PartsCount == 0 || (PartsCount == 1 && primitive[0].Count == 1))
			{
				return;
			}

			Init();

			for (int i = 0; i < PartsCount; i++)
			{
				Part part = primitive[i];

				PointF[] points = part._Points;
				int length = part._Count;

				for (int j = 0; j < length; j++)
				{
					AddVertex(points[j].X, points[j].Y);
				}
			}

			// After SelectUniqueVertices, a vertex with ForwardCross 0 is the one kept for its
			// coordinates; the others are skipped.
			IndexVertices();
			SelectUniqueVertices();

			// Replacing input geometry with generated by cross vertices
			int PartIndex = 0;
			int VertexIndex = 0;

			// Each pass finds the next kept vertex and writes it into the next existing part.
			while (PartIndex < PartsCount)
			{
				while (VertexIndex < _VerticesCount)
				{
					if (_Vertices[VertexIndex].ForwardCross == 0)
					{
						break;
					}

					VertexIndex++;
				}

				if (VertexIndex >= _VerticesCount)
				{
					// PartIndex stays fixed while parts are removed, and PartsCount drops each
					// time, so the loop removes exactly the remaining parts.
					while (PartIndex < PartsCount)
					{
						primitive.RemovePart(PartIndex);
						PartsCount--;
					}

					break;
				}

				Part CurrentPart = primitive[PartIndex];

				// A one-element array is reused and any other length is replaced, so every part
				// ends with exactly one point.
				if (CurrentPart._Points.Length != 1)
				{
					CurrentPart.SetPoints(new PointF[1]);
				}

				CurrentPart._Points[0] = new PointF(_Vertices[VertexIndex].X - _OffsetX, _Vertices[VertexIndex].Y - _OffsetY);

				PartIndex++;
				VertexIndex++;
			}

			// Kept vertices left over once every existing part is filled become new parts.
			while (VertexIndex < _VerticesCount)
			{
				if (_Vertices[VertexIndex].ForwardCross == 0)
				{
					primitive.AddPart(new Part(_Vertices[VertexIndex].X - _OffsetX, _Vertices[VertexIndex].Y - _OffsetY));
				}

				VertexIndex++;
			}
		}

		/// <summary>
		/// Fixes contour orientation without computing intersections. Each contour's first vertex
		/// is tested against every other contour; an odd number of containing contours makes it a
		/// hole. A first vertex on another contour's boundary makes it outer. Outer contours end
		/// with GetContourArea &gt;= 0 and holes with &lt;= 0, reversing the point array in place
		/// when needed.
		/// </summary>
		public void FastNormalizePolygon(Primitive primitive)
		{
			int PartsCount = primitive.Count;

			for (int Index = 0; Index < PartsCount; Index++)
			{
				PointF[] Contour = primitive[Index]._Points;

				float X = Contour[0].X;
				float Y = Contour[0].Y;
				double Area = GetContourArea(Contour);

				bool IsInside = false;

				for (int PartIndex = 0; PartIndex < PartsCount; PartIndex++)
				{
					if (PartIndex != Index)
					{
						bool IsBoundaryPoint;
						IsInside ^= IsPtInContour(out IsBoundaryPoint, X, Y, primitive[PartIndex]._Points);

						if (IsBoundaryPoint)
						{
							IsInside = false;
							break;
						}
					}
				}

				// The ^ operator binds looser than <, so this reads IsInside ^ (Area < 0).
				if (IsInside ^ Area < 0)
				{
					Array.Reverse(Contour);
				}
			}
		}

		/// <summary>
		/// Loads every contour closed by a copy of its first point, marks duplicated vertices, then
		/// cuts the vertex sequence into polylines. The result is translated back by the offsets.
		/// </summary>
		public Primitive BuildPolygonContours(Primitive polygon)
		{
			Init();

			for (int i = 0; i < polygon.Count; i++)
			{
				PointF[] points = polygon[i].Points;

				for (int j = 0, length = polygon[i].Count; j < length; j++)
				{
					AddVertex(points[j].X, points[j].Y);
				}

				// The closing copy makes the last edge explicit, and clearing its BackwardCross
				// makes a run stop there.
				AddVertex(points[0].X, points[0].Y);
				_Vertices[_VerticesCount - 1].BackwardCross = 0; // It's not intersaction
			}

			IndexVertices();
			SelectDuplicatedVertices();

			Primitive Result = new Primitive(GeometryType.Polyline, _CoordinateSystemCode);

			int VertexIndex = 0;

			// A vertex with BackwardCross 0 cannot start a run. A run ends at a vertex with
			// BackwardCross 0, which is added and consumed, or at one with ForwardCross 0, which
			// is added but not consumed, so the next run starts from that same point and the
			// pieces share endpoints.
			while (VertexIndex < _VerticesCount)
			{
				if (_Vertices[VertexIndex].BackwardCross == 0)
				{
					VertexIndex++;
				}
				else
				{
					// Start point of the contour
					PartBegin();
					PartAddPoint(_Vertices[VertexIndex].X, _Vertices[VertexIndex].Y);
					VertexIndex++;

					while (VertexIndex < _VerticesCount)
					{
						// Adding internal point
						PartAddPoint(_Vertices[VertexIndex].X, _Vertices[VertexIndex].Y);

						if (_Vertices[VertexIndex].BackwardCross == 0)
						{
							// Only one vertex of referenced contour
							VertexIndex++;
							break;
						}
						else if (_Vertices[VertexIndex].ForwardCross == 0)
						{
							// End point of the contour
							break;
						}
						else
						{
							// Internal point self-crossed contour
							VertexIndex++;
						}
					}

					// PartEnd can return null, in which case the run adds nothing.
					Part NewContour = PartEnd(false, false);

					if (NewContour != null)
					{
						Result.AddPart(NewContour);
					}
				}
			}


			if (_OffsetX != 0 || _OffsetY != 0)
			{
				PrimitiveOp.Translate(Result, -_OffsetX, -_OffsetY);
			}

			return Result;
		}

		/// <summary>
		/// Returns the distinct vertices of all parts as a point primitive, one part per point. It
		/// uses the same ForwardCross == 0 selection as FullNormalizePoint and translates back by
		/// the offsets.
		/// </summary>
		public Primitive BuildPrimitiveVertices(Primitive primitive)
		{
			Init();

			int Count = primitive.Count;

			for (int j = 0; j < Count; j++)
			{
				int length = primitive[j].Count;

				PointF[] points = primitive[j].Points;

				for (int i = 0; i < length; i++)
				{
					AddVertex(points[i].X, points[i].Y);
				}
			}

			IndexVertices();
			SelectUniqueVertices();

			Primitive Result = new Primitive(GeometryType.Point, _CoordinateSystemCode);

			for (int Index = 0; Index < _VerticesCount; Index++)
			{
				if (_Vertices[Index].ForwardCross == 0)
				{
					Result.AddPart(new Part(_Vertices[Index].X, _Vertices[Index].Y));
				}
			}

			if (_OffsetX != 0 || _OffsetY != 0)
			{
				PrimitiveOp.Translate(Result, -_OffsetX, -_OffsetY);
			}

			return Result;
		}

		/// <summary>
		/// After a bounding-box reject, any crossing between a contour of A and a contour of B
		/// means touching. With no crossing, one vertex of a contour shows on which side of the
		/// other polygon that whole contour lies, so one vertex per contour is tested each way.
		/// </summary>
		public Boolean IsTouchingPolygonPolygon(Primitive A, Primitive B)
		{
			if (!ExtentF.AreIntersecting(A.Extent, B.Extent))
			{
				return false;
			}

			ExtentF[] ABounds = GetPartsBounds(A);
			ExtentF[] BBounds = GetPartsBounds(B);

			// NOTE: check first if any contour is intersecting
			for (int i = 0; i < A.Count; i++)
			{
				for (int j = 0; j < B.Count; j++)
				{
					if (CheckCrosses(A[i].Points, true, ABounds[i], B[j].Points, true, BBounds[j]))
					{
						return true;
					}
				}
			}

			// NOTE: if not check second if A is inside B
			for (int i = 0; i < A.Count; i++)
			{
				float X = A[i][0].X;
				float Y = A[i][0].Y;

				if (IsPtInPolygon(X, Y, B, BBounds))
				{
					return true;
				}
			}

			// NOTE: if not check second if B is inside A
			for (int j = 0; j < B.Count; j++)
			{
				float X = B[j][0].X;
				float Y = B[j][0].Y;

				if (IsPtInPolygon(X, Y, A, ABounds))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A polyline encloses nothing, so after the crossing check only polyline start points are
		/// tested against the polygon.
		/// </summary>
		public Boolean IsTouchingPolygonPolyline(Primitive A, Primitive B)
		{
			if (!ExtentF.AreIntersecting(A.Extent, B.Extent))
			{
				return false;
			}

			ExtentF[] ABounds = GetPartsBounds(A);
			ExtentF[] BBounds = GetPartsBounds(B);

			for (int i = 0; i < A.Count; i++)
			{
				for (int j = 0; j < B.Count; j++)
				{
					if (CheckCrosses(A[i].Points, true, ABounds[i], B[j].Points, false, BBounds[j]))
					{
						return true;
					}
				}
			}

			for (int j = 0; j < B.Count; j++)
			{
				float X = B[j][0].X;
				float Y = B[j][0].Y;

				if (IsPtInPolygon(X, Y, A, ABounds))
				{
					return true;
				}
			}

			return false;
		}

		public Boolean IsTouchingPolygonPoint(Primitive A, Primitive B)
		{
			if (!ExtentF.AreIntersecting(A.Extent, B.Extent))
			{
				return false;
			}

			// Despite its name, BBounds holds the part bounds of A, the polygon; each point of B
			// is tested against it.
			ExtentF[] BBounds = GetPartsBounds(A);

			for (int i = 0; i < B.Count; i++)
			{
				int Count = B[i].Count;
				PointF[] Points = B[i].Points;

				for (int j = 0; j < Count; j++)
				{
					float X = Points[j].X;
					float Y = Points[j].Y;

					if (IsPtInPolygon(X, Y, A, BBounds))
					{
						return true;
					}
				}
			}
			return false;
		}

		public Boolean IsTouchingPolylinePolyline(Primitive A, Primitive B)
		{
			if (!ExtentF.AreIntersecting(A.Extent, B.Extent))
			{
				return false;
			}

			ExtentF[] ABounds = GetPartsBounds(A);
			ExtentF[] BBounds = GetPartsBounds(B);

			for (int i = 0; i < A.Count; i++)
			{
				for (int j = 0; j < B.Count; j++)
				{
					if (CheckCrosses(A[i].Points, false, ABounds[i], B[j].Points, false, BBounds[j]))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// If the rectangle center lies inside the polygon, they touch; this also covers a
		/// rectangle wholly inside the polygon. Otherwise each contour is walked edge by edge,
		/// tracking which outer zone of the rectangle the current vertex is in. An edge that
		/// reaches the rectangle returns true.
		/// </summary>
		public Boolean IsTouchingPolygonRectangle(Primitive primitive, ExtentF extent)
		{
			if (!ExtentF.AreIntersecting(primitive.Extent, extent))
			{
				return false;
			}

			if (ContourOperations.IsPointInsidePolygon(extent.Center, primitive, true))
			{
				return true;
			}

			float XMin = extent.XMin;
			float YMin = extent.YMin;
			float XMax = extent.XMax;
			float YMax = extent.YMax;

			int Parts = primitive.Count;

			for (int Part = 0; Part < Parts; Part++)
			{
				PointF[] Points = primitive[Part].Points;
				int Count = primitive[Part].Count;

				if (Count < 3)
				{
					continue;
				}

				// The walk starts with the closing edge from the last point to point 0, then j
				// steps through edges (0,1), (1,2) and so on, Count edges in all.
				int j = 0;

				float XPrev = Points[Count - 1].X;
				float YPrev = Points[Count - 1].Y;

				float XNext = Points[0].X;
				float YNext = Points[0].Y;

				RectangleZone Zone;

				if (XPrev < XMin)
				{
					Zone = RectangleZone.Left;
				}
				else if (XPrev > XMax)
				{
					Zone = RectangleZone.Right;
				}
				else if (YPrev < YMin)
				{
					Zone = RectangleZone.Top;
				}
				else if (YPrev > YMax)
				{
					Zone = RectangleZone.Bottom;
				}
				else
				{
					// The starting vertex lies inside the rectangle.
					return true;
				}

				while (true)
				{
					switch (Zone)
					{
						case RectangleZone.Left:
							// Next reaches the XMin line, so the edge crosses it. The tests
							// cross-multiply instead of dividing by XNext - XPrev, which is
							// positive here. The first is true when the crossing Y is below YMin,
							// the second when it is above YMax; either way the zone changes and
							// the same edge is retested. Example: Prev (0,0), Next (4,4),
							// rectangle X 2..6 and Y 3..5. Since 8 < 12 the zone becomes Top;
							// there 12 lies between 8 and 24, so the crossing (3,3) touches and
							// the result is true.
							if (XNext >= XMin)
							{
								if ((XMin - XPrev) * (YNext - YPrev) < (YMin - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Top;
								}
								else if ((XMin - XPrev) * (YNext - YPrev) > (YMax - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Bottom;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Right:
							// For Right, XNext - XPrev is negative, so the inequalities are
							// mirrored compared with Left.
							if (XNext <= XMax)
							{
								if ((XMax - XPrev) * (YNext - YPrev) > (YMin - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Top;
								}
								else if ((XMax - XPrev) * (YNext - YPrev) < (YMax - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Bottom;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Top:
							// Top and Bottom work the same way against the YMin and YMax lines,
							// comparing the crossing X with XMin and XMax.
							if (YNext >= YMin)
							{
								if ((YMin - YPrev) * (XNext - XPrev) < (XMin - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Left;
								}
								else if ((YMin - YPrev) * (XNext - XPrev) > (XMax - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Right;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Bottom:
							if (YNext <= YMax)
							{
								if ((YMax - YPrev) * (XNext - XPrev) > (XMin - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Left;
								}
								else if ((YMax - YPrev) * (XNext - XPrev) < (XMax - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Right;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;
					}

					// No crossing of the current zone's line means Next is still on that outer
					// side, so the zone is kept and the walk advances to the next edge.
					if (++j >= Count)
					{
						break;
					}

					XPrev = XNext;
					YPrev = YNext;

					XNext = Points[j].X;
					YNext = Points[j].Y;
				}
			}

			return false;
		}

		/// <summary>
		/// Same zone walk as the polygon test, but over open chains starting at edge (0,1). Parts
		/// with fewer than two points are skipped, and there is no center test.
		/// </summary>
		public Boolean IsTouchingPolylineRectangle(Primitive primitive, ExtentF extent)
		{
			if (!ExtentF.AreIntersecting(primitive.Extent, extent))
			{
				return false;
			}

			float XMin = extent.XMin;
			float YMin = extent.YMin;
			float XMax = extent.XMax;
			float YMax = extent.YMax;

			int Parts = primitive.Count;

			for (int Part = 0; Part < Parts; Part++)
			{
				PointF[] Points = primitive[Part].Points;
				int Length = primitive[Part].Count;

				if (Length < 2)
				{
					continue;
				}

				int j = 1;

				float XPrev = Points[0].X;
				float YPrev = Points[0].Y;

				float XNext = Points[1].X;
				float YNext = Points[1].Y;

				RectangleZone Zone;

				if (XPrev < XMin)
				{
					Zone = RectangleZone.Left;
				}
				else if (XPrev > XMax)
				{
					Zone = RectangleZone.Right;
				}
				else if (YPrev < YMin)
				{
					Zone = RectangleZone.Top;
				}
				else if (YPrev > YMax)
				{
					Zone = RectangleZone.Bottom;
				}
				else
				{
					return true;
				}

				while (true)
				{
					switch (Zone)
					{
						case RectangleZone.Left:
							if (XNext >= XMin)
							{
								if ((XMin - XPrev) * (YNext - YPrev) < (YMin - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Top;
								}
								else if ((XMin - XPrev) * (YNext - YPrev) > (YMax - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Bottom;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Right:
							if (XNext <= XMax)
							{
								if ((XMax - XPrev) * (YNext - YPrev) > (YMin - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Top;
								}
								else if ((XMax - XPrev) * (YNext - YPrev) < (YMax - YPrev) * (XNext - XPrev))
								{
									Zone = RectangleZone.Bottom;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Top:
							if (YNext >= YMin)
							{
								if ((YMin - YPrev) * (XNext - XPrev) < (XMin - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Left;
								}
								else if ((YMin - YPrev) * (XNext - XPrev) > (XMax - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Right;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;

						case RectangleZone.Bottom:
							if (YNext <= YMax)
							{
								if ((YMax - YPrev) * (XNext - XPrev) > (XMin - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Left;
								}
								else if ((YMax - YPrev) * (XNext - XPrev) < (XMax - XPrev) * (YNext - YPrev))
								{
									Zone = RectangleZone.Right;
								}
								else
								{
									return true;
								}

								continue;
							}
							break;
					}

					if (++j >= Length)
					{
						break;
					}

					XPrev = XNext;
					YPrev = YNext;

					XNext = Points[j].X;
					YNext = Points[j].Y;
				}
			}

			return false;
		}

		/// <summary>
		/// A point on the rectangle's edge counts as inside, since all bounds are inclusive.
		/// </summary>
		public Boolean IsTouchingPointRectangle(Primitive primitive, ExtentF extent)
		{
			if (!ExtentF.AreIntersecting(primitive.Extent, extent))
			{
				return false;
			}

			float XMin = extent.XMin;
			float YMin = extent.YMin;
			float XMax = extent.XMax;
			float YMax = extent.YMax;

			int Parts = primitive.Count;

			for (int i = 0; i < Parts; i++)
			{
				PointF[] parts = primitive[i].Points;

				for (int j = 0, length = primitive[i].Count; j < length; j++)
				{
					float X = parts[j].X;
					float Y = parts[j].Y;

					if (X >= XMin && Y >= YMin && X <= XMax && Y <= YMax)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Reads the crosses FindCrosses left with A as the first operand and B as the second. For
		/// each active cross it samples the midpoint of the piece up to the next cross on the same
		/// segment, or up to the segment end. With both counters odd, the sample must be inside
		/// both operands or neither. With only FirstCounter odd it must be inside the second, and
		/// with only SecondCounter odd it must not be inside the first. Any violation returns
		/// false.
		/// </summary>
		private bool CheckIsInsidePolygonPolygon()
		{
			for (int Index = 0; Index < _CrossesCount; Index++)
			{
				if ((_Crosses[Index].Flags & CrossFlags.ForwardActive) != 0)
				{
					// Calculate counters
					int FirstCounter;
					int SecondCounter;

					GroupCrosses( out FirstCounter, out SecondCounter, Index);

					// Calculate internal point in forward segment
					int Vertex = _Crosses[Index].Vertex;

					float U1 = _Crosses[Index].U;
					float U2 = 1.0f;

					if (_Crosses[Index].Next != NIL && _Crosses[_Crosses[Index].Next].Vertex == Vertex)
					{
						U2 = _Crosses[_Crosses[Index].Next].U;
					}

					// Example: U1 = 0.2 with no later cross on this segment gives U2 = 1 and U =
					// 0.6, a point strictly between crosses.
					double U = ( U1 + U2 ) * 0.5;

					float X0 = _Vertices[Vertex].X;
					float Y0 = _Vertices[Vertex].Y;
					float X1 = _Vertices[Vertex + 1].X;
					float Y1 = _Vertices[Vertex + 1].Y;

					double X = X0 + U * ( X1 - X0 );
					double Y = Y0 + U * ( Y1 - Y0 );

					if ((FirstCounter & 1) != 0)
					{
						if ((SecondCounter & 1) != 0)
						{
							bool Is1 = IsPtInOperand(X, Y, X0, Y0, X1, Y1, Operand.First);
							bool Is2 = IsPtInOperand(X, Y, X0, Y0, X1, Y1, Operand.Second);

							if (Is1 != Is2)
							{
								return false;
							}
						}
						else if (!IsPtInOperand(X, Y, X0, Y0, X1, Y1, Operand.Second))
						{
							return false;
						}
					}
					else if ((SecondCounter & 1) != 0 && IsPtInOperand(X, Y, X0, Y0, X1, Y1, Operand.First))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the same sampling, but only pieces with an odd FirstCounter and even SecondCounter
		/// are checked, and each must lie inside the second operand.
		/// </summary>
		private bool CheckIsInsidePolylinePolygon()
		{
			for (int Index = 0; Index < _CrossesCount; Index++)
			{
				if ((_Crosses[Index].Flags & CrossFlags.ForwardActive) != 0)
				{
					// Calculate counters
					int FirstCounter;
					int SecondCounter;
					GroupCrosses( out FirstCounter, out SecondCounter, Index);

					// Calculate internal point in forward segment
					int Vertex = _Crosses[Index].Vertex;

					float U1 = _Crosses[Index].U;
					float U2 = 1.0f;

					if (_Crosses[Index].Next != NIL && _Crosses[_Crosses[Index].Next].Vertex == Vertex)
					{
						U2 = _Crosses[_Crosses[Index].Next].U;
					}

					double U = ( U1 + U2 ) * 0.5;

					float X0 = _Vertices[Vertex].X;
					float Y0 = _Vertices[Vertex].Y;
					float X1 = _Vertices[Vertex + 1].X;
					float Y1 = _Vertices[Vertex + 1].Y;

					double X = X0 + U * ( X1 - X0 );
					double Y = Y0 + U * ( Y1 - Y0 );

					if ((FirstCounter & 1) != 0 && (SecondCounter & 1) == 0 && !IsPtInOperand(X, Y, X0, Y0, X1, Y1, Operand.Second))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A fails at once when its extent is not inside B's, and an empty B contains nothing.
		/// Otherwise both are loaded as operands, and FindCrosses must run before the check that
		/// reads its crosses.
		/// </summary>
		public Boolean IsInsidePolygonPolygon(Primitive A, Primitive B)
		{
			if (!A.Extent.IsInside(B.Extent))
			{
				return false;
			}

			if (B.Count == 0)
			{
				return false;
			}

			Init();

			for (int i = 0; i < A.Count; i++)
			{
				AddPolygonContour(A[i].Points, Operand.First);
			}

			for (int i = 0; i < B.Count; i++)
			{
				AddPolygonContour(B[i].Points, Operand.Second);
			}

			FindCrosses();

			return CheckIsInsidePolygonPolygon();
		}

		/// <summary>
		/// Same steps for a polyline inside a polygon; an empty A also gives false.
		/// </summary>
		public Boolean IsInsidePolylinePolygon(Primitive A, Primitive B)
		{
			if (!A.Extent.IsInside(B.Extent))
			{
				return false;
			}

			if (A.Count == 0 || B.Count == 0)
			{
				return false;
			}

			Init();

			for (int i = 0; i < A.Count; i++)
			{
				AddLineContour(A[i].Points, Operand.First);
			}

			for (int i = 0; i < B.Count; i++)
			{
				AddPolygonContour(B[i].Points, Operand.Second);
			}

			FindCrosses();

			return CheckIsInsidePolylinePolygon();
		}

		/// <summary>
		/// Every point of A must pass IsPtInPolygon against B; the first failure returns false.
		/// </summary>
		public Boolean IsInsidePointPolygon(Primitive A, Primitive B)
		{
			if (!A.Extent.IsInside(B.Extent))
			{
				return false;
			}

			if (A.Count == 0 || B.Count == 0)
			{
				return false;
			}

			ExtentF[] BBounds = GetPartsBounds(B);

			for (int i = 0; i < A.Count; i++)
			{
				int Count = A[i].Count;
				PointF[] Points = A[i].Points;

				for (int j = 0; j < Count; j++)
				{
					float X = Points[j].X;
					float Y = Points[j].Y;

					if (!IsPtInPolygon(X, Y, B, BBounds))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Extents alone suffice here: a shape lies within an axis-aligned rectangle exactly when
		/// its bounding box does.
		/// </summary>
		public Boolean IsInsidePrimitiveRectangle(Primitive primitive, ExtentF extent)
		{
			return primitive.Extent.IsInside(extent);
		}
		#endregion
	}
}
