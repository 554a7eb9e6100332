/*
 * Adds a second direct-mapped cache for float blocks beside the inherited double cache, using the
 * same slot hashing; the two caches are filled and searched independently. Sizing counts 4-byte
 * cells, so the same budget gives more slots. With blockSize 32 and cacheSize 1000000, a block
 * takes 4096 bytes, 244 blocks fit, CeilLog2 gives 8, so there are 256 slots. The explicit
 * IBlockGridFProvider members route to the virtual float methods so that subclass overrides apply.
 */
using Cylevo.InterMap.Grids;
using System;

namespace Cylevo.InterMap.Grids.BaseClasses
{
    public abstract class BlockGridFCachingProviderBase : BlockGridCachingProviderBase, IBlockGridFProvider
    {
        protected struct CachedBlockF
        {
            public int Row;
            public int Col;
            public float[,] Data;
            public BlockStates State;
        }
        #region Fields

        private CachedBlockF[] _CacheF;

        #endregion

        #region Construction

        protected BlockGridFCachingProviderBase(int blockSize, int cacheSize)
            : base(blockSize, cacheSize)
        {
            // Определяем размер кеша
            int blockByteSize = blockSize * blockSize * sizeof(float);
            int cacheCount = CeilLog2(cacheSize / blockByteSize);
            int cacheLength = 1 << cacheCount;

            // Выделяем кеш
            _CacheF = new CachedBlockF[cacheLength];
        }

        #endregion

        #region Implementation of ISpatialRaster<double>

        public virtual float[,] GetBlockF(int startRow, int startCol)
        {
            // Поиск блока в кеше
            int blockHashCode = GetBlockHashCode(startRow, startCol);
            // With no Data check here, an untouched slot matches block (0,0) but returns its null
            // Data, which callers treat as a miss.
            var cachedBlock = _CacheF[blockHashCode & (_CacheF.Length - 1)];

            // Проверяем занятость и соответствие ячейки кеша блоку
            if (cachedBlock.Row == startRow && cachedBlock.Col == startCol)
            {
                // Нашли блок
                return cachedBlock.Data;
            }

            return null;
        }

        #endregion

        #region Estension methods

        /// <summary>
        /// An overload rather than an override of ReleaseBlock, chosen by the float array type; it
        /// follows the same rules as the double version.
        /// </summary>
        public virtual void ReleaseBlock(int startRow, int startCol, float[,] blockData, bool isModified)
        {
            int blockHashCode = GetBlockHashCode(startRow, startCol);

            if (isModified)
            {
                if (IsReadonly())
                    throw new InvalidOperationException();
                else
                    throw new NotSupportedException();
            }

            var cachedBlock = new CachedBlockF
            {
                Row = startRow,
                Col = startCol,
                State = BlockStates.Valid,
                Data = blockData
            };

            _CacheF[blockHashCode & (_CacheF.Length - 1)] = cachedBlock;
        }

        #endregion

        #region Implementation of IBlockGridFProvider

        float[,] IBlockGridFProvider.GetBlock(int startRow, int startCol)
        {
            // Dispatches through the virtual GetBlockF so that a subclass's file reading is used.
            return this.GetBlockF(startRow, startCol);
        }

        int IBlockGridFProvider.GetBlockSize()
        {
            return BlockSize;
        }

        int IBlockGridFProvider.GetCoordinateSystemCode()
        {
            return CoordinateSystemCode;
        }

        #endregion
    }
}
