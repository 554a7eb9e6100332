/*
 * Supplies blocks of an IReliefService's matrix to a block grid, using the same cache-first
 * pattern as the geo-service provider. The grid step comes from the service, read on first need
 * and then kept in _GridStep. Bounds and auto-expansion follow the service's extent: a finite
 * extent gives cell bounds rounded from it, otherwise the grid is open-ended. Float blocks always
 * have BlockSize by BlockSize cells.
 */
using System;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.BaseClasses;

namespace Cylevo.CS3.Engine.Common
{
    public class ReliefServiceBlockGridProvider : BlockGridFCachingProviderBase
    {
        public const int DefaultBlockSize = 256;
        public const int DefaultCacheSize = 32000000;

        #region Constructors

        public ReliefServiceBlockGridProvider(IReliefService reliefService = null, int blockSize = DefaultBlockSize,
            int cacheSize = DefaultCacheSize) : base(blockSize, cacheSize)
        {
            ReliefService = reliefService;
            // The provider's own BlockSize property sizes both service requests and float blocks,
            // so it is set from the same argument passed to the base.
            BlockSize = blockSize;
        }

        #endregion

        public IReliefService ReliefService { get; set; }

        public int BlockSize { get; set; } = DefaultBlockSize;

        public GeoLayerType GeoLayerType { get; set; }

        public float NoDataValue { get; set; }

        #region override IBlockGridFProvider members

        public override double[,] GetBlock(int startRow, int startCol)
        {
            var block = base.GetBlock(startRow, startCol);
            if (block != null)
                return block;

            return _GetBlockDataFromService(startRow, startCol);
        }

        public override float[,] GetBlockF(int startRow, int startCol)
        {
            var block = base.GetBlockF(startRow, startCol);
            if (block != null)
                return block;

            var data = _GetBlockDataFromService(startRow, startCol);

            // Unlike GetBlock, this path never returns null: a null service matrix yields a block
            // filled entirely with NoDataValue. When data is present, it is read as at least
            // BlockSize by BlockSize.
            block = new float[BlockSize, BlockSize];
            for (var i = 0; i < BlockSize; i++)
                for (var j = 0; j < BlockSize; j++)
                {
                    var value = data != null ? (float)data[i, j] : float.NaN;
                    // NaN from the service, or a block outside the relief, gets NoDataValue, so
                    // float grids get the marker the caller chose.
                    if (Single.IsNaN(value))
                        value = NoDataValue;
                    block[i, j] = value;
                }

            return block;
        }

        public override void ReleaseBlock(int startRow, int startCol, float[,] blockData, bool isModified)
        {
            base.ReleaseBlock(startRow, startCol, blockData, isModified);
        }
        #endregion 
        #region AGridProvider members
        /// <summary>
        /// Zero means not read yet; the service's GridStep is fetched once and reused by GetBounds
        /// and block requests, so later changes on the service are not seen.
        /// </summary>
        double _GridStep = 0;
        public override void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            if (_GridStep == 0)
                _GridStep = ReliefService.GridStep;

            var extent = ReliefService.GetExtent();
            if (extent.IsFinite)
            {
                // Example: YMin 1000 with step 50 gives startRow 20. Math.Round rounds halves to
                // even, so 2.5 becomes 2.
                startRow = (int)Math.Round(extent.YMin / _GridStep);
                startCol = (int)Math.Round(extent.XMin / _GridStep);
                endRow = (int)Math.Round(extent.YMax / _GridStep);
                endCol = (int)Math.Round(extent.XMax / _GridStep);
            }
            else
            {
                startRow = -2000000000;
                startCol = -2000000000;
                endRow = 2000000000;
                endCol = 2000000000;
            }
        }

        /// <summary>
        /// Auto-expansion is reported only for a finite extent, matching the branch in GetBounds;
        /// the extent is fetched from the service on every call.
        /// </summary>
        public override bool IsAutoExpand()
        {
            return this.ReliefService.GetExtent().IsFinite;
        }

        #endregion

        #region Implementation private

        private double[,] _GetBlockDataFromService(int startRow, int startCol)
        {
            if (_GridStep == 0)
                _GridStep = ReliefService.GridStep;

            SpatialMatrixProperties spatialProps = new SpatialMatrixProperties();
            // Same cell-to-extent mapping as the geo provider: columns scale to X and rows to Y,
            // each block covering BlockSize × _GridStep units per side. No coordinate system code
            // is set on these properties.
            spatialProps.Extent = new ExtentD(startCol * _GridStep, startRow * _GridStep, (startCol + BlockSize) * _GridStep, (startRow + BlockSize) * _GridStep, 0);
            spatialProps.SizeX = BlockSize;
            spatialProps.SizeY = BlockSize;
            // Result waits for the async call; a null matrix makes this return null, which
            // GetBlockF turns into a NoDataValue block.
            var grid =ReliefService.ReliefMatrixAsync(spatialProps).Result; 
            if (grid == null)
                return null;

            return grid.Data;
        }

        #endregion
    }
}
