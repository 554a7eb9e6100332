/*
 * Bit order within a byte: most significant bit first (1) or least significant first (2).
 */
namespace BitMiracle.LibTiff.Classic
{
    enum FillOrder
    {
        MSB2LSB = 1,
        LSB2MSB = 2
    }
}
