using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Cylevo.InterMap.Geometry.Utilities
{
    /// <summary>
    /// Производит генерализацию линии в соответствии с заданными допусками.
    /// </summary>
    public static class LineGeneralizator
    {
        /// <summary>
        /// Shared state for one call at a time; the mutex serialises all callers because Process
        /// and Check read these static fields instead of taking parameters.
        /// </summary>
        private static PointF[] _Line;
        private static List<PointF> _Result;
        /// <summary>
        /// Distances and cosines are stored squared so the checks never need a square root.
        /// </summary>
        private static double _MaxSqrDistance;
        private static double _MinSqrCos;
        private static Mutex _Mutex;

        static LineGeneralizator()
        {
            _Mutex = new Mutex();
            _Result = new List<PointF>();
        }

        /// <summary>
        /// Производит генерализацию линии в соответствии с заданными значениями максимального отклонения и максимальной разницей углов.
        /// </summary>
        /// <param name="line">Исходная линия.</param>
        /// <param name="maxDistance">Максимальное отклонение генерализованной линии от исходной.</param>
        /// <param name="maxAngleDifferece">Максимальная разница углов между соответсвующими сегментами исходной и генерализованной линий.</param>
        /// <returns>Генерализованная линия или исходная в случае непредвиденной ошибки.</returns>
        public static PointF[] GeneralizeLine( PointF[] line, float maxDistance, float maxAngleDifferece )
        {
            if ( maxDistance < 0 )
                throw new ArgumentException( "Параметр maxDistance должен быть неотрицательным." );
            if ( maxAngleDifferece < 0 || maxAngleDifferece > 90 )
                throw new ArgumentException( "Параметр maxAngleDifferece должен быть от 0 до 90." );
            try
            {
                // The flag and limits below are shared statics and must be set only after the
                // mutex is held.
                _Mutex.WaitOne();
                _isCheckAngle = true;
                // With maxAngleDifferece limited to 0..90 degrees, minCos stays within 0..1, so
                // squaring keeps the ordering; for example 60 degrees gives cos 0.5 and a squared
                // cosine of 0.25.
                double minCos = Math.Cos( (double)maxAngleDifferece * Math.PI / 180 );
                _MinSqrCos = minCos * minCos;
                _Line = line;
                _MaxSqrDistance = maxDistance * maxDistance;
                _Result.Clear();
                Process();
                return _Result.ToArray();
            }
            catch
            {
                // On any exception the caller gets the input array itself rather than a simplified
                // copy.
                return _Line;
            }
            finally
            {
                _Line = null;
                _Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Производит генерализацию линии в соответствии с заданным значением максимального отклонения.
        /// </summary>
        /// <param name="line">Исходная линия.</param>
        /// <param name="maxDistance">Максимальное отклонение генерализованной линии от исходной.</param>
        /// <returns>Генерализованная линия или исходная в случае непредвиденной ошибки.</returns>
        public static PointF[] GeneralizeLine( PointF[] line, double maxDistance )
        {
            if ( maxDistance < 0 )
                throw new ArgumentException( "Параметр maxDistance должен быть неотрицательным." );

            try
            {
                _Mutex.WaitOne();
                _isCheckAngle = false;
                _Line = line;
                _MaxSqrDistance = maxDistance * maxDistance;
                _Result.Clear();
                Process();
                return _Result.ToArray();
            }
            catch
            {
                return _Line;
            }
            finally
            {
                _Line = null;
                _Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Determinant of the 2x2 matrix [[a11, a12], [a21, a22]]; with two vectors as columns it
        /// is their cross product.
        /// </summary>
        private static double Det2( double a11, double a12, double a21, double a22 )
        {
            return a11 * a22 - a12 * a21;
        }

        private static double GetSqrDistance( PointF p, PointF s, PointF e )
        {
            double vx = e.X - s.X;
            double vy = e.Y - s.Y;

            // If p projects before s, the nearest point of the segment is s; past e it is e;
            // otherwise it is the perpendicular foot, giving distance to the segment rather than
            // to the infinite line.
            if ( ( p.X - s.X ) * vx + ( p.Y - s.Y ) * vy <= 0 )
                return ( p.X - s.X ) * ( p.X - s.X ) + ( p.Y - s.Y ) * ( p.Y - s.Y );

            else if ( ( p.X - e.X ) * vx + ( p.Y - e.Y ) * vy >= 0 )
                return ( p.X - e.X ) * ( p.X - e.X ) + ( p.Y - e.Y ) * ( p.Y - e.Y );

            else
            {

                double mix = Det2( p.X - s.X, e.X - s.X, p.Y - s.Y, e.Y - s.Y );
                double d = ( e.X - s.X ) * ( e.X - s.X ) + ( e.Y - s.Y ) * ( e.Y - s.Y );
                // Squared perpendicular distance is cross² / |e-s|²; d cannot be zero here,
                // because a zero-length segment is handled by the first branch.
                return mix * mix / d;
            }
        }

        private static bool _isCheckAngle;
        private static bool Check( int s, int e )
        {
            PointF a = _Line[s];
            PointF b = _Line[e];
            double ab = ( b.X - a.X ) * ( b.X - a.X ) + ( b.Y - a.Y ) * ( b.Y - a.Y ); //квадрат длины AB

            // The points are tested starting from the middle of the span.
            int w = ( s + 1 + e ) / 2;

            // ищем наиболее удаленную точку линии Line[s..e], сначала проверяем w, w+1, w+2, ..., e-1
            for ( int j = w; j < e; j++ )
            {
                if ( GetSqrDistance( _Line[j], a, b ) > _MaxSqrDistance )
                    return false;
            }

            // затем в обратном порядке: w-1, w-2, ..., s+1
            for ( int j = w - 1; j >= s + 1; j-- )
            {
                if ( GetSqrDistance( _Line[j], a, b ) > _MaxSqrDistance )
                    return false;
            }

            if( !_isCheckAngle )
                return true;

            //Проверяем углы между участками линии Line[s..e] и A-B
            for ( int j = s; j < e; j++ )
            {
                PointF c = _Line[j];
                PointF d = _Line[j + 1];
                double cd = ( d.X - c.X ) * ( d.X - c.X ) + ( d.Y - c.Y ) * ( d.Y - c.Y ); //квадрат длины CD
                if ( cd != 0 )
                {
                    double abcd = ( d.X - c.X ) * ( b.X - a.X ) + ( d.Y - c.Y ) * ( b.Y - a.Y );
                    if ( abcd < 0 ) //Если cos(ab,cd) < 0
                        return false;

                    // Squared form of cos(ab, cd) >= minCos, valid because the negative case is
                    // rejected above: abcd² >= minCos²·|ab|²·|cd|².
                    if ( abcd * abcd < _MinSqrCos * ab * cd ) //Если cos(ab,cd) < minCos
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The line is assumed to have at least one point; an empty array fails at _Line[0] and the
        /// caller then gets its input back.
        /// </summary>
        private static void Process()
        {
            int n = _Line.Length;
            _Result.Add( _Line[0] );
            int i = 0;
            while ( true )
            {
                int s = i++;
                // Points equal to the current anchor are skipped so that no zero-length chord is
                // tested.
                for ( ; i < n && _Line[s] == _Line[i]; i++ ) ; // find next good point
                if ( i >= n ) break;

                int a = i;
                int b = a + 4;
                // The end of the chord grows exponentially (a+4, a+8, a+16, ...) while the chord
                // from s still fits, then a binary search between a and b finds the farthest valid
                // end.
                while ( b < n && Check( s, b ) )
                    b = a + ( b - a ) * 2;

                // b is clamped to n, so Check is never called with an index past the end.
                if ( b > n )
                    b = n;
                while ( b - a > 1 )
                {
                    int c = ( b + a ) / 2;
                    if ( Check( s, c ) )
                        a = c;
                    else
                        b = c;
                }
                // The loop always advances, because a is at least the first index after s.
                i = a;
                _Result.Add( _Line[i] );
            }

            // The last kept point is dropped if it repeats the previous one.
            if ( _Result.Count >= 2 && _Result[_Result.Count - 2] == _Result[_Result.Count - 1] )
                _Result.RemoveAt( _Result.Count - 1 );
        }
    }
}
