/*
 * Chooses dithering: none, ordered, or Floyd–Steinberg error diffusion.
 */
namespace BitMiracle.LibJpeg.Classic
{
    internal enum J_DITHER_MODE
    {
        JDITHER_NONE,
        JDITHER_ORDERED,
        JDITHER_FS
    }
}
