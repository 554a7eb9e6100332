namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// Explicit codes run from 1 to 6. A zero value, the enum's default, matches no member, so
    /// switches should handle unnamed values.
    /// </summary>
    enum SampleFormat
    {
        /// <summary>
        /// unsigned integer data 
        /// </summary>
        UINT = 1, 

        /// <summary>
        /// signed integer data 
        /// </summary>
        INT = 2, 

        /// <summary>
        /// IEEE floating point data 
        /// </summary>
        IEEEFP = 3, 

        /// <summary>
        /// untyped data 
        /// </summary>
        VOID = 4, 

        /// <summary>
        /// complex signed int 
        /// </summary>
        COMPLEXINT = 5, 

        /// <summary>
        /// complex ieee floating 
        /// </summary>
        COMPLEXIEEEFP = 6
    }
}
