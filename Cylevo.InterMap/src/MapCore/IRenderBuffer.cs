/*
 * Shared bitmap buffer taken by LockBuffer or TryLockBuffer and handed back by reference through
 * UnlockBuffer.
 */
using System.Drawing;

namespace Cylevo.InterMap.MapCore
{
    public interface IRenderBuffer
    {
        Bitmap LockBuffer();
        Bitmap TryLockBuffer();
        void UnlockBuffer(ref Bitmap buffer);
    }
}
