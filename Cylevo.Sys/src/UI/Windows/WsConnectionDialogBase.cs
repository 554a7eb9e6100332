/*
 * Shows a modal dialog that collects a web-service address, user name and password, plus optional
 * proxy settings with domain credentials, and can save them under a per-user application-data
 * registry subkey named by key, with passwords stored encrypted through DataProtection. Settings
 * live in dialogSettings: the constructors and ReadSettingsFromRegistry fill it, and
 * InternalRefresh copies it into the controls. Every edit triggers UpdateAppearance, which enables
 * controls in a chain and resizes the form for the current tab. When the form is closed with OK,
 * OnClosing validates the input and calls the virtual CreateConnection. Only if both succeed does
 * it copy the controls back with AcceptChanges and persist them with WriteSettingsToRegistry.
 * Derived classes can set CanAcceptParams to skip validation and connection on that close; it is
 * reset each time the form is shown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;
using System.Resources;
using System.Security.Permissions;
 
using Microsoft.Win32;

using Cylevo.Sys.Security;

namespace Cylevo.Sys.UI.Windows
{
	#region Class: WsConnectionDialogBase
	/// <summary>
	/// Диалоговое окно параметров подключения к серверу
	/// </summary>
	public class WsConnectionDialogBase : FormBase
	{
		#region Внутренние константы

		//Высота основного диалога
		private const int DLG_HEIGHT_GENERAL_BRIEF = 279;
		/// <summary>
		/// Form heights that UpdateAppearance picks from, by selected tab and by whether passwords
		/// can be saved.
		/// </summary>
		private const int DLG_HEIGHT_GENERAL_FULL  = 298;
		private const int DLG_HEIGHT_PROXY_FULL = 456;
		private const int DLG_HEIGHT_PROXY_BRIEF = 434;

		//Высота TabControla
		private const int TAB_CTRL_HEIGHT_GENERAL_BRIEF = 141;
		/// <summary>
		/// Tab control heights, paired with the form heights above.
		/// </summary>
		private const int TAB_CTRL_HEIGHT_GENERAL_FULL = 232;
		private const int TAB_CTRL_HEIGHT_PROXY = 322;
		private const int TAB_CTRL_HEIGHT_BRIEF = 299;

		//Префикс для URL
		private const string HTTP = "http://";
		/// <summary>
		/// OnTextBox_Address_Validating looks for these prefixes anywhere in the address and adds
		/// HTTP when neither is found; RSLASH is the trailing character it enforces.
		/// </summary>
		private const string HTTPS = "https://";
		private const string RSLASH = "/";

		// Ключи, используемые при работе с Registry

		// настройки
		private const string REG_KEY_URL       = "Address";
		/// <summary>
		/// Value names under the subkey named by key. WriteSettingsToRegistry writes or deletes
		/// each one, and ReadSettingsFromRegistry reads them back with the same nesting of
		/// conditions.
		/// </summary>
		private const string REG_KEY_USER_NAME = "UserName";
		private const string REG_KEY_SAVE_PWD  = "SavePassword";
		private const string REG_KEY_USER_PWD  = "UserPassword";

		/// <summary>
		/// The proxy and domain values are present only while UseWebProxy is stored as true; the
		/// domain values also need DomainAuthentication to be true.
		/// </summary>
		private const string REG_KEY_USE_PROXY           = "UseWebProxy";
		private const string REG_KEY_PROXY_ADDRESS       = "WebProxyAddress";
		private const string REG_KEY_PROXY_PORT          = "ProxyPort";
		private const string REG_KEY_PROXY_BYPASS_LOCAL  = "BypassWebProxyOnLocal";
		private const string REG_KEY_USE_DOMAIN_AUTH     = "DomainAuthentication";
		private const string REG_KEY_DOMAIN_USER_NAME    = "DomainUserName";
		private const string REG_KEY_DOMAIN_SAVE_PWD     = "SaveDomainUserPassword";
		private const string REG_KEY_DOMAIN_USER_PWD     = "DomainUserPassword";
		private const string REG_KEY_DOMAIN_NAME         = "DomainName";

		#endregion Внутренние константы

		#region Внутренние переменные

		// Внутренний объект для сбора данных в диалоге
		protected struct DialogSettings
		{
			/// <summary>
			/// Holds the text and check states exactly as entered. The port stays a string, and
			/// fields that are never assigned keep their default of null or false.
			/// </summary>
			public string Address;
			public string UserName;
			public string UserPassword;
			public bool SavePassword;

			public bool UseWebProxy;
			public string WebProxyAddress;
			public string WebProxyPort;
			public bool BypassProxyOnLocal;
			public bool UseDomainAuthentication;
			public string DomainUserName;
			public string DomainUserPassword;
			public string DomainName;
			public bool SaveDomainPassword;
		}

		/// <summary>
		/// Encrypts passwords before they are written to the registry and decrypts them when read;
		/// it is created with the user store.
		/// </summary>
		private Cylevo.Sys.Security.DataProtection dataProtection;

		// Сохраненные данные, возвращаемые из диалога
		private DialogSettings dialogSettings;

		// Ключ - адрес, уникализирующий файл в UserAppDataPath
		private string key = string.Empty;

		/// <summary>
		/// False while derived code is connecting. OnClosing then blocks a plain close, and the
		/// IsEnabled setter greys out the controls.
		/// </summary>
		private bool isEnabled = true;

		/// <summary>
		/// Web-прокси для обращения к серверу
		/// </summary>
		private IWebProxy webProxy = null;

		/// <summary>
		/// When true, the next OK close applies and saves the settings without validation or
		/// CreateConnection. OnVisibleChanged clears it on every show, and a proxy failure clears
		/// it too.
		/// </summary>
		protected bool CanAcceptParams = false;

		#endregion Внутренние переменные

        #region Элементы формы
        protected System.Windows.Forms.TextBox textBox_UserPassword;
        protected System.Windows.Forms.TextBox textBox_UserName;
        protected System.Windows.Forms.TextBox textBox_Address;
        protected System.Windows.Forms.CheckBox checkBox_SavePassword;
        protected System.Windows.Forms.CheckBox checkBox_SaveDomainUserPassword;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabPage tabPage_WebService;
        private System.Windows.Forms.Label label_UserPassword;
        private System.Windows.Forms.Label label_UserName;
        private System.Windows.Forms.Label label_ServerName;
        private TabPage tabPage_ProxyServer;
        private CheckBox checkBox_UseWebProxy;
        private Label label1;
        private TextBox textBox_WebProxyAddress;
        private Label label2;
        private TextBox textBox_WebProxyPort;
        private Label label3;
        private Label label4;
        private Label label5;
        private CheckBox checkBox_UseDomainAuthentication;
        private CheckBox checkBox_BypassProxyOnLocal;
        private TabControl tabControl;
        private PictureBox pictureBox1;
        private Label label;
        private Label label6;
        private PictureBox pictureBox2;
        private TextBox textBox_DomainName;
        private TextBox textBox_DomainUserPassword;
        private TextBox textBox_DomainUserName;

        #endregion

		#region Конструкторы

		/// <summary>
		/// Конструирует объект диалога без параметров
		/// </summary>
		public WsConnectionDialogBase() : base()
		{
			// The controls must exist before the error provider, the header image and the settings
			// can be applied to them.
			this.InitializeComponent();
			this.errorProvider.SetIconAlignment(this.textBox_Address, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
			this.errorProvider.SetIconAlignment(this.textBox_UserName, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
			this.dataProtection = new Cylevo.Sys.Security.DataProtection(Sys.Security.ProtectedDataStore.UserStore);

			this.pictureBox.Image = Resources.Images.Header;

			// Инициализируем настройки по умолчанию
			this.dialogSettings = new DialogSettings();
			// Only the web-service fields get empty strings. The proxy strings stay null, which
			// the text boxes show as empty text.
			this.dialogSettings.Address = string.Empty;
			this.dialogSettings.UserName = string.Empty;
			this.dialogSettings.UserPassword = string.Empty;
			this.dialogSettings.SavePassword = false;

			// Обновим внешний вид диалога, чтобы доступные
			// в данный момент кнопки были включены
			this.InternalRefresh();
			this.UpdateAppearance();

		}//WsConnectionDialogBase()

		/// <summary>
		/// Конструирует объект диалога с заданным URL и именем пользователя
		/// </summary>
		/// <param name="address">Адрес сервера</param>
		/// <param name="userName">Имя пользлователя</param>
		public WsConnectionDialogBase(string address, string userName) : this()
		{
			// These values reach the controls through InternalRefresh. Their TextChanged handlers
			// then rerun UpdateAppearance, so the user name box becomes enabled once an address is
			// present.
			this.dialogSettings.Address = address;
			this.dialogSettings.UserName = userName;

			// Обновим внешний вид диалога
			this.InternalRefresh();
		}//WsConnectionDialogBase()


		/// <summary>
		/// Конструирует объект диалога с заданным ключом; при этом считывает из реестра адреса для
		/// заданного ключа
		/// </summary>
		/// <param name="key">Ключ - адрес, уникализирующий файл в UserAppDataPath</param>
		public WsConnectionDialogBase(string key) : this()
		{
			// A null or empty key is rejected, because an empty key means no registry persistence
			// and is what the parameterless constructor already gives.
			if ((key == null) || (key.Length == 0))
				throw new ArgumentException("Не задан параметр key", "key");

			// Stored before the access check, so CanSavePassword and the registry methods see this
			// key from now on.
			this.key = key;

			// Проверим доступ к реестру
			if (this.IsHaveAccessToRegistry() == false)
			{
				// Without registry access the password is never marked for saving. The settings
				// are not read, and the form keeps the appearance set by the base constructor.
				this.dialogSettings.SavePassword = false;
				// Обновим внешний вид диалога, чтобы доступные
				// в данный момент кнопки были включены
				this.InternalRefresh();

				// Доступа к реестру нет
				MessageBox.Show(Resources.Strings.ERR_REGISTRY_ACCESS_DENY,
					Resources.Strings.ERR_REGISTRY, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

				// Returns early so ReadSettingsFromRegistry, which would open the subkey, is
				// skipped.
				return;
			}//if

			//Читаем конфигурационный файл если он существует
			this.ReadSettingsFromRegistry();

			// Обновим внешний вид диалога
			this.UpdateAppearance();
		}//WsConnectionDialogBase()

		#endregion Конструкторы

		#region Методы

		#region Внутренние методы

		/// <summary>
		/// Builds the two tab pages with their controls. It also wires TextChanged, CheckedChanged,
		/// Validating and SelectedIndexChanged to the handlers below, and sets OK and Cancel as the
		/// form's accept and cancel buttons.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button_OK = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.button_Cancel = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage_WebService = new System.Windows.Forms.TabPage();
            this.textBox_UserPassword = new System.Windows.Forms.TextBox();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.label_UserPassword = new System.Windows.Forms.Label();
            this.label_UserName = new System.Windows.Forms.Label();
            this.label_ServerName = new System.Windows.Forms.Label();
            this.textBox_Address = new System.Windows.Forms.TextBox();
            this.checkBox_SavePassword = new System.Windows.Forms.CheckBox();
            this.tabPage_ProxyServer = new System.Windows.Forms.TabPage();
            this.checkBox_SaveDomainUserPassword = new System.Windows.Forms.CheckBox();
            this.textBox_WebProxyAddress = new System.Windows.Forms.TextBox();
            this.checkBox_BypassProxyOnLocal = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label = new System.Windows.Forms.Label();
            this.textBox_DomainUserPassword = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBox_DomainUserName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_DomainName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_WebProxyPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox_UseWebProxy = new System.Windows.Forms.CheckBox();
            this.checkBox_UseDomainAuthentication = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPage_WebService.SuspendLayout();
            this.tabPage_ProxyServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_OK.Location = new System.Drawing.Point(152, 393);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button_Cancel.Location = new System.Drawing.Point(234, 393);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Отмена";
            // 
            // pictureBox
            // 
            this.pictureBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(320, 60);
            this.pictureBox.TabIndex = 42;
            this.pictureBox.TabStop = false;
            // 
            // tabControl
            // 
            this.tabControl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl.Controls.Add(this.tabPage_WebService);
            this.tabControl.Controls.Add(this.tabPage_ProxyServer);
            this.tabControl.HotTrack = true;
            this.tabControl.Location = new System.Drawing.Point(7, 69);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(306, 323);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPage_WebService
            // 
            this.tabPage_WebService.Controls.Add(this.textBox_UserPassword);
            this.tabPage_WebService.Controls.Add(this.textBox_UserName);
            this.tabPage_WebService.Controls.Add(this.label_UserPassword);
            this.tabPage_WebService.Controls.Add(this.label_UserName);
            this.tabPage_WebService.Controls.Add(this.label_ServerName);
            this.tabPage_WebService.Controls.Add(this.textBox_Address);
            this.tabPage_WebService.Controls.Add(this.checkBox_SavePassword);
            this.tabPage_WebService.Location = new System.Drawing.Point(4, 25);
            this.tabPage_WebService.Name = "tabPage_WebService";
            this.tabPage_WebService.Size = new System.Drawing.Size(298, 294);
            this.tabPage_WebService.TabIndex = 0;
            this.tabPage_WebService.Text = "  Web-сервис   ";
            // 
            // textBox_UserPassword
            // 
            this.textBox_UserPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_UserPassword.Enabled = false;
            this.textBox_UserPassword.Location = new System.Drawing.Point(119, 75);
            this.textBox_UserPassword.MaxLength = 128;
            this.textBox_UserPassword.Name = "textBox_UserPassword";
            this.textBox_UserPassword.Size = new System.Drawing.Size(176, 20);
            this.textBox_UserPassword.TabIndex = 2;
            this.textBox_UserPassword.UseSystemPasswordChar = true;
            // 
            // textBox_UserName
            // 
            this.textBox_UserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_UserName.Enabled = false;
            this.textBox_UserName.Location = new System.Drawing.Point(119, 49);
            this.textBox_UserName.MaxLength = 128;
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.Size = new System.Drawing.Size(176, 20);
            this.textBox_UserName.TabIndex = 1;
            this.textBox_UserName.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_UserName_Validating);
            this.textBox_UserName.TextChanged += new System.EventHandler(this.textBox_UserName_TextChanged);
            // 
            // label_UserPassword
            // 
            this.label_UserPassword.AutoSize = true;
            this.label_UserPassword.Location = new System.Drawing.Point(64, 78);
            this.label_UserPassword.Name = "label_UserPassword";
            this.label_UserPassword.Size = new System.Drawing.Size(48, 13);
            this.label_UserPassword.TabIndex = 48;
            this.label_UserPassword.Text = "Пароль:";
            // 
            // label_UserName
            // 
            this.label_UserName.AutoSize = true;
            this.label_UserName.Location = new System.Drawing.Point(7, 52);
            this.label_UserName.Name = "label_UserName";
            this.label_UserName.Size = new System.Drawing.Size(106, 13);
            this.label_UserName.TabIndex = 47;
            this.label_UserName.Text = "Имя пользователя:";
            // 
            // label_ServerName
            // 
            this.label_ServerName.AutoSize = true;
            this.label_ServerName.Location = new System.Drawing.Point(0, 7);
            this.label_ServerName.Name = "label_ServerName";
            this.label_ServerName.Size = new System.Drawing.Size(112, 13);
            this.label_ServerName.TabIndex = 46;
            this.label_ServerName.Text = "Адрес Web-сервиса:";
            // 
            // textBox_Address
            // 
            this.textBox_Address.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Address.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.textBox_Address.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.AllUrl;
            this.textBox_Address.Location = new System.Drawing.Point(3, 23);
            this.textBox_Address.MaxLength = 255;
            this.textBox_Address.Name = "textBox_Address";
            this.textBox_Address.Size = new System.Drawing.Size(292, 20);
            this.textBox_Address.TabIndex = 0;
            this.textBox_Address.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_Address_Validating);
            this.textBox_Address.TextChanged += new System.EventHandler(this.textBox_Address_TextChanged);
            // 
            // checkBox_SavePassword
            // 
            this.checkBox_SavePassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox_SavePassword.AutoSize = true;
            this.checkBox_SavePassword.Enabled = false;
            this.checkBox_SavePassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox_SavePassword.Location = new System.Drawing.Point(119, 101);
            this.checkBox_SavePassword.Name = "checkBox_SavePassword";
            this.checkBox_SavePassword.Size = new System.Drawing.Size(127, 18);
            this.checkBox_SavePassword.TabIndex = 3;
            this.checkBox_SavePassword.Text = "Запомнить пароль";
            // 
            // tabPage_ProxyServer
            // 
            this.tabPage_ProxyServer.Controls.Add(this.checkBox_SaveDomainUserPassword);
            this.tabPage_ProxyServer.Controls.Add(this.textBox_WebProxyAddress);
            this.tabPage_ProxyServer.Controls.Add(this.checkBox_BypassProxyOnLocal);
            this.tabPage_ProxyServer.Controls.Add(this.label6);
            this.tabPage_ProxyServer.Controls.Add(this.pictureBox2);
            this.tabPage_ProxyServer.Controls.Add(this.label);
            this.tabPage_ProxyServer.Controls.Add(this.textBox_DomainUserPassword);
            this.tabPage_ProxyServer.Controls.Add(this.label5);
            this.tabPage_ProxyServer.Controls.Add(this.textBox_DomainUserName);
            this.tabPage_ProxyServer.Controls.Add(this.label4);
            this.tabPage_ProxyServer.Controls.Add(this.textBox_DomainName);
            this.tabPage_ProxyServer.Controls.Add(this.label3);
            this.tabPage_ProxyServer.Controls.Add(this.textBox_WebProxyPort);
            this.tabPage_ProxyServer.Controls.Add(this.label2);
            this.tabPage_ProxyServer.Controls.Add(this.label1);
            this.tabPage_ProxyServer.Controls.Add(this.checkBox_UseWebProxy);
            this.tabPage_ProxyServer.Controls.Add(this.checkBox_UseDomainAuthentication);
            this.tabPage_ProxyServer.Controls.Add(this.pictureBox1);
            this.tabPage_ProxyServer.Location = new System.Drawing.Point(4, 25);
            this.tabPage_ProxyServer.Name = "tabPage_ProxyServer";
            this.tabPage_ProxyServer.Size = new System.Drawing.Size(298, 294);
            this.tabPage_ProxyServer.TabIndex = 1;
            this.tabPage_ProxyServer.Text = "Прокси-сервер ";
            // 
            // checkBox_SaveDomainUserPassword
            // 
            this.checkBox_SaveDomainUserPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox_SaveDomainUserPassword.Enabled = false;
            this.checkBox_SaveDomainUserPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox_SaveDomainUserPassword.Location = new System.Drawing.Point(114, 272);
            this.checkBox_SaveDomainUserPassword.Name = "checkBox_SaveDomainUserPassword";
            this.checkBox_SaveDomainUserPassword.Size = new System.Drawing.Size(174, 16);
            this.checkBox_SaveDomainUserPassword.TabIndex = 8;
            this.checkBox_SaveDomainUserPassword.Text = "Запомнить пароль";
            // 
            // textBox_WebProxyAddress
            // 
            this.textBox_WebProxyAddress.Location = new System.Drawing.Point(70, 63);
            this.textBox_WebProxyAddress.Name = "textBox_WebProxyAddress";
            this.textBox_WebProxyAddress.Size = new System.Drawing.Size(112, 20);
            this.textBox_WebProxyAddress.TabIndex = 1;
            // 
            // checkBox_BypassProxyOnLocal
            // 
            this.checkBox_BypassProxyOnLocal.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox_BypassProxyOnLocal.Location = new System.Drawing.Point(20, 84);
            this.checkBox_BypassProxyOnLocal.Name = "checkBox_BypassProxyOnLocal";
            this.checkBox_BypassProxyOnLocal.Size = new System.Drawing.Size(248, 33);
            this.checkBox_BypassProxyOnLocal.TabIndex = 3;
            this.checkBox_BypassProxyOnLocal.Text = "Не использовать для локальных адресов";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(23, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(275, 2);
            this.label6.TabIndex = 47;
            this.label6.Text = "label1";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(-1, 10);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(16, 16);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 46;
            this.pictureBox2.TabStop = false;
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label.Location = new System.Drawing.Point(23, 133);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(275, 2);
            this.label.TabIndex = 45;
            this.label.Text = "label1";
            // 
            // textBox_DomainUserPassword
            // 
            this.textBox_DomainUserPassword.Location = new System.Drawing.Point(114, 242);
            this.textBox_DomainUserPassword.Name = "textBox_DomainUserPassword";
            this.textBox_DomainUserPassword.Size = new System.Drawing.Size(181, 20);
            this.textBox_DomainUserPassword.TabIndex = 7;
            this.textBox_DomainUserPassword.UseSystemPasswordChar = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(60, 245);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Пароль:";
            // 
            // textBox_DomainUserName
            // 
            this.textBox_DomainUserName.Location = new System.Drawing.Point(114, 211);
            this.textBox_DomainUserName.Name = "textBox_DomainUserName";
            this.textBox_DomainUserName.Size = new System.Drawing.Size(181, 20);
            this.textBox_DomainUserName.TabIndex = 6;
            this.textBox_DomainUserName.TextChanged += new System.EventHandler(this.textBox_DomainUserName_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(25, 214);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Пользователь:";
            // 
            // textBox_DomainName
            // 
            this.textBox_DomainName.Location = new System.Drawing.Point(114, 180);
            this.textBox_DomainName.Name = "textBox_DomainName";
            this.textBox_DomainName.Size = new System.Drawing.Size(181, 20);
            this.textBox_DomainName.TabIndex = 5;
            this.textBox_DomainName.TextChanged += new System.EventHandler(this.textBox_DomainName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(63, 183);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(45, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Домен:";
            // 
            // textBox_WebProxyPort
            // 
            this.textBox_WebProxyPort.Location = new System.Drawing.Point(242, 63);
            this.textBox_WebProxyPort.Name = "textBox_WebProxyPort";
            this.textBox_WebProxyPort.Size = new System.Drawing.Size(53, 20);
            this.textBox_WebProxyPort.TabIndex = 2;
            this.textBox_WebProxyPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(201, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Порт:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Адрес:";
            // 
            // checkBox_UseWebProxy
            // 
            this.checkBox_UseWebProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox_UseWebProxy.Location = new System.Drawing.Point(0, 33);
            this.checkBox_UseWebProxy.Name = "checkBox_UseWebProxy";
            this.checkBox_UseWebProxy.Size = new System.Drawing.Size(216, 24);
            this.checkBox_UseWebProxy.TabIndex = 0;
            this.checkBox_UseWebProxy.Text = " Использовать прокси-сервер";
            this.checkBox_UseWebProxy.CheckedChanged += new System.EventHandler(this.checkBox_UseWebProxy_CheckedChanged);
            // 
            // checkBox_UseDomainAuthentication
            // 
            this.checkBox_UseDomainAuthentication.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBox_UseDomainAuthentication.Location = new System.Drawing.Point(0, 149);
            this.checkBox_UseDomainAuthentication.Name = "checkBox_UseDomainAuthentication";
            this.checkBox_UseDomainAuthentication.Size = new System.Drawing.Size(249, 24);
            this.checkBox_UseDomainAuthentication.TabIndex = 4;
            this.checkBox_UseDomainAuthentication.Text = " Использовать доменную аутентификацию";
            this.checkBox_UseDomainAuthentication.CheckedChanged += new System.EventHandler(this.checkBox_UseDomainAuthentication_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 125);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 44;
            this.pictureBox1.TabStop = false;
            // 
            // WsConnectionDialogBase
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(320, 425);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WsConnectionDialogBase";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Параметры соединения с сервером";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPage_WebService.ResumeLayout(false);
            this.tabPage_WebService.PerformLayout();
            this.tabPage_ProxyServer.ResumeLayout(false);
            this.tabPage_ProxyServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

		/// <summary>
		/// Выполняет обновление текущих элементов диалога на основании текущих настроек
		/// </summary>
		private void InternalRefresh()
		{
			// Setting each control raises its TextChanged or CheckedChanged event. Most of those
			// rerun UpdateAppearance, so enabled states follow the loaded values.
			this.textBox_Address.Text = this.dialogSettings.Address;
			this.textBox_UserName.Text = this.dialogSettings.UserName;
			this.textBox_UserPassword.Text = this.dialogSettings.UserPassword;
			this.checkBox_SavePassword.Checked = this.dialogSettings.SavePassword;

			this.checkBox_UseWebProxy.Checked = this.dialogSettings.UseWebProxy;
			this.textBox_WebProxyAddress.Text = this.dialogSettings.WebProxyAddress;
			this.textBox_WebProxyPort.Text = this.dialogSettings.WebProxyPort;
			this.checkBox_BypassProxyOnLocal.Checked = this.dialogSettings.BypassProxyOnLocal;
			this.checkBox_UseDomainAuthentication.Checked = this.dialogSettings.UseDomainAuthentication;
			this.textBox_DomainUserName.Text = this.dialogSettings.DomainUserName;
			this.textBox_DomainUserPassword.Text = this.dialogSettings.DomainUserPassword;
			this.textBox_DomainName.Text = this.dialogSettings.DomainName;
			this.checkBox_SaveDomainUserPassword.Checked = this.dialogSettings.SaveDomainPassword;
		}//InternalRefresh()

		/// <summary>
		/// Обновляет внешний вид диалога в зависимости от введенных данных
		/// </summary>
		private void UpdateAppearance()
		{
			// Turned back on here because the IsEnabled setter disables the tab control while
			// connecting.
			this.tabControl.Enabled = true;
			// With CanSavePassword false, the brief heights crop the save-password check box area.
			// For example, the web-service tab uses a form height of 279 instead of 298.
			if (tabControl.SelectedTab == tabPage_WebService)
			{
				// Web-сервис
				if (this.CanSavePassword)
				{
					this.Height = DLG_HEIGHT_GENERAL_FULL;
					tabControl.Height = TAB_CTRL_HEIGHT_GENERAL_FULL;
				}
				else
				{
					this.Height = DLG_HEIGHT_GENERAL_BRIEF;
					tabControl.Height = TAB_CTRL_HEIGHT_GENERAL_BRIEF;
					checkBox_SavePassword.Visible = false;
				}
			}
			else
			{
				// Прокси-сервер
				if (this.CanSavePassword)
				{
					this.Height = DLG_HEIGHT_PROXY_FULL;
					tabControl.Height = TAB_CTRL_HEIGHT_PROXY;
				}
				else
				{
					this.Height = DLG_HEIGHT_PROXY_BRIEF;
					tabControl.Height = TAB_CTRL_HEIGHT_BRIEF;
				}
			}
			// адрес активен всегда
			this.textBox_Address.Enabled = true;
			// пользователь - если заполнен адрес
			this.textBox_UserName.Enabled = this.textBox_Address.Text.Length > 0;
			// пароль - если заполнено имя пользователя
			this.textBox_UserPassword.Enabled = this.textBox_UserName.Text.Length > 0 && this.textBox_Address.Text.Length > 0;
			// чекбокс включен, если заполнено имя пользователя и адрес
			this.checkBox_SavePassword.Enabled = this.textBox_UserName.Text.Length > 0 && this.textBox_Address.Text.Length > 0 && this.CanSavePassword;
			// The save-password check box is hidden whenever no registry key is set, whichever tab
			// is selected.
			this.checkBox_SavePassword.Visible = this.CanSavePassword;

			// вкладка 3
			this.textBox_WebProxyAddress.Enabled = this.checkBox_UseWebProxy.Checked;
			// Every proxy control depends on the use-proxy check box. The domain fields then form
			// a chain: name enables user, and user enables password.
			this.textBox_WebProxyPort.Enabled = this.checkBox_UseWebProxy.Checked;
			this.checkBox_BypassProxyOnLocal.Enabled = this.checkBox_UseWebProxy.Checked;
			this.checkBox_UseDomainAuthentication.Enabled = this.checkBox_UseWebProxy.Checked;
			// The domain name box needs both the proxy and the domain-auth check boxes to be
			// checked.
			this.textBox_DomainName.Enabled = this.checkBox_UseWebProxy.Checked && this.checkBox_UseDomainAuthentication.Checked;
			// For example, with an empty domain name the domain user and password boxes stay
			// disabled, even if they still hold text from the registry.
			this.textBox_DomainUserName.Enabled = this.textBox_DomainName.Enabled && this.textBox_DomainName.Text.Length > 0;
			this.textBox_DomainUserPassword.Enabled = textBox_DomainUserName.Enabled && this.textBox_DomainUserName.Text.Length > 0;
			this.checkBox_SaveDomainUserPassword.Enabled = this.textBox_DomainUserPassword.Enabled && this.CanSavePassword;
			this.checkBox_SaveDomainUserPassword.Visible = this.CanSavePassword;
		}//UpdateAppearance()

		/// <summary>
		/// Выполняет применение изменений диалога в свойства объекта
		/// </summary>
		private void AcceptChanges()
		{
			// Copies every control into dialogSettings. The Address, UserName, Password and
			// SavePassword properties return these copies, so they reflect edits only after a
			// close that reaches this call.
			this.dialogSettings.Address = this.textBox_Address.Text;
			this.dialogSettings.UserName = this.textBox_UserName.Text;
			this.dialogSettings.UserPassword = this.textBox_UserPassword.Text;
			this.dialogSettings.SavePassword = this.checkBox_SavePassword.Checked;

			this.dialogSettings.UseWebProxy = this.checkBox_UseWebProxy.Checked;
			this.dialogSettings.WebProxyAddress = this.textBox_WebProxyAddress.Text;
			this.dialogSettings.WebProxyPort = this.textBox_WebProxyPort.Text;
			this.dialogSettings.BypassProxyOnLocal = this.checkBox_BypassProxyOnLocal.Checked;
			this.dialogSettings.UseDomainAuthentication = this.checkBox_UseDomainAuthentication.Checked;
			this.dialogSettings.DomainUserName = this.textBox_DomainUserName.Text;
			this.dialogSettings.DomainUserPassword = this.textBox_DomainUserPassword.Text;
			this.dialogSettings.SaveDomainPassword = this.checkBox_SaveDomainUserPassword.Checked;
			this.dialogSettings.DomainName = this.textBox_DomainName.Text;
		}//AcceptChanges()

		private DialogSettings GetCurrentSettings()
		{
			// Fills only the address, user name and password; every proxy field is left at its
			// default.
			return new DialogSettings() {Address = textBox_Address.Text, UserName = textBox_UserName.Text, UserPassword = textBox_UserPassword.Text};
		}

		/// <summary>
		/// Устанавливает, есть ли доступ к реестру чтобы выполнить операцию
		/// </summary>
		/// <returns>true = есть доступ; false = нет доступа</returns>
		private bool IsHaveAccessToRegistry()
		{
			// Вычисляем, хватает ли нам прав доступа к реестру
			RegistryPermission rp1 = new RegistryPermission(RegistryPermissionAccess.Create, this.key);
			RegistryPermission rp2 = new RegistryPermission(RegistryPermissionAccess.Read, this.key);
			RegistryPermission rp3 = new RegistryPermission(RegistryPermissionAccess.Write, this.key);
			// The three access kinds on the key path are merged so that one Demand checks all of
			// them together.
			RegistryPermission rp_total = (RegistryPermission)rp1.Union(rp2);
			rp_total = (RegistryPermission)rp_total.Union(rp3);

			// Returns false only when Demand throws SecurityException; any other exception passes
			// to the caller.
			try
			{
				//Для реестра проверяем вообще права
				rp_total.Demand();
			}
			catch (SecurityException)
			{
				return false;
			}

			return true;
		}//IsHaveAccessToRegistry()

		/// <summary>
		/// Выполняет валидацию всех введенных параметров;
		/// в случае возникновения проблемы выбирает вкладку с ошибкой
		/// и выставляет её для компонента
		/// </summary>
		/// <returns>true - все ОК, false - если есть проблемы</returns>
		private bool ValidateParams()
		{
			// Both checks run first so that their error texts are current before the error
			// provider is read below.
			this.OnTextBox_Address_Validating();
			this.OnTextBox_UserName_Validating();

			// Returns false at the first control on either tab that takes part in validation and
			// still has a non-empty error text.
			foreach (Control c in this.tabPage_WebService.Controls)
				if ((c.CausesValidation == true) && (this.errorProvider.GetError(c).Length > 0))
					return false;

			foreach (Control c in this.tabPage_ProxyServer.Controls)
				if ((c.CausesValidation == true) && (this.errorProvider.GetError(c).Length > 0))
					return false;

			return true;
		}//ValidateParams()


		/// <summary>
		/// Normalises the address text in place and records its error on the error provider.
		/// Trimming, adding the scheme or slash, and the final Uri parse happen in that order.
		/// </summary>
		private void OnTextBox_Address_Validating()
		{
			// триммим адрес
			this.textBox_Address.Text = this.textBox_Address.Text.Trim();

			// An empty address selects the web-service tab so the error icon is visible, then
			// stops before any rewriting.
			if (textBox_Address.Text == string.Empty)
			{
				this.tabControl.SelectedTab = this.tabPage_WebService;
				this.errorProvider.SetError(this.textBox_Address, Resources.Strings.ERR_ADDRESS_NOT_SET);
				return;
			}
			else if ((this.textBox_Address.Text.Length < 7) || ((this.textBox_Address.Text.IndexOf(HTTP) == -1) && (this.textBox_Address.Text.IndexOf(HTTPS) == -1)))
			{
				this.textBox_Address.Text = HTTP + this.textBox_Address.Text;
			}
			if (this.textBox_Address.Text[this.textBox_Address.Text.Length - 1] != RSLASH[0])
			{
				this.textBox_Address.Text = this.textBox_Address.Text + RSLASH;
			}
			try
			{
				// The Uri constructor throws UriFormatException for text that is not a valid
				// absolute URI; the parsed value itself is not kept.
				Uri uri = new Uri(this.textBox_Address.Text);
			}
			catch (UriFormatException)
			{
				this.tabControl.SelectedTab = this.tabPage_WebService;
				this.errorProvider.SetError(this.textBox_Address, Resources.Strings.ERR_INVALID_URI);
				return;
			}
			// Ошибок больше нет
			this.errorProvider.SetError(this.textBox_Address, "");
		}//OnTextBox_Address_Validating()

		/// <summary>
		/// Only emptiness is checked; on error the web-service tab is selected, and otherwise any
		/// earlier error is cleared.
		/// </summary>
		private void OnTextBox_UserName_Validating()
		{
			if (this.textBox_UserName.Text == string.Empty)
			{
				this.tabControl.SelectedTab = this.tabPage_WebService;
				this.errorProvider.SetError(this.textBox_UserName, Resources.Strings.ERR_USER_NAME_NOT_SET);
				return;
			}
			// Ошибок больше нет
			this.errorProvider.SetError(this.textBox_UserName, "");
		}//OnTextBox_UserName_Validating()


		/// <summary>
		/// Сбрасывает диалог в первоначальное состояние и скрывает его
		/// </summary>
		private void OnCancel_Click()
		{
			// Restores the controls from the last accepted settings. It then reruns validation, so
			// the error icons match the restored values before the form is hidden.
			this.InternalRefresh();
			this.ValidateParams();
			this.Hide();
		}//OnCancel_Click()

		/// <summary>
		/// Устанавливает параметры доступности элементов управления
		/// </summary>
		private void SetControlsAccessibility()
		{
			// адрес активен всегда
			this.textBox_Address.Enabled = true;
			// пользователь - если заполнен адрес
			this.textBox_UserName.Enabled = this.textBox_Address.Text.Length > 0;
			// пароль - если заполнено имя пользователя
			this.textBox_UserPassword.Enabled = this.textBox_UserName.Text.Length > 0 && this.textBox_Address.Text.Length > 0;
			// чекбокс включен, если заполнено имя пользователя
			this.checkBox_SavePassword.Enabled = this.textBox_UserName.Text.Length > 0 && this.textBox_Address.Text.Length > 0 && CanSavePassword;
		}//SetControlsAccessibility()

		#endregion Внутренние методы

		#region Публичные методы

		/// <summary>
		/// The base version builds webProxy from the proxy tab controls rather than from
		/// currentSettings. Overrides return false to keep the dialog open, as OnClosing cancels
		/// the close on false.
		/// </summary>
		protected virtual bool CreateConnection(DialogSettings currentSettings)
		{
			if (this.checkBox_UseWebProxy.Checked)
			{
				try
				{
					NetworkCredential nc = null;
					// Credentials are attached only with domain authentication; otherwise the
					// proxy is created with null credentials.
					if (checkBox_UseDomainAuthentication.Checked)
					{
						nc = new NetworkCredential(textBox_DomainUserName.Text, textBox_DomainUserPassword.Text, textBox_DomainName.Text);
					}

					// The address is formed as "address:port", so "proxy" and "8080" give
					// "proxy:8080". The null argument is the bypass list.
					this.webProxy = new WebProxy(string.Format("{0}:{1}", textBox_WebProxyAddress.Text, textBox_WebProxyPort.Text),
							                     this.checkBox_BypassProxyOnLocal.Checked,
								                 null,
							                     nc);
				}
				catch (Exception exc)
				{
					// A failure selects the proxy tab so the user sees which fields to correct.
					this.tabControl.SelectedTab = this.tabPage_ProxyServer;
					this.ShowUnableToConnectError(string.Format("{0}{1}{2}",
						                                        Resources.Strings.ERR_INVALID_WEBPROXY_SETTINGS,
						                                        Environment.NewLine,
						                                        exc.Message));
					// Cleared so that a CanAcceptParams value set earlier cannot let the next OK
					// close skip the checks.
					this.CanAcceptParams = false;
					return false;
				}
			}
			else
			{
				this.webProxy = null;
			}
			return true;
		}

		/// <summary>
		/// Disposes the designer container, which owns the error provider, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// A close that is not OK passes straight through while the dialog is enabled. While
			// the dialog is disabled, it falls through to the checks below.
			if ((this.DialogResult != DialogResult.OK) && IsEnabled)
			{
				base.OnClosing(e);
				return;
			}

			// Derived code has already accepted the parameters, so validation and CreateConnection
			// are skipped and the current control values are applied and saved.
			if (CanAcceptParams)
			{
				// Применяем внесенные изменения к данным
				this.AcceptChanges();

				// если задан ключ и есть доступ, то сохраняем в реестр
				if ((this.key.Length > 0) && (this.IsHaveAccessToRegistry()))
					this.WriteSettingsToRegistry();

				// Закрываем окно диалога
				base.OnClosing(e);
				return;
			}

			//Если мы заблокированы, процедуру выбора изменения отменяем
			if (!IsEnabled || !ValidateParams())
			{
				// While disabled or with invalid input, the close is cancelled and the dialog
				// stays open with its error icons.
				e.Cancel = true;
				return;
			}

			// A false result from the virtual connection step cancels the close; settings are
			// applied and saved only after it succeeds.
			if (!CreateConnection(GetCurrentSettings()))
			{
				e.Cancel = true;
				return;
			}

			// Применяем внесенные изменения к данным
			this.AcceptChanges();

			// если задан ключ и есть доступ, то сохраняем в реестр
			if ((this.key.Length > 0) && (this.IsHaveAccessToRegistry()))
				this.WriteSettingsToRegistry();

			//Закрываем окно диалога 
			base.OnClosing(e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Each show starts with CanAcceptParams cleared and focus in the address box.
			if (this.Visible)
			{
				CanAcceptParams = false;
				this.textBox_Address.Select();
			}
			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// The box shows the fixed connect-error text followed by the current address.
		/// </summary>
		protected void ShowUnableToConnectError(string reason)
		{
			MessageBox.Show(	this,
				Resources.Strings.ERR_UNABLE_TO_CONNECT + " " + this.textBox_Address.Text,
				Resources.Strings.ERR_CONNECTING,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation );
		}
		
		/// <summary>
		/// Shows the fixed authentication error text.
		/// </summary>
		protected void ShowAuthError()
		{
			MessageBox.Show(	this,
				Resources.Strings.ERR_AUTH_EXCEPTION,
				Resources.Strings.ERR_AUTHENTICATION,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation );
		}

		/// <summary>
		/// Shows the fixed account-locked text under the authentication caption.
		/// </summary>
		protected void ShowAccountLockedError()
		{
			MessageBox.Show(	this,
				Resources.Strings.ERR_ACCOUNT_LOCKED,
				Resources.Strings.ERR_AUTHENTICATION,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation );
		}
		
		/// <summary>
		/// Shows the fixed access-denied text under the authentication caption.
		/// </summary>
		protected void ShowAccessDeniedError()
		{
			MessageBox.Show(	this,
				Resources.Strings.ERR_ACCESS_DENIED,
				Resources.Strings.ERR_AUTHENTICATION,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation );
		}
		

		/// <summary>
		/// Выполняет считывание из реестра всех сохраненных настроек соединения
		/// </summary>
		public void ReadSettingsFromRegistry()
		{
			try
			{
				// CreateSubKey opens the subkey, or creates it if it is missing, under the
				// per-user application-data key.
				RegistryKey rk = Application.UserAppDataRegistry.CreateSubKey(this.key);

				// Each default is the current control value, so a missing registry value leaves
				// that setting as it is on screen.
				this.dialogSettings.Address = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_URL, this.textBox_Address.Text);
				this.dialogSettings.UserName = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_USER_NAME, this.textBox_UserName.Text);
				// Booleans are stored by SetValue as text such as "True", which bool.Parse turns
				// back into a value. Text that is not a boolean throws and is reported below.
				this.dialogSettings.SavePassword = bool.Parse(rk.GetValue(WsConnectionDialogBase.REG_KEY_SAVE_PWD, false).ToString());

				// The password is decrypted only when saving was enabled; otherwise the field
				// keeps its earlier value.
				if (this.dialogSettings.SavePassword)
				{
					// пароль расшифроваетя из сохраненного в реестре
					this.dialogSettings.UserPassword = this.dataProtection.DecryptString((string)rk.GetValue( WsConnectionDialogBase.REG_KEY_USER_PWD, ""));
				}

				//Вкладка проксей
				this.dialogSettings.UseWebProxy = bool.Parse(rk.GetValue(REG_KEY_USE_PROXY, this.checkBox_UseWebProxy.Checked).ToString());
				// The proxy and domain values are read only under the same flags that made
				// WriteSettingsToRegistry store them.
				if (dialogSettings.UseWebProxy)
				{
					this.dialogSettings.WebProxyAddress = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_PROXY_ADDRESS, this.textBox_WebProxyAddress.Text);
					this.dialogSettings.WebProxyPort = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_PROXY_PORT, this.textBox_WebProxyPort.Text);
					this.dialogSettings.BypassProxyOnLocal = bool.Parse(rk.GetValue(WsConnectionDialogBase.REG_KEY_PROXY_BYPASS_LOCAL, this.checkBox_BypassProxyOnLocal.Checked).ToString());
					this.dialogSettings.UseDomainAuthentication = bool.Parse(rk.GetValue(WsConnectionDialogBase.REG_KEY_USE_DOMAIN_AUTH, this.checkBox_UseDomainAuthentication.Checked).ToString());
					if (this.dialogSettings.UseDomainAuthentication)
					{
						this.dialogSettings.DomainUserName = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_NAME, this.textBox_DomainUserName.Text);
						this.dialogSettings.SaveDomainPassword = bool.Parse(rk.GetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_SAVE_PWD, this.checkBox_SaveDomainUserPassword.Checked).ToString());
						if (this.dialogSettings.SaveDomainPassword)
						{
							this.dialogSettings.DomainUserPassword = this.dataProtection.DecryptString((string)rk.GetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_PWD, ""));
						}
						this.dialogSettings.DomainName = (string)rk.GetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_NAME, this.textBox_DomainName.Text);
					}
				}

				// Обновление данных
				this.InternalRefresh();
			}
			catch (Exception ex)
			{
				// Any failure, whether from opening, parsing or decrypting, is shown here. Fields
				// read before the failure remain set, but InternalRefresh is skipped, so the
				// controls keep their old values.
				MessageBox.Show(	Resources.Strings.ERR_REGISTRY_READ + ": " + Environment.NewLine + ex.Message,
					Resources.Strings.ERR_REGISTRY, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}

		}//ReadSettingsFromRegistry()

		/// <summary>
		/// Записывает в реестр текущие параметры соединения
		/// </summary>
		public void WriteSettingsToRegistry()
		{
			try
			{
				// Writes from dialogSettings, so AcceptChanges must run first for the saved values
				// to match the controls.
				RegistryKey rk = Application.UserAppDataRegistry.CreateSubKey(this.key);

				//Записываем в реестр информацию
				// http-адрес web-сервиса
				rk.SetValue(WsConnectionDialogBase.REG_KEY_URL, this.dialogSettings.Address);
				// имя пользователя
				rk.SetValue(WsConnectionDialogBase.REG_KEY_USER_NAME, this.dialogSettings.UserName);
				// сохранять пароль или нет
				rk.SetValue(WsConnectionDialogBase.REG_KEY_SAVE_PWD, this.dialogSettings.SavePassword);

				// сохранять или удалять пароль в реестре
				if(this.dialogSettings.SavePassword)
				{
					// шифруем указанный в диалоге пароль
					rk.SetValue(WsConnectionDialogBase.REG_KEY_USER_PWD, this.dataProtection.EncryptString(this.dialogSettings.UserPassword));
				}
				else
				{
					// Passing false to DeleteValue means a value that is already absent is not
					// treated as an error.
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_USER_PWD, false);
				}

				// The flag is always written. When it is false, the else branch deletes every
				// proxy and domain value, so a later read finds only the flag.
				rk.SetValue(WsConnectionDialogBase.REG_KEY_USE_PROXY, this.dialogSettings.UseWebProxy);
				if (this.dialogSettings.UseWebProxy)
				{
					rk.SetValue(WsConnectionDialogBase.REG_KEY_PROXY_ADDRESS, this.dialogSettings.WebProxyAddress);
					rk.SetValue(WsConnectionDialogBase.REG_KEY_PROXY_PORT, this.dialogSettings.WebProxyPort);
					rk.SetValue(WsConnectionDialogBase.REG_KEY_PROXY_BYPASS_LOCAL, this.dialogSettings.BypassProxyOnLocal);
					rk.SetValue(WsConnectionDialogBase.REG_KEY_USE_DOMAIN_AUTH, this.dialogSettings.UseDomainAuthentication);
					if (this.dialogSettings.UseDomainAuthentication)
					{
						rk.SetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_NAME, this.dialogSettings.DomainUserName);
						rk.SetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_SAVE_PWD, this.dialogSettings.SaveDomainPassword);
						
						if (this.dialogSettings.SaveDomainPassword)
						{
							rk.SetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_PWD, this.dataProtection.EncryptString(this.dialogSettings.DomainUserPassword));
						}
						else
						{
							rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_PWD, false);
						}

						rk.SetValue(WsConnectionDialogBase.REG_KEY_DOMAIN_NAME, this.dialogSettings.DomainName);
					}
					else
					{
						// Turning domain authentication off removes all four domain values,
						// including the encrypted password.
						rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_NAME, false);
						rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_SAVE_PWD, false);
						rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_PWD, false);
						rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_NAME, false);
					}
				}
				else
				{
					// With the proxy off, the proxy values and every domain value are cleared
					// together.
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_PROXY_ADDRESS, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_PROXY_PORT, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_PROXY_BYPASS_LOCAL, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_USE_DOMAIN_AUTH, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_NAME, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_SAVE_PWD, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_USER_PWD, false);
					rk.DeleteValue(WsConnectionDialogBase.REG_KEY_DOMAIN_NAME, false);
				}
			}
			catch (Exception ex)
			{
				// Write failures are shown and swallowed, so the caller continues and the dialog
				// still closes.
				MessageBox.Show( Resources.Strings.ERR_REGISTRY_READ + ": " + Environment.NewLine + ex.Message, 
					Resources.Strings.ERR_REGISTRY, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}

		}//WriteSettingsToRegistry()

		#endregion Публичные методы

		#endregion Методы

		#region Свойства

		/// <summary>
		/// Адрес сервера
		/// </summary>
		public string Address
		{
			get
			{
				return this.dialogSettings.Address;
			}
			set
			{
				// Assigning the same value is ignored. Otherwise the stored setting and the text
				// box change together, and the TextChanged handler refreshes the enabled states.
				if (this.dialogSettings.Address == value)
					return;

				this.dialogSettings.Address = value;
				this.textBox_Address.Text = value;
			}
		}//Address

		/// <summary>
		/// Имя пользователя для доступа к web-сервису
		/// </summary>
		public string UserName
		{
			get
			{
				return this.dialogSettings.UserName;
			}
			set
			{
				if (this.dialogSettings.UserName == value)
					return;

				this.dialogSettings.UserName = value;
				this.textBox_UserName.Text = value;
			}
		}//UserName

		/// <summary>
		/// Пароль пользователя для доступа к web-сервису
		/// </summary>
		public string Password
		{
			get
			{
				return this.dialogSettings.UserPassword;
			}
			set
			{
				if (this.dialogSettings.UserPassword == value)
					return;

				this.dialogSettings.UserPassword = value;
				this.textBox_UserPassword.Text = value;
			}
		}//Password

		/// <summary>
		/// Хранить ли пароль в реестре; при совпадении с текущим
		/// значением ничего не произойдет;
		/// значение будет установлено ТОЛЬКО если
		/// свойство CanSavePassword возвращает true.
		/// </summary>
		public bool SavePassword
		{
			get
			{
				return this.dialogSettings.SavePassword;
			}
			set
			{
				if (this.dialogSettings.SavePassword == value)
					return;

				// Without a registry key the value is dropped silently, so the getter keeps
				// returning the old flag.
				if (this.CanSavePassword == false)
					return;

				this.dialogSettings.SavePassword = value;
				this.checkBox_SavePassword.Checked = value;
			}
		}//SavePassword

		/// <summary>
		/// Ключ - адрес, уникализирующий файл в UserAppDataPath
		/// </summary>
		public string RegistryKey
		{
			get 
			{ 
				return this.key; 
			}
			set
			{
				// Changing the key does not read the registry; ReadSettingsFromRegistry must be
				// called for the stored values to appear.
				if (this.key == value)
					return;

				this.key = value;
			}
		}//RegistryKey

		/// <summary>
		/// Web-прокси для обращения к серверу
		/// </summary>
		public IWebProxy WebProxy
		{
            get
            {
                // Null until CreateConnection runs with the proxy check box checked, and reset to
                // null by a later run with it unchecked.
                return webProxy;
            }
		}//WebProxy

		protected bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				// Enabling restores the normal title and buttons. UpdateAppearance turns the tab
				// control back on and recomputes each control's state.
				if (true == value)
				{
					isEnabled = true;
					this.Text = Resources.Strings.TXT_CONNECTION_PARAMS;
					this.pictureBox.Image = Resources.Images.Header;
					this.UpdateAppearance();
					this.button_OK.Enabled = true;
					this.button_Cancel.Enabled = true;
					// Processes pending window messages so the new title and enabled states are
					// drawn before the caller continues synchronous work.
					Application.DoEvents();
				}
				else
				{
					isEnabled = false;
					this.Text = Resources.Strings.TXT_CONNECTING+"...";
					this.pictureBox.Image = Resources.Images.Header;
					// Disabling also blocks OK and Cancel, and OnClosing cancels other closes
					// while isEnabled is false.
					this.tabControl.Enabled = false;
					this.button_OK.Enabled = false;
					this.button_Cancel.Enabled = false;
					Application.DoEvents();
				}
			}
		}

		protected virtual bool CanSavePassword
		{
			get
			{
				// Saving passwords requires a non-empty key, because without one nothing is
				// written to the registry.
				return key.Length > 0;
			}
		}

		#endregion Свойства

		#region Обработка событий

		#region Вкладка: "Web-сервис"

		/// <summary>
		/// Обработка события изменения текста в поле адреса
		/// </summary>
		private void textBox_Address_TextChanged(object sender, EventArgs e)
		{
			// Rechecks enabled states, so the user name box becomes available as soon as the
			// address is non-empty.
			this.UpdateAppearance();
		}//textBox_Address_TextChanged()
		
		private void textBox_Address_Validating(object sender, CancelEventArgs e)
		{
			// Only records or clears the error icon; e.Cancel is not set, so focus can still leave
			// the box.
			OnTextBox_Address_Validating();
		}//textBox_Address_Validating()

		/// <summary>
		/// Обработка события изменения текста в поле имени пользователя
		/// </summary>
		private void textBox_UserName_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAppearance();
		}//textBox_UserName_TextChanged()

		private void textBox_UserName_Validating(object sender, CancelEventArgs e)
		{
			// As with the address, an error is shown as an icon without holding focus in the box.
			OnTextBox_UserName_Validating();
		}//textBox_UserName_Validating()


		#endregion Вкладка: "Web-сервис"

		#region Вкладка: "Прокси-сервер"
		/// <summary>
		/// Изменение значения флага использования web-прокси
		/// </summary>
		private void checkBox_UseWebProxy_CheckedChanged(object sender, EventArgs e)
		{
			// Enables or disables the whole proxy block on the proxy tab.
			this.UpdateAppearance();
		}//checkBox_UseWebProxy_CheckedChanged()
		
		/// <summary>
		/// Изменения значения флага использования доменной аутентификации
		/// </summary>
		private void checkBox_UseDomainAuthentication_CheckedChanged(object sender, EventArgs e)
		{
			// Enables the domain name box, and through it the chain of domain user and password
			// boxes.
			this.UpdateAppearance();
		}//checkBox_UseDomainAuthentication_CheckedChanged()

		/// <summary>
		/// Изменение имени домена для аутентификации
		/// </summary>
		private void textBox_DomainName_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAppearance();
		}//textBox_DomainName_TextChanged()

		/// <summary>
		/// Изменение имени пользователя домена для аутентификации
		/// </summary>
		private void textBox_DomainUserName_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAppearance();
		}//textBox_DomainUserName_TextChanged()
		
		#endregion Вкладка: "Прокси-сервер"
		
		/// <summary>
		/// Switching tabs resizes the form and tab control to the heights for that tab.
		/// </summary>
		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateAppearance();
		}//tabControl_SelectedIndexChanged()

		#endregion Обработка событий
	}
	#endregion Class: WsConnectionDialogBase
 
}
