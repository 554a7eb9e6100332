/*
 * Base form that restores each form type's last position, size and window state within the running
 * process. OnClosing stores them in two static hashtables keyed by type, and OnLoad reads them
 * back. On first show, OnLoad centres the form instead. Nothing is written to disk, so the saved
 * values last only until the process exits.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// Кастомный <see cref="Form"/>, запоминающий своё местоположение и размер
    /// </summary>
    public class FormBase : System.Windows.Forms.Form
    {
        /// <summary>
        /// Hash code of the runtime type, so all instances of one derived form share a single saved
        /// position.
        /// </summary>
        private object Id { get { return GetType().GetHashCode(); } }
        private static Hashtable bounds = new Hashtable();
        private static Hashtable formWindowStates = new Hashtable();
        private System.ComponentModel.IContainer components;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (DesignMode)
                return;
            // When maximized or minimized, RestoreBounds keeps the normal-state rectangle, so
            // un-maximizing later returns to the size the user chose.
            bounds[Id] = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            formWindowStates[Id] = WindowState;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignMode)
                return;
            Rectangle bound = Rectangle.Empty;
            FormWindowState state = FormWindowState.Normal;
            if (bounds.ContainsKey(Id))
                bound = (Rectangle)bounds[Id];
            else
            {
                // First show: centre in the working area, or in the parent's client area if there
                // is one. Example: a 1920x1040 area and an 800x600 form give x=560, y=220.
                Size parent_size = Screen.PrimaryScreen.WorkingArea.Size;
                if (Parent != null)
                    parent_size = Parent.ClientSize;
                var x = (parent_size.Width - Width) / 2;
                var y = (parent_size.Height - Height) / 2;
                bound = new Rectangle(x, y, Width, Height);
            }
            if (formWindowStates.ContainsKey(Id))
                state = (FormWindowState)formWindowStates[Id];
            // Bounds are applied before the window state, so un-maximizing a restored form returns
            // to the saved rectangle.
            SetBounds(bound.X, bound.Y, bound.Width, bound.Height);
            WindowState = state;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "FormBase";
            this.Text = "FormBase";
            this.ResumeLayout(false);

        }
    }
}
