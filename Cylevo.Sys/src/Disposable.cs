/*
 * Base class that records whether Dispose ran: the finalizer calls Dispose(false) and the public
 * Dispose calls Dispose(true), and IsDisposed turns true only if an override calls this base
 * Dispose(bool). A static helper disposes the elements of a collection that implement IDisposable.
 */
using System;
using System.Collections;

namespace Cylevo.Sys
{
	public class Disposable: IDisposable
	{		
		#region IDisposable implementation

		bool isDisposed;
		~Disposable()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			// Finalization is suppressed first, so the finalizer stays off even if Dispose(true)
			// throws.
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		protected virtual void Dispose(bool isDisposing)
		{
			isDisposed = true;
		}
		public bool IsDisposed
		{
			get
			{
				return isDisposed;
			}
		}

		#endregion

		#region Static Methods
		public static void DisposeCollectionElements(ICollection collection)
		{
			// Null or empty input returns at once; elements that are not IDisposable are skipped.
			if (collection == null || collection.Count == 0)
			{
				return;
			}
			foreach (object obj in collection)
			{
				IDisposable disposable = obj as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		#endregion
	}
}
