namespace BitMiracle.LibTiff.Classic
{
    enum PlanarConfig
    {
        /// <summary>
        /// UNKNOWN is 0, so a default-initialized value reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,

        /// <summary>
        /// single image plane
        /// </summary>
        CONTIG = 1, 

        /// <summary>
        /// separate planes of data 
        /// </summary>
        SEPARATE = 2
    }
}
