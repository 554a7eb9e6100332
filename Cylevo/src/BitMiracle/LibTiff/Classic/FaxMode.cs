namespace BitMiracle.LibTiff.Classic
{
    /* Fax mode */
    [System.Flags]
    enum FaxMode
    {
        /// <summary>
        /// default, include RTC
        /// </summary>
        CLASSIC = 0x0000, 

        /// <summary>
        /// no RTC at end of data
        /// </summary>
        NORTC = 0x0001, 

        /// <summary>
        /// no EOL code at end of row
        /// </summary>
        NOEOL = 0x0002, 

        /// <summary>
        /// byte align row
        /// </summary>
        BYTEALIGN = 0x0004, 

        /// <summary>
        /// word align row
        /// </summary>
        WORDALIGN = 0x0008, 

        /// <summary>
        /// TIFF Class F
        /// </summary>
        CLASSF = NORTC        
    }
}
