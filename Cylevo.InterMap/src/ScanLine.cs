/*
 * Four shorts in declaration order with byte packing, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Cylevo.InterMap
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScanLine
    {
        public short SX;
        public short Y;
        public short EX;

        private short m_Y2;
    }
}
