using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI
{
	/// <summary>
	/// Показывает курсор ожидания до вызова Dispose, затем возвращает прежний курсор.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private readonly Cursor previousCursor;

		public WaitCursor()
		{
			previousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = previousCursor;
		}
	}
}
