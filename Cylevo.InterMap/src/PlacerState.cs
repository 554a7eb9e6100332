/*
 * Abstract disposable base; every concrete placer state supplies its own Dispose.
 */
using System;

namespace Cylevo.InterMap
{
    public abstract class PlacerState : IDisposable
    {
        protected PlacerState() { }
        public abstract void Dispose();
    }
}
