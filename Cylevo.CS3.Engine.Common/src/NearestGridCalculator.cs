using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Заполнение сетки расстояний методом ближайшего, то есть на каждой клетке сетки расстояний содержится расстояние до ближайшей точки, отрезка и т.д.
    /// Неоптимальный бфс.
    /// </summary>
    public class NearestGridCalculator
    {
        /// <summary>
        /// Максимальная дистанция
        /// </summary>
        public double MaxDistance { get; set; } = double.PositiveInfinity;

        /// <summary>
        /// Является ли сетка расстояний ориентированной.
        /// </summary>
        public bool IsOrientedDistance { get; set; }
        /// <summary>
        /// Значения
        /// </summary>
        public IGridF ValueGrid { get; set; }
        /// <summary>
        /// Расстояния
        /// </summary>
        public IGridF DistanceGrid { get; set; }

        /// <summary>
        /// Пометить точку
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="value">Значение, равное всюду</param>
        public void MarkPoint(PointD point, double value)
        {
            MarkPoint(point, (pos, dist) => value);
        }
        /// <summary>
        /// Пометить отрезок
        /// </summary>
        /// <param name="start">Начало отрезка</param>
        /// <param name="end">Конец отрезка</param>
        /// <param name="startValue">Значение в начале отрезка</param>
        /// <param name="endValue">Значение в конце отрезка</param>
        public void MarkLineSegment(PointD start, PointD end, double startValue, double endValue)
        {
            MarkLineSegment(start, end, (pos, dist, u) => startValue + u * (endValue - startValue));
        }
        /// <summary>
        /// Пометить отрезок
        /// </summary>
        /// <param name="start">Начало отрезка</param>
        /// <param name="end">Конец отрезка</param>
        /// <param name="value">Значение на отрезке</param>
        public void MarkLineSegment(PointD start, PointD end, double value)
        {
            MarkLineSegment(start, end, (pos, dist, u) => value);
        }

        /// <summary>
        /// Пометить точку с помощью значения, зависящего от положения и расстояния
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="func">Функция,возвращающая значение на основе позиции и расстояния</param>
        public void MarkPoint(PointD point, Func<Pos2I, double, double> func)
        {
            // Breadth-first flood from the nearest cell. Only cells that improve or nearly improve
            // the distance keep spreading.
            var stepX = DistanceGrid.StepX;
            var nearestPosition = DistanceGrid.GetNearestPosition(point);
            _Queue.Enqueue(nearestPosition);
            while (_Queue.Count > 0)
            {
                var pos = _Queue.Dequeue();
                var dist = (float)GeoOp.Distance(DistanceGrid.GetPoint(pos), point);
                // A cell beyond MaxDistance neither updates nor expands, which stops the flood
                // there.
                if (dist > MaxDistance)
                    continue;
                try
                {
                    // Only a strictly closer source overwrites a cell, so with equal distances the
                    // earlier mark is kept.
                    if (dist < DistanceGrid[pos])
                    {
                        DistanceGrid[pos] = dist;
                        ValueGrid[pos] = (float)func(pos, dist);
                    }

                    // After the update DistanceGrid[pos] <= dist, so this continues the flood
                    // through cells within one step of this source's best. Neighbours may still
                    // improve even where this cell did not.
                    if (dist < DistanceGrid[pos] + stepX)
                    {
                        _MarkAndEnqueue(pos.Row - 1, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row - 1, pos.Col);
                        _MarkAndEnqueue(pos.Row - 1, pos.Col + 1);
                        _MarkAndEnqueue(pos.Row, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row, pos.Col + 1);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col + 1);
                    }
                }
                catch (InterMap.Geometry.Exceptions.PositionOutOfRangeException)
                {

                }
            }

            // Marked cells are cleared per call so the next mark can visit them again. The queue
            // is already empty here.
            _Marked.Clear();
        }
        /// <summary>
        /// Пометить отрезок с помощью значения, зависящего от положения, расстояния до отрезка и расстояния до конца отрезка
        /// </summary>
        /// <param name="start">Начало отрезка</param>
        /// <param name="end">Конец отрезка</param>
        /// <param name="func">Функция,возвращающая значение на основе позиции,расстояния и ортогональной координаты</param>
        public void MarkLineSegment(PointD start, PointD end, Func<Pos2I, double, double, double> func)
        {
            double ex_x, ex_y, ey_x, ey_y, stepX;
            //Орты осей координат
            {
                var dx = end.X - start.X;
                var dy = end.Y - start.Y;

                var length = dx * dx + dy * dy;
                // A zero-length segment is treated as a point with u = 0.
                if (length == 0.0)
                {
                    MarkPoint(start, (pos, dist) => func(pos, dist, 0));
                    return;
                }
                //Оси координат, ориентированные так, чтобы начало координат находилось в начале отрезка, а вторая ось была сонаправлена с отрезком.
                //Не применяется нормирование, но его (1/длина) нужно учесть в дальнейших формулах
                ex_x = dx / length;
                ex_y = dy / length;

                length = Math.Sqrt(length);

                // ey is a unit normal (dy, -dx)/|d|, so slope_y is the signed perpendicular
                // distance in metres.
                ey_x = dy / length;
                ey_y = -dx / length;
            }
            stepX = DistanceGrid.StepX;

            var nearestPosition = DistanceGrid.GetNearestPosition(start);
            _Queue.Enqueue(nearestPosition);
            while (_Queue.Count > 0)
            {
                var pos = _Queue.Dequeue();

                var point = DistanceGrid.GetPoint(pos);
                //Координаты относительно начала
                double pos_x = point.X - start.X;
                double pos_y = point.Y - start.Y;
                //Умножение вектора на матрицу поворота
                //(Матрица поворота на obx: cos(x), sin(x), -sin(x), cos(x))
                //Умножение slope_x, slope_y на матрицу поворота
                double slope_x = pos_x * ex_x + pos_y * ex_y;
                double slope_y = pos_x * ey_x + pos_y * ey_y;
                float dist;
                // Projection lies before the start: use the distance to start, keep the side sign
                // and clamp u to 0.
                if (slope_x < 0)
                {
                    dist = (float)Math.Sqrt(pos_x * pos_x + pos_y * pos_y);

                    slope_y = dist * Math.Sign(slope_y);
                    slope_x = 0;
                }
                else
                if (slope_x > 1)
                {
                    double endpos_x = point.X - end.X;
                    double endpos_y = point.Y - end.Y;
                    dist = (float)Math.Sqrt(endpos_x * endpos_x + endpos_y * endpos_y);

                    slope_y = dist * Math.Sign(slope_y);
                    slope_x = 1;
                }
                else
                {
                    // Inside the segment the distance is the absolute perpendicular offset.
                    dist = (float)Math.Abs(slope_y);
                }

                if (dist > MaxDistance)
                    continue;
                try
                {
                    if (dist < DistanceGrid[pos])
                    {
                        DistanceGrid[pos] = dist;
                        double distcp;
                        // With IsOrientedDistance the callback gets the signed side offset;
                        // otherwise it gets the unsigned distance.
                        if (IsOrientedDistance)
                        {
                            distcp = func(pos, slope_y, slope_x);
                        }
                        else
                        {
                            distcp = func(pos, dist, slope_x);
                        }
                        ValueGrid[pos] = (float)distcp;
                    }

                    if (dist < DistanceGrid[pos] + stepX)
                    {
                        _MarkAndEnqueue(pos.Row - 1, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row - 1, pos.Col);
                        _MarkAndEnqueue(pos.Row - 1, pos.Col + 1);
                        _MarkAndEnqueue(pos.Row, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row, pos.Col + 1);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col - 1);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col);
                        _MarkAndEnqueue(pos.Row + 1, pos.Col + 1);

                    }
                }
                catch (InterMap.Geometry.Exceptions.PositionOutOfRangeException)
                {

                }
            }

            _Marked.Clear();
        }

        /// <summary>
        /// A cell is enqueued at most once per mark call, which makes the flood terminate.
        /// </summary>
        private void _MarkAndEnqueue(int row, int col)
        {
            var q = new Pos2I(row, col);
            if (_Marked.Add(q))
            {
                _Queue.Enqueue(q);
            }
        }

        /// <summary>
        /// These buffers are reused between calls, so an instance must not mark from several
        /// threads at once.
        /// </summary>
        private Queue<Pos2I> _Queue = new Queue<Pos2I>();
        private HashSet<Pos2I> _Marked = new HashSet<Pos2I>();
    }
}
