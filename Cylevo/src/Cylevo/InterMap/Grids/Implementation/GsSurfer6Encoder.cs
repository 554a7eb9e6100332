/*
 * Writes and reads one binary grid layout: a 4-byte signature, Int16 column and row counts, six
 * doubles for the X, Y and Z ranges, then row-major 32-bit floats. Encode cuts the grid to an
 * optional extent and stores the centres of the first and last written nodes as the X and Y
 * ranges. Both decoders read the same header, check the counts against the bytes left in the
 * stream, and widen the node ranges by half a step to rebuild cell edges. Each call wraps the
 * stream in a reader or writer whose disposal also closes the stream.
 */
using System;
using System.IO;

using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Utilities;

namespace Cylevo.InterMap.Grids.Implementation
{
    internal class GsSurfer6Encoder : IGridEncoder, IGridDecoder
    {
        /// <summary>
        /// Сигнатура формата GSSurfer 6
        /// </summary>
        private const Int32 GSSURFER6_SIGNATURE = 1111642948;

        /// <summary>
        /// Сигнатура формата GSSurfer 6 в обратном порядке
        /// </summary>
        private const Int32 GSSURFER6_REVERSED_SIGNATURE = 1146307138;

        /// <summary>
        /// Экземпляр кодировщика по умолчанию
        /// </summary>
        public static GsSurfer6Encoder Default { get; } = new GsSurfer6Encoder();

        public void Encode(IGrid grid, Stream stream, GridEncodingOptions options = null, ExtentD? extent = null)
        {
            // Without an extent the whole grid is written; otherwise only the overlap with the
            // grid's own extent is written, and an extent with no overlap is rejected.
            ExtentD preparedExtent;
            if (!extent.HasValue)
            {
                preparedExtent = grid.Extent;
            }
            else if (extent.Value.IntersectsWith(grid.Extent))
            {
                preparedExtent = ExtentD.Intersection(extent.Value, grid.Extent);
            }
            else
            {
                throw new ArgumentException("Переданный экстент не пересекается с экстентом сетки", "extent");
            }

            // Both corners are shifted by half a step before the lookup. Height and width are the
            // differences between the two positions, so the row and column found at the max corner
            // are not written.
            var positionMin = grid.GetNearestPosition(new PointD(preparedExtent.XMin + grid.StepX * 0.5, preparedExtent.YMin + grid.StepY * 0.5));
            var positionMax = grid.GetNearestPosition(new PointD(preparedExtent.XMax + grid.StepX * 0.5, preparedExtent.YMax + grid.StepY * 0.5));

            var rowFrom = positionMin.Row;
            var colFrom = positionMin.Col;
            var height = positionMax.Row - positionMin.Row;
            var width = positionMax.Col - positionMin.Col;

            // The header stores both counts as Int16, so anything above 32767 cannot be
            // represented.
            if (height > Int16.MaxValue || width > Int16.MaxValue)
            {
                throw new ArgumentException("Размер матрицы слишком большой для формата GSSurfer 6", "grid");
            }

            Double zMin, zMax;
            // The Z range comes from GridOp.MinMax over the grid argument, not over the cut
            // window.
            GridOp.MinMax(grid, out zMin, out zMax);

            // The X and Y ranges written are the coordinates of the first and last written nodes,
            // which the decoders later widen back to cell edges.
            var pFrom = grid.GetPoint(rowFrom, colFrom);
            var pTo = grid.GetPoint(rowFrom + height - 1, colFrom + width - 1);
            // Disposing the BinaryWriter closes the caller's stream, so nothing can be written to
            // it after this call.
            using (var bw = new BinaryWriter(stream))
            {
                bw.Write(GSSURFER6_SIGNATURE);

                bw.Write((Int16)width);
                bw.Write((Int16)height);

                bw.Write(pFrom.X);
                bw.Write(pTo.X);

                bw.Write(pFrom.Y);
                bw.Write(pTo.Y);

                bw.Write(zMin);
                bw.Write(zMax);

                for (int r = 0; r < height; r++)
                {
                    for (int c = 0; c < width; c++)
                    {
                        // Values are narrowed to Single, so double precision is lost on output.
                        bw.Write((Single)grid[rowFrom + r, colFrom + c]);
                    }
                }

                bw.Flush();
            }
        }

        public Boolean CheckSignature(UInt32 signature)
        {
            return FileSignatureHelper.IsGSSurfer6Signature(signature);
        }

        /// <summary>
        /// ReadInt16 is signed, so a corrupt header can give negative counts. On seekable streams
        /// the Int64 product avoids overflow: 32767 × 32767 × 4 is about 4.29e9, past
        /// Int32.MaxValue. Non-seekable streams skip the length check and fail while reading
        /// instead.
        /// </summary>
        private static void CheckDimensions(BinaryReader br, Int32 width, Int32 height)
        {
            if (width < 0 || height < 0)
            {
                throw new Exception("Invalid file format");
            }

            var baseStream = br.BaseStream;
            if (baseStream.CanSeek && (Int64)width * height * sizeof(Single) > baseStream.Length - baseStream.Position)
            {
                throw new Exception("Invalid file format");
            }
        }

        public Grid DecodeAsGrid(Stream stream, GridEncodingOptions options = null, UInt32? signature = null)
        {
            using (var br = new BinaryReader(stream))
            {
                // A caller that has already read the signature passes it in, and the stream must
                // then sit just after those four bytes.
                if (!signature.HasValue)
                {
                    signature = br.ReadUInt32();
                }

                if (!this.CheckSignature(signature.Value))
                {
                    throw new Exception("Invalid file format");
                }

                Int32 width = br.ReadInt16();
                Int32 height = br.ReadInt16();

                Double xMin = br.ReadDouble();
                Double xMax = br.ReadDouble();

                Double yMin = br.ReadDouble();
                Double yMax = br.ReadDouble();

                Double zMin = br.ReadDouble();
                Double zMax = br.ReadDouble();

                // The check runs only after the full header is read, so Position points at the
                // first float.
                CheckDimensions(br, width, height);

                Double[,] rawData = new double[height, width];

                for (int r = 0; r < height; r++)
                {
                    for (int c = 0; c < width; c++)
                    {
                        rawData[r, c] = br.ReadSingle();
                    }
                }

                // Stored ranges are node centres. For example, width 3 with xMin 0 and xMax 10
                // gives dx 5 and an X extent of -2.5 to 12.5.
                Double dx = (xMax - xMin) / (width - 1);
                Double dy = (yMax - yMin) / (height - 1);
                return new Grid(rawData, new PointD(xMin - dx * 0.5, yMin - dy * 0.5), new PointD(xMax + dx * 0.5, yMax + dy * 0.5), 0);
            }
        }

        public GridF DecodeAsGridF(Stream stream, GridEncodingOptions options = null, UInt32? signature = null)
        {
            using (var br = new BinaryReader(stream))
            {
                if (!signature.HasValue)
                {
                    signature = br.ReadUInt32();
                }

                if (!this.CheckSignature(signature.Value))
                {
                    throw new Exception("Invalid file format");
                }

                Int32 width, height;

                width = br.ReadInt16();
                height = br.ReadInt16();

                Double xMin, xMax, yMin, yMax;

                xMin = br.ReadDouble();
                xMax = br.ReadDouble();

                yMin = br.ReadDouble();
                yMax = br.ReadDouble();

                // The Z range is read only to move past it; GridF is built without it.
                br.ReadDouble();
                br.ReadDouble();

                CheckDimensions(br, width, height);

                Single[,] rawData = new Single[height, width];

                for (int r = 0; r < height; r++)
                {
                    for (int c = 0; c < width; c++)
                    {
                        rawData[r, c] = br.ReadSingle();
                    }
                }

                Double dx = (xMax - xMin) / (width - 1);
                Double dy = (yMax - yMin) / (height - 1);
                return new GridF(rawData, new PointD(xMin - dx * 0.5, yMin - dy * 0.5), new PointD(xMax + dx * 0.5, yMax + dy * 0.5), 0);
            }
        }
    }
}
