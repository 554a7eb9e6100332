/*
 * Values 1 to 3 name a thresholding: bilevel, halftone or error diffusion.
 */
namespace BitMiracle.LibTiff.Classic
{
    enum Threshold
    {
        BILEVEL = 1, 
        HALFTONE = 2, 
        ERRORDIFFUSE = 3
    }
}
