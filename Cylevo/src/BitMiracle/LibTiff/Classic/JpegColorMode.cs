/*
 * Two JPEG color modes, RAW stored as 0 and RGB as 1.
 */
namespace BitMiracle.LibTiff.Classic
{
    enum JpegColorMode
    {
        RAW = 0,
        RGB = 1
    }
}
