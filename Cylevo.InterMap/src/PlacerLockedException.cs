/*
 * An InvalidOperationException with a fixed message reporting that the placer is locked.
 */
using System;

namespace Cylevo.InterMap
{
    public class PlacerLockedException : InvalidOperationException
    {
        public PlacerLockedException() : base("Placer заблокирован")
        {
            
        }
    }
}
