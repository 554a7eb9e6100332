/*
 * Bit flags for Group 3 options; UNKNOWN is -1, so all of its bits are set.
 */
using System;

namespace BitMiracle.LibTiff.Classic
{
    [Flags]
    enum Group3Opt
    {
        UNKNOWN = -1,
        ENCODING2D = 0x1,
        UNCOMPRESSED = 0x2,
        FILLBITS = 0x4
    }
}
