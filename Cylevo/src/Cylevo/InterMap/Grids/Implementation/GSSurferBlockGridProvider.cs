/*
 * Serves square blocks from a binary grid file identified by a four-byte signature. The
 * constructor opens the file for shared reading and parses the header, which fixes the grid size,
 * Step and Extent. GetBlock and GetBlockF try the inherited caches first; on a miss they seek to
 * each row of the block and read its 4-byte cells. They do not store what they read, so a block
 * enters a cache only when handed back through ReleaseBlock. The stream stays open until Close or
 * Dispose.
 */
using System;
using System.IO;

using Cylevo.InterMap.Grids.BaseClasses;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Implementation
{
    internal class GSSurferBlockGridProvider : BlockGridFCachingProviderBase, IDisposable
    {
        #region Fields and constants

        private const int DATA_OFFSET = 56;
        /// <summary>
        /// Both signature byte orders are accepted and parsed the same way.
        /// </summary>
        private const int GSSURFER6_TAG = 0x42425344; // DSBB
        private const int GSSURFER6_REVERSED_TAG = 0x44534242; // BBSD

        private string _FileName;
        private Stream _Stream;
        private BinaryReader _BinaryReader;

        private int _NumRows;
        private int _NumCols;
        /// <summary>
        /// Row length in bytes, computed from the untrimmed column count so that seeking matches
        /// the file layout.
        /// </summary>
        private int _Stride;

        #endregion

        #region Properties

        /// <summary>
        /// Cell width along X; the Y step is used for Extent but not kept.
        /// </summary>
        public double Step { get; private set; }

        [Obsolete("Заменить на Step")]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public double Scale { get { return Step; } }

        public ExtentD Extent { get; private set; }

        /// <summary>
        /// Public accessor over the protected base property; the header never sets it, so it stays
        /// 0 unless assigned.
        /// </summary>
        public new int CoordinateSystemCode
        {
            get { return base.CoordinateSystemCode; }
            set { base.CoordinateSystemCode = value; }
        }

        #endregion

        #region Construction

        public GSSurferBlockGridProvider(string fileName, int blockSize = 32, int cacheSize = 1000000, bool isReadonly = true)
            : base(blockSize, cacheSize)
        {
            _FileName = fileName;

            _Stream = File.Open(_FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            _BinaryReader = new BinaryReader(_Stream);

            // The header is read at once, so an unrecognised file throws from the constructor.
            _ReadHeader();
        }

        #endregion

        public void Close()
        {
            // Clearing the field makes a second call do nothing.
            if (_Stream != null)
            {
                _Stream.Close();
                _Stream = null;
            }
        }

        public override bool IsAutoExpand()
        {
            return false;
        }

        #region Implementation of ISpatialRaster<double>

        public override double[,] GetBlock(int startRow, int startCol)
        {
            var blockData = base.GetBlock(startRow, startCol);
            if (blockData != null)
                return blockData;

            int blockSize = BlockSize;

            // The whole block must lie inside the trimmed grid, but its start need not be a
            // multiple of the block size.
            if (startRow < 0 || startCol < 0 ||
                startRow + blockSize > _NumRows || startCol + blockSize > _NumCols)
            {
                throw new ArgumentOutOfRangeException();
            }

            // With blockSize 32, 100 columns in the file (stride 400), startRow 64 and startCol
            // 32, pos = 56 + 64*400 + 32*4 = 25784, and row i is read from pos + i*400.
            long pos = DATA_OFFSET + startRow * _Stride + startCol * 4;
            blockData = GridBlockPool.AllocateBlock(blockSize);

            for (int i = 0; i < blockSize; i++)
            {
                _Stream.Position = pos + i * _Stride;
                for (int j = 0; j < blockSize; j++)
                {
                    // Floats are widened to double as they are stored.
                    blockData[i, j] = _BinaryReader.ReadSingle();
                }
            }

            return blockData;
        }

        public override float[,] GetBlockF(int startRow, int startCol)
        {
            var blockData = base.GetBlockF(startRow, startCol);
            if (blockData != null)
                return blockData;

            int blockSize = BlockSize;

            if (startRow < 0 || startCol < 0 ||
                startRow + blockSize > _NumRows || startCol + blockSize > _NumCols)
            {
                throw new ArgumentOutOfRangeException();
            }

            long pos = DATA_OFFSET + startRow * _Stride + startCol * 4;
            blockData = new float[blockSize, blockSize];

            for (int i = 0; i < blockSize; i++)
            {
                _Stream.Position = pos + i * _Stride;
                for (int j = 0; j < blockSize; j++)
                {
                    blockData[i, j] = _BinaryReader.ReadSingle();
                }
            }

            return blockData;
        }

        public override void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol)
        {
            startRow = 0;
            startCol = 0;
            // These are the trimmed counts, so block starts satisfy start + BlockSize <= end.
            endRow = _NumRows;
            endCol = _NumCols;
        }

        #endregion

        public override string ToString()
        {
            string info = string.Format("{0}x{1}", _NumRows, _NumCols);
            if (!string.IsNullOrEmpty(_FileName))
            {
                info += string.Format("; {0}", Path.GetFileName(_FileName));
            }

            return info;
        }

        private void _ReadHeader()
        {
            int signature = _BinaryReader.ReadInt32();
            switch (signature)
            {
                case GSSURFER6_REVERSED_TAG:
                case GSSURFER6_TAG:
                    // Columns come before rows as signed 16-bit values, and the bounds follow in
                    // the order xMin, xMax, yMin, yMax, unlike the ExtentD constructor.
                    _NumCols = _BinaryReader.ReadInt16();
                    _NumRows = _BinaryReader.ReadInt16();
                    _Stride = _NumCols * 4;

                    double xMin = _BinaryReader.ReadDouble();
                    double xMax = _BinaryReader.ReadDouble();
                    double yMin = _BinaryReader.ReadDouble();
                    double yMax = _BinaryReader.ReadDouble();

                    // With zero or negative counts the raw header bounds are used and Step stays
                    // 0.
                    if (_NumCols > 0 && _NumRows > 0)
                    {
                        // Пересчитываем координаты на основании размеров сетки. В заголовке -
                        // центры крайних ячеек (так пишет GsSurfer6Encoder), поэтому шаг - это
                        // расстояние между ними на число промежутков, а экстент начинается на
                        // полшага раньше.
                        double dx = (xMax - xMin) / (_NumCols - 1);
                        double dy = (yMax - yMin) / (_NumRows - 1);
                        // For example, xMin 0 and xMax 99 over 100 columns give dx = 1, and xMin
                        // moves to -0.5. A single row or column makes a divisor above zero, and
                        // double division then yields infinity or NaN instead of throwing.
                        xMin -= dx * 0.5;
                        yMin -= dy * 0.5;

                        Step = dx;

                        // Приводим размеры к кратным размеру блока и пересчитываем max
                        _NumCols = _NumCols & ~(BlockSize - 1);
                        _NumRows = _NumRows & ~(BlockSize - 1);

                        // The mask rounds down to a multiple of BlockSize when it is a power of
                        // two: 100 columns with blockSize 32 become 96, so xMax = -0.5 + 96 = 95.5
                        // and the cut cells are never read.
                        xMax = xMin + (_NumCols * dx);
                        yMax = yMin + (_NumRows * dy);
                    }

                    // The extent carries code 0.
                    this.Extent = new ExtentD(xMin, yMin, xMax, yMax);

                    break;
                default:
                    throw new Exception("Формат файла не соответствует Golden Software Surfer 6!");
            }
        }

        void IDisposable.Dispose()
        {
            this.Close();
        }
    }
}
