using System;
using System.IO;
using Cylevo.InterMap.Geometry.Exceptions;

namespace Cylevo.InterMap.Geometry.Utilities
{
    internal partial class WkbPrimitiveDecoder
    {
        /// <summary>
        /// Reads a value whose bytes come in the order opposite to the machine's (BitConverter's).
        /// The bytes are gathered into a local value, so bytes may be _Buffer itself.
        /// </summary>
        private static ulong _ReadReverseBytes(byte[] bytes, int offset, int size)
        {
            if (offset + size > bytes.Length) throw new InvalidGeometryFormatException();
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                // On a little-endian machine the bytes come most significant first.
                value = (value << 8) | bytes[offset + (BitConverter.IsLittleEndian ? i : size - 1 - i)];
            }
            return value;
        }

        private uint _ReadUInt32ReverseBytes(byte[] bytes, int offset)
        {
            return (uint)_ReadReverseBytes(bytes, offset, sizeof(uint));
        }

        private uint _ReadUInt32ReverseBytes(Stream stream)
        {
            if (stream.Read(_Buffer, 0, sizeof(uint)) != sizeof(uint)) throw new InvalidGeometryFormatException();
            return _ReadUInt32ReverseBytes(_Buffer, 0);
        }

        private double _ReadDoubleReverseBytes(byte[] bytes, int offset)
        {
            return BitConverter.Int64BitsToDouble((long)_ReadReverseBytes(bytes, offset, sizeof(double)));
        }

        private double _ReadDoubleReverseBytes(Stream stream)
        {
            if (stream.Read(_Buffer, 0, sizeof(double)) != sizeof(double)) throw new InvalidGeometryFormatException();
            return _ReadDoubleReverseBytes(_Buffer, 0);
        }
    }
}
