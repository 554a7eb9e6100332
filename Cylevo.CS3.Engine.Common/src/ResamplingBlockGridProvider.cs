using System;
using System.Collections.Concurrent;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.BaseClasses;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Пересэмплирование блоков растра
    /// </summary>
    public class ResamplingBlockGridProvider : BlockGridFCachingProviderBase
    {
        #region Constants

        /// <summary>
        /// Размер блока по умолчанию
        /// </summary>
        public const int DefaultBlockSize = 256;
        /// <summary>
        /// Размер кэша по умолчанию
        /// </summary>
        public const int DefaultCacheSize = 32000000;

        #endregion


        #region Properties

        /// <summary>
        /// Оригинальный растр
        /// </summary>
        public IGridF OriginalGrid { get; set; }

        /// <summary>
        /// Шаг растра
        /// </summary>
        public double GridStep { get; set; }

        /// <summary>
        /// Значение по умолчанию (если точка за пределами грида)
        /// </summary>
        public float NoDataValue { get; set; }

        /// <summary>
        /// Размер блока
        /// </summary>
        public int BlockSize { get; set; } = DefaultBlockSize;

        #endregion

        #region .ctor

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="originalGrid">Оригинальный грид</param>
        /// <param name="gridStep">Шаг</param>
        /// <param name="blockSize">Размер блока</param>
        /// <param name="cacheSize">Размер кэша</param>
        public ResamplingBlockGridProvider(IGridF originalGrid, double gridStep, int blockSize = DefaultBlockSize, int cacheSize = DefaultCacheSize)
            : base(blockSize, cacheSize)
        {
            // The step is a divisor in GetBounds, so zero or a negative value is rejected.
            if (gridStep <= 0.0)
                throw new ArgumentOutOfRangeException("gridStep");
            OriginalGrid = originalGrid;
            GridStep = gridStep;
            BlockSize = blockSize;
            // Output cells are in the same coordinate system as the source grid.
            this.CoordinateSystemCode = originalGrid.CoordinateSystemCode;
        }

        #endregion

        /// <summary>
        /// Получение блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        public override double[,] GetBlock(int startRow, int startCol)
        {
            var res = base.GetBlock(startRow, startCol);
            // A null from the cache means a miss, so the block is resampled here.
            return res ?? GetBlockData(startRow, startCol);
        }

        /// <summary>
        /// Получение блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        public override float[,] GetBlockF(int startRow, int startCol)
        {
            var res = base.GetBlockF(startRow, startCol);
            return res ?? GetBlockDataF(startRow, startCol);
        }

        /// <summary>
        /// Границы
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        /// <param name="endRow">Конечная строка</param>
        /// <param name="endCol">Конечная колонка</param>
        public override void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            if (OriginalGrid.Extent.IsFinite)
            {
                ExtentD exn = OriginalGrid.Extent;
                // Row and column indices are absolute multiples of GridStep from 0, not offsets
                // from the extent origin. For example, YMin=1025 with step 50 gives row 21.
                startRow = (int)Math.Round(exn.YMin / GridStep);
                startCol = (int)Math.Round(exn.XMin / GridStep);
                endRow = (int)Math.Round(exn.YMax / GridStep);
                endCol = (int)Math.Round(exn.XMax / GridStep);
            }
            else
            {
                // Used for an infinite extent. The margin is kept inside int range so that
                // neighbour offsets do not overflow.
                startRow = -2000000000; //чтобы операции +/-2 не переполняли
                startCol = -2000000000;
                endRow = 2000000000;
                endCol = 2000000000;
            }
        }

        /// <summary>
        /// Является ли растр автоматически расширяемым
        /// </summary>
        public override bool IsAutoExpand()
        {
            return OriginalGrid.IsAutoExpand;
        }

        /// <summary>
        /// Получить шаг растра
        /// </summary>
        public double GetStep()
        {
            return GridStep;
        }

        /// <summary>
        /// Данные блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        protected virtual double[,] GetBlockData(int startRow, int startCol)
        {
            var result = new double[BlockSize, BlockSize];
            IGrid grid = OriginalGrid;
            for (int i = 0; i < BlockSize; i++)
            {
                for (int j = 0; j < BlockSize; j++)
                {
                    // Cell (row, col) samples the point (col*step, row*step), with rows on Y and
                    // columns on X.
                    result[i, j] = grid.TryGetBilinear((startCol + j) * GridStep, (startRow + i) * GridStep) ?? NoDataValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Данные блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        protected virtual float[,] GetBlockDataF(int startRow, int startCol)
        {
            var result = new float[BlockSize, BlockSize];
            for (int i = 0; i < BlockSize; i++)
            {
                for (int j = 0; j < BlockSize; j++)
                {
                    // A failed read of a cell gives NoDataValue instead of failing the whole
                    // block.
                    try
                    {
                        result[i, j] = OriginalGrid.TryGetBilinear((startCol + j) * GridStep, (startRow + i) * GridStep) ?? NoDataValue;
                    }
                    catch
                    {
                        result[i, j] = NoDataValue;
                    }
                }
            }
            return result;
        }
    }
}
