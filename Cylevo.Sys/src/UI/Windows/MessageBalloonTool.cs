/*
 * Keeps a message balloon attached to its parent control, that control's form and any MDI parent.
 * A move calls ShowBalloonbase rather than hiding, while disposal, hiding or minimizing hides the
 * balloon. Subscriptions last one showing, since OnHide calls DelEvents.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	internal class MessageBalloonTool: BalloonToolBase
	{
		protected override void OnHide()
		{
			DelEvents();
		}

		private Control parentForm;
		private Control mdiForm;
		private bool hasEvents;
		private bool hasParentFormEvents;
		private bool hasMdiFormEvents;
		/// <summary>
		/// As in the edit tool, the flags make each group subscribe once. The parentForm field is
		/// filled only when the form isn't the parent control itself.
		/// </summary>
		public override void SetEvents()
		{
			if (parentControl == null)
			    return;
			if (!hasEvents)
			{
				hasEvents = true;
				parentControl.Move += new EventHandler(moveControl);
				parentControl.Disposed += new EventHandler(disposedControl);
				parentControl.VisibleChanged += new EventHandler(visibleChangedControl);
			}

			Form parentForm =  parentControl.FindForm();
			if (parentForm != null)
			{
				if (parentForm.MdiParent != null && ! hasMdiFormEvents)
				{
					hasMdiFormEvents = true;
					mdiForm = parentForm.MdiParent;
					mdiForm.Move += new EventHandler(moveControl);
					mdiForm.Disposed += new EventHandler(disposedControl);
					mdiForm.VisibleChanged += new EventHandler(visibleChangedControl);
				}

				if (!parentForm.Equals(parentControl) && ! hasParentFormEvents)
				{
					hasParentFormEvents = true;
					this.parentForm = parentForm;
					this.parentForm.Move += new EventHandler(moveControl);
					this.parentForm.Disposed += new EventHandler(disposedControl);
					this.parentForm.VisibleChanged += new EventHandler(visibleChangedControl);
				}
			}
		}

		public override void DelEvents()
		{
			if (parentControl != null && hasEvents)
			{
				hasEvents = false;
				parentControl.Move -= new EventHandler(moveControl);
				parentControl.Disposed -= new EventHandler(disposedControl);
				parentControl.VisibleChanged -= new EventHandler(visibleChangedControl);
			}

			if (parentForm != null && hasParentFormEvents)
			{
				hasParentFormEvents = false;
				parentForm.Move -= new EventHandler(moveControl);
				parentForm.Disposed -= new EventHandler(disposedControl);
				parentForm.VisibleChanged -= new EventHandler(visibleChangedControl);
				parentForm = null;
			}

			if (mdiForm != null && hasMdiFormEvents)
			{
				hasMdiFormEvents = false;
				mdiForm.Move -= new EventHandler(moveControl);
				mdiForm.Disposed -= new EventHandler(disposedControl);
				mdiForm.VisibleChanged -= new EventHandler(visibleChangedControl);
				mdiForm = null;
			}
		}

		private void moveControl(object sender, EventArgs e)
		{
			// Minimizing a form raises Move, so the WindowState check hides the balloon there
			// instead of calling ShowBalloonbase.
			if (sender is Form && ((Form)sender).WindowState == FormWindowState.Minimized)
			    HideBalloon();
			else
			    ShowBalloonbase();
		}
		
		private void disposedControl(object sender, EventArgs e)
		{
			HideBalloon();
		}

		private void visibleChangedControl(object sender, EventArgs e)
		{
			// Only a change to invisible hides the balloon; becoming visible again does nothing.
			if (!((Control)sender).Visible)
			    HideBalloon();
		}
	}
}
