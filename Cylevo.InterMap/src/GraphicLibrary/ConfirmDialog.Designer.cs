using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap.GraphicLibrary
{
    partial class ConfirmDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.label = new System.Windows.Forms.Label();
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(10, 10);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(32, 32);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            // 
            // label
            // 
            this.label.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label.Location = new System.Drawing.Point(64, 12);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(312, 52);
            this.label.TabIndex = 1;
            this.label.Text = "label";
            // 
            // checkBox
            // 
            this.checkBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox.Location = new System.Drawing.Point(64, 66);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size(80, 26);
            this.checkBox.TabIndex = 0;
            this.checkBox.Text = "Для всех";
            // 
            // ConfirmDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(386, 136);
            this.Controls.Add(this.checkBox);
            this.Controls.Add(this.label);
            this.Controls.Add(this.pictureBox);
            this.Name = "ConfirmDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Импорт библиотечных элементов";
            this.Controls.SetChildIndex(this.pictureBox, 0);
            this.Controls.SetChildIndex(this.label, 0);
            this.Controls.SetChildIndex(this.checkBox, 0);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.CheckBox checkBox;
    }
}
