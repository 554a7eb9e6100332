namespace BitMiracle.LibTiff.Classic
{
    /* COLOR Fax measurement unit of length */
    enum ColorResponseUnit
    {
        /// <summary>
        /// 10-4 cm / measurement
        /// </summary>
        CRU10S = 1, 

        /// <summary>
        /// 10-5 cm / measurement
        /// </summary>
        CRU100S = 2, 

        /// <summary>
        /// 10-6 cm / measurement
        /// </summary>
        CRU1000S = 3, 

        /// <summary>
        /// 10-7 cm / measurement
        /// </summary>
        CRU10000S = 4, 

        /// <summary>
        /// 10-8 cm / measurement
        /// </summary>
        CRU100000S = 5
    }
}
