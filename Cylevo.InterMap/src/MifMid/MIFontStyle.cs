/*
 * Font style bits that combine by OR; Regular is zero, meaning no style bit is set.
 */
using System;

namespace Cylevo.InterMap.MifMid
{
    [Flags]
    internal enum MIFontStyle
    {
        Regular = 0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        Contour = 0x10,
        Shaded = 0x20,
        Edging = 0x100,
        FullCapitalization = 0x200,
        Rarefied = 0x400,
    }
}
