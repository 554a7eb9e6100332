namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// NONE is 1, not 0. default(ResUnit) is unnamed.
    /// </summary>
    enum ResUnit
    {
        /// <summary>
        /// no meaningful units 
        /// </summary>
        NONE = 1, 

        /// <summary>
        /// english 
        /// </summary>
        INCH = 2, 

        CENTIMETER = 3
    }
}
