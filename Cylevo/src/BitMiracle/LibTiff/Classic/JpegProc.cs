namespace BitMiracle.LibTiff.Classic
{
    /* JPEG processing algorithm */
    enum JpegProc
    {
        /// <summary>
        /// Codes are explicit and not contiguous. Any other cast value has no name.
        /// </summary>
        BASELINE = 1, 
        LOSSLESS = 14
    }
}
