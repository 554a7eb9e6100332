namespace BitMiracle.LibJpeg.Classic.Internal
{
    /// <summary>
    /// Implicit values are 0–3 in declared order. JBUF_PASS_THRU is the default.
    /// </summary>
    internal enum J_BUF_MODE
    {
        /* Operating modes for buffer controllers */

        /// <summary>
        /// Plain stripe of data
        /// </summary>
        JBUF_PASS_THRU,

        /// <summary>
        /// Memory controller
        /// </summary>
        JBUF_SAVE_SOURCE,

        /// <summary>
        /// Full image for consumer
        /// </summary>
        JBUF_CRANK_DEST,

        /// <summary>
        /// Combination of the above
        /// </summary>
        JBUF_SAVE_AND_PASS
    }
}
