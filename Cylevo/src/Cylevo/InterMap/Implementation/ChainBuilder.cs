using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Cylevo.InterMap.Implementation
{
    using Lines;

    /// <summary>
    /// Инструмент для построения цепочек из полилиний.
    /// Полученные цепочки удовлетворяют тому, что расстояния между соседними точками равны "step".
    /// </summary>
    /// <remarks>
    /// Алгоритм не строит пересечений, которые расположены левее (векторное произведение отрицательное) внутренней точки S.
    /// Раньше алгоритм не учитывал знак векторного произведения,
    /// что приводило ошибке при поиске контуров (шэйпов) из ячеек грида.
    /// </remarks>
    internal class ChainBuilder
    {
        /// <summary>
        /// One input edge: C is the polyline vertex used as a circle centre, S and E are the edge
        /// ends shifted sideways by the offset, L is the edge length.
        /// </summary>
        private struct LineSegment
        {
            public PointF C { get; set; }

            public PointF S { get; set; }

            public PointF E { get; set; }

            public double L { get; set; }
        }

        /// <summary>
        /// Reused between calls and only grown, never shrunk; the live part is the first
        /// _NumSegments entries.
        /// </summary>
        private LineSegment[] _Segments = new LineSegment[32];

        private int _NumSegments;

        /// <summary>
        /// Shared buffer, so one instance must not build two chains at once; each result is copied
        /// out before returning.
        /// </summary>
        private List<ChainPointF> _ChainBuffer = new List<ChainPointF>();

        /// <summary>
        /// Построить цепочку из набора точек (методом этого класса).
        /// </summary>
        /// <param name="points">
        /// Набор точек входной полилинии, задающей ось цепочки.
        /// Не должен быть null.
        /// </param>
        /// <param name="step">
        /// Шаг цепочки.
        /// </param>
        /// <param name="shift">
        /// Смещение цепочки относительно полилинии.
        /// </param>
        /// <param name="chainPoints">
        /// Построенная цепочка.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Если параметр <paramref name="step"/> отрицательный или равен нулю.
        /// </exception>
        public void BuildChain(
            ICollection<PointF> points,
            double step,
            double shift,
            out PointF[] chainPoints)
        {
            if (step <= 0)
            {
                throw new ArgumentOutOfRangeException("step", "Параметр step должен быть положительным");
            }

            PointF tailP;
            // A negative shift is built as a positive shift on the reversed polyline, then the
            // order and positions are flipped back so positions still run from the polyline start.
            if (shift > 0)
            {
                tailP = _PrepareLineSegments(points, shift);
                _BuildChain(step, shift, tailP);
            }
            else if (shift < 0)
            {
                double sumLength;
                tailP = _PrepareAndReverseLineSegments(points, shift, out sumLength);
                _BuildChain(step, -shift, tailP);
                // Reversal must come before _ReverseChainPositions, which rewrites each position
                // as sumLength minus position, e.g. 3 of 10 becomes 7.
                _ChainBuffer.Reverse();

                _ReverseChainPositions(sumLength);
            }
            else
            {
                _BuildCenterChain(points, step);  // Если смещение нулевое, то все точки центра цепочки будут на самой полилинии
            }

            chainPoints = new PointF[_ChainBuffer.Count];
            for (int i = 0; i < _ChainBuffer.Count; i++)
            {
                chainPoints[i] = _ChainBuffer[i].Point;
            }
        }

        /// <summary>
        /// Построить цепочку из набора точек (методом этого класса).
        /// </summary>
        /// <param name="points">
        /// Набор точек входной полилинии, задающей ось цепочки.
        /// Не должен быть null.
        /// </param>
        /// <param name="step">
        /// Шаг цепочки.
        /// </param>
        /// <param name="shift">
        /// Смещение цепочки относительно полилинии.
        /// </param>
        /// <param name="chainPoints">
        /// Построенная цепочка.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Если параметр <paramref name="step"/> отрицательный или равен нулю.
        /// </exception>
        public void BuildChain(
            ICollection<PointF> points,
            double step,
            double shift,
            out ChainPointF[] chainPoints)
        {
            if (step <= 0)
            {
                throw new ArgumentOutOfRangeException("step", "Параметр step должен быть положительным");
            }

            PointF tailP;
            if (shift > 0)
            {
                tailP = _PrepareLineSegments(points, shift);
                _BuildChain(step, shift, tailP);
            }
            else if (shift < 0)
            {
                double sumLength;
                tailP = _PrepareAndReverseLineSegments(points, shift, out sumLength);
                _BuildChain(step, -shift, tailP);
                _ChainBuffer.Reverse();

                _ReverseChainPositions(sumLength);
            }
            else
            {
                _BuildCenterChain(points, step);  // Если смещение нулевое, то все точки центра цепочки будут на самой полилинии
            }

            // ToArray copies the buffer, so the result stays valid after the next call clears it.
            chainPoints = _ChainBuffer.ToArray();
        }

        private PointF _PrepareLineSegments(
            ICollection<PointF> points,
            double shift)
        {
            _NumSegments = 0;

            // n points give at most n - 1 edges; zero-length edges are skipped, so fewer may be
            // filled.
            if (_Segments.Length < points.Count - 1)
            {
                Array.Resize(ref _Segments, points.Count - 1);
            }

            PointF res;
            using (IEnumerator<PointF> ePoints = points.GetEnumerator())
            {
                if (!ePoints.MoveNext())
                {
                    return PointF.Empty;
                }

                res = ePoints.Current;
                while (ePoints.MoveNext())
                {
                    PointF A = res;
                    res = ePoints.Current;

                    // Repeated points are skipped because a zero length would make invL infinite.
                    if (res == A)
                    {
                        continue;
                    }

                    double dX = res.X - A.X;
                    double dY = res.Y - A.Y;

                    double LL = Math.Sqrt((dX * dX) + (dY * dY));

                    // The offset vector (dY, -dX) * shift / L is perpendicular to the edge with
                    // length |shift|, so S and E sit shift units to one side.
                    double invL = 1 / LL;

                    _Segments[_NumSegments] = new LineSegment()
                    {
                        C = A,
                        L = LL,
                        S = new PointF((float)(A.X + (dY * shift * invL)), (float)(A.Y - (dX * shift * invL))),
                        E = new PointF((float)(res.X + (dY * shift * invL)), (float)(res.Y - (dX * shift * invL)))
                    };

                    _NumSegments++;
                }
            }

            // Returns the last input point; _BuildChain uses it as the tail where the final step
            // should stop.
            return res;
        }

        private PointF _PrepareAndReverseLineSegments(
            ICollection<PointF> points,
            double shift,
            out double sumLength)
        {
            _NumSegments = 0;

            if (_Segments.Length < points.Count - 1)
            {
                Array.Resize(ref _Segments, points.Count - 1);
            }

            PointF res;
            using (IEnumerator<PointF> ePoints = points.GetEnumerator())
            {
                sumLength = 0;
                if (!ePoints.MoveNext())
                {
                    return PointF.Empty;
                }

                PointF B = ePoints.Current;
                res = B;
                while (ePoints.MoveNext())
                {
                    PointF A = B;
                    B = ePoints.Current;

                    if (B == A)
                    {
                        continue;
                    }

                    double dX = B.X - A.X;
                    double dY = B.Y - A.Y;

                    double LL = (double)Math.Sqrt((dX * dX) + (dY * dY));

                    double invL = 1 / LL;

                    // Built from the far end B back to A, so after the array is reversed the
                    // segments run from the last input point to the first.
                    _Segments[_NumSegments] = new LineSegment()
                    {
                        C = B,
                        L = LL,
                        S = new PointF((float)(B.X + (dY * shift * invL)), (float)(B.Y - (dX * shift * invL))),
                        E = new PointF((float)(A.X + (dY * shift * invL)), (float)(A.Y - (dX * shift * invL)))
                    };

                    _NumSegments++;

                    // Total length of the non-degenerate edges, used to map reversed positions
                    // back to forward ones.
                    sumLength += LL;
                }
            }

            Array.Reverse(_Segments, 0, _NumSegments);

            return res;
        }

        /// <summary>
        /// Построить цепочку по отрезкам из набора ребер _Segments
        /// </summary>
        /// <param name="step">
        /// Шаг цепочки.
        /// </param>
        /// <param name="shift">
        /// Смещение цепочки.
        /// </param>
        /// <param name="tailP">
        /// Точка, в окрестности которой должен завершиться последний проход (в параметрах step и shift).
        /// </param>
        private void _BuildChain(double step, double shift, PointF tailP)
        {
            // Assumes at least one segment; with fewer than two distinct points the first slot
            // holds a default or stale segment.
            PointF P = _Segments.First().S;
            double len = 0;

            _ChainBuffer.Clear();
            _ChainBuffer.Add(new ChainPointF(P, 0));

            double fwdX = _Segments.First().E.X - _Segments.First().S.X;
            double fwdY = _Segments.First().E.Y - _Segments.First().S.Y;
            int j = 0;
            int firstBranchJ = -1;
            // The bridge limit grows with shift/step and is capped at 10, e.g. shift 2, step 1
            // gives ceil(12) = 12, capped to 10.
            int branchLenTreshold = (int)Math.Min(Math.Ceiling(shift * 6 / step), 10); // Не более 10, слишком большой порог будет замедлять алгоритм
            while (j < _NumSegments)
            {
                // На каждой итерации имеем точку P и прямую направления, что предыдущей ячейке

                // Ищем пересечения в данной точке P (стоящей на узле)
                // 1. Сначала определяем пересечения между полянами входных отрезков и окружностью с центром в P
                // 2. Если пересечения найдены, то выбираем среди них то, которое имеет "наиболее передний" "правый поворот" (если есть, если нет - любое левое)
                // 3. Затем смещаем его до попадания на ближайший входной отрезок
                // 4. Поворачиваем прямую на этот угол, новую точку - за P

                double prefixLength = len; // Длина, посчитанная для предыдущих входных отрезков
                bool? isPositiveCross = null; // Направление движения
                double prod = 0; // Угол поворота
                PointF bestPoint = PointF.Empty; // Новая точка - результат шага
                int bestJ = j; // j-ый входной отрезок, полученный на данном шаге

                bool isBridge = false;

                double distP = double.NaN; // Позиция новой точки вдоль входной полилинии
                int i;
                for (i = j; i < _NumSegments; i++)
                {
                    LineSegment S = _Segments[i];

                    // 1.1 Ищем пересечения окружности с окружностью (с точкой смешения)
                    PointF cross1, cross2;
                    if (_CrossCircleCircle(P, S.C, step, shift, out cross1, out cross2))
                    {
                        // At the current segment only cross1 is tried; cross2 at i == j would
                        // likely lead back along the chain already built.
                        if (_SelectBestCross(P, fwdX, fwdY, cross1, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                        {
                            // A bridge is a step taken around the vertex circle of the current
                            // segment, not along a shifted edge.
                            isBridge = i == j;
                            distP = prefixLength;
                        }

                        if (i > j && _SelectBestCross(P, fwdX, fwdY, cross2, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                        {
                            isBridge = i == j;
                            distP = prefixLength;
                        }
                    }
                    else
                    {
                        // Если входные отрезки в "обратную" сторону на достаточном расстоянии, то можно прекращать проверки как в "дальнюю" сторону (big enough)
                        if (i > j && _Sqr(S.C.X - P.X) + _Sqr(S.C.Y - P.Y) > (((shift * shift) + (step * step)) * 5))
                        {
                            break;
                        }
                    }

                    // 1.2 Ищем пересечения окружности с входными отрезками (изначальными)
                    PointF? originalCross1, originalCross2;
                    double originalPos1, originalPos2;
                    _CrossCircleLine(P, S.S, S.E, step, out originalCross1, out originalCross2, out originalPos1, out originalPos2);

                    if ((i > j && originalCross1.HasValue) && _SelectBestCross(P, fwdX, fwdY, originalCross1.Value, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                    {
                        isBridge = false;
                        distP = prefixLength + (originalPos1 * S.L);
                    }

                    if (originalCross2.HasValue && _SelectBestCross(P, fwdX, fwdY, originalCross2.Value, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                    {
                        isBridge = false;
                        distP = prefixLength + (originalPos2 * S.L);
                    }

                    prefixLength += S.L; // Обновляем переменную prefixLength на следующую полосу
                }

                // No candidate crossing in reach means the chain cannot go further.
                if (isPositiveCross == null)
                {
                    break;
                }

                if (isBridge)
                {
                    if (firstBranchJ == -1)
                    {
                        firstBranchJ = _ChainBuffer.Count;
                    }
                    else if ((_ChainBuffer.Count > firstBranchJ + branchLenTreshold))
                    {
                        _ChainBuffer.RemoveRange(firstBranchJ, _ChainBuffer.Count - firstBranchJ);

                        return;
                    }
                }

                // After scanning every segment, the circle around the tail point is also tested so
                // the chain can finish near the end of the offset line.
                if ((i >= _NumSegments) && _CrossCircleCircle(P, tailP, step, shift, out PointF tailCross_1, out PointF tailCross_2))
                {
                    double tailFar = step * shift * 0.4;

                    if (_SelectBestCross(P, fwdX, fwdY, tailCross_1, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                    {
                        // The first test keeps the tail crossing close to both P and tailP; the
                        // second requires it to lie nearer than P does to the tail.
                        if ((((tailCross_1.X - tailP.X) * (tailCross_1.X - P.X)) + ((tailCross_1.Y - tailP.Y) * (tailCross_1.Y - P.Y)) < tailFar) &&
                            (((tailCross_1.X - tailP.X) * (tailCross_1.X - P.X)) + ((tailCross_1.Y - tailP.Y) * (tailCross_1.Y - P.Y)) < ((P.X - tailP.X) * (P.X - tailCross_1.X)) + ((P.Y - tailP.Y) * (P.Y - tailCross_1.Y))))
                        {
                            _ChainBuffer.Add(new ChainPointF(tailCross_1, (float)prefixLength));
                            return;
                        }

                        break;
                    }
                    else
                    {
                        if (_SelectBestCross(P, fwdX, fwdY, tailCross_2, i, ref isPositiveCross, ref prod, ref bestPoint, ref bestJ))
                        {
                            break;
                        }
                    }
                }

                // Делаем шаг: P перемещается в граничную точку bestPoint, также устанавливаем переменные длины и направления цепочки
                fwdX = bestPoint.X - P.X;
                fwdY = bestPoint.Y - P.Y;

                P = bestPoint;
                _ChainBuffer.Add(new ChainPointF(P, (float)distP));

                if (bestJ > j)
                {
                    // Moving to a later segment resets bridge tracking and adds the lengths of the
                    // passed segments to len, the running position origin.
                    firstBranchJ = -1;
                    while (j < bestJ)
                    {
                        len += _Segments[j].L;
                        j++;
                    }
                }
            }
        }

        private void _BuildCenterChain(ICollection<PointF> points, double step)
        {
            using (IEnumerator<PointF> ePoints = points.GetEnumerator())
            {
                _ChainBuffer.Clear();
                if (!ePoints.MoveNext())
                {
                    return;
                }

                PointF B = ePoints.Current;
                PointF P = B;
                double length = 0;
                _ChainBuffer.Add(new ChainPointF(P, (float)length));

                while (ePoints.MoveNext())
                {
                    PointF A = B;
                    B = ePoints.Current;

                    PointF AB = new PointF(B.X - A.X, B.Y - A.Y);

                    double l = Math.Sqrt((AB.X * AB.X) + (AB.Y * AB.Y));

                    // Repeated points add no length and are skipped.
                    if (l == 0d)
                    {
                        continue;
                    }

                    PointF? res1, res2;
                    double pos1, pos2;
                    // The first chain point on this edge is the crossing of the step-radius circle
                    // around the last chain point; points after it are laid every step along the
                    // edge.
                    _CrossCircleLine(P, A, B, step, out res1, out res2, out pos1, out pos2);

                    double prefix = length;
                    length += l;

                    double invL = 1 / l;

                    double iBeg;
                    if (res1.HasValue)
                    {
                        P = res1.Value;
                        iBeg = pos1 * l;
                    }
                    else
                    {
                        // If the edge has no point at exactly step from P, it adds nothing and P
                        // stays put for the next edge.
                        if (!res2.HasValue)
                        {
                            continue;
                        }

                        P = res2.Value;
                        iBeg = pos2 * l;
                    }

                    double scaleX = AB.X * invL;
                    double scaleY = AB.Y * invL;
                    _ChainBuffer.Add(new ChainPointF(P, (float)(prefix + iBeg)));

                    while ((iBeg + step) <= l)
                    {
                        iBeg += step;
                        P = new PointF((float)(A.X + (scaleX * iBeg)), (float)(A.Y + (scaleY * iBeg)));

                        _ChainBuffer.Add(new ChainPointF(P, (float)(prefix + iBeg)));
                    }
                }
            }
        }

        private bool _SelectBestCross(PointF P, double fwdX, double fwdY, PointF cross, int j, ref bool? isBestPositive, ref double bestProd, ref PointF bestPoint, ref int bestJ)
        {
            double upToCrossX = cross.X - P.X;
            double upToCrossY = cross.Y - P.Y;

            // The sign of the cross product tells which side of the current direction the
            // candidate lies; a positive sign is a right turn in these axes.
            bool isPositive = (upToCrossX * fwdY - upToCrossY * fwdX) > 0;
            double prod = (fwdX * upToCrossX) + (fwdY * upToCrossY);
            // A right turn always beats a left one. Among right turns the smaller dot product
            // wins, which is the sharper turn; among left turns the larger wins, which is the
            // straighter path.
            if ((isBestPositive == null) || (isPositive && (isBestPositive == false)))
            {
                // Переменные isBestPositive и prod еще не инициализированы либо найден первый правый поворот
                // Выберем этот вариант продолжения
                isBestPositive = isPositive;
                bestProd = prod;
                bestPoint = cross;
                bestJ = j;

                return true;
            }

            if (isPositive && prod < bestProd)
            {
                isBestPositive = true;
                bestProd = prod;
                bestPoint = cross;
                bestJ = j;

                return true;
            }

            if ((isBestPositive == false) && prod > bestProd)
            {
                isBestPositive = false;
                bestProd = prod;
                bestPoint = cross;
                bestJ = j;

                return true;
            }

            return false;
        }

        private void _ReverseChainPositions(double sumLength)
        {
            for (int i = 0; i < _ChainBuffer.Count; i++)
            {
                ChainPointF p = _ChainBuffer[i];
                p.Position = (float)(sumLength - p.Position);
                _ChainBuffer[i] = p;
            }
        }

        /// <summary>
        /// Находит точки пересечения двух окружностей радиусов r1 и r2
        /// с центрами в P и S соответственно.
        /// </summary>
        private bool _CrossCircleCircle(PointF P, PointF S, double r1, double r2, out PointF cross1, out PointF cross2)
        {
            double dX = S.X - P.X;
            double dY = S.Y - P.Y;

            double D2 = (dX * dX) + (dY * dY); // Squared distance (between centres)

            // Circles too far apart do not meet. A tangent pair gives h = 0, so both crossings
            // coincide.
            if (D2 <= _Sqr(r1 + r2))
            {
                double D = Math.Sqrt(D2);

                // x is how far along the line of centres the chord lies from P, e.g. D = 5, r1 =
                // 3, r2 = 4 gives x = (25 - 16 + 9) / 10 = 1.8 and h = 2.4.
                double x = ((D2 - (r2 * r2)) + (r1 * r1)) / (2 * D);
                double det = (r1 * r1) - (x * x);
                // A negative det means one circle lies inside the other with no crossing.
                if (det < 0)
                {
                    cross1 = PointF.Empty;
                    cross2 = PointF.Empty;
                    return false;
                }

                double h = Math.Sqrt(det);

                cross1 = new PointF((float)(P.X + ((x / D) * dX) + ((h / D) * dY)), (float)(P.Y + ((x / D) * dY) - ((h / D) * dX)));
                cross2 = new PointF((float)(P.X + ((x / D) * dX) - ((h / D) * dY)), (float)(P.Y + ((x / D) * dY) + ((h / D) * dX)));
                return true;
            }

            cross1 = PointF.Empty;
            cross2 = PointF.Empty;
            return false;
        }

        private void _CrossCircleLine(PointF P, PointF S, PointF E, double r, out PointF? cross1, out PointF? cross2, out double u1, out double u2)
        {
            // Координаты вектора SE
            double edX = E.X - S.X;
            double edY = E.Y - S.Y;

            // Коэффициенты квадратного уравнения
            double A = ((E.X - S.X) * (E.X - S.X)) + ((E.Y - S.Y) * (E.Y - S.Y));
            double B = -2f * (((E.X - S.X) * (P.X - S.X)) + ((E.Y - S.Y) * (P.Y - S.Y)));
            double C = ((P.X - S.X) * (P.X - S.X)) + ((P.Y - S.Y) * (P.Y - S.Y)) - (r * r);

            // A is zero for a degenerate edge; the callers skip those edges first.
            double D = (B * B) - (4 * A * C);
            if (D >= 0)
            {
                // Решение квадратного уравнения
                double sqD = Math.Sqrt(D);
                // u1 and u2 are parameters along SE, so u in 0..1 lies on the edge and u * length
                // is the distance from S.
                u1 = (-B - sqD) / (2 * A);
                u2 = (-B + sqD) / (2 * A);

                if (u1 >= 0d && u1 <= 1d)
                {
                    cross1 = new PointF((float)(S.X + (u1 * edX)), (float)(S.Y + (u1 * edY)));
                }
                else
                {
                    cross1 = null;
                }

                if (u2 >= 0d && u2 <= 1d)
                {
                    cross2 = new PointF((float)(S.X + (u2 * edX)), (float)(S.Y + (u2 * edY)));
                }
                else
                {
                    cross2 = null;
                }
            }
            else
            {
                // Иначе, пересечений нет
                u1 = double.NaN;
                u2 = double.NaN;
                cross1 = null;
                cross2 = null;
            }
        }

        private double _Sqr(double x)
        {
            return x * x;
        }
    }
}
