/*
 * Chooses one of three DCT methods: slow integer, fast integer or floating point.
 */
namespace BitMiracle.LibJpeg.Classic
{
    internal enum J_DCT_METHOD
    {
        JDCT_ISLOW,
        JDCT_IFAST,
        JDCT_FLOAT
    }
}
