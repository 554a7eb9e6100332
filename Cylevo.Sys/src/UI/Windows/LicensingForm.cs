/*
 * Shows a licensing dialog with two read-only fields and one editable path. The first read-only
 * field holds the product group, read from the type passed to the constructor. The second holds an
 * installation code from LicenseProvider.GetHardwareID, filled the first time the form's
 * visibility changes while that box is empty. The user types a license file path or picks a .lic
 * file with the "..." button. The ValidateUserInput override rejects an empty or nonexistent path
 * with a warning balloon anchored to the path box. Callers read the accepted path through
 * LicenseFileName.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Cylevo.Sys;
using Cylevo.Sys.Security;
using Cylevo.Sys.UI;
using Cylevo.Sys.UI.Windows;
using Cylevo.Sys.UI.Windows.Resources;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Диалог для отображения кода установки и файла лицензии
	/// </summary>
	public class LicensingForm : DialogBase
	{
		#region constructors

		/// <summary>
		/// Конструктор нового объекта LicensingForm
		/// </summary>
		/// <param name="type">Тип контрола</param>
		public LicensingForm(Type type)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The check runs after InitializeComponent, so the controls already exist when the
			// exception is thrown. Without it, GetCustomAttributes would fail on a null reference
			// instead.
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}

			this.type = type;

			// прочитаем атрибут ProductGroupAttribute и его значение отобразим в txtProductGroup
			object[] productGroupAttributes = type.GetCustomAttributes(typeof(ProductGroupAttribute), false);
			// Passing false ignores ProductGroupAttribute on base types. When the type has no such
			// attribute, txtProductGroup keeps its empty designer text.
			if(productGroupAttributes.Length > 0)
			{
				txtProductGroup.Text = (productGroupAttributes[0] as ProductGroupAttribute).Name;
			}

			// информационный блок
			editBalloon = new EditBalloon();
			// иконка блока
			editBalloon.TitleIcon = TooltipIcon.Warning;
		}

		#endregion constructors

		#region overridden methods

		/// <summary>
		/// Проверка корректности ввода данных
		/// </summary>
		/// <returns>true, если ввод данных корректен</returns>
		protected override bool ValidateUserInput()
		{
			// Only a zero-length path is caught here. A path of spaces such as "   " passes this
			// check, fails File.Exists, and gets the file-not-found message instead.
			if(this.txtLicenseFileName.Text.Length == 0)
			{
				editBalloon.Parent = this.txtLicenseFileName;
				editBalloon.Title = Exceptions.Str_LicensingForm_EmptyFileNameErrorTitle;
				editBalloon.Text = Exceptions.Str_LicensingForm_EmptyFileNameErrorMessage;

				editBalloon.Show();

				return false;
			}
			else
				if(!File.Exists(txtLicenseFileName.Text))
			{
				editBalloon.Parent = this.txtLicenseFileName;
				editBalloon.Title = Exceptions.Str_LicensingForm_FileNotFoundErrorTitle;
				editBalloon.Text = Exceptions.Str_LicensingForm_FileNotFoundErrorMessage;

				editBalloon.Show();

				return false;
			}

			return true;
		}

		/// <summary>
		/// Освободить ресурсы
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This runs on both showing and hiding the form. The guard below means the hardware ID is
		/// computed at most once while txtPCCode holds text, so reopening the form does not
		/// recompute it.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);

			if(txtPCCode.Text.Length>0)
			{
				return;
			}

			// The using block disposes the WaitCursor when GetHardwareID returns or throws.
			using(new WaitCursor())
			{
				this.txtPCCode.Text = LicenseProvider.GetHardwareID();
			}
		}

		#endregion overridden methods

		#region properties

		/// <summary>
		/// Имя файла лицензии
		/// </summary>
		public string LicenseFileName
		{
			get
			{
				// This is the raw text box contents; it is only checked if ValidateUserInput has
				// run.
				return this.txtLicenseFileName.Text;
			}
		}

		#endregion properties

		#region Designer generated code

		#region private component designer variables

		System.Windows.Forms.Label label1;
		System.Windows.Forms.TextBox txtPCCode;
		System.Windows.Forms.TextBox txtLicenseFileName;
		System.Windows.Forms.Label label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion private component designer variables

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
			this.txtPCCode = new System.Windows.Forms.TextBox();
			this.txtLicenseFileName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnOpenLicenseFile = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.label5 = new System.Windows.Forms.Label();
			this.txtProductGroup = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(214, 252);
			this.btnOK.TabIndex = 7;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(296, 252);
			this.btnCancel.TabIndex = 8;
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(-1000, 159);
			this.btnApply.Size = new System.Drawing.Size(76, 23);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(10, 62);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Код установки:";
			// 
			// txtPCCode
			// 
			this.txtPCCode.Location = new System.Drawing.Point(10, 78);
			this.txtPCCode.Multiline = true;
			this.txtPCCode.Name = "txtPCCode";
			this.txtPCCode.ReadOnly = true;
			this.txtPCCode.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtPCCode.Size = new System.Drawing.Size(359, 100);
			this.txtPCCode.TabIndex = 3;
			// 
			// txtLicenseFileName
			// 
			this.txtLicenseFileName.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.txtLicenseFileName.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.txtLicenseFileName.Location = new System.Drawing.Point(10, 206);
			this.txtLicenseFileName.Name = "txtLicenseFileName";
			this.txtLicenseFileName.Size = new System.Drawing.Size(328, 21);
			this.txtLicenseFileName.TabIndex = 5;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(10, 190);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(87, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Файл лицензии:";
			// 
			// btnOpenLicenseFile
			// 
			this.btnOpenLicenseFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOpenLicenseFile.Location = new System.Drawing.Point(344, 206);
			this.btnOpenLicenseFile.Name = "btnOpenLicenseFile";
			this.btnOpenLicenseFile.Size = new System.Drawing.Size(27, 21);
			this.btnOpenLicenseFile.TabIndex = 6;
			this.btnOpenLicenseFile.Text = "...";
			this.btnOpenLicenseFile.Click += new System.EventHandler(this.btnOpenLicenseFile_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Файлы лицензии|*.lic";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(10, 12);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(74, 13);
			this.label5.TabIndex = 0;
			this.label5.Text = "Лицензия на:";
			// 
			// txtProductGroup
			// 
			this.txtProductGroup.Location = new System.Drawing.Point(10, 28);
			this.txtProductGroup.Name = "txtProductGroup";
			this.txtProductGroup.ReadOnly = true;
			this.txtProductGroup.Size = new System.Drawing.Size(359, 21);
			this.txtProductGroup.TabIndex = 1;
			// 
			// LicensingForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(381, 285);
			this.Controls.Add(this.txtProductGroup);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.btnOpenLicenseFile);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtLicenseFileName);
			this.Controls.Add(this.txtPCCode);
			this.Controls.Add(this.label1);
			this.HelpButton = true;
			this.Name = "LicensingForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = " Лицензирование программы";
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.txtPCCode, 0);
			this.Controls.SetChildIndex(this.txtLicenseFileName, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.btnOpenLicenseFile, 0);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this.txtProductGroup, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion InitializeComponent

		#endregion Designer generated code

		#region fields

		/// <summary>
		/// Диалог выбора файла лицензии
		/// </summary>
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Кнопка выбора файла лицензии
		/// </summary>
		private System.Windows.Forms.Button btnOpenLicenseFile;
		/// <summary>
		/// Информационное сообщение об ошибках в файле лицензии и прочих данных
		/// </summary>
		private Cylevo.Sys.UI.Windows.EditBalloon editBalloon;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtProductGroup;

		/// <summary>
		/// Тип элемента управления, для которого выбирается файл лицензии
		/// </summary>
		private Type type;

		#endregion fields

		#region private methods

		// кнопка выбора файла лицензии
		private void btnOpenLicenseFile_Click(object sender, System.EventArgs e)
		{
			// Passing this makes the form the owner of the file dialog. A cancel leaves any typed
			// path unchanged, and the .lic filter does not stop other paths being typed.
			if(this.openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.txtLicenseFileName.Text = this.openFileDialog.FileName;
			}
		}

		#endregion private methods
	}
}
