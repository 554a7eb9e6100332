using System.Collections.Generic;

namespace Cylevo.InterMap.Grids.Implementation
{
    /// <summary>
    /// Хранилище блоков сетки в памяти. Отсутствующий блок создается при первом обращении и
    /// заполняется значением <see cref="DefaultValue"/>.
    /// </summary>
    public class BlockGridStorage : IBlockGridProvider
    {
        private readonly Dictionary<long, double[,]> _Blocks = new Dictionary<long, double[,]>();
        private readonly int _BlockSize;
        private readonly bool _IsAutoExpand;
        private readonly int _StartRow, _StartCol, _EndRow, _EndCol;

        /// <summary>
        /// Создает автоматически расширяемое хранилище
        /// </summary>
        /// <param name="blockSize">Размер стороны блока</param>
        public BlockGridStorage(int blockSize)
        {
            _BlockSize = blockSize;
            _IsAutoExpand = true;
        }

        /// <summary>
        /// Создает хранилище с фиксированными границами (в индексах ячеек, конец не включается)
        /// </summary>
        public BlockGridStorage(int startRow, int startCol, int endRow, int endCol, int blockSize)
        {
            _BlockSize = blockSize;
            _StartRow = startRow;
            _StartCol = startCol;
            _EndRow = endRow;
            _EndCol = endCol;
        }

        /// <summary>
        /// Значение ячеек новых блоков
        /// </summary>
        public double DefaultValue { get; set; }

        /// <summary>
        /// Система координат сетки
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        public double[,] GetBlock(int startRow, int startCol)
        {
            long key = ((long)startRow << 32) | (uint)startCol;
            double[,] block;
            if (!_Blocks.TryGetValue(key, out block))
            {
                block = GridBlockPool.AllocateBlock(_BlockSize);
                if (DefaultValue != 0)
                {
                    for (int i = 0; i < _BlockSize; i++)
                        for (int j = 0; j < _BlockSize; j++)
                            block[i, j] = DefaultValue;
                }
                _Blocks.Add(key, block);
            }
            return block;
        }

        /// <summary>
        /// Блоки хранятся по ссылке, поэтому изменения уже находятся в хранилище
        /// </summary>
        public void ReleaseBlock(int startRow, int startCol, double[,] blockData, bool isModified)
        {
        }

        public void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            startRow = _StartRow;
            startCol = _StartCol;
            endRow = _EndRow;
            endCol = _EndCol;
        }

        public int GetBlockSize()
        {
            return _BlockSize;
        }

        public bool IsReadonly()
        {
            return false;
        }

        public bool IsAutoExpand()
        {
            return _IsAutoExpand;
        }

        public int GetCoordinateSystemCode()
        {
            return CoordinateSystemCode;
        }

        public object GetSyncRoot()
        {
            return this;
        }

        public override string ToString()
        {
            return string.Format("{0} blocks", _Blocks.Count);
        }
    }
}
