using System;

namespace BitMiracle.LibTiff.Classic
{
    /* document types (used in SubFileType tag) */
    [Flags]
    enum FileType
    {
        /// <summary>
        /// reduced resolution version 
        /// </summary>
        REDUCEDIMAGE = 0x1,

        /// <summary>
        /// one page of many
        /// </summary>
        PAGE = 0x2,

        /// <summary>
        /// transparency mask
        /// </summary>
        MASK = 0x4
    }
}
