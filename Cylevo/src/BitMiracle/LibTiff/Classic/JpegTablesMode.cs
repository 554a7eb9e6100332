using System;

namespace BitMiracle.LibTiff.Classic
{
    /* JPEG table stream meaning */
    [Flags]
    enum JpegTablesMode
    {
        /// <summary>
        /// Bits combine: QUANT | HUFF is 0x3. NONE is 0.
        /// </summary>
        NONE = 0x0000,

        /// <summary>
        /// include quantization tbls 
        /// </summary>
        QUANT = 0x0001,

        /// <summary>
        /// include Huffman tbls 
        /// </summary>
        HUFF = 0x0002
    }
}
