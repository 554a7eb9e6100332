using System;
using Cylevo.InterMap.Grids;
namespace Cylevo.CS3.Engine.FloodZone;

/// <summary>
/// Сглаживающий фильтр со взвешенными точками.
/// </summary>
/// <remarks>
/// Возможно, Weighted Line Averaging Smoothing.
/// </remarks>
internal class WeightedSmoothFilter
{
    /// <summary>
    /// Сглаживает данные в растре.
    /// </summary>
    /// <param name="grid">Растр для сглаживания.</param>
    /// <param name="smoothRadius">Радиус сглаживания в ячейках растра.</param>
    public void Smooth(IGridF grid, double smoothRadius)
    {
        // Row and column bounds are half-open: EndRow and EndCol are excluded.
        int height = grid.EndRow - grid.StartRow, width = grid.EndCol - grid.StartCol;
        float[,] weightGrid = new float[height, width];
        for (int row = grid.StartRow; row < grid.EndRow; row++)
        {
            for (int col = grid.StartCol; col < grid.EndCol; col++)
            {
                double val = grid[row, col];
                // NaN and infinite cells get zero weight so they do not feed their neighbours, yet
                // they are filled wherever valid cells lie within reach.
                if (double.IsNaN(val) || double.IsInfinity(val))
                    weightGrid[row - grid.StartRow, col - grid.StartCol] = 0f;
                else
                    weightGrid[row - grid.StartRow, col - grid.StartCol] = 1f;
            }
        }
        // The radius is converted to cells using StepX only, so cells are assumed square.
        _DoSmooth(grid, weightGrid, smoothRadius / grid.StepX);
    }
    /// <summary>
    /// Сглаживает данные в растре с использованием аняльтической функции весов.
    /// </summary>
    /// <param name="grid">Растр для сглаживания.</param>
    /// <param name="weightFunc">Аналитическая функция веса (значение в 0 - это, как правило, недефинированное значение).</param>
    /// <param name="smoothRadius">Радиус сглаживания в ячейках растра.</param>
    public void Smooth(IGridF grid, Func<double, double> weightFunc, double smoothRadius)
    {
        int height = grid.EndRow - grid.StartRow, width = grid.EndCol - grid.StartCol;
        float[,] weightGrid = new float[height, width];
        for (int row = grid.StartRow; row < grid.EndRow; row++)
        {
            for (int col = grid.StartCol; col < grid.EndCol; col++)
            {
                double val = grid[row, col];
                weightGrid[row - grid.StartRow, col - grid.StartCol] = (float)weightFunc(val);
            }
        }
        _DoSmooth(grid, weightGrid, smoothRadius / grid.StepX);
    }
    /// <summary>
    /// Сглаживает данные в растре с использованием табличной функции весов.
    /// </summary>
    /// <param name="grid">Растр для сглаживания.</param>
    /// <param name="weightFunc">Табличная функция веса (значение в 0 - это, как правило, недефинированное значение).</param>
    /// <param name="smoothRadius">Радиус сглаживания в ячейках растра.</param>
    public void Smooth(IGridF grid, Func<int, int, double, double> weightFunc, double smoothRadius)
    {
        int height = grid.EndRow - grid.StartRow, width = grid.EndCol - grid.StartCol;
        float[,] weightGrid = new float[height, width];
        for (int row = grid.StartRow; row < grid.EndRow; row++)
        {
            for (int col = grid.StartCol; col < grid.EndCol; col++)
            {
                double val = grid[row, col];
                weightGrid[row - grid.StartRow, col - grid.StartCol] = (float)weightFunc(row, col, val);
            }
        }
        _DoSmooth(grid, weightGrid, smoothRadius / grid.StepX);
    }
    /// <summary>
    /// Сглаживает данные в растре.
    /// </summary>
    /// <param name="grid">Растр для сглаживания.</param>
    /// <param name="weightGrid">Растр весов (значение в 0 - это, как правило, недефинированное значение).</param>
    /// <param name="smoothRadius">Радиус сглаживания в ячейках растра.</param>
    private static void _DoSmooth(IGridF grid, float[,] weightGrid, double smoothRadius)
    {
        //Высота и ширина растра.
        int height = grid.EndRow - grid.StartRow, width = grid.EndCol - grid.StartCol;
        //Вычиляем радиус фильтра
        int rad = (int)Math.Ceiling(2d * smoothRadius);
        //Подготовка весовой функции
        float[] filter = _PrepareFilter(smoothRadius, rad);
        //Временные массивы должны вмещать как строку, так и колонку растра.
        int tmpArrSize = Math.Max(width, height);
        // The buffers are reused for every row and column to avoid allocating on each line.
        float[] srcArr = new float[tmpArrSize], dstArr = new float[tmpArrSize], tmpWeigth = new float[tmpArrSize], tmpDstWeight = new float[tmpArrSize];
        //Начальные индексы
        int startRow = grid.StartRow;
        int startCol = grid.StartCol;
        //Обрабатываем по строкам
        for (int row = 0; row < height; row++)
        {
            //Копируем ряд и его веса в один массив подряд
            for (int col = 0; col < width; col++)
            {
                float weight = weightGrid[row, col];
                // A cell whose weight is zero or negative is removed from the sum, together with
                // its value.
                if (weight > 0)
                {
                    srcArr[col] = grid[startRow + row, startCol + col];
                    tmpWeigth[col] = weight;
                }
                else
                {
                    srcArr[col] = 0f;
                    tmpWeigth[col] = 0f;
                }
            }
            //Сглаживаем обрабатываемый массив
            _FilterArray(srcArr, dstArr, tmpWeigth, tmpDstWeight, filter, width, rad);
            //Копируем результат обратно
            for (int col = 0; col < width; col++)
            {
                if (tmpDstWeight[col] > 0)
                    grid[startRow + row, startCol + col] = dstArr[col];
                // Row-pass result weights replace the input weights, so the column pass treats
                // cells filled by the row pass as valid, which makes the filter separable.
                weightGrid[row, col] = tmpDstWeight[col];
            }
        }
        //Обрабатываем по колонкам
        for (int col = 0; col < width; ++col)
        {
            //Копируем колонку и ее веса в один массив подряд
            for (int row = 0; row < height; ++row)
            {
                float weight = weightGrid[row, col];
                if (weight > 0)
                {
                    srcArr[row] = grid[startRow + row, startCol + col];
                    tmpWeigth[row] = weight;
                }
                else
                {
                    srcArr[row] = 0f;
                    tmpWeigth[row] = 0f;
                }
            }
            //Сглаживаем обрабатываемый массив
            _FilterArray(srcArr, dstArr, tmpWeigth, tmpDstWeight, filter, height, rad);
            //Копируем результат обратно
            for (int row = 0; row < height; ++row)
            {
                // Cells with no valid neighbour within the kernel keep their original value.
                if (tmpDstWeight[row] > 0)
                    grid[startRow + row, startCol + col] = dstArr[row];
            }
        }
    }
    /// <summary>
    /// Подготавливает весовую функцию для сглаживания.
    /// </summary>
    /// <param name="xRadius">Радиус сглаживания в ячейках.</param>
    /// <param name="rad">Размер ядра фильтра.</param>
    /// <returns>Массив для применения в качестве сглаживающего ядра.</returns>
    private static float[] _PrepareFilter(double xRadius, int rad)
    {
        float[] filter = new float[rad + 1 + rad];
        for (int i = -rad; i <= rad; i++)
            filter[rad + i] = (float)(0.5 + 0.5 * Math.Cos(Math.PI * i / (2.0 * xRadius)));
        //Нормируем ядро так, чтобы сумма весов была равна единице.
        double filterSum = 0f;
        for (int i = -rad; i <= rad; i++)
            filterSum += filter[rad + i];
        for (int i = -rad; i <= rad; i++)
            filter[rad + i] /= (float)filterSum;
        return filter;
    }
    /// <summary>
    /// Сглаживает массив.
    /// </summary>
    /// <param name="src">Исходный массив.</param>
    /// <param name="dst">Сглаженный массив.</param>
    /// <param name="srcW">Исходный массив весов.</param>
    /// <param name="dstW">Сглаженный массив весов.</param>
    /// <param name="filter">Ядро фильтра сглаживания.</param>
    /// <param name="size">Размер массива.</param>
    /// <param name="rad">Радиус ядра фильтра сглаживания.</param>
    private static void _FilterArray(float[] src, float[] dst, float[] srcW, float[] dstW, float[] filter, int size, int rad)
    {
        for (int i = 0; i < size; i++)
        {
            // Сумма взвешанных в ядре значений
            double sum = 0;
            //Веса
            double wsum = 0;
            //Бежим по всем Х
            int si = -rad;
            int fi = rad + 1;
            //Если ядро вылезает за границу, то обрезам по границе.
            if (i + si < 0) si = -i;
            // The kernel is clipped at the array ends rather than padded; dividing by wsum makes
            // up for the missing taps.
            if (i + fi > size) fi = size - i;
            for (int fk = si; fk < fi; fk++)
            {
                //Весовая формула. Вес частного равен весу сглаживания установленному для точека
                //rotated by the filter weight
                double w = srcW[i + fk] * filter[rad + fk];
                if (w > 0d)
                    sum += src[i + fk] * w;
                wsum += w;
            }
            //Если веса вменяемы, резльтат не равен None, в противном случае результат не определен
            if (wsum > 0d)
            {
                dst[i] = (float)(sum / wsum);
                // Keeping the total weight lets the following pass take into account how much
                // valid data supported this value.
                dstW[i] = (float)wsum;
            }
            else
            {
                dst[i] = 0f;
                dstW[i] = 0f;
            }
        }
    }
}
