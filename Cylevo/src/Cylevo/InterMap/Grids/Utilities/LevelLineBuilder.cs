using System;
using System.Collections.Generic;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Utilities
{
    /// <summary>
    /// Построение изолиний и областей по уровням на регулярной сетке (метод квадратов по центрам ячеек).
    /// </summary>
    /// <remarks>
    /// Режимы Greater и Less дают полигон области, где значения больше (меньше) уровня; внешние кольца
    /// обходятся против часовой стрелки, дыры - по часовой. Области, выходящие на край сетки, замыкаются
    /// по границе сетки. Режим Equal дает полилинии изолиний. Ячейки со значением NaN в области не входят.
    /// </remarks>
    public static class LevelLineBuilder
    {
        /// <summary>
        /// Возвращает примитив-изолинию для заданного значения уровня изолинии.
        /// </summary>
        /// <param name="grid">Сетка, на которой происходит построение изолиний.</param>
        /// <param name="level">Уровень изолинии.</param>
        /// <param name="mode">Режим построения примитива-изолинии.</param>
        /// <param name="tolerance">Погрешность для замыкания изолинии (в долях шага сетки).</param>
        /// <returns>Примитив-изолиния.</returns>
        public static Primitive BuildLevelLine(IGrid grid, double level, LevelLineMode mode, double tolerance = 0.25)
        {
            switch (mode)
            {
                case LevelLineMode.Greater:
                    return _Build(grid, (row, col) => grid[row, col] - level, true, tolerance);
                case LevelLineMode.Less:
                    return _Build(grid, (row, col) => level - grid[row, col], true, tolerance);
                case LevelLineMode.Equal:
                    return _Build(grid, (row, col) => grid[row, col] - level, false, tolerance);
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        /// <summary>
        /// Возвращает примитивы-изолинии для заданного набора значений уровней (по одному на уровень, в том же порядке).
        /// </summary>
        public static Primitive[] BuildLevelLines(IGrid grid, double[] levels, LevelLineMode mode, double tolerance = 0.25)
        {
            var result = new Primitive[levels.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                result[i] = BuildLevelLine(grid, levels[i], mode, tolerance);
            }
            return result;
        }

        /// <summary>
        /// Возвращает полигон области, где значения лежат между minLevel и maxLevel.
        /// </summary>
        public static Primitive BuildLevelRange(IGrid grid, double minLevel, double maxLevel, double tolerance = 0.25)
        {
            return _Build(grid, (row, col) =>
            {
                double value = grid[row, col];
                return Math.Min(value - minLevel, maxLevel - value);
            }, true, tolerance);
        }

        /// <summary>
        /// Возвращает полигоны диапазонов между соседними уровнями набора (на один меньше, чем уровней).
        /// </summary>
        public static Primitive[] BuildLevelRanges(IGrid grid, double[] levels, double tolerance = 0.25)
        {
            var result = new Primitive[Math.Max(levels.Length - 1, 0)];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = BuildLevelRange(grid, levels[i], levels[i + 1], tolerance);
            }
            return result;
        }

        /// <summary>
        /// Строит границы области function &gt; 0. Узлы - центры ячеек, вокруг сетки добавляется рамка
        /// узлов NaN, поэтому для областей (isArea) все контуры замкнуты; для линий квадраты рамки не обходятся.
        /// </summary>
        private static Primitive _Build(IGrid grid, Func<int, int, double> function, bool isArea, double tolerance)
        {
            int startRow = grid.StartRow;
            int startCol = grid.StartCol;
            int rows = grid.EndRow - startRow;
            int cols = grid.EndCol - startCol;
            var result = new Primitive(isArea ? GeometryType.Polygon : GeometryType.Polyline, grid.CoordinateSystemCode);
            if (rows <= 0 || cols <= 0)
            {
                return result;
            }

            // Значения с рамкой: узел [i, j] соответствует ячейке (startRow + i - 1, startCol + j - 1)
            int width = cols + 2;
            var values = new double[rows + 2, width];
            for (int i = 0; i < rows + 2; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    values[i, j] = (i == 0 || j == 0 || i == rows + 1 || j == cols + 1)
                        ? double.NaN
                        : function(startRow + i - 1, startCol + j - 1);
                }
            }

            // Отрезки контура ведут от точки выхода из области к точке входа (область слева)
            var next = new Dictionary<long, long>();
            // Промежуточные точки отрезков у края сетки (по началу отрезка)
            var via = new Dictionary<long, PointD>();
            int first = isArea ? 0 : 1;
            int lastRow = isArea ? rows : rows - 1;
            int lastCol = isArea ? cols : cols - 1;
            var keys = new long[4];
            var inside = new bool[4];
            var exits = new bool[4];
            for (int i = first; i <= lastRow; i++)
            {
                for (int j = first; j <= lastCol; j++)
                {
                    // Углы против часовой стрелки: (i, j), (i, j + 1), (i + 1, j + 1), (i + 1, j)
                    double v0 = values[i, j], v1 = values[i, j + 1], v2 = values[i + 1, j + 1], v3 = values[i + 1, j];
                    inside[0] = v0 > 0;
                    inside[1] = v1 > 0;
                    inside[2] = v2 > 0;
                    inside[3] = v3 > 0;
                    int count = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        if (inside[k] != inside[(k + 1) & 3])
                        {
                            keys[count] = _GetEdgeKey(i, j, k, width);
                            exits[count] = inside[k];
                            count++;
                        }
                    }
                    if (count == 2)
                    {
                        int exit = exits[0] ? 0 : 1;
                        next[keys[exit]] = keys[1 - exit];
                        if (isArea && (i == 0 || j == 0 || i == rows || j == cols))
                            _AddBorderPoint(grid, values, via, i, j, rows, cols, keys[exit], keys[1 - exit], width);
                    }
                    else if (count == 4)
                    {
                        // Седловая точка: связность определяется значением в центре квадрата
                        int x1 = exits[0] ? 0 : 1;
                        int e1 = (x1 + 1) & 3, x2 = (x1 + 2) & 3, e2 = (x1 + 3) & 3;
                        if ((v0 + v1 + v2 + v3) * 0.25 > 0)
                        {
                            next[keys[x1]] = keys[e1];
                            next[keys[x2]] = keys[e2];
                        }
                        else
                        {
                            next[keys[x1]] = keys[e2];
                            next[keys[x2]] = keys[e1];
                        }
                    }
                }
            }

            double minDistance = tolerance * Math.Min(Math.Abs(grid.StepX), Math.Abs(grid.StepY));
            var visited = new HashSet<long>();
            if (!isArea)
            {
                // Незамкнутые линии начинаются в точках, в которые не входит ни один отрезок
                var ends = new HashSet<long>(next.Values);
                foreach (long start in next.Keys)
                {
                    if (!ends.Contains(start))
                    {
                        var line = _Trace(grid, values, next, via, visited, start, width, minDistance);
                        if (line.Count >= 2)
                        {
                            var firstPoint = line[0];
                            var lastPoint = line[line.Count - 1];
                            double dx = lastPoint.X - firstPoint.X, dy = lastPoint.Y - firstPoint.Y;
                            if (line.Count > 2 && Math.Sqrt(dx * dx + dy * dy) <= minDistance)
                                line[line.Count - 1] = firstPoint;
                            result.AddPart(line.ToArray());
                        }
                    }
                }
            }
            foreach (long start in next.Keys)
            {
                if (visited.Contains(start))
                    continue;
                var ring = _Trace(grid, values, next, via, visited, start, width, minDistance);
                if (ring.Count < 3)
                    continue;
                if (!isArea)
                    ring.Add(ring[0]);
                result.AddPart(ring.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Проходит цепочку отрезков от start, пропуская точки ближе minDistance к предыдущей.
        /// Для кольца последняя точка, совпадающая с первой, также отбрасывается.
        /// </summary>
        private static List<PointD> _Trace(IGrid grid, double[,] values, Dictionary<long, long> next, Dictionary<long, PointD> via,
            HashSet<long> visited, long start, int width, double minDistance)
        {
            var points = new List<PointD>();
            long key = start;
            long nextKey;
            PointD viaPoint;
            while (visited.Add(key))
            {
                var point = _GetCrossing(grid, values, key, width);
                if (points.Count == 0 || _Distance(points[points.Count - 1], point) > minDistance)
                    points.Add(point);
                if (via.TryGetValue(key, out viaPoint) && _Distance(points[points.Count - 1], viaPoint) > minDistance)
                    points.Add(viaPoint);
                if (!next.TryGetValue(key, out nextKey))
                    break;
                key = nextKey;
            }
            if (key == start && points.Count > 1 && _Distance(points[points.Count - 1], points[0]) <= minDistance)
                points.RemoveAt(points.Count - 1);
            return points;
        }

        /// <summary>
        /// Квадрат у края сетки (узлы рамки лежат на шаг за краем, пересечения с ними - на границе экстента).
        /// Чтобы область шла по границе экстента, отрезок проводится через угол экстента (угловой квадрат)
        /// или через проекцию внутреннего пересечения на границу (боковой квадрат).
        /// </summary>
        private static void _AddBorderPoint(IGrid grid, double[,] values, Dictionary<long, PointD> via,
            int i, int j, int rows, int cols, long exitKey, long entryKey, int width)
        {
            var exit = _GetCrossing(grid, values, exitKey, width);
            var entry = _GetCrossing(grid, values, entryKey, width);
            bool isRowBorder = i == 0 || i == rows;
            bool isColBorder = j == 0 || j == cols;
            if (isRowBorder && isColBorder)
            {
                // Угол экстента - центр углового квадрата
                var p0 = grid.GetPoint(grid.StartRow + i - 1, grid.StartCol + j - 1);
                var p2 = grid.GetPoint(grid.StartRow + i, grid.StartCol + j);
                via[exitKey] = new PointD((p0.X + p2.X) * 0.5, (p0.Y + p2.Y) * 0.5);
                return;
            }
            bool isExitOnBorder = _IsBorderEdge(exitKey, rows, cols, width);
            if (isExitOnBorder == _IsBorderEdge(entryKey, rows, cols, width))
                return;
            // Проекция внутреннего пересечения на границу, на которой лежит другое пересечение
            var border = isExitOnBorder ? exit : entry;
            var inner = isExitOnBorder ? entry : exit;
            via[exitKey] = isRowBorder ? new PointD(inner.X, border.Y) : new PointD(border.X, inner.Y);
        }

        /// <summary>
        /// Ребро соединяет узел сетки с узлом рамки
        /// </summary>
        private static bool _IsBorderEdge(long key, int rows, int cols, int width)
        {
            long node = key >> 1;
            int i = (int)(node / width);
            int j = (int)(node % width);
            int i2 = (key & 1) == 0 ? i : i + 1;
            int j2 = (key & 1) == 0 ? j + 1 : j;
            return i == 0 || j == 0 || i2 == rows + 1 || j2 == cols + 1;
        }

        /// <summary>
        /// Ключ ребра k квадрата с левым нижним узлом (i, j): 0 - нижнее, 1 - правое, 2 - верхнее, 3 - левое.
        /// Четные ключи - горизонтальные ребра, нечетные - вертикальные; ребро задается своим начальным узлом.
        /// </summary>
        private static long _GetEdgeKey(int i, int j, int k, int width)
        {
            switch (k)
            {
                case 0:
                    return ((long)i * width + j) * 2;
                case 1:
                    return ((long)i * width + j + 1) * 2 + 1;
                case 2:
                    return ((long)(i + 1) * width + j) * 2;
                default:
                    return ((long)i * width + j) * 2 + 1;
            }
        }

        /// <summary>
        /// Точка пересечения ребра с уровнем: линейная интерполяция между центрами ячеек; если одно из
        /// значений не конечно (рамка, NaN, бесконечность) - середина ребра.
        /// </summary>
        private static PointD _GetCrossing(IGrid grid, double[,] values, long key, int width)
        {
            long node = key >> 1;
            int i = (int)(node / width);
            int j = (int)(node % width);
            int i2 = i, j2 = j;
            if ((key & 1) == 0)
                j2++;
            else
                i2++;
            double a = values[i, j];
            double b = values[i2, j2];
            double t = 0.5;
            if (!double.IsNaN(a) && !double.IsNaN(b) && !double.IsInfinity(a) && !double.IsInfinity(b) && a != b)
                t = a / (a - b);
            var p1 = grid.GetPoint(grid.StartRow + i - 1, grid.StartCol + j - 1);
            var p2 = grid.GetPoint(grid.StartRow + i2 - 1, grid.StartCol + j2 - 1);
            return new PointD(p1.X + (p2.X - p1.X) * t, p1.Y + (p2.Y - p1.Y) * t);
        }

        private static double _Distance(PointD a, PointD b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
