/*
 * Defines contracts for writing a grid to a stream and for reading one back as either Grid or
 * GridF. A decoder also reports, through CheckSignature, whether it accepts a 32-bit signature
 * value.
 */
using System;
using System.IO;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids
{
    public interface IGridEncoder
    {
        void Encode(IGrid grid, Stream stream, GridEncodingOptions options, Nullable<ExtentD> extent = null);
    }

    public interface IGridDecoder
    {
        bool CheckSignature(UInt32 signature);

        Grid DecodeAsGrid(Stream stream, GridEncodingOptions options = null, Nullable<UInt32> signature = null);

        GridF DecodeAsGridF(Stream stream, GridEncodingOptions options = null, Nullable<UInt32> signature = null);
    }
}
