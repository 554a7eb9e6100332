/*
 * Asks the user for a new folder name. Pressing OK runs DialogBase's handler, which closes the
 * dialog only if ValidateUserInput passes; that check uses StringBoxConstraint with AllowNull off.
 */
using System;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Диалог ввода имени новой папки.
	/// </summary>
	public class NewFolderDialog : DialogBase
	{
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox textBox_FolderName;

		public NewFolderDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Имя новой папки (без пробелов по краям).
		/// </summary>
		public string FolderName
		{
			get
			{
				return textBox_FolderName.Text.Trim();
			}
		}

		/// <summary>
		/// Имя папки не должно быть пустым.
		/// </summary>
		protected override bool ValidateUserInput()
		{
			StringBoxConstraint constraint = new StringBoxConstraint(textBox_FolderName);
			constraint.AllowNull = false;
			if (constraint.HasError())
			{
				constraint.ShowError();
				// Returning false leaves DialogResult unset, so the dialog stays open for
				// correction.
				return false;
			}
			return true;
		}

		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.textBox_FolderName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point(9, 9);
			this.label.Name = "label";
			this.label.Text = "Имя папки:";
			// 
			// textBox_FolderName
			// 
			this.textBox_FolderName.Location = new System.Drawing.Point(12, 28);
			this.textBox_FolderName.Name = "textBox_FolderName";
			this.textBox_FolderName.Size = new System.Drawing.Size(271, 20);
			this.textBox_FolderName.TabIndex = 0;
			this.textBox_FolderName.Text = "Новая папка";
			// 
			// NewFolderDialog
			// 
			this.ClientSize = new System.Drawing.Size(292, 97);
			this.Controls.Add(this.label);
			this.Controls.Add(this.textBox_FolderName);
			this.Name = "NewFolderDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Новая папка";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
