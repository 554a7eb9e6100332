/*
 * Shows the balloon when the mouse hovers over the parent control and hides it when the mouse
 * leaves.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	internal class HoverBalloonTool: BalloonToolBase
	{
		private bool hasEvents;
		public override void SetEvents()
		{
			// There is no OnHide override, so these handlers survive each hide until DelEvents.
			// hasEvents keeps them from being added twice.
			if (parentControl != null && !hasEvents)
			{
				hasEvents = true;
				parentControl.MouseHover += new EventHandler(parent_MouseHover);
				parentControl.MouseLeave += new EventHandler(parent_MouseLeave);
			}
		}

		public override void DelEvents()
		{
			if (parentControl != null && hasEvents)
			{
				hasEvents = false;
				parentControl.MouseHover -= new EventHandler(parent_MouseHover);
				parentControl.MouseLeave -= new EventHandler(parent_MouseLeave);
			}
		}

		private void parent_MouseHover(object sender, EventArgs e)
		{
			ShowBalloon();
		}

		private void parent_MouseLeave(object sender, EventArgs e)
		{
			HideBalloon();
		}
	}
}
