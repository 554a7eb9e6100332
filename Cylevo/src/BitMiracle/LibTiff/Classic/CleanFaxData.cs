namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// Implicit values are 0–2. CLEAN is 0 and the default.
    /// </summary>
    enum CleanFaxData
    {
        /// <summary>
        /// file is clean
        /// </summary>
        CLEAN, 

        /// <summary>
        /// lines were regenerated
        /// </summary>
        REGENERATED, 

        /// <summary>
        /// file is considered corrupted
        /// </summary>
        UNCLEAN
    }
}
