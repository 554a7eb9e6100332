/*
 * Lists the JPEG color transforms: none or subtract green.
 */
namespace BitMiracle.LibJpeg.Classic
{
    internal enum J_COLOR_TRANSFORM
    {
        JCT_NONE,
        JCT_SUBTRACT_GREEN,
    }
}
