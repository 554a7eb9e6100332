/*
 * Public message balloon with explicit Show and Hide. Unlike the edit wrapper, it sets no
 * AutoArrowAlign and leaves focus alone.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	public class MessageBalloon: BalloonBase
	{
		private MessageBalloonTool balloon;
		public MessageBalloon()
		{
			balloon = new MessageBalloonTool();
		}

		internal override BalloonToolBase Balloon
		{
			get
			{
				return balloon;
			}
		}

		public void Hide()
		{
			if (IsDisposed) 
			    throw new ObjectDisposedException(GetType().FullName);

			balloon.HideBalloon();
		}

		public void Show()
		{
			if (IsDisposed)
			    throw new ObjectDisposedException(GetType().FullName);

			// Events are subscribed before every showing because the tool's OnHide removes them.
			balloon.SetEvents();
			balloon.ShowBalloon();
		}

		public void Show(int x, int y)
		{
			if (IsDisposed) 
			    throw new ObjectDisposedException(GetType().FullName);

			balloon.SetEvents();
			balloon.ShowBalloon(x, y);
		}
	}
}
