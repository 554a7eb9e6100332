/*
 * Supplies grid blocks for a block grid by asking an IGeoService for a covering matrix of one
 * layer. A block request first tries the caching base class. When that yields null, it builds an
 * extent from the block's row, column, BlockSize and GridStep, then waits on the service call.
 * GeoService, GeoLayerType, CoordinateSystemCode and GridStep must be set before blocks are
 * requested, as the GeoServiceExtensions factories do.
 */
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.BaseClasses;

namespace Cylevo.CS3.Engine.Common
{
    public class GeoServiceBlockGridProvider : BlockGridFCachingProviderBase
    {
        #region Constructors

        public GeoServiceBlockGridProvider(IGeoService geoService = null, int blockSize = DefaultBlockSize,
            int cacheSize = DefaultCacheSize) : base(blockSize, cacheSize)
        {
            GeoService = geoService;
        }

        #endregion

        #region override IBlockGridFProvider members

        public override double[,] GetBlock(int startRow, int startCol)
        {
            double[,] block = base.GetBlock(startRow, startCol);
            if (block != null)
                return block;

            return this._GetBlockDataFromService(startRow, startCol);
        }

        public override void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            // The bounds are ±2,000,000,000 cells, so the grid is treated as having no edge and
            // any row or column can be requested.
            startRow = -2000000000;
            startCol = -2000000000;
            endRow = 2000000000;
            endCol = 2000000000;
        }

        public override float[,] GetBlockF(int startRow, int startCol)
        {
            float[,] block = base.GetBlockF(startRow, startCol);
            if (block != null)
                return block;

            // Float blocks come from the same double data, copied cell by cell with a narrowing
            // cast; a null service result gives a null block here.
            double[,] data = this._GetBlockDataFromService(startRow, startCol);
            if (data == null)
                return null;

            int rows = data.GetLength(0);
            int cols = data.GetLength(1);
            block = new float[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    block[i, j] = (float)data[i, j];

            return block;
        }

        private double[,] _GetBlockDataFromService(int startRow, int startCol)
        {
            var spatialProps = new SpatialMatrixProperties();
            // Columns map to X and rows to Y. Example: startRow 512, startCol 256, BlockSize 256,
            // GridStep 50 gives X 12800 to 25600 and Y 25600 to 38400. Extent is set before SizeX
            // and SizeY because those setters compute the steps from the extent present at that
            // moment.
            spatialProps.Extent = new ExtentD(startCol * this.GridStep, startRow * this.GridStep,
                (startCol + this.BlockSize) * this.GridStep, (startRow + this.BlockSize) * this.GridStep, 0);
            spatialProps.SizeX = this.BlockSize;
            spatialProps.SizeY = this.BlockSize;
            spatialProps.CoordSystemCode = this.CoordinateSystemCode;
            // Result blocks until the service task finishes; a null matrix gives null through the
            // ?. operator.
            return this.GeoService.Covering(this.GeoLayerType, spatialProps).Result?.Data;
        }

        #endregion

        public IGeoService GeoService { get; set; }

        public int CoordinateSystemCode { get; set; }

        public GeoLayerType GeoLayerType { get; set; }

        public string LayerName { get; set; }

        public const double DefaultGridStep = 50;
        public const int DefaultBlockSize = 256;
        public const int DefaultCacheSize = 32000000;
        public double GridStep { get; set; } = DefaultGridStep;
    }
}
