namespace BitMiracle.LibJpeg.Classic
{
    /// <summary>
    /// Values are implicit from 0 in declared order. Reordering or inserting members changes their
    /// numbers.
    /// </summary>
    internal enum J_COLOR_SPACE
    {
        JCS_UNKNOWN,		/* error/unspecified */
        JCS_GRAYSCALE,		/* monochrome */
        JCS_RGB,		/* red/green/blue */
        JCS_YCbCr,		/* Y/Cb/Cr (also known as YUV) */
        JCS_CMYK,		/* C/M/Y/K */
        JCS_YCCK,		/* Y/Cb/Cr/K */
        JCS_BG_RGB,		/* big gamut red/green/blue, bg-sRGB */
        JCS_BG_YCC,		/* big gamut Y/Cb/Cr, bg-sYCC */
        JCS_NCHANNEL	/* N channels */
    }
}
