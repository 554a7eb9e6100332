/*
 * Exposes a balloon object supplied by subclasses through the abstract Balloon property, and
 * forwards title, text, icon, parent and child controls, show time, button and arrow or alignment
 * settings to it. Every accessor throws ObjectDisposedException once IsDisposed is true. Dispose
 * locks the instance and, on explicit disposal, disposes and then closes the balloon, with base
 * disposal in a finally block.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Cylevo.Sys.UI.Windows
{
	public abstract class BalloonBase : Disposable
	{
		/// <summary>
		/// Read on every property access; the accessors dereference it without a null check, so
		/// subclasses must return a non-null balloon before any property is used.
		/// </summary>
		internal abstract BalloonToolBase Balloon {get;}
		
		public BalloonBase()
		{
		}
		
		protected override void Dispose(bool isDisposing)
		{
			// Locking on the instance serializes concurrent Dispose calls so the IsDisposed check
			// and the teardown cannot interleave.
			lock (this) {
				if (!IsDisposed) {
					try {
						// The balloon is only touched when isDisposing is true, so the finalizer
						// path does not reach into another managed object.
						if (isDisposing && Balloon != null) {
							Balloon.Dispose();
							Balloon.Close();
						}
					} finally {
						// Runs even if disposing or closing the balloon throws, so base cleanup is
						// not skipped.
						base.Dispose(isDisposing);
					}
				}
			}
		}

		public string Title {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.MsgCaption;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				// Only null is rejected; an empty string is passed to the balloon.
				if (value != null) {
					Balloon.MsgCaption = value;
				} else {
					throw new ArgumentNullException("Title");
				}
			}
		}

		public TooltipIcon TitleIcon {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				// Returns None whatever was last assigned, because the setter only maps the value
				// to an icon.
				return TooltipIcon.None;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				// Error, Warning and Info pick the matching bitmap; any other value, None
				// included, leaves icon null and clears the balloon's icon.
				Icon icon = null;
				if (value == TooltipIcon.Error) {
					icon = (Icon)BalloonBitmaps.ErrorIcon;
				} else if (value == TooltipIcon.Warning) {
					icon = (Icon)BalloonBitmaps.WarningIcon;
				} else if (value == TooltipIcon.Info) {
					icon = (Icon)BalloonBitmaps.InfoIcon;
				}
				Balloon.MsgIcon = icon;
			}
		}

		public string Text {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.MsgText;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				if (value != null) {
					Balloon.MsgText = value;
				} else {
					throw new ArgumentNullException("Text");
				}
			}
		}

		public virtual Control Parent {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.MsgControl;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				// DelEvents is called while the old parent is still set, and only if one exists;
				// assigning null also runs it.
				if(Balloon.MsgControl != null)
					Balloon.DelEvents();
				Balloon.MsgControl = value;
			}
		}

		public virtual Control Child {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.ChildControl;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.ChildControl = value;
			}
		}

		public int ShowTime {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.ShowTime;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.ShowTime = value;
			}
		}

		public bool HasButton {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.HasButton;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.HasButton = value;
			}
		}

		public AutoArrowAlign AutoArrowAlign {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.AutoArrowAlign;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.AutoArrowAlign = value;
			}
		}
		
		public ArrowSide ArrowSide {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.ArrowSide;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.ArrowSide = value;
			}
		}

		public ArrowAlign ArrowAlign {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.ArrowAlign;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.ArrowAlign = value;
			}
		}

		public AlignOnParent AlignOnParent {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				return Balloon.AlignOnParent;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
				Balloon.AlignOnParent = value;
			}
		}
	}
}
