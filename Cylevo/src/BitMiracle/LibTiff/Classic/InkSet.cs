namespace BitMiracle.LibTiff.Classic
{
    /* Ink Set */
    enum InkSet
    {
        /// <summary>
        /// 4 color set (e.g. CMYK)
        /// </summary>
        CMYK = 1, 

        /// <summary>
        /// n-color set
        /// </summary>
        MULTIINK = 2
    }
}
