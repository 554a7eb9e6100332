namespace BitMiracle.LibJpeg.Classic.Internal
{
    /// <summary>
    /// start_pass takes a J_BUF_MODE. compress_data receives its input as a jagged byte array three
    /// levels deep.
    /// </summary>
    internal interface jpeg_c_coef_controller
    {
        /// <summary>
        /// Initialize for a processing pass.</summary>
        void start_pass(J_BUF_MODE pass_mode);

        /// <summary>
        /// Process some data in the multi-pass case.</summary>
        /// <remarks>
        /// Process a supersample row (or dummy row, if no iMCU row pending).</remarks>
        bool compress_data(byte[][][] input_buf);
    }
}
