/*
 * Public hover balloon whose tool shows on mouse hover over the parent and hides when the mouse
 * leaves.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	public class HoverBalloon: BalloonBase
	{
		private HoverBalloonTool balloon;
		public HoverBalloon()
		{
			balloon = new HoverBalloonTool();
			balloon.AutoArrowAlign = AutoArrowAlign.Horizontal;
		}

		internal override BalloonToolBase Balloon
		{
			get
			{
				return balloon;
			}
		}

		public override Control Parent
		{
			get
			{
				if (IsDisposed) 
				    throw new ObjectDisposedException(GetType().FullName);

				return base.Parent;
			}
			set
			{
				// Handlers are hooked as soon as a parent is assigned, but SetEvents adds nothing
				// once hasEvents is set.
				base.Parent = value;
				balloon.SetEvents();
			}
		}
	}
}
