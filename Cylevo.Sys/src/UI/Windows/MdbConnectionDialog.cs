using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using Cylevo.Sys.Data.MDB;
using Cylevo.Sys.UI.Windows.Resources;

namespace Cylevo.Sys.UI.Windows
{
	#region class MdbConnectionDialog

	/// <summary>
	/// Class that prompts the user to select a data connection to MS Access.
	/// </summary>
	public class MdbConnectionDialog : DbConnectionDialog
	{
		#region constants

		// диалог соединения с MS Access
		private const string FORM_CAPTION = "Соединение с MS Access";
		// ошибка ввода данных
		private const string PARAMETERS_ERROR_CAPTION = "Ошибка ввода данных.";
		// не указано имя файла
		private const string NO_FILE_NAME_ERROR_TEXT = "Укажите имя файла.";
		// файл не найден
		private const string NO_FILE_ERROR_TEXT = "Файл не найден.";
		// не указано имя пользователя
		private const string NO_USER_NAME_ERROR_TEXT = "Укажите имя пользователя.";

		#endregion constants

		#region private component fields

		private System.Windows.Forms.TextBox fileNameTextBox;
		private System.Windows.Forms.Label fileNameLabel;
		private System.Windows.Forms.Button openFileBtn;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.CheckBox savePasswordCheckBox;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion private component fields

		#region constructors

		/// <summary>
		/// Конструктор нового объекта MdbConnectionDialog
		/// </summary>
		/// <param name="key">Ключ ресурсной строки строки соединения</param>
		public MdbConnectionDialog(string key) : base(key)
		{
			InitializeComponent();

			oleDbConnection = new OleDbConnection();

			mdbConnectionString = new MdbConnectionString();

			// caption must be non-null before SetFormCaption, which calls Trim on it.
			caption = string.Empty;
			SetFormCaption();
		}

		/// <summary>
		/// An empty key is passed to the base constructor.
		/// </summary>
		public MdbConnectionDialog() : this(string.Empty)
		{
		}

		#endregion constructors

		#region overriden methods

		/// <summary>
		/// Освободить занятые ресурсы
		/// </summary>
		/// <param name="disposing">Истина, если ресурсы должны быть освобождены</param>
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
		/// Сброить вводимые пользователем данные
		/// </summary>
		public override void ClearUserInput()
		{
			// Base input is cleared first. Unchecking the box means a password typed later is not
			// kept unless checked again.
			base.ClearUserInput ();

			this.fileNameTextBox.Text = string.Empty;
			this.userNameTextBox.Text = string.Empty;
			this.passwordTextBox.Text = string.Empty;

			this.savePasswordCheckBox.Checked = false;
		}

		/// <summary>
		/// Проверка корректности ввода данных
		/// </summary>
		/// <returns>true, если ввод данных корректен</returns>
		protected override bool ValidateUserInput()
		{
			// Base checks run first, and their failure stops validation here. The user name is not
			// checked here.
			if(!base.ValidateUserInput())
			{
				return false;
			}

			// Blank or whitespace-only input is rejected before the file is looked up.
			if(this.fileNameTextBox.Text.Trim() == String.Empty)
			{
				ShowError(PARAMETERS_ERROR_CAPTION, NO_FILE_NAME_ERROR_TEXT);
				return false;
			}
			else
				if(!System.IO.File.Exists(fileNameTextBox.Text))
			{
				ShowError(PARAMETERS_ERROR_CAPTION, NO_FILE_ERROR_TEXT);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Блокировка полей для пользовательского ввода
		/// </summary>
		protected override void LockControls()
		{
			// Base controls are locked first, then this dialog's fields and browse button.
			base.LockControls ();

			SetControlsEnable(false);
		}

		/// <summary>
		/// Разблокировка полей для пользовательского ввода
		/// </summary>
		protected override void UnlockControls()
		{
			base.UnlockControls ();

			SetControlsEnable(true);
		}

		/// <summary>
		/// Метод вызывается после установки значения строки соединения mdbConnectionString
		/// </summary>
		/// <param name="connectionString">Строка соединения</param>
		protected override void OnConnectionStringLoaded (string connectionString)
		{
			if(this.mdbConnectionString == null)
			{
				this.mdbConnectionString = new MdbConnectionString();
			}

			this.mdbConnectionString.SetConnectionString(connectionString);

			this.fileNameTextBox.Text = this.mdbConnectionString.DataSource;
			this.userNameTextBox.Text = this.mdbConnectionString.UserId;
			this.passwordTextBox.Text = this.mdbConnectionString.Password;

			// The check box reflects whether the loaded string carried a password. A saved string
			// without one leaves it cleared.
			this.savePasswordCheckBox.Checked = this.passwordTextBox.Text != string.Empty;
		}

		/// <summary>
		/// Модификация строки соединения при сохранении пароля
		/// </summary>
		/// <param name="connectionString">Строка соединения</param>
		/// <returns>Модифицированная строка соединения</returns>
		protected override string ModifyConnectionString(string connectionString)
		{
			// With the box unchecked, the password is blanked only in the returned string. This
			// also overwrites the shared mdbConnectionString, but GetConnectionString refills
			// user, password and file from the boxes before each connection.
			if(!savePasswordCheckBox.Checked)
			{
				this.mdbConnectionString.SetConnectionString(connectionString);
				this.mdbConnectionString.Password = "";
				connectionString = mdbConnectionString.ToString();
			}

			return connectionString;
		}

		/// <summary>
		/// Создание нового экземпляра объекта для соединения с базой данных
		/// </summary>
		/// <returns>Созданный объект для соединения с базой данных</returns>
		protected override IDbConnection CreateDBConnection()
		{
			// The same OleDbConnection instance is reused, and its string is reassigned on every
			// call. OleDbConnection does not allow ConnectionString to be changed while it is
			// open.
			this.oleDbConnection.ConnectionString = GetConnectionString().ToString();
			return this.oleDbConnection;
		}

		#endregion overriden methods

		#region DesignerGenerated code

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.fileNameLabel = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.openFileBtn = new System.Windows.Forms.Button();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// fileNameTextBox
			// 
			this.fileNameTextBox.Location = new System.Drawing.Point(10, 96);
			this.fileNameTextBox.Name = "fileNameTextBox";
			this.fileNameTextBox.Size = new System.Drawing.Size(230, 21);
			this.fileNameTextBox.TabIndex = 1;
			this.fileNameTextBox.Text = "";
			// 
			// fileNameLabel
			// 
			this.fileNameLabel.Location = new System.Drawing.Point(10, 72);
			this.fileNameLabel.Name = "fileNameLabel";
			this.fileNameLabel.Size = new System.Drawing.Size(70, 23);
			this.fileNameLabel.TabIndex = 0;
			this.fileNameLabel.Text = "Имя файла:";
			this.fileNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// openFileBtn
			// 
			this.openFileBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.openFileBtn.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.openFileBtn.Location = new System.Drawing.Point(249, 96);
			this.openFileBtn.Name = "openFileBtn";
			this.openFileBtn.Size = new System.Drawing.Size(23, 21);
			this.openFileBtn.TabIndex = 2;
			this.openFileBtn.Text = "...";
			this.openFileBtn.Click += new System.EventHandler(this.openFileBtn_Click);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(10, 192);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(262, 21);
			this.passwordTextBox.TabIndex = 6;
			this.passwordTextBox.Text = "";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Location = new System.Drawing.Point(10, 144);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(262, 21);
			this.userNameTextBox.TabIndex = 4;
			this.userNameTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(10, 168);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(108, 25);
			this.passwordLabel.TabIndex = 5;
			this.passwordLabel.Text = "Пароль:";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// userNameLabel
			// 
			this.userNameLabel.Location = new System.Drawing.Point(10, 120);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(108, 25);
			this.userNameLabel.TabIndex = 3;
			this.userNameLabel.Text = "Имя пользователя:";
			this.userNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// savePasswordCheckBox
			// 
			this.savePasswordCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.savePasswordCheckBox.Location = new System.Drawing.Point(10, 218);
			this.savePasswordCheckBox.Name = "savePasswordCheckBox";
			this.savePasswordCheckBox.Size = new System.Drawing.Size(124, 26);
			this.savePasswordCheckBox.TabIndex = 7;
			this.savePasswordCheckBox.Text = "Запомнить пароль";
			// 
			// MdbConnectionDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(282, 282);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.userNameTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.userNameLabel);
			this.Controls.Add(this.openFileBtn);
			this.Controls.Add(this.fileNameLabel);
			this.Controls.Add(this.fileNameTextBox);
			this.Controls.Add(this.savePasswordCheckBox);
			this.Name = "MdbConnectionDialog";
			this.VisibleChanged += new System.EventHandler(this.MdbConnectionDialog_VisibleChanged);
			this.Controls.SetChildIndex(this.savePasswordCheckBox, 0);
			this.Controls.SetChildIndex(this.fileNameTextBox, 0);
			this.Controls.SetChildIndex(this.fileNameLabel, 0);
			this.Controls.SetChildIndex(this.openFileBtn, 0);
			this.Controls.SetChildIndex(this.userNameLabel, 0);
			this.Controls.SetChildIndex(this.passwordLabel, 0);
			this.Controls.SetChildIndex(this.userNameTextBox, 0);
			this.Controls.SetChildIndex(this.passwordTextBox, 0);
			this.ResumeLayout(false);

		}

		#endregion InitializeComponent

		#endregion DesignerGenerated code

		#region fields

		/// <summary>
		/// Строка соединения с MS Access
		/// </summary>
		private MdbConnectionString mdbConnectionString;

		/// <summary>
		/// Объект соединения с MS Access
		/// </summary>
		private System.Data.OleDb.OleDbConnection oleDbConnection;

		/// <summary>
		/// Заголовок формы
		/// </summary>
		private string caption;

		#endregion fields

		#region properties

		/// <summary>
		/// Объект соединеня с MS Access
		/// </summary>
		public OleDbConnection MSAccessConnection
		{
			get
			{
				// The cast holds for connections built by CreateDBConnection, which always returns
				// an OleDbConnection. Null means no connection has been made yet.
				if(this.DBConnection != null)
				{
					return (OleDbConnection)DBConnection;
				}

				return null;
			}
		}

		/// <summary>
		/// Заголовок формы
		/// </summary>
		public string DialogCaption
		{
			get
			{
				return this.caption;
			}
			set
			{
				// A null caption is ignored and the previous one kept. Empty or whitespace falls
				// back to the default caption.
				if(value != null)
				{
					this.caption = value;
					SetFormCaption();
				}
			}
		}

		#endregion properties

		#region private methods

		/// <summary>
		/// Установка/сброс доступности полей для пользовательского ввода
		/// </summary>
		/// <param name="enabled">true - установка доступности для пользовательского ввода</param>
		private void SetControlsEnable(bool enabled)
		{
			fileNameTextBox.Enabled = enabled;
			userNameTextBox.Enabled = enabled;
			passwordTextBox.Enabled = enabled;
			savePasswordCheckBox.Enabled = enabled;
			openFileBtn.Enabled = enabled;
		}

		/// <summary>
		/// Получить объет строки соединения с MS Access
		/// </summary>
		/// <returns>Строка соединения с MS Access</returns>
		private MdbConnectionString GetConnectionString()
		{
			// Only these three values come from the form. Any other settings stay as last parsed
			// into mdbConnectionString.
			mdbConnectionString.DataSource = this.fileNameTextBox.Text;
			mdbConnectionString.UserId = this.userNameTextBox.Text;
			mdbConnectionString.Password = this.passwordTextBox.Text;

			return mdbConnectionString;
		}

		/// <summary>
		/// Показать диалог выбора имени файла
		/// </summary>
		void SetFileName()
		{
			if(openFileDialog.ShowDialog() == DialogResult.OK)
			{
				fileNameTextBox.Text = openFileDialog.FileName;
			}
		}

		/// <summary>
		/// Установка заголовка формы
		/// </summary>
		void SetFormCaption()
		{
			// A caption of only spaces counts as no caption.
			if(this.caption.Trim() == String.Empty)
			{
				this.Text = FORM_CAPTION;
			}
			else
			{
				this.Text = caption;
			}
		}

		#endregion private methods

		#region event handlers

		private void openFileBtn_Click(object sender, System.EventArgs e)
		{
			SetFileName();
		}

		private void MdbConnectionDialog_VisibleChanged(object sender, System.EventArgs e)
		{
			if(Visible)
			{
				// VisibleChanged also fires on hide, so focus moves to the file name only when
				// shown.
				fileNameTextBox.Select();
			}
		}

		#endregion event handlers
	}

	#endregion class MdbConnectionDialog
}
