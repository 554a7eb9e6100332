namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// Values start at 1, so default(OFileType), which is 0, is unnamed.
    /// </summary>
    enum OFileType
    {
        /// <summary>
        /// full resolution image data
        /// </summary>
        IMAGE = 1, 

        /// <summary>
        /// reduced size image data
        /// </summary>
        REDUCEDIMAGE = 2, 

        /// <summary>
        /// one page of many
        /// </summary>
        PAGE = 3
    }
}
