/*
 * Lists two YCbCr positions: CENTERED is 1 and COSITED follows as 2.
 */
namespace BitMiracle.LibTiff.Classic
{
    internal enum YCbCrPosition
    {
        CENTERED = 1,
        COSITED
    }
}
