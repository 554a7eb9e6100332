/*
 * Public wrapper around an EditBalloonTool with horizontal arrow alignment. It exposes the
 * characters the user may type without closing the balloon.
 */
using System;
using System.Windows.Forms;
using Cylevo.Sys.Collections.Specialized;

namespace Cylevo.Sys.UI.Windows
{
	public class EditBalloon: BalloonBase
	{
		private EditBalloonTool balloon;
		public EditBalloon()
		{
			balloon = new EditBalloonTool();
			balloon.AutoArrowAlign = AutoArrowAlign.Horizontal;
		}

		internal override BalloonToolBase Balloon
		{
			get
			{
				return balloon;
			}
		}

        public void Show()
		{
			if (IsDisposed) 
			    throw new ObjectDisposedException(GetType().FullName);

			balloon.SetEvents();
			balloon.ShowBalloon();
			// Focus returns to the parent after showing, so typing continues there and passes
			// through the tool's KeyPress check.
			Parent.Focus();
		}

		public void Show(int x, int y)
		{
			if (IsDisposed) 
			    throw new ObjectDisposedException(GetType().FullName);

			balloon.SetEvents();
			balloon.ShowBalloon(x, y);
			Parent.Focus();
		}
        
		public CharCollection CharCollection
		{
			get
			{
				return balloon.CharCollection;
			}
		}
	}
}
