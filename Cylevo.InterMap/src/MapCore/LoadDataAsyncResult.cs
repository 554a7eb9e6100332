/*
 * Completion token for one background load. IsCompleted only moves from false to true and sets a
 * lazily created ManualResetEvent.
 */
using System;
using System.Threading;

namespace Cylevo.InterMap.MapCore
{
	internal class LoadDataAsyncResult : IAsyncResult
	{
		public Exception Exception { get; set; }

		public object AsyncState
		{
			get { return null; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// CompareExchange makes concurrent first callers share one event. The check below
				// sets it if completion came before the event existed.
				if (_EventWaitHandle == null)
					Interlocked.CompareExchange<EventWaitHandle>(
						ref _EventWaitHandle,
						new ManualResetEvent(false),
						null);
				if (IsCompleted)
					_EventWaitHandle.Set();
				return _EventWaitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			get { return _IsCompleted; }
			set
			{
				if (value == _IsCompleted)
					return;
				if (!value)
					throw new InvalidOperationException();

				_IsCompleted = value;
				if (_IsCompleted && _EventWaitHandle != null)
					_EventWaitHandle.Set();
			}
		}

		private bool _IsCompleted;
		private EventWaitHandle _EventWaitHandle;
	}
}
