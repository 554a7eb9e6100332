namespace BitMiracle.LibTiff.Classic
{
    /* ExtraSamples tag values */
    enum ExtraSample
    {
        /// <summary>
        /// unspecified data
        /// </summary>
        UNSPECIFIED = 0, 

        /// <summary>
        /// associated alpha data
        /// </summary>
        ASSOCALPHA = 1, 

        /// <summary>
        /// unassociated alpha data
        /// </summary>
        UNASSALPHA = 2
    }
}
