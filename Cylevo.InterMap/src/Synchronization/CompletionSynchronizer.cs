/*
 * Hands out one shared IAsyncResult per round and completes it on SetCompleted. The result is
 * created lazily under _sync. It is detached from the field under the lock before completion, so a
 * caller arriving after the detach gets a new result for the next round.
 */
using System;
using System.Threading;

namespace Cylevo.Synchronization
{
    /// <summary>
    /// Ожидание завершения операции: все результаты, выданные до вызова <see cref="SetCompleted"/>,
    /// завершаются этим вызовом; следующие ждут следующего.
    /// </summary>
    public class CompletionSynchronizer
    {
        private readonly object _sync = new object();
        private CompletionAsyncResult _pending;

        /// <summary>
        /// Результат, который завершится при ближайшем вызове <see cref="SetCompleted"/>.
        /// </summary>
        public IAsyncResult GetCompletionAsyncResult()
        {
            lock (_sync)
            {
                return _pending ?? (_pending = new CompletionAsyncResult());
            }
        }

        public void SetCompleted()
        {
            CompletionAsyncResult pending;
            lock (_sync)
            {
                pending = _pending;
                _pending = null;
            }
            // Null when no result was requested this round; completion runs outside the lock.
            pending?.Complete();
        }

        private sealed class CompletionAsyncResult : IAsyncResult
        {
            private readonly ManualResetEvent _event = new ManualResetEvent(false);
            private volatile bool _isCompleted;

            public void Complete()
            {
                // The flag is set before the event so that a woken waiter sees IsCompleted as
                // true; the event stays signalled for late waits.
                _isCompleted = true;
                _event.Set();
            }

            public bool IsCompleted => _isCompleted;

            public WaitHandle AsyncWaitHandle => _event;

            public object AsyncState => null;

            public bool CompletedSynchronously => false;
        }
    }
}
