/*
 * Shows a message beside the system warning icon, relabels the accept and cancel buttons, and
 * exposes the checkbox state through ForAll once the dialog has been answered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap.GraphicLibrary
{
    internal partial class ConfirmDialog : DialogBase
    {
        /// <summary>
        /// Reads the checkbox directly each time; no separate copy of the choice is kept.
        /// </summary>
        public Boolean ForAll
        {
            get { return checkBox.Checked; }
        }

        public ConfirmDialog(String message)
        {
            InitializeComponent();
            
            Bitmap image = SystemIcons.Warning.ToBitmap();
            pictureBox.Image = image;
            label.Text = message;
            (this.AcceptButton as Button).Text = "Да";
            (this.CancelButton as Button).Text = "Нет";
        }

    }
}
