namespace BitMiracle.LibJpeg.Classic
{
    /// <summary>
    /// Values are out of declared order. SUSPENDED, HEADER_OK and TABLES_ONLY take 0–2 by position,
    /// while REACHED_SOS is 3 though declared last.
    /// </summary>
    internal enum ReadResult
    {
        /// <summary>
        /// You should call read() again later
        /// </summary>
        JPEG_SUSPENDED,

        JPEG_HEADER_OK,
        JPEG_HEADER_TABLES_ONLY,

        /// <summary>
        /// End of image
        /// </summary>
        JPEG_REACHED_EOI = 4,

        /// <summary>
        /// Row of coefficients has been processed
        /// </summary>
        JPEG_ROW_COMPLETED = 5,

        /// <summary>
        /// Scan has been completed
        /// </summary>
        JPEG_SCAN_COMPLETED = 6,

        /// <summary>
        /// Found valid image datastream
        /// </summary>
        JPEG_REACHED_SOS = 3
    }
}
