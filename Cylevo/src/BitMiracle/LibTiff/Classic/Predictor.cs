namespace BitMiracle.LibTiff.Classic
{
    /// <summary>
    /// NONE is 1, not 0. A zero value has no name here.
    /// </summary>
    enum Predictor
    {
        /// <summary>
        /// no prediction scheme used 
        /// </summary>
        NONE = 1, 

        /// <summary>
        /// horizontal differencing 
        /// </summary>
        HORIZONTAL = 2, 

        /// <summary>
        /// floating point predictor 
        /// </summary>
        FLOATINGPOINT = 3
    }
}
