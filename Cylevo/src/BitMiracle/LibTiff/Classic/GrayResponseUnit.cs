namespace BitMiracle.LibTiff.Classic
{
    /* GRAY response units for fax measurements */
    enum GrayResponseUnit
    {
        /// <summary>
        /// 0.1 milli-density units
        /// </summary>
        GRU10S = 1,

        /// <summary>
        /// 0.01 milli-density units
        /// </summary>
        GRU100S = 2,

        /// <summary>
        /// 0.001 milli-density units
        /// </summary>
        GRU1000S = 3,

        /// <summary>
        /// 0.0001 milli-density units
        /// </summary>
        GRU10000S = 4,

        /// <summary>
        /// 0.00001 milli-density units
        /// </summary>
        GRU100000S = 5
    }
}
