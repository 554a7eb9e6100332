/*
 * Holds one TIFF tag's field information, a count and raw value bytes.
 */
namespace BitMiracle.LibTiff.Classic.Internal
{
    internal struct TiffTagValue
    {
        public TiffFieldInfo info;
        public int count;
        public byte[] value;
    }
}
