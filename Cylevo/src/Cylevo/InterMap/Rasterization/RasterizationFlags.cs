using System;

namespace Cylevo.InterMap.Rasterization
{
    [Flags]
    public enum RasterizationFlags
    {
        /// <summary>
        /// No flags
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Без сглаживания: бинарная растеризация по порогу (то же, что <see cref="None"/>)
        /// </summary>
        AntialiasingOff = None,

        /// <summary>
        /// Бинарная растеризация по строкам по порогу (то же, что <see cref="None"/>)
        /// </summary>
        Rows = None,

        /// <summary>
        /// Enables partially filled results
        /// </summary>
        Fractional = 0x01,

        /// <summary>
        /// Non zero winding rule
        /// </summary>
        NonZero = 0x02,

        /// <summary>
        /// The threshold sits in bits 8–15. For example, 0x3F &lt;&lt; 8 is 0x3F00.
        /// </summary>
        Threshold25 = 0x3F << 8,

        Threshold50 = 0x7F << 8,

        Threshold75 = 0xBF << 8,

        Threshold100 = 0xFF << 8,

        /// <summary>
        /// 0x10 and 0x20 are separate bits from Fractional (0x01).
        /// </summary>
        Morphological4 = 0x10,

        Morphological8 = 0x20,

        /// <summary>
        /// The default binary mode combines the 50% threshold, the non-zero winding rule and
        /// 8-connected morphology.
        /// </summary>
        DefaultBinary = Threshold50 | NonZero | Morphological8,
    }
}
