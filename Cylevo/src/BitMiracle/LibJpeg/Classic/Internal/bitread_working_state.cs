namespace BitMiracle.LibJpeg.Classic.Internal
{
    /* Bitreading working state within an Huffman MCU.
     * These are the variables that get value copied when entering
     * or leaving decode_mcu loop. */
    internal struct bitread_working_state
    {
        public int get_buffer;        /* current bit-extraction buffer */
        public int bits_left;         /* # of unused bits in it */
        /// <summary>
        /// Copying this struct copies the cinfo reference, not the record it points to.
        /// </summary>
        public jpeg_decompress_struct cinfo;    /* back link to decompress master record */
    }
}
