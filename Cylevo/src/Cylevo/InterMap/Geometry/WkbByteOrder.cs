/*
 * Holds the WKB byte-order flag values: 0 for big-endian, 1 for little-endian.
 */
namespace Cylevo.InterMap.Geometry
{
    internal enum WkbByteOrder
    {
        BigEndian = 0,
        LittleEndian = 1
    }
}
