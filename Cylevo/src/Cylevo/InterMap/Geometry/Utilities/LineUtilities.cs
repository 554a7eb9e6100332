/*
 * Builds polylines derived from a source polyline: lines offset sideways by a distance with
 * rounded outer joins, lines thinned to a minimum step, and chains of points spaced a fixed step
 * apart. ShiftLine and the first BuildChain pass the line to _ShiftLineLeft. It thins the line
 * with Simplify, pushes offset vertices into Extra's linked vertex arena, inserts the loop's
 * self-crossings, splits it into active runs and drops runs too close to the source; BuildChain
 * then spaces points along each run. A negative shift is handled by reversing the caller's array
 * in place, offsetting, and reversing back. Shared static buffers make every entry point except
 * BuildChain(IEnumerable<PointF>, double) run under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// All mutable state lives in static fields of this class and its nested classes, so results
	/// are built in shared buffers and copied into new arrays before the lock on _Sync is released.
	/// </summary>
	public static class LineUtilities
	{
		private enum CutResult
		{
			None,
			Inner,
			Outer
		};
		/// <summary>
		/// Starting size of _Points; _AddPoint doubles the buffer whenever it fills.
		/// </summary>
		const int INITIAL_POINTS_CAPACITY = 1024;
		/// <summary>
		/// Relative widening, 0.01 percent, applied to the arc chord in BuildChain and ShiftLine.
		/// </summary>
		const float EPSILON = 0.0001f;
		const float DELTA = 2;

		#region Поля

		#region Размер списка

		/// <summary>
		/// Shared growable buffer filled by _AddPoint for both thinning and chaining; only the
		/// first _PointsCount entries are valid.
		/// </summary>
		private static PointF[] _Points = new PointF[INITIAL_POINTS_CAPACITY];

		#endregion

		#region Результат операций

		/// <summary>
		/// Pieces produced by _BuildCenterChain between _Begin and _End.
		/// </summary>
		static PointF[][] _Segments;
		static double _MaxSqrDist;
		static double _MinSegmentLength;
		static int _PointsCount;

		#endregion

		/// <summary>
		/// Guards every static buffer here and in Simplify, Extra and Noise, all of which are
		/// shared by every caller.
		/// </summary>
		static object _Sync = new object();

		#endregion

		#region Публичные методы и операции

		#region BuildChain 1

		/// <summary>
		/// Создает цепочку круглых труб размером <paramref name="shift"/> вдоль линии <paramref name="line"/> со смещением
		/// от оси линии <paramref name="shift"/>.
		/// </summary>
		/// <param name="line">Линия для построения цепочки.</param>
		/// <param name="shift">Смещение от линии. Положительное значение - вправо от линии, отрицательное - влево.</param>
		/// <param name="step">Длина окружности.</param>
		/// <returns></returns>
		public static PointF[][] BuildChain( PointF[] line, float shift, float step )
		{
			if( step <= 0 )
			{
				throw new ArgumentException( "Параметр step должен быть положительным.", "step" );
			}

			if( !_CheckLine( line ) )
			{
				throw new ArgumentException( "Линия должна содержать не менее двух различных точек.", "line" );
			}

			PointF[][] result = null;

			int roundPoints;

			#region Вычислить минимальное количество точек для построения множества окружностей трубы

			// Picks the smallest point count n in 8..31 whose chord 2·shift·sin(π/n) is shorter
			// than step, or 32 if none is. Example: shift 10, step 3 gives chords 7.65 at n=8,
			// 3.13 at n=20 and 2.98 at n=21, so n=21. With a negative shift the chord is negative
			// and n stays 8.
			for( roundPoints = 8; roundPoints < 32; roundPoints++ )
			{
				if( 2f * shift * Math.Sin( Math.PI / roundPoints ) < step )
				{
					break;
				}
			}

			#endregion

			lock( _Sync )
			{
				try
				{
					_MaxSqrDist = 16f * shift * shift;

					// Chord of an n-gon inscribed in a circle of radius shift, widened by EPSILON;
					// it becomes the arc step of the rounded joins, and its square the distance
					// that ends each arc.
					float simplifyStep = (float)(2f * shift * Math.Sin( Math.PI / roundPoints ) * ( 1d + LineUtilities.EPSILON ));

					PointF[][] list;

					if( 0 < shift )
					{
						// The chord goes into the parameter named step, and max(shift, step) into
						// the parameter named simplifyStep, which Simplify uses as its thinning
						// radius.
						list = _ShiftLineLeft( line, shift, simplifyStep, Math.Max( shift, step ) );
					}
					else if( shift < 0 )
					{
						// The caller's array is reversed in place so the offset side flips, then
						// restored; it must not be read elsewhere while this runs.
						Array.Reverse( line );
						list = _ShiftLineLeft( line, -shift, simplifyStep, Math.Max( -shift, step ) );
						Array.Reverse( line );
						// Only the order of the pieces is reversed here, not the points inside
						// each piece, so each chain runs along its piece in the direction that
						// piece was traced.
						Array.Reverse( list );
					}
					else
					{
						// A zero shift chains the source line itself as the only piece.
						list = new PointF[1][];
						list[0] = line;
					}

					ArrayList segments = new ArrayList();

					for( int i = 0; i < list.Length; i++ )
					{
						// Each piece is spaced independently, so spacing restarts at the first
						// point of every piece.
						segments.AddRange( _BuildCenterChain( list[i], step ) );
					}

					result = new PointF[segments.Count][];

					segments.CopyTo( result );
				}
				catch( Exception ex )
				{
					// Writes the input line and call parameters to a dump file before rethrowing,
					// so the failing input is kept on disk.
					_SaveLine( line, "BuildChain( line, " + step.ToString() + ", " + shift.ToString() + " )", ex.ToString() );

					throw ex;
				}
			}

			return result;
		}

		#endregion
		#region BuildChain 2

		/// <summary>
		/// Создает ломаную линию с шагом <paramref name="step"/> и точками линии <paramref name="line"/>.
		/// </summary>
		/// <param name="line">Линия для построения цепочки</param>
		/// <param name="step">Первичный шаг. Длина не может быть отрицательной или равняться 0.</param>
		public static PointF[] BuildChain( IEnumerable<PointF> line, double step )
		{
			// NaN fails the step <= 0 test, so it is rejected separately.
			if( step <= 0 || Double.IsNaN( step ) )
			{
				throw new ArgumentOutOfRangeException( "step" );
			}

			List<PointF> chain = new List<PointF>();

			double sqrStep = step * step; // квадрат значения шага построения геометрии с шагом

			// prevPoint is the last emitted point and nextPoint the previous input point, so each
			// input point closes the segment nextPoint→point.
			PointF prevPoint = PointF.Empty; // разобранная точка линии
			PointF nextPoint = PointF.Empty; // следующая точка дуги или линии

			// построить точки дуги с заданным шагом
			foreach( PointF point in line )
			{
				// The first input point is emitted as is; an empty sequence yields an empty array.
				if( chain.Count == 0 ) // первая точка линии
				{
					prevPoint = point;

					chain.Add( prevPoint ); // сохранить точку линии
				}
				else
				{
					// для перпендикуляров точек нужно вычислить длину хорды с последним выбранным и текущим положением разбора

					if( _SqrDist( prevPoint, point ) > sqrStep )
					{
						// длина сегмента линии

						double len = _Dist( nextPoint, point );
						// Only input points more than step away from the last emitted point reach
						// here; nearer ones just move nextPoint. A zero-length segment is skipped,
						// and the continue leaves nextPoint unchanged, which already equals point.
						if( len == 0 )
						{
							continue;
						}

						double u = 1 / len;

						// dp is the projection of the last emitted point onto the segment,
						// measured from nextPoint; multiplying by u turns the dot and cross
						// products into lengths along the unit direction.
						double dp =
							(
								( prevPoint.X - nextPoint.X ) * ( point.X - nextPoint.X ) +
								( prevPoint.Y - nextPoint.Y ) * ( point.Y - nextPoint.Y )
							) * u;

						// Perpendicular distance of the last emitted point from the segment's
						// line.
						double dist = Math.Abs
						(
							(
								( prevPoint.X - nextPoint.X ) * ( point.Y - nextPoint.Y ) -
								( prevPoint.Y - nextPoint.Y ) * ( point.X - nextPoint.X )
							) * u
						);

						// Moving forward by sqrt(step² − dist²) reaches where the circle of radius
						// step around the last emitted point meets the segment. Example: segment
						// (0,0)→(10,0), last point (0,0), step 3 gives dp 3 and points (3,0),
						// (6,0), (9,0); the end (10,0) is not emitted. When the circle misses the
						// line, the first new point is the perpendicular foot.
						if( dist < step )
						{
							dp += Math.Sqrt( sqrStep - dist * dist );
						}

						// The do-while emits at least one point per qualifying segment, then
						// continues in whole steps while dp stays within the segment length.
						do
						{
							// смещение от начала отрезка

							prevPoint.X = (float)( nextPoint.X + ( point.X - nextPoint.X ) * dp * u );
							prevPoint.Y = (float)( nextPoint.Y + ( point.Y - nextPoint.Y ) * dp * u );

							chain.Add( prevPoint ); // сохранить точку линии

							dp += step;
						}
						while( dp <= len );
					}
				}

				// Becomes the start of the next segment whether or not points were emitted.
				nextPoint = point;
			}

			return chain.ToArray();
		}

		#endregion
		#region ShiftLine

		public static PointF[][] ShiftLine( PointF[] line, float shift, int roundPoints )
		{
			// roundPoints is clamped to 8..72 rather than rejected.
			if( roundPoints < 8 )
			{
				roundPoints = 8;
			}
			else if( roundPoints > 72 )
			{
				roundPoints = 72;
			}

			if( !_CheckLine( line ) )
			{
				throw new ArgumentException( "Линия должна содержать не менее двух различных точек.", "line" );
			}

			PointF[][] result = null;

			lock( _Sync )
			{
				try
				{
					_MaxSqrDist = 16f * shift * shift;

					// Chord of a roundPoints-gon on radius shift, used as the arc step of the
					// joins; with shift 10 and 16 points it is about 3.90, so each arc step turns
					// about 22.5 degrees.
					float simplifyStep = (float)(2f * shift * Math.Sin( Math.PI / roundPoints ) * ( 1d + LineUtilities.EPSILON ));

					if( 0 < shift )
					{
						// Here the shift itself is the thinning radius given to Simplify.
						result = _ShiftLineLeft( line, shift, simplifyStep, shift );
					}
					else if( shift < 0 )
					{
						Array.Reverse( line );
						// The negative shift is passed on as the thinning radius; Simplify.Begin
						// squares it, so its sign has no effect there.
						result = _ShiftLineLeft( line, -shift, simplifyStep, shift );
						Array.Reverse( line );

						if( result != null )
						{
							// Both the piece order and the points inside each piece are reversed,
							// undoing the reversal of the input.
							Array.Reverse( result );

							for( int i = 0; i < result.Length; i++ )
							{
								Array.Reverse( result[i] );
							}
						}
					}
					else
					{
						result = new PointF[1][];
						// A zero shift returns a copy of the line as one piece, so the result does
						// not share the caller's array.
						result[0] = (PointF[])line.Clone();
					}
				}
				catch( Exception ex )
				{
					// Unlike BuildChain, failures here are dumped to disk and reported as a null
					// result instead of an exception; the argument checks above still throw.
					_SaveLine( line, "ShiftLine( line, " + shift.ToString() + ", " + roundPoints.ToString() + " )", ex.ToString() );

					return null;
				}
			}

			return result;
		}

		#endregion
		#region SimplifyLine

		/// <summary>
		/// Thins the line with Simplify under the lock; Right runs the same pass over the reversed
		/// array and reverses the output, so thinning starts from the last point.
		/// </summary>
		public static PointF[] SimplifyLine( PointF[] line, SimplifyLineFlags flags, float simplifyStep )
		{
			if( !_CheckLine( line ) )
			{
				throw new ArgumentException( "Линия должна содержать не менее двух различных точек.", "line" );
			}

			if( simplifyStep <= 0 )
			{
				throw new ArgumentException( "Значение параметра simplifyStep должно быть больше 0.", "simplifyStep" );
			}

			PointF[] result;

			lock( _Sync )
			{
				if( SimplifyLineFlags.Left == flags )
				{
					result = _SimplifyLineLeft( line, simplifyStep );
				}
				else if( SimplifyLineFlags.Right == flags )
				{
					Array.Reverse( line );
					result = _SimplifyLineLeft( line, simplifyStep );
					Array.Reverse( line );
					Array.Reverse( result );
				}
				else
				{
					// Any flag value other than Left or Right throws a plain Exception, and the
					// array is left unreversed.
					throw new Exception();
				}
			}

			return result;
		}

		/// <summary>
		/// Resets the shared point buffer, appends each vertex Simplify reports (consecutive
		/// duplicates are dropped by _AddPoint) and copies out exactly _PointsCount points.
		/// </summary>
		private static PointF[] _SimplifyLineLeft( PointF[] line, float step )
		{
			_PointsCount = 0;

			Simplify.Begin( line, step );

			while( Simplify.Next() )
			{
				_AddPoint( Simplify.Last );
			}

			Simplify.End();

			PointF[] result = new PointF[_PointsCount];
			Array.Copy( _Points, result, _PointsCount );

			return result;
		}

		/// <summary>
		/// Builds a closed vertex loop in Extra and cuts it into offset pieces. Forward offset
		/// vertices are active; for an open line a second pass over the reversed line adds the
		/// opposite offset and rounded caps around both ends as inactive vertices, so only runs of
		/// active vertices can become output. Crossings of the loop are then inserted, active runs
		/// extracted, and runs too close to the source discarded.
		/// </summary>
		private static PointF[][] _ShiftLineLeft( PointF[] line, float shift, float step, float simplifyStep )
		{
			// A line whose first and last points are equal is treated as a ring: one active pass,
			// closed back onto its first vertex.
			bool isClosed = ( line[0] == line[line.Length - 1] ); 
			PointF pointS = PointF.Empty; // начальная точка сдвинутой линии
			PointF pointE = PointF.Empty; // конечная точка сдвинутой линии

			// границы линии

			float xMin, yMin, xMax, yMax;

			// The bounding box sets the noise amplitude and is the starting box of the recursive
			// crossing search.
			_GetLineBounds( out xMin, out yMin, out xMax, out yMax, line );

			// задать минимальное значение разброса координат

			Noise.Delta = _GetNoiseDelta( xMin, yMin, xMax, yMax );

			// построить смещенную и упрощенную линию

			Extra.Begin();

			#region Построить смещенную линию для прямых обходов

			// pointS receives the first offset point and pointE the last vertex written by this
			// pass.
			_AddShiftedLine( ref pointS, ref pointE, line, shift, step, simplifyStep, true );

			if( isClosed )
			{
				Extra.ClosePolygon( true );
			}
			else
			{
				// The backward pass gets pointS and pointE swapped, so it starts from the forward
				// pass's end and its final cap walks back to the forward pass's start, closing the
				// loop.
				Array.Reverse( line );
				_AddShiftedLine( ref pointE, ref pointS, line, shift, step, simplifyStep, false );
				Array.Reverse( line );

				// Links the last vertex to vertex 0 and keeps it inactive, making the whole buffer
				// one ring.
				Extra.ClosePolygon( false );
			}

			#endregion

			// найти точки пересечений

			Extra._FindCrosses( xMin, yMin, xMax, yMax );

			// выделить сегменты
			
			Extra.BuildSegments();

			// отфильтровать их
			
			Extra._FilterSegments( line, (float)Math.Sqrt( shift * shift - step * step / 4f ) );

			// Segments reaching here were kept by _FilterSegments with distance sqrt(shift² −
			// step²/4), the distance from a circle's centre to the middle of a chord of length
			// step; shift 10 and step 3.9 give about 9.81.
			return Extra.GetSegments();
		}

		/// <summary>
		/// Appends offset vertices for one direction of the thinned line: each edge moves by shift
		/// along (dy, −dx)/length, the edge direction turned by −90 degrees. Where consecutive
		/// offset edges open a gap, an arc of chord step around the source corner fills it; where
		/// they overlap, their crossing replaces the shared end or a chain break is inserted.
		/// pointS and pointE carry start and end offset points between the forward and backward
		/// passes.
		/// </summary>
		private static void _AddShiftedLine
		(
			ref PointF pointS, ref PointF pointE, PointF[] line,
			float shift, float step, float simplifyStep, bool isActive
		)
		{
			bool closed = ( line[0] == line[line.Length - 1] );
			// sqrRound is the squared arc step; the arc loops stop once within sqrt(2)·step of
			// their target, tested as squared distance > 2·sqrRound.
			double sqrRound = step * step;
			double sqrShift = shift * shift;
			_MinSegmentLength = shift * 2f;

			// The first Next only positions Simplify on line[0]; later calls yield successive
			// thinned points through Last.
			Simplify.Begin( line, simplifyStep );
			Simplify.Next();

			// старые координаты точек линии

			PointF prevPoint;
			PointF nextPoint;

			nextPoint = prevPoint = Simplify.Last;

			// координаты инициализации предыдущей точки сдвинутой линии - для проверки наличия самопересечений

			PointF shiftedPrev = prevPoint;
			// shiftedPrev and shiftedLast hold the last two offset vertices written, giving the
			// direction of the previous offset edge for the turn tests in the main loop.
			PointF shiftedLast = prevPoint;

			float dx, dy, length, u, v, xOld, yOld, xNew, yNew;

			// For a ring the first edge is emitted straight with no cap, and pointS records its
			// start so the final arc can close onto it.
			if( closed )
			{
				if( Simplify.Next() )
				{
					prevPoint = nextPoint;
					nextPoint = Simplify.Last;

					dx = nextPoint.X - prevPoint.X;
					dy = nextPoint.Y - prevPoint.Y;
					length = (float)Math.Sqrt( dx * dx + dy * dy );

					u = dy / length; // перпендикуляр
					v = -dx / length; // перпендикуляр

					// приращения точек

					xOld = prevPoint.X + u * shift;
					yOld = prevPoint.Y + v * shift;
					xNew = nextPoint.X + u * shift;
					yNew = nextPoint.Y + v * shift;

					// запись точек

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( xOld, yOld );
					Extra.AddVertex( xOld, yOld, true );

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( xNew, yNew );
					Extra.AddVertex( xNew, yNew, true );

					pointS = new PointF( xOld, yOld );
				}
			}
			else if( Simplify.Next() )
			{
				prevPoint = nextPoint;
				nextPoint = Simplify.Last;

				dx = nextPoint.X - prevPoint.X;
				dy = nextPoint.Y - prevPoint.Y;
				length = (float)Math.Sqrt( dx * dx + dy * dy );

				u = dy / length; // перпендикуляр
				v = -dx / length; // перпендикуляр

				// приращения точек

				xOld = prevPoint.X + u * shift;
				yOld = prevPoint.Y + v * shift;
				xNew = nextPoint.X + u * shift;
				yNew = nextPoint.Y + v * shift;

				// On the backward pass this edge is preceded by an inactive arc around the source
				// end point, starting at the forward pass's end offset point and walking toward
				// the first offset point of the reversed line; this forms the end cap.
				if( isActive == false )
				{
					float tmpX = pointS.X;
					float tmpY = pointS.Y;

					// инициализация координат

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( tmpX, tmpY );
					Extra.AddVertex( tmpX, tmpY, false );

					double sqrLen, b, h;
					float x, y;

					// Arc points are added until one lies within sqrt(2)·step of xOld, which is
					// appended after the loop.
					do
					{
						sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

						if( sqrLen == 0 )
						{
							break;
						}

						// The next arc point lies at distance step from (tmpX, tmpY) and at
						// distance shift from the corner: b is the fraction along tmp→corner and h
						// the fraction along its perpendicular. Example: shift 10, step 3.9 with
						// tmp on the circle gives b ≈ 0.076 and h ≈ 0.383, turning about 22.5
						// degrees per point.
						b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

						// A negative radicand means the two circles do not meet, so no further arc
						// point exists.
						if( sqrRound / sqrLen - b * b < 0 )
						{
							break;
						}

						h = Math.Sqrt( sqrRound / sqrLen - b * b );

						x = (float)( tmpX + b * ( prevPoint.X - tmpX ) - h * ( tmpY - prevPoint.Y ) );
						y = (float)( tmpY + b * ( prevPoint.Y - tmpY ) + h * ( tmpX - prevPoint.X ) );

						// добавить точку

						shiftedPrev = shiftedLast;
						shiftedLast = new PointF( x, y );

						Extra.AddVertex( x, y, false );

						tmpX = x;
						tmpY = y;
					}
					while( ( tmpX - xOld ) * ( tmpX - xOld ) + ( tmpY - yOld ) * ( tmpY - yOld ) > sqrRound * 2 );
				}
				else
				{
					// On the forward pass this edge starts the output, so its start offset point
					// is kept for the backward pass's final cap.
					pointS = new PointF( xOld, yOld );
				}

				// приращения точек

				shiftedPrev = shiftedLast;
				shiftedLast = new PointF( xOld, yOld );

				Extra.AddVertex( xOld, yOld, isActive );

				shiftedPrev = shiftedLast;
				shiftedLast = new PointF( xNew, yNew );

				Extra.AddVertex( xNew, yNew, isActive );
			}

			while( Simplify.Next() )
			{
				prevPoint = nextPoint;
				nextPoint = Simplify.Last;

				// The thinned point is moved by at most Noise.Delta per coordinate before use, and
				// the moved point also becomes the next edge's start.
				Noise.Process( ref nextPoint );

				dx = nextPoint.X - prevPoint.X;
				dy = nextPoint.Y - prevPoint.Y;
				length = (float)Math.Sqrt( dx * dx + dy * dy );

				u = dy / length; // перпендикуляр
				v = -dx / length; // перпендикуляр

				// приращения точек

				xOld = prevPoint.X + u * shift;
				yOld = prevPoint.Y + v * shift;
				xNew = nextPoint.X + u * shift;
				yNew = nextPoint.Y + v * shift;

				// найти периметр

				double det = _Det2( xNew - xOld, shiftedPrev.X - shiftedLast.X, yNew - yOld, shiftedPrev.Y - shiftedLast.Y );
				// det is the cross product of the previous offset edge and the new one; dot is the
				// dot product of the new edge with the previous edge reversed. Since offsets lie
				// on the −90 degree side, a positive det, or a full reversal (det 0 with dot > 0),
				// leaves a gap there.
				double dot = ( xNew - xOld ) * ( shiftedPrev.X - shiftedLast.X ) +
					( yNew - yOld ) * ( shiftedPrev.Y - shiftedLast.Y );

				bool netCross = false;

				if( 0 < det )
				{
					netCross = true;
				}
				else if( det == 0 && dot > 0 )
				{
					netCross = true;
				}

				// If the previous offset end is already within sqrt(2)·step of the new start, no
				// arc is built and the corner goes to the overlap handling below.
				if( netCross && ( shiftedLast.X - xOld ) * ( shiftedLast.X - xOld ) + ( shiftedLast.Y - yOld ) * ( shiftedLast.Y - yOld ) <= sqrRound * 2 )
				{
					netCross = false;
				}

				if( netCross )
				{
					float tmpX, tmpY;

					tmpX = shiftedLast.X;
					tmpY = shiftedLast.Y;

					double sqrLen, b, h;
					float x, y;

					// Walks the arc from the previous offset end around the source corner
					// prevPoint toward the new edge's start, then appends the new edge.
					do
					{
						sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

						if( sqrLen == 0 )
						{
							break;
						}

						b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

						if( sqrRound / sqrLen - b * b < 0 )
						{
							break;
						}

						h = Math.Sqrt( sqrRound / sqrLen - b * b );

						x = (float)( tmpX + b * ( prevPoint.X - tmpX ) - h * ( tmpY - prevPoint.Y ) );
						y = (float)( tmpY + b * ( prevPoint.Y - tmpY ) + h * ( tmpX - prevPoint.X ) );

						// добавить точку

						shiftedPrev = shiftedLast;
						shiftedLast = new PointF( x, y );

						Extra.AddVertex( x, y, isActive );

						tmpX = x;
						tmpY = y;
					}
					while( ( tmpX - xOld ) * ( tmpX - xOld ) + ( tmpY - yOld ) * ( tmpY - yOld ) > sqrRound * 2 );

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( xOld, yOld );

					Extra.AddVertex( xOld, yOld, isActive );

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( xNew, yNew );

					Extra.AddVertex( xNew, yNew, isActive );
				}
				else
				{
					bool added = false;

					// det0 and det1 are the cross products used to intersect the previous offset
					// edge shiftedPrev→shiftedLast with the new one xOld→xNew; with det as the
					// common denominator, det0/det is the crossing's position along the new edge.
					double det0 = _Det2( shiftedPrev.X - xOld, shiftedPrev.X - shiftedLast.X, shiftedPrev.Y - yOld, shiftedPrev.Y - shiftedLast.Y );
					double det1 = _Det2( xNew - xOld, shiftedPrev.X - xOld, yNew - yOld, shiftedPrev.Y - yOld );

					// For det < 0 both ratios must lie strictly between 0 and 1, placing the
					// crossing inside both edges; the det > 0 case accepts a crossing before xOld
					// when the new edge points backward (dot < 0).
					if( 0 < det )
					{
						if( dot < 0 && det0 < 0 && det1 > det )
						{
							added = true;
						}
					}
					else if( det < 0 && det0 < 0 && det0 > det && det1 < 0 && det1 > det )
					{
						added = true;
					}

					if( added )
					{
						// Example: det0 = −1 and det = −4 give 0.25, a quarter of the way from
						// xOld to xNew.
						double det2 = det0 / det;

						float x = (float)( xOld + det2 * ( xNew - xOld ) );
						float y = (float)( yOld + det2 * ( yNew - yOld ) );

						// The previous offset end is dropped and its slot reused for the crossing;
						// the vertex before it still links to that slot, so the chain stays
						// intact. shiftedPrev is not advanced here.
						Extra.RemoveLastPoint();

						shiftedLast = new PointF( x, y );

						Extra.AddVertex( x, y, isActive );

						shiftedPrev = shiftedLast;
						shiftedLast = new PointF( xNew, yNew );

						Extra.AddVertex( xNew, yNew, isActive );
					}
					else
					{
						// When the new edge starts exactly at the previous offset end, only its
						// end point is appended.
						if( ( xOld != shiftedLast.X || yOld != shiftedLast.Y ) )
						{
							if( 0 >= det )
							{
								// With no usable crossing at an inner corner, two short spurs are
								// built toward the source corner. One starts one arc step from the
								// previous end, the other one step from the new start in the
								// opposite sense. Each spur point is pulled 20 percent toward the
								// corner, paired with the point halfway to it, and a chain break
								// separates the spurs.
								if( det0 <= det || det1 >= 0 )
								{
									float tmpX, tmpY;

									tmpX = shiftedLast.X;
									tmpY = shiftedLast.Y;

									double sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

									// квадрат длины отрезка слишком мал, исходная точка почти не смещается - можно не строить

									if( sqrLen == 0 )
									{
										break;
									}

									double b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

									if( sqrRound / sqrLen - b * b < 0 )
									{
										break;
									}

									double h = Math.Sqrt( sqrRound / sqrLen - b * b );

									float x = (float)( tmpX + b * ( prevPoint.X - tmpX ) - h * ( tmpY - prevPoint.Y ) );
									float y = (float)( tmpY + b * ( prevPoint.Y - tmpY ) + h * ( tmpX - prevPoint.X ) );

									x = prevPoint.X * 0.2f + x * 0.8f;
									y = prevPoint.Y * 0.2f + y * 0.8f;

									shiftedPrev = shiftedLast;
									shiftedLast = new PointF( x, y );

									Extra.AddVertex( x, y, isActive );

									x = prevPoint.X * 0.5f + x * 0.5f;
									y = prevPoint.Y * 0.5f + y * 0.5f;

									shiftedPrev = shiftedLast;
									shiftedLast = new PointF( x, y );

									Extra.AddVertex( x, y, isActive );

									tmpX = xOld;
									tmpY = yOld;

									sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

									// квадрат длины отрезка слишком мал, исходная точка почти не смещается - можно не строить
									if( sqrLen == 0 )
									{
										break;
									}

									b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

									if( sqrRound / sqrLen - b * b < 0 )
									{
										break;
									}

									h = Math.Sqrt( sqrRound / sqrLen - b * b );

									float x2, y2, x3, y3;

									// The signs of the h terms are swapped relative to the arc
									// above, so this is the circle crossing on the other side of
									// tmp→corner.
									x2 = (float)( tmpX + b * ( prevPoint.X - tmpX ) + h * ( tmpY - prevPoint.Y ) );
									y2 = (float)( tmpY + b * ( prevPoint.Y - tmpY ) - h * ( tmpX - prevPoint.X ) );

									x2 = prevPoint.X * 0.2f + x2 * 0.8f;
									y2 = prevPoint.Y * 0.2f + y2 * 0.8f;

									x3 = prevPoint.X * 0.5f + x2 * 0.5f;
									y3 = prevPoint.Y * 0.5f + y2 * 0.5f;

									shiftedPrev = shiftedLast;
									shiftedLast = new PointF( x3, y3 );

									// The break ends the current chain at the first spur's tip,
									// marking that vertex negative, and starts a new unlinked
									// chain at the second spur's tip.
									Extra.AddVertexBreak( x3, y3, isActive );

									shiftedPrev = shiftedLast;
									shiftedLast = new PointF( x2, y2 );

									Extra.AddVertex( x2, y2, isActive );
								}
							}

							shiftedPrev = shiftedLast;
							shiftedLast = new PointF( xOld, yOld );

							Extra.AddVertex( xOld, yOld, isActive );
						}

						shiftedPrev = shiftedLast;
						shiftedLast = new PointF( xNew, yNew );

						Extra.AddVertex( xNew, yNew, isActive );
					}
				}
			}

			// завершение построения, обработка последних точек сдвинутой и исходной линий

			if( closed )
			{
				// A ring is finished with an active arc around its last point that runs until
				// within sqrt(2)·step of pointS, the ring's first offset point.
				prevPoint = nextPoint;

				float tmpX = shiftedLast.X;
				float tmpY = shiftedLast.Y;

				while( ( tmpX - pointS.X ) * ( tmpX - pointS.X ) + ( tmpY - pointS.Y ) * ( tmpY - pointS.Y ) > sqrRound * 2 )
				{
					double sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

					// квадрат длины отрезка слишком мал, исходная точка почти не смещается - можно не строить
					if( sqrLen == 0 )
					{
						break;
					}

					double b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

					if( sqrRound / sqrLen - b * b < 0 )
					{
						break;
					}

					double h = Math.Sqrt( sqrRound / sqrLen - b * b );

					float x = (float)( tmpX + b * ( prevPoint.X - tmpX ) - h * ( tmpY - prevPoint.Y ) );
					float y = (float)( tmpY + b * ( prevPoint.Y - tmpY ) + h * ( tmpX - prevPoint.X ) );

					shiftedPrev = shiftedLast;
					shiftedLast = new PointF( x, y );

					Extra.AddVertex( x, y, true );

					tmpX = x;
					tmpY = y;
				}
			}
			else
			{
				// On the backward pass of an open line, an inactive arc around the original start
				// point runs toward pointE, which holds the forward pass's first offset point.
				if( isActive == false )
				{
					prevPoint = nextPoint;

					float tmpX = shiftedLast.X;
					float tmpY = shiftedLast.Y;

					do
					{
						double sqrLen = ( tmpX - prevPoint.X ) * ( tmpX - prevPoint.X ) + ( tmpY - prevPoint.Y ) * ( tmpY - prevPoint.Y );

						// квадрат длины отрезка слишком мал, исходная точка почти не смещается - можно не строить
						if( sqrLen == 0 )
						{
							break;
						}

						double b = ( sqrLen + sqrRound - sqrShift ) / ( 2 * sqrLen );

						if( sqrRound / sqrLen - b * b < 0 )
						{
							break;
						}

						double h = Math.Sqrt( sqrRound / sqrLen - b * b );

						float x = (float)( tmpX + b * ( prevPoint.X - tmpX ) - h * ( tmpY - prevPoint.Y ) );
						float y = (float)( tmpY + b * ( prevPoint.Y - tmpY ) + h * ( tmpX - prevPoint.X ) );

						shiftedPrev = shiftedLast;
						shiftedLast = new PointF( x, y );

						Extra.AddVertex( x, y, false );

						tmpX = x;
						tmpY = y;
					}
					while( ( tmpX - pointE.X ) * ( tmpX - pointE.X ) + ( tmpY - pointE.Y ) * ( tmpY - pointE.Y ) > sqrRound * 2 );
				}
			}

			// The last written vertex is handed back; after the forward pass it is where the
			// backward pass begins.
			pointE = shiftedLast;
		}

		/// <summary>
		/// Scans from the last point down; else-if is enough because both bounds start at line[0],
		/// so a value below the running minimum cannot exceed the running maximum.
		/// </summary>
		private static void _GetLineBounds( out float xMin, out float yMin, out float xMax, out float yMax, PointF[] line )
		{
			float xMi = line[0].X;
			float yMi = line[0].Y;
			float xMa = line[0].X;
			float yMa = line[0].Y;

			for( int i = line.Length - 1; 0 <= i; i-- )
			{
				float x = line[i].X;
				float y = line[i].Y;

				if( xMi > x )
				{
					xMi = x;
				}
				else if( xMa < x )
				{
					xMa = x;
				}

				if( yMi > y )
				{
					yMi = y;
				}
				else if( yMa < y )
				{
					yMa = y;
				}
			}

			xMin = xMi;
			yMin = yMi;
			xMax = xMa;
			yMax = yMa;
		}

		private static float _GetNoiseDelta( float xMin, float yMin, float xMax, float yMax )
		{
			float max = Math.Max( Math.Max( Math.Abs( xMin ), Math.Abs( yMin ) ), Math.Max( Math.Abs( xMax ), Math.Abs( yMax ) ) );

			// Example: bounds from −500 to 2000 give a largest magnitude of 2000 and a noise
			// amplitude of 0.002, so the jitter scales with the coordinates.
			return 0.000001f * max;
		}

		#endregion
		#region _BuildCenterChain

		/// <summary>
		/// Генерни центральную линию кольца
		/// </summary>
		private static PointF[][] _BuildCenterChain( PointF[] line, float step )
		{
			// Places points exactly step apart in straight-line distance into the shared buffer:
			// the first at line[0], each later one where a circle of radius step around the last
			// placed point meets the next segment, then onward in whole steps along that segment.
			double sqrStep = step * step; // квадрат значения шага построения геометрии с шагом

			_Begin();

			PointF prevPoint = line[0]; // разобранная точка линии
			PointF nextPoint; // следующая точка дуги или линии

			float xOld = prevPoint.X;
			float yOld = prevPoint.Y;

			// построить точки дуги с заданным шагом

			for( int i = 1; i < line.Length; i++ )
			{
				nextPoint = line[i];

				if( prevPoint == nextPoint )
				{
					continue; // точка уже была добавлена
				}

				// приращения координат

				float x = nextPoint.X - prevPoint.X;
				float y = nextPoint.Y - prevPoint.Y;

				// длина сегмента линии

				float length = (float)Math.Sqrt( x * x + y * y );

				// направление сегмента

				float u = x / length;
				float v = y / length;

				// смещение от начала отрезка

				float dp = 0;

				if( _PointsCount > 0 )
				{
					// точки необходимо строить с учетом уже записанных

					double l = ( xOld - prevPoint.X ) * u + ( yOld - prevPoint.Y ) * v; // длина первого перпендикуляра
					// l and m are the last placed point's coordinates along and across the
					// segment, measured from its start.
					double m = ( xOld - prevPoint.X ) * -v + ( yOld - prevPoint.Y ) * u; // длина второго перпендикуляра

					// катет прямоугольного треугольника со смежными сторонами
					// гипотенузой sqrStep и m как 2-ой катет

					double n = Math.Sqrt( sqrStep - m * m );

					// Example: after (0,0), (2,0), (4,0) on (0,0)→(5,0) with step 2, the segment
					// (5,0)→(5,5) gives l = 0, m = 1 and n ≈ 1.732, so the next point is (5,
					// 1.732), exactly 2 from (4,0). If |m| > step the square root is NaN, the loop
					// below does not run and the segment gets no points.
					dp = (float)( l + n );
				}

				while( dp < length ) // для каждого шага построения от и до конца сегмента
				{
					// координаты центра окружности

					x = prevPoint.X + dp * u;
					y = prevPoint.Y + dp * v;

					dp += step;

					_AddPoint( x, y ); // сохранить точку дуги

					xOld = x;
					yOld = y;
				}

				prevPoint = nextPoint;
			}

			// The whole buffer becomes one piece, so the returned array has exactly one element.
			_AddChainSegment( 0, _PointsCount ); // добавить весь контур

			return _End(); // сегменты результата
		}

		/// <summary>
		/// Starts a new result by emptying the shared point buffer and the piece list.
		/// </summary>
		private static void _Begin()
		{
			_PointsCount = 0;
			_Segments = new PointF[0][];
		}

		private static PointF[][] _End()
		{
			return _Segments;
		}

		/// <summary>
		/// Copies points [startIndex, endIndex) out of the shared buffer and grows _Segments by
		/// one, copying the existing array each time.
		/// </summary>
		private static void _AddChainSegment( int startIndex, int endIndex )
		{
			PointF[] part = new PointF[endIndex - startIndex];
			Array.Copy( _Points, startIndex, part, 0, endIndex - startIndex );

			PointF[][] copy = _Segments;
			_Segments = new PointF[copy.Length + 1][];
			Array.Copy( copy, _Segments, copy.Length );

			_Segments[copy.Length] = part;
		}

		#endregion

		#endregion
		#region Вспомагательные методы

		#region Точки

		private static void _AddPoint( float x, float y )
		{
			_AddPoint( new PointF( x, y ) );
		}

		private static void _AddPoint( PointF p )
		{
			// A point equal to the last stored one is dropped, so consecutive duplicates never
			// enter the buffer.
			if( ( _PointsCount - 1 ) >= 0 )
			{
				PointF last = _Points[_PointsCount - 1];

				if( p == last )
				{
					return;
				}
			}

			// The buffer doubles when full and keeps the larger size afterwards: 1024 slots grow
			// to 2048 on the 1025th stored point.
			if( _PointsCount + 1 > _Points.Length ) // недостаточно места в буфере
			{
				PointF[] newPoints = _Points;

				// увеличение размера буфера в 2 раза

				_Points = new PointF[_Points.Length * 2];
				Array.Copy( newPoints, _Points, _PointsCount );
			}

			_Points[_PointsCount++] = p;
		}

		#endregion
		#region Линии

		/// <summary>
		/// Accepts a line of at least two points where at least one differs from the first; a null
		/// array throws when Length is read.
		/// </summary>
		private static bool _CheckLine( PointF[] line )
		{
			if( line.Length < 2 )
			{
				return false;
			}

			// проверить на различие точек, есть ли хотя бы 2 разные
			// для линии может понадобиться вычислить длину сегментов

			PointF first = line[0];

			for( int i = line.Length - 1; 0 < i; i-- )
			{
				if( line[i] != first )
				{
					return true; // есть хотя бы 2 разные точки
				}
			}

			return false; // все точки совпадают
		}

		#endregion
		#region Отладка. Сохранение данных

		/// <summary>
		/// Writes a failing input to a Lines folder under the application's base directory: point
		/// count, each X and Y as floats, then the call description and exception text as
		/// length-prefixed strings.
		/// </summary>
		private static void _SaveLine( PointF[] line, string data, string message )
		{
			string path = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Lines" );

			Random random = new Random();
			// The name takes a random number from 0 to 99, so at most 100 dump files exist and a
			// later failure can reuse an earlier name.
			string level = Path.Combine( path, "line" + random.Next( 100 ) + ".dat" );

			Directory.CreateDirectory( path );
			Stream stream = File.OpenWrite( level );
			BinaryWriter bw = new BinaryWriter( stream );
			bw.Write( line.Length );

			for( int i = 0; i < line.Length; i++ )
			{
				bw.Write( (float)line[i].X );
				bw.Write( (float)line[i].Y );
			}

			bw.Write( data );
			bw.Write( message );
			bw.Close();
			stream.Close();
		}

		#endregion
		#region Вычисления

		#region Расстояние

		private static double _SqrDist( PointF a, PointF b )
		{
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;

			return dx * dx + dy * dy;
		}

		private static double _Dist( PointF a, PointF b )
		{
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;

			return Math.Sqrt( dx * dx + dy * dy );
		}

		#endregion
		#region Матеметические функции

		private static double _Sqr( double a )
		{
			return a * a;
		}

		/// <summary>
		/// Determinant of the 2×2 matrix given row by row; called as (ax, bx, ay, by) it is the
		/// cross product ax·by − bx·ay of vectors a and b.
		/// </summary>
		private static double _Det2( float m11, float m12, float m21, float m22 )
		{
			return m11 * m22 - m12 * m21;
		}

		#endregion

		#endregion

		#endregion

		#region Nested: класс прореживания линий

		/// <summary>
		/// Описывает поведение алгоритма прореживания линий.
		/// </summary>
		public enum SimplifyLineFlags
		{
			/// <summary>
			/// Прореживать линию начиная с левой точки.
			/// </summary>
			Left = 0x0,

			/// <summary>
			/// Прореживать линию начиная с правой точки.
			/// </summary>
			Right = 0x1,
		}
		/// <summary>
		/// Класс предназначен для упрощения линий с заданным шагом.
		/// </summary>
		private static class Simplify
		{
			/// <summary>
			/// Исходная линия.
			/// </summary>
			private static PointF[] _Line;

			/// <summary>
			/// Текущая позиция в исходной линии.
			/// </summary>
			private static int _Pos;

			/// <summary>
			/// Начало результирующего сегмента.
			/// </summary>
			private static PointF _S;

			/// <summary>
			/// Окончание результирующего сегмента.
			/// </summary>
			private static PointF _E;

			/// <summary>
			/// Максимальный шаг прореживания.
			/// </summary>
			private static double _SqrDist;

			/// <summary>
			/// Возвращает конечную точку.
			/// </summary>
			public static PointF Last
			{
				// Returns the start of the current chord, so it lags one step behind the end
				// chosen by Next.
				get
				{
					return _S;
				}
			}

			/// <summary>
			/// Инициализация класса.
			/// </summary>
			public static void Begin( PointF[] line, float distance )
			{
				// Must precede Next; it stores the squared distance, so the sign of distance does
				// not matter, and needs a non-empty line for line[0].
				_Line = line;
				_SqrDist = LineUtilities._Sqr( distance );
				// _Pos −1 makes the first Next search from index 0, so that call reports line[0]
				// through Last.
				_Pos = -1;

				_S = _Line[0];
				_E = _S;
			}

			/// <summary>
			/// Деинициализация класс.
			/// </summary>
			public static void End()
			{
				_Line = null;
			}

			/// <summary>
			/// Переход к следующему сегменту.
			/// </summary>
			public static bool Next()
			{
				// Advances by one thinned vertex: the old chord end becomes what Last reports and
				// a new end is chosen from later points. It returns false only when no point
				// differs from the current end and that end has already been reported.
				_Pos++;

				// первая различная точка

				bool exist = false;
				PointF s = _S;
				PointF e = _E;
				PointF next = _E;

				int index = _Pos;
				int index1 = index;

				PointF p;

				// Candidate end: the first point from _Pos on that differs from the current end e.
				for( ; index1 < _Line.Length; index1++ )
				{
					p = _Line[index1];

					if( p != e )
					{
						exist = true;
						next = p;
						index = index1;
						break;
					}
				}

				// Out of distinct points: the current end is reported once more through Last, then
				// the next call returns false.
				if( !exist )
				{
					if( _S != _E )
					{
						_S = _E;
						return true;
					}

					return false;
				}

				// пересечение прямых на шаге

				bool cut = false;
				double area = 0;
				p = e;

				// Later points within the thinning radius of e may replace the candidate; the scan
				// stops at the first point beyond the radius, even if nearer ones follow.
				for( index1++; index1 < _Line.Length; index1++ )
				{
					PointF p1 = p;
					p = _Line[index1];

					if( LineUtilities._Sqr( p.X - e.X ) + LineUtilities._Sqr( p.Y - e.Y ) > _SqrDist )
					{
						break;
					}

					// det compares the direction to p with the direction to the candidate; area
					// accumulates the signed fan area swept from e over the points scanned so far.
					double det = LineUtilities._Det2( p.X - e.X, next.X - e.X, p.Y - e.Y, next.Y - e.Y );
					area += LineUtilities._Det2( p.X - e.X, p1.X - e.X, p.Y - e.Y, p1.Y - e.Y );

					// p becomes the candidate when det is positive, or zero with p beyond the
					// candidate on the same line, and the accumulated area is not negative.
					if( !( det < 0 ) )
					{
						if( det != 0 || !( ( p.X - next.X ) * ( next.X - e.X ) + ( p.Y - next.Y ) * ( next.Y - e.Y ) <= 0 ) )
						{
							if( !( area < 0 ) )
							{
								next = p;
								index = index1;
								cut = true;
							}
						}
					}
				}

				// обход меньше шага

				if( !cut && s != e )
				{
					// With no replacement found and a previous chord s→e available, the scan looks
					// back from the last index reached for a later edge p1→p2 that meets the
					// extension of s→e beyond e.
					float yOld = -( s.X - e.X ) * 1.66f - ( s.Y - e.Y );
					float xOld = -( s.Y - e.Y ) * 1.66f + ( s.X - e.X );

					index1--;

					for( ; index1 > index; index1-- )
					{
						// индексы

						PointF p1 = _Line[index1 - 1];
						PointF p2 = _Line[index1];

						// не подходящее направление

						if( !( yOld * ( p2.X - p1.X ) + xOld * ( p2.Y - p1.Y ) <= 0 ) )
						{
							// Edges failing the direction test against the vector built above are
							// skipped; det, the cross product of s→e with the edge direction, must
							// be positive.
							double det = LineUtilities._Det2( e.X - s.X, p2.X - p1.X, e.Y - s.Y, p2.Y - p1.Y );

							// внешняя часть

							if( !( det <= 0 ) )
							{
								// det1/det is the crossing's position along s→e, so det1 > det
								// puts it past e; det2 > 0 requires p1 on the positive side of
								// s→e.
								double det1 = LineUtilities._Det2( p1.X - s.X, p2.X - p1.X, p1.Y - s.Y, p2.Y - p1.Y );
								double det2 = LineUtilities._Det2( e.X - s.X, p1.X - s.X, e.Y - s.Y, p1.Y - s.Y );

								// проверить наличие пересечения с последующими сегментами

								if( !( det1 <= det ) && !( det2 <= 0 ) )
								{
									bool isCut = false;

									// The crossing is rejected if any point from the candidate
									// index up to just before p1 gives cross(p − p1, p2 − p1) ≤ 0.
									for( int i = index; i < index1 - 1; i++ )
									{
										p = _Line[i];

										if( LineUtilities._Det2( p.X - p1.X, p2.X - p1.X, p.Y - p1.Y, p2.Y - p1.Y ) <= 0 )
										{
											isCut = true;
											break;
										}
									}

									if( !isCut ) // ни одна точка не пересекает сегмент
									{
										// The crossing becomes the reported vertex and p2 the new
										// end, so the thinned line cuts the corner past e; the
										// next call searches after p2.
										double u = det1 / det;

										_S = new PointF( s.X + (float)u * ( e.X - s.X ), s.Y + (float)u * ( e.Y - s.Y ) );
										_E = p2;
										_Pos = index1;

										return true;
									}
								}
							}
						}
					}
				}

				// прочие положения

				_S = _E;
				// Default advance: the old end is reported next through Last and the chosen
				// candidate becomes the new end.
				_E = next;
				_Pos = index;

				return true;
			}
		}

		#endregion
		#region Nested: вспомогательный класс построения смещенной линии

		/// <summary>
		/// Holds the offset loop as vertices linked by Next indices, so crossing vertices can be
		/// spliced in without moving others; _Index is a permutation of vertex indices that the
		/// crossing search partitions by position.
		/// </summary>
		private static class Extra
		{
			private const int NIL = -1;

			/// <summary>
			/// Grows by doubling together with _Index and is reused across calls; _VerticesCount
			/// marks the used prefix.
			/// </summary>
			private static Vertex[] _Vertices;
			private static int[] _Index;
			private static int _VerticesCount;
			/// <summary>
			/// Point arrays extracted by _BuildLine and copied out by GetSegments.
			/// </summary>
			private static ArrayList _Segments;

			static Extra()
			{
				_Vertices = new Vertex[4096];
				_Index = new int[4096];
				_Segments = new ArrayList();
			}

			/// <summary>
			/// Начинает построение новой линии.
			/// </summary>
			public static void Begin()
			{
				// Only the count is reset; old vertex data is overwritten as new vertices are
				// added.
				_VerticesCount = 0;
			}

			/// <summary>
			/// Удаляет последнюю точку из буфера.
			/// </summary>
			public static void RemoveLastPoint()
			{
				// Only the count shrinks; the predecessor's Next still names the freed slot, which
				// the next AddVertex refills, so a removal must be followed by an add.
				_VerticesCount--;
			}

			/// <summary>
			/// Закрывает многоугольник вершин.
			/// </summary>
			/// <param name="isActive">Признак активной вершины.</param>
			public static void ClosePolygon( bool isActive )
			{
				// Links the last vertex to vertex 0, turning the buffer into a ring, and sets that
				// vertex's activity.
				if( _VerticesCount != 0 )
				{
					_Vertices[_VerticesCount - 1].Next = 0;
					_Vertices[_VerticesCount - 1].IsActive = isActive;
				}
			}

			/// <summary>
			/// Appends a vertex reached from an arbitrary predecessor prev, or from none when prev
			/// is NIL; used to splice crossing vertices into the ring.
			/// </summary>
			public static int AddVertex( float x, float y, int prev, bool isActive )
			{
				// Doubles both arrays when at most one slot remains, keeping _Index as long as
				// _Vertices.
				if( _VerticesCount + 1 >= _Vertices.Length )
				{
					int size = _Vertices.Length * 2;

					Vertex[] vertices = _Vertices;
					_Vertices = new Vertex[size];
					Array.Copy( vertices, _Vertices, _VerticesCount );

					int[] index = _Index;
					_Index = new int[size];
					Array.Copy( index, _Index, _VerticesCount );
				}

				int result = _VerticesCount++;

				if( prev != NIL )
				{
					_Vertices[prev].Next = result;
				}

				_Vertices[result].X = x;
				_Vertices[result].Y = y;
				_Vertices[result].Next = NIL;
				_Vertices[result].IsVisited = false;
				_Vertices[result].IsNeg = false;
				_Vertices[result].IsPos = false;
				_Vertices[result].IsActive = isActive;

				return result;
			}

			/// <summary>
			/// Appends a vertex linked from the one stored just before it, so consecutive calls
			/// form a chain in insertion order.
			/// </summary>
			public static int AddVertex( float x, float y, bool isActive )
			{
				if( _VerticesCount + 1 >= _Vertices.Length )
				{
					int size = _Vertices.Length * 2;

					Vertex[] vertices = _Vertices;
					_Vertices = new Vertex[size];
					Array.Copy( vertices, _Vertices, _VerticesCount );

					int[] index = _Index;
					_Index = new int[size];
					Array.Copy( index, _Index, _VerticesCount );
				}

				int result = _VerticesCount;

				if( _VerticesCount != 0 )
				{
					_Vertices[_VerticesCount - 1].Next = result;
				}

				_Vertices[result].X = x;
				_Vertices[result].Y = y;
				_Vertices[result].Next = NIL;
				_Vertices[result].IsVisited = false;
				_Vertices[result].IsNeg = false;
				_Vertices[result].IsPos = false;
				_Vertices[result].IsActive = isActive;

				_VerticesCount++;

				return result;
			}

			/// <summary>
			/// Ends the current chain: the preceding vertex loses its link and is marked negative,
			/// and the new vertex starts an unlinked chain. At least one vertex must already exist.
			/// </summary>
			public static int AddVertexBreak( float x, float y, bool isActive )
			{
				if( _VerticesCount + 1 >= _Vertices.Length )
				{
					int size = _Vertices.Length * 2;

					Vertex[] vertices = _Vertices;
					_Vertices = new Vertex[size];
					Array.Copy( vertices, _Vertices, _VerticesCount );

					int[] index = _Index;
					_Index = new int[size];
					Array.Copy( index, _Index, _VerticesCount );
				}

				int result = _VerticesCount;

				// разрыв линии

				_Vertices[_VerticesCount - 1].IsNeg = true;
				_Vertices[_VerticesCount - 1].Next = NIL;

				_Vertices[result].X = x;
				_Vertices[result].Y = y;
				_Vertices[result].Next = NIL;
				_Vertices[result].IsVisited = false;
				_Vertices[result].IsNeg = false;
				_Vertices[result].IsPos = false;
				_Vertices[result].IsActive = isActive;

				_VerticesCount++;

				return result;
			}

			/// <summary>
			/// Проверяет пересечение двух сегментов и вставляет точки пересечения.
			/// </summary>
			public static void CheckCross( int i, int j )
			{
				// Tests segment i→Next(i) against j→Next(j); on a proper crossing it inserts two
				// coincident vertices that swap the segments' successors, so a walk along either
				// path turns onto the other there. Both Next links must exist.
				int s1 = i;
				int e1 = _Vertices[i].Next;
				int s2 = j;
				int e2 = _Vertices[j].Next;

				if( s1 == e2 || s2 == e1 )
				{
					return; // смежные сегменты
				}

				float x1 = _Vertices[s1].X;
				float y1 = _Vertices[s1].Y;
				float x2 = _Vertices[e1].X;
				float y2 = _Vertices[e1].Y;
				float x3 = _Vertices[s2].X;
				float y3 = _Vertices[s2].Y;
				float x4 = _Vertices[e2].X;
				float y4 = _Vertices[e2].Y;

				// Solves s1 + t·d1 = s2 + s·d2 by Cramer's rule: det is the denominator, t =
				// det1/det along the first segment and det2/det along the second.
				double det = _Det2( x2 - x1, x3 - x4, y2 - y1, y3 - y4 );

				if( det == 0 )
				{
					return; // параллельные сегменты
				}

				double det1 = _Det2( x3 - x1, x3 - x4, y3 - y1, y3 - y4 );
				double det2 = _Det2( x2 - x1, x3 - x1, y2 - y1, y3 - y1 );

				if( det > 0 )
				{
					// Both ratios must lie strictly between 0 and 1, so segments that only touch
					// at an end point are not split; the det < 0 branch below applies the same
					// test with signs flipped.
					if( det1 <= 0 || det1 >= det || det2 <= 0 || det2 >= det )
					{
						return;
					}

					double t = det1 / det;

					PointF cross = new PointF( (float)( x1 + t * ( x2 - x1 ) ), (float)( y1 + t * ( y2 - y1 ) ) );

					// v1 follows s1 and continues to e2, v2 follows s2 and continues to e1; each
					// takes the activity of the path it continues onto.
					int v1 = AddVertex( cross.X, cross.Y, s1, _Vertices[s2].IsActive );
					int v2 = AddVertex( cross.X, cross.Y, s2, _Vertices[s1].IsActive );

					// Identity _Index entries let the loops over the newly added range in
					// _CheckCrosses reach these vertices.
					_Index[v1] = v1;
					_Index[v2] = v2;

					_Vertices[v1].Next = e2;
					_Vertices[v2].Next = e1;

					// The sign of det decides which copy is marked positive and which negative;
					// BuildSegments uses these marks to pick run starts.
					_Vertices[v1].IsPos = true;
					_Vertices[v2].IsNeg = true;

					return;
				}

				if( -det1 <= 0 || -det1 >= -det || -det2 <= 0 || -det2 >= -det )
				{
					return;
				}

				double tn = det1 / det;

				PointF crossN = new PointF( (float)( x1 + tn * ( x2 - x1 ) ), (float)( y1 + tn * ( y2 - y1 ) ) );

				int n1 = AddVertex( crossN.X, crossN.Y, s1, _Vertices[s2].IsActive );
				int n2 = AddVertex( crossN.X, crossN.Y, s2, _Vertices[s1].IsActive );

				_Index[n1] = n1;
				_Index[n2] = n2;

				_Vertices[n1].Next = e2;
				_Vertices[n2].Next = e1;

				_Vertices[n1].IsNeg = true;
				_Vertices[n2].IsPos = true;
			}

			/// <summary>
			/// Выделяет сегменты результата.
			/// </summary>
			public static void BuildSegments()
			{
				// Extracts active runs in a fixed order: from vertex 0, then from each active
				// vertex entered from an inactive one, then from unvisited negative and positive
				// vertices; a walk ends at a vertex already visited.
				_Segments.Clear();

				// Vertex 0 is the first forward offset point, so the main run is extracted first.
				_BuildLine( 0 );

				for( int i = 0; i < _VerticesCount; i++ )
				{
					int next = _Vertices[i].Next;

					if( next != NIL && !_Vertices[next].IsVisited && !_Vertices[i].IsActive && _Vertices[next].IsActive )
					{
						_BuildLine( next );
					}
				}

				for( int i = 0; i < _VerticesCount; i++ )
				{
					// Runs starting at a negative vertex are always dropped by _BuildLine, so this
					// pass only marks them visited, which stops the positive pass at them.
					if( !_Vertices[i].IsVisited && _Vertices[i].IsNeg )
					{
						_BuildLine( i );
					}
				}

				for( int i = 0; i < _VerticesCount; i++ )
				{
					if( !_Vertices[i].IsVisited && _Vertices[i].IsPos )
					{
						_BuildLine( i );
					}
				}
			}

			public static PointF[][] GetSegments()
			{
				PointF[][] result = new PointF[_Segments.Count][];
				_Segments.CopyTo( result );

				return result;
			}

			/// <summary>
			/// Checks each segment in [startI, endI) against the rest of [startJ, endJ) and against
			/// each other, then checks vertices created during this call; the ranges are positions
			/// in _Index, not vertex indices.
			/// </summary>
			private static void _CheckCrosses( int startI, int endI, int startJ, int endJ )
			{
				int count = _VerticesCount;

				for( int i = startI; i < endI; i++ )
				{
					for( int j = startJ; j < startI; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}

					for( int j = i + 1; j < endI; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}

					for( int j = endI; j < endJ; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}

					// _VerticesCount grows as crossings are inserted, so this loop also reaches
					// vertices created by earlier iterations.
					for( int j = count; j < _VerticesCount; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}
				}

				// новые вершины, добавленные при поиске пересечений

				for( int i = count; i < _VerticesCount; i++ )
				{
					for( int j = startJ; j < startI; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}

					for( int j = endI; j < endJ; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}

					for( int j = i + 1; j < _VerticesCount; j++ )
					{
						CheckCross( _Index[i], _Index[j] );
					}
				}
			}

			/// <summary>
			/// Recursive split of the box along its longer side: segments wholly on one side of the
			/// midline move to the front or back of the range, straddling ones stay in the middle
			/// and are checked against the whole range, and each side recurses with half the box.
			/// </summary>
			private static void _ProcessFindCrosses( int start, int end, float xMin, float yMin, float xMax, float yMax, int level )
			{
				// Recursion ends after level splits or when fewer than six segments remain,
				// falling back to checking all pairs.
				if( level <= 0 || end - start < 6 )
				{
					_CheckCrosses( start, end, start, end );
					return;
				}

				if( xMax - xMin > yMax - yMin )
				{
					// деление по оси X

					float xMid = ( xMax + xMin ) * 0.5f;

					int left = start;
					int right = end;
					int i = left;

					while( i < right )
					{
						int s = _Index[i];
						int e = _Vertices[s].Next;

						// A segment touching the midline exactly counts as straddling.
						if( _Vertices[s].X < xMid && _Vertices[e].X < xMid )
						{
							_SwapIndex( left++, i );
						}
						else if( _Vertices[s].X > xMid && _Vertices[e].X > xMid )
						{
							_SwapIndex( --right, i );
						}
						else
						{
							i++;
						}

						// After a left-side segment is swapped forward, i may trail left and is
						// reset past the placed block; after a swap to the right, i stays put so
						// the element swapped in is examined.
						if( i < left )
						{
							i = left;
						}
					}

					// Straddling segments may cross anything in the range, so they are checked
					// against all of [start, end) before both sides recurse without them.
					_CheckCrosses( left, right, start, end );

					_ProcessFindCrosses( start, left, xMin, yMin, xMid, yMax, level - 1 );
					_ProcessFindCrosses( right, end, xMid, yMin, xMax, yMax, level - 1 );

					return;
				}

				// деление по оси Y

				float yMid = ( yMax + yMin ) * 0.5f;

				int bottom = start;
				int top = end;
				int k = bottom;

				while( k < top )
				{
					int s = _Index[k];
					int e = _Vertices[s].Next;

					if( _Vertices[s].Y < yMid && _Vertices[e].Y < yMid )
					{
						_SwapIndex( bottom++, k );
					}
					else if( _Vertices[s].Y > yMid && _Vertices[e].Y > yMid )
					{
						_SwapIndex( --top, k );
					}
					else
					{
						k++;
					}

					if( k < bottom )
					{
						k = bottom;
					}
				}

				_CheckCrosses( bottom, top, start, end );

				_ProcessFindCrosses( start, bottom, xMin, yMin, xMax, yMid, level - 1 );
				_ProcessFindCrosses( top, end, xMin, yMid, xMax, yMax, level - 1 );
			}

			private static void _SwapIndex( int i, int j )
			{
				int tmp = _Index[i];
				_Index[i] = _Index[j];
				_Index[j] = tmp;
			}

			/// <summary>
			/// Builds an identity _Index, moves vertices without a successor in front of the
			/// searched range since they start no segment, and runs the recursive split to 20
			/// levels.
			/// </summary>
			public static void _FindCrosses( float xMin, float yMin, float xMax, float yMax )
			{
				for( int i = 0; i < _VerticesCount; i++ )
				{
					_Index[i] = i;
				}

				int start = 0;
				int end = _VerticesCount;

				// вершины без следующей вершины переносятся в начало

				for( int i = start; i < end; i++ )
				{
					if( i < start )
					{
						i++;
					}

					// After a swap, i-- makes the loop re-examine the index just moved into
					// position i; the guard above keeps i from falling below start.
					if( _Vertices[_Index[i]].Next == NIL )
					{
						_SwapIndex( i--, start++ );
					}
				}

				_ProcessFindCrosses( start, end, xMin, yMin, xMax, yMax, 20 );
			}

			/// <summary>
			/// Returns true to keep a segment. A segment is kept at once if any point is more than
			/// 4·minDist from its first point; otherwise only if the midpoint of its two middle
			/// points is at least minDist from the source line. Example: minDist 9.81 keeps any
			/// segment reaching beyond about 39.2 from its start.
			/// </summary>
			private static bool _FilterSegment( PointF[] segment, PointF[] line, float minDist )
			{
				double sqrMinDist = minDist * minDist;

				PointF prev = segment[0];

				for( int i = 1; i < segment.Length; i++ )
				{
					PointF p = segment[i];

					if( ( p.X - prev.X ) * ( p.X - prev.X ) + ( p.Y - prev.Y ) * ( p.Y - prev.Y ) > sqrMinDist * 16 )
					{
						return true;
					}
				}

				// средняя точка сегмента

				float cx = ( segment[segment.Length / 2 - 1].X + segment[segment.Length / 2].X ) / 2f;
				// For two points the middle pair is the whole segment; _BuildLine yields only
				// segments of at least two points, so these indices stay valid.
				float cy = ( segment[segment.Length / 2 - 1].Y + segment[segment.Length / 2].Y ) / 2f;

				prev = line[0];

				// The first source point is tested separately because each edge below tests only
				// its end point p.
				if( ( cx - prev.X ) * ( cx - prev.X ) + ( cy - prev.Y ) * ( cy - prev.Y ) < sqrMinDist )
				{
					return false;
				}

				for( int i = 1; i < line.Length; i++ )
				{
					PointF p = line[i];

					// When the midpoint projects past the end p of this edge, its distance to p
					// is compared. Otherwise det²/sqrLen is the squared perpendicular distance
					// from the midpoint to the edge line.
					if( ( cx - p.X ) * ( p.X - prev.X ) + ( cy - p.Y ) * ( p.Y - prev.Y ) > 0f )
					{
						if( ( cx - p.X ) * ( cx - p.X ) + ( cy - p.Y ) * ( cy - p.Y ) < sqrMinDist )
						{
							return false;
						}
					}
					else
					{
						double det = _Det2( cx - p.X, p.X - prev.X, cy - p.Y, p.Y - prev.Y );
						double sqrLen = ( prev.X - p.X ) * ( prev.X - p.X ) + ( prev.Y - p.Y ) * ( prev.Y - p.Y );

						if( det * det < sqrMinDist * sqrLen )
						{
							return false;
						}
					}

					prev = p;
				}

				return true;
			}

			public static void _FilterSegments( PointF[] line, float dist )
			{
				for( int i = 0; i < _Segments.Count; i++ )
				{
					if( !_FilterSegment( (PointF[])_Segments[i], line, dist ) )
					{
						// i-- rechecks the element that moved into the removed slot.
						_Segments.RemoveAt( i-- );
					}
				}
			}

			/// <summary>
			/// Collects the active run from start by following Next. It stops at an inactive
			/// vertex, a missing link or a vertex already visited, which is still counted, so a
			/// closed run repeats its first point. A run that starts at or reaches a negative
			/// vertex is dropped and its start marked negative; runs shorter than two points are
			/// dropped.
			/// </summary>
			private static void _BuildLine( int start )
			{
				if( !_Vertices[start].IsActive )
				{
					return;
				}

				int index = start;
				bool isNeg = false;

				if( _Vertices[start].IsNeg )
				{
					isNeg = true;
				}

				int count = 0;

				while( _Vertices[index].IsActive )
				{
					count++;

					if( _Vertices[index].IsVisited )
					{
						break;
					}

					_Vertices[index].IsVisited = true;

					index = _Vertices[index].Next;

					if( index == NIL )
					{
						break;
					}

					if( _Vertices[index].IsNeg )
					{
						isNeg = true;
						break;
					}
				}

				if( isNeg )
				{
					_Vertices[start].IsNeg = true;
					return;
				}

				if( count < 2 )
				{
					return;
				}

				PointF[] segment = new PointF[count];

				index = start;

				// Re-walks the same links to copy the counted points; the walk above marked them
				// visited but left Next unchanged.
				for( int i = 0; i < count; i++ )
				{
					segment[i] = _Vertices[index].P;
					index = _Vertices[index].Next;
				}

				_Segments.Add( segment );
			}

			#region Nested: вершина линии

			/// <summary>
			/// Value type stored directly in the array, so flags and links are changed through
			/// _Vertices[i] rather than through a copy.
			/// </summary>
			struct Vertex
			{

				#region Константы

				/// <summary>
				/// Bit values for the flags packed into one int.
				/// </summary>
				private const int IS_VISITED = 1;
				private const int IS_NEG = 2;
				private const int IS_POS = 4;
				private const int IS_ACTIVE = 8;

				#endregion

				#region Координаты вершины

				public float X;
				public float Y;

				#endregion

				#region Прочее

				/// <summary>
				/// Индекс следующей вершины.
				/// </summary>
				public int Next;

				/// <summary>
				/// Флаги.
				/// </summary>
				private int Flags;

				/// <summary>
				/// Признак посещенной вершины.
				/// </summary>
				public bool IsVisited
				{
					get
					{
						return ( Flags & IS_VISITED ) != 0;
					}
					set
					{
						if( value == true )
						{
							Flags |= IS_VISITED;
						}
						else
						{
							Flags &= ~IS_VISITED;
						}
					}
				}

				/// <summary>
				/// Признак негативной вершины.
				/// </summary>
				public bool IsNeg
				{
					get
					{
						return ( Flags & IS_NEG ) != 0;
					}
					set
					{
						if( value == true )
						{
							Flags |= IS_NEG;
						}
						else
						{
							Flags &= ~IS_NEG;
						}
					}
				}

				/// <summary>
				/// Признак позитивной вершины.
				/// </summary>
				public bool IsPos
				{
					get
					{
						return ( Flags & IS_POS ) != 0;
					}
					set
					{
						if( value == true )
						{
							Flags |= IS_POS;
						}
						else
						{
							Flags &= ~IS_POS;
						}
					}
				}

				/// <summary>
				/// Признак активной вершины.
				/// </summary>
				public bool IsActive
				{
					get
					{
						return ( Flags & IS_ACTIVE ) != 0;
					}
					set
					{
						if( value == true )
						{
							Flags |= IS_ACTIVE;
						}
						else
						{
							Flags &= ~IS_ACTIVE;
						}
					}
				}

				/// <summary>
				/// Координаты вершины в формате PointF.
				/// </summary>
				public PointF P
				{
					get
					{
						return new PointF( this.X, this.Y );
					}
				}

				#endregion

			}

			#endregion
		}

		#endregion

		#region Nested: слой координат шума

		/// <summary>
		/// Позволяет генерировать шум с заданными координатами.
		/// </summary>
		private static class Noise
		{

			#region Координаты шума

			/// <summary>
			/// Координаты.
			/// </summary>
			private static float[] _Noise;

			/// <summary>
			/// Генератор случайных чисел.
			/// </summary>
			private static Random _Random;

			/// <summary>
			/// Текущая позиция в координатах.
			/// </summary>
			private static int _Pos;

			/// <summary>
			/// Разброс шумов.
			/// </summary>
			public static float Delta;

			#endregion

			#region Конструирование

			/// <summary>
			/// Конструктор класса.
			/// </summary>
			static Noise()
			{
				_Random = new Random();

				// создание массива шумовых точек

				_Noise = new float[127];

				for( int i = 0; i < _Noise.Length; i++ )
				{
					// Each entry lies in [−1, 1); the table is filled once and reused by every
					// Process call.
					_Noise[i] = (float)( 2 * _Random.NextDouble() - 1 );
				}

				_Pos = 0;
			}

			#endregion

			#region Сглаживание координат конечной точки

			/// <summary>
			/// Добавляет шум к координатам точки.
			/// </summary>
			/// <param name="endPoint">Конечная точка.</param>
			public static void Process( ref PointF endPoint )
			{
				// Draws a new random position when fewer than two entries remain below the cursor,
				// so the two reads and decrements below never go below index 0. Example: from
				// position 5 a point uses entries 5 and 4, the next uses 3 and 2, then a new
				// position is drawn.
				while( 2 > _Pos )
				{
					_Pos = _Random.Next( 126 );
				}

				// Each coordinate moves by at most Delta, which _ShiftLineLeft sets from the
				// line's bounds before each offset.
				endPoint.X += Delta * _Noise[_Pos--];
				endPoint.Y += Delta * _Noise[_Pos--];
			}

			#endregion
		}

		#endregion
	}
}
