namespace BitMiracle.LibJpeg.Classic.Internal
{
    /* Bitreading working state within an Huffman MCU.
     * These are the permanent across-MCU bit read state variables. */
    internal struct bitread_perm_state
    {
        /// <summary>
        /// This is a struct, so assigning it copies both fields by value.
        /// </summary>
        public int get_buffer;        /* current bit-extraction buffer */
        public int bits_left;         /* # of unused bits in it */
    }
}
