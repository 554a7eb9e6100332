namespace BitMiracle.LibJpeg.Classic
{
    /// <summary>
    /// Unknown is 0, so a default-initialized value reads as Unknown.
    /// </summary>
    internal enum DensityUnit
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Dot/inch
        /// </summary>
        DotsInch = 1,

        /// <summary>
        /// Dot/cm
        /// </summary>
        DotsCm = 2
    }
}
