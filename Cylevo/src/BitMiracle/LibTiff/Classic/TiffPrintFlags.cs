using System;

namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// Members combine bitwise. For example, STRIPS | COLORMAP is 0x5. The JPEG table bits start at
    /// 0x100, above the low bits.
    /// </summary>
    [Flags]
    enum TiffPrintFlags
    {
        NONE = 0x0,

        /// <summary>
        /// print strips of data 
        /// </summary>
        STRIPS = 0x1,

        /// <summary>
        /// print curves of data 
        /// </summary>
        CURVES = 0x2,

        /// <summary>
        /// print colormap 
        /// </summary>
        COLORMAP = 0x4,

        /// <summary>
        /// Only print JPEG Q matrices
        /// </summary>
        JPEGQTABLES = 0x100,

        /// <summary>
        /// Only print JPEG AC Huffman tables
        /// </summary>
        JPEGACTABLES = 0x200,

        /// <summary>
        /// Only print JPEG DC Huffman tables
        /// </summary>
        JPEGDCTABLES = 0x200,
    }
}
