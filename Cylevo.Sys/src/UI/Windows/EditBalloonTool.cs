/*
 * Keeps an edit balloon open only while its parent stays still. Leaving, moving, disposing or
 * hiding the parent control, its form or an MDI parent hides the balloon, as does typing a
 * character missing from CharCollection. SetEvents subscribes and OnHide calls DelEvents, so each
 * showing starts with SetEvents and ends with every handler removed.
 */
using System;
using System.Windows.Forms;
using Cylevo.Sys.Collections.Specialized;

namespace Cylevo.Sys.UI.Windows
{
	internal class EditBalloonTool: BalloonToolBase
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
		/// The has flags make repeated calls add each group of handlers only once. The local
		/// parentForm shadows the field, and the field is set only when the form differs from the
		/// parent control, so a form that is its own parent isn't subscribed twice.
		/// </summary>
		public override void SetEvents()
		{
			if (parentControl == null)
			    return;
			if (!hasEvents)
			{
				hasEvents = true;
				parentControl.Leave += new EventHandler(modifyControl);
				parentControl.Move += new EventHandler(modifyControl);
				parentControl.Disposed += new EventHandler(modifyControl);
				parentControl.VisibleChanged += new EventHandler(visibleChangedControl);
				parentControl.KeyPress += new KeyPressEventHandler(keyPressControl);
			}

			Form parentForm =  parentControl.FindForm();
			if (parentForm != null)
			{
				if (parentForm.MdiParent != null && ! hasMdiFormEvents)
				{
					hasMdiFormEvents = true;
					mdiForm = parentForm.MdiParent;
					mdiForm.Move += new EventHandler(modifyControl);
					mdiForm.VisibleChanged += new EventHandler(visibleChangedControl);
					mdiForm.Disposed += new EventHandler(modifyControl);
				}

				if (!parentForm.Equals(parentControl) && ! hasParentFormEvents)
				{
					hasParentFormEvents = true;
					this.parentForm = parentForm;
					this.parentForm.Move += new EventHandler(modifyControl);
					this.parentForm.VisibleChanged += new EventHandler(visibleChangedControl);
					this.parentForm.Disposed += new EventHandler(modifyControl);
				}
			}
		}

		/// <summary>
		/// Removing a freshly created delegate works because delegates compare equal by target and
		/// method. Clearing the form fields lets the next SetEvents look the forms up again.
		/// </summary>
		public override void DelEvents()
		{
			if (parentControl != null && hasEvents)
			{
				hasEvents = false;
				parentControl.Leave -= new EventHandler(modifyControl);
				parentControl.Move -= new EventHandler(modifyControl);
				parentControl.Disposed -= new EventHandler(modifyControl);
				parentControl.VisibleChanged -= new EventHandler(visibleChangedControl);
				parentControl.KeyPress -= new KeyPressEventHandler(keyPressControl);
			}

			if (parentForm != null && hasParentFormEvents)
			{
				hasParentFormEvents = false;
				parentForm.Move -= new EventHandler(modifyControl);
				parentForm.Disposed -= new EventHandler(modifyControl);
				parentForm.VisibleChanged -= new EventHandler(visibleChangedControl);
				parentForm = null;
			}

			if (mdiForm != null && hasMdiFormEvents)
			{
				hasMdiFormEvents = false;
				mdiForm.Move -= new EventHandler(modifyControl);
				mdiForm.Disposed -= new EventHandler(modifyControl);
				mdiForm.VisibleChanged -= new EventHandler(visibleChangedControl);
				mdiForm = null;
			}
		}

		protected override void SetArrowPoint()
		{
			if (AlignOnParent == AlignOnParent.Bottom)
			    base.SetArrowPoint();
			else
			    base.SetArrowPoint();
		}

		private void modifyControl(object sender, EventArgs e)
		{
			HideBalloon();
		}

		private void visibleChangedControl(object sender, EventArgs e)
		{
			if (!((Control)sender).Visible)
			    HideBalloon();
		}

		private void keyPressControl(object sender, KeyPressEventArgs e)
		{
			// With an empty CharCollection, every key press hides the balloon.
			if (charCollection.IndexOf(e.KeyChar) == -1)
			    HideBalloon();
		}

		private CharCollection charCollection = new CharCollection();
		public CharCollection CharCollection
		{
			get
			{
				return charCollection;
			}
		}
	}
}
