/*
 * Base for block grid providers that keeps a direct-mapped cache of double blocks. ReleaseBlock
 * stores a block in the slot chosen by hashing its block coordinates and overwrites the previous
 * occupant. GetBlock returns the block only while that slot still holds the same start row and
 * column. A null from GetBlock is a miss that derived classes answer by reading the block
 * themselves. Modified blocks cannot be handed back.
 */
using Cylevo.InterMap.Grids;
using System;

namespace Cylevo.InterMap.Grids.BaseClasses
{
    public abstract class BlockGridCachingProviderBase : IBlockGridProvider
    {
        #region Nested types

        protected enum BlockStates
        {
            Empty,
            Valid,
            Used,
            Modified
        }

        #endregion

        #region Constants

        /// <summary>
        /// Multipliers that combine the block row and column indices into one hash.
        /// </summary>
        private const int FIRST_MAGIC_NUMBER = 291;
        private const int SECOND_MAGIC_NUMBER = 33737;

        #endregion

        #region Nested types

        protected struct CachedBlock
        {
            public int Row;
            public int Col;
            public double[,] Data;
            public BlockStates State;
        }

        #endregion

        #region Fields

        private CachedBlock[] _Cache;
        private int _BitShift;

        protected int BlockSize { get; private set; }

        protected virtual int CoordinateSystemCode { get; set; }

        #endregion

        #region Construction

        protected BlockGridCachingProviderBase(int blockSize, int cacheSize)
        {
            this.BlockSize = blockSize;
            _BitShift = CeilLog2(blockSize);

            // Определяем размер кеша
            int blockByteSize = blockSize * blockSize * sizeof(double);
            // cacheSize is a byte budget turned into a power-of-two slot count. With blockSize 32
            // and cacheSize 1000000, a block takes 32*32*8 = 8192 bytes, 1000000 / 8192 = 122,
            // CeilLog2(122) = 7, so there are 128 slots. A budget smaller than one block gives 0
            // and a single slot.
            int cacheCount = CeilLog2(cacheSize / blockByteSize);
            int cacheLength = 1 << cacheCount;

            // Выделяем кеш
            _Cache = new CachedBlock[cacheLength];
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// With a shift of 5, row 64 and col 96 give 291*2 + 33737*3 = 101793, and masking with 127
        /// selects slot 33. A negative row gives a negative hash, but the mask still yields a valid
        /// index.
        /// </summary>
        protected int GetBlockHashCode(int row, int col)
        {
            return FIRST_MAGIC_NUMBER * (row >> _BitShift) + SECOND_MAGIC_NUMBER * (col >> _BitShift);
        }

        /// <summary>
        /// Returns the smallest i with 2^i &gt;= n: 0 and 1 give 0, 122 gives 7, and anything above
        /// 2^30 gives 31.
        /// </summary>
        protected int CeilLog2(int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");

            for (int i = 0; i < 31; i++)
            {
                int mask = 1 << i;
                if (mask >= n)
                    return i;
            }

            return 31;
        }

        #endregion

        #region Implementation of ISpatialRaster<double>

        public virtual double[,] GetBlock(int startRow, int startCol)
        {
            // Поиск блока в кеше
            int blockHashCode = GetBlockHashCode(startRow, startCol);
            // The cache length is a power of two, so the mask works as hash modulo length. The
            // Data check below stops an untouched slot, whose Row and Col default to 0, from
            // matching block (0,0). A hit returns the cached array itself.
            var cachedBlock = _Cache[blockHashCode & (_Cache.Length - 1)];

            // Проверяем занятость и соответствие ячейки кеша блоку
            if (cachedBlock.Row == startRow && cachedBlock.Col == startCol && cachedBlock.Data != null)
            {
                // Нашли блок
                return cachedBlock.Data;
            }

            return null;
        }

        #endregion

        #region Estension methods

        public virtual void ReleaseBlock(int startRow, int startCol, double[,] blockData, bool isModified)
        {
            int blockHashCode = GetBlockHashCode(startRow, startCol);

            // A modified block always throws: InvalidOperationException while IsReadonly is true,
            // as it is by default, and NotSupportedException otherwise.
            if (isModified)
            {
                if (IsReadonly())
                    throw new InvalidOperationException();
                else
                    throw new NotSupportedException();
            }

            var cachedBlock = new CachedBlock
            {
                Row = startRow,
                Col = startCol,
                State = BlockStates.Valid,
                Data = blockData
            };

            _Cache[blockHashCode & (_Cache.Length - 1)] = cachedBlock;
        }

        public virtual bool IsReadonly()
        {
            return true;
        }

        public virtual void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            startRow = 0;
            startCol = 0;
            endRow = 0;
            endCol = 0;
        }

        public virtual bool IsAutoExpand()
        {
            return true;
        }

        int IBlockGridProvider.GetCoordinateSystemCode()
        {
            return CoordinateSystemCode;
        }

        int IBlockGridProvider.GetBlockSize()
        {
            return BlockSize;
        }

        /// <summary>
        /// Callers lock on the provider instance itself.
        /// </summary>
        public object GetSyncRoot()
        {
            return this;
        }

        #endregion
    }
}
