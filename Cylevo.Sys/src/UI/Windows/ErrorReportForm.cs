/*
 * Shows a modal dialog that reports an exception and can record it in the Windows Application
 * event log. The static Show overloads build the form, show it modally and dispose it. The
 * constructor rejects a null exception, creates the controls and shows the details button only in
 * debug mode. It also reads the saved event-log preference from the current user's registry. On
 * Load the caption and the message area are filled in with fallbacks. On closing, the entry is
 * written if the checkbox is ticked, and the checkbox state is saved back to the registry.
 */
using Cylevo.Sys.UI.Windows.Resources;

using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{    
    /// <summary>
    /// Здесь отображаем информацию о возникшем исключении
    /// </summary>
    public class ErrorReportForm : Form
    {
        #region Конструктор

        /// <summary>
        /// Recipient of the mailto link composed in linkLabel_LinkClicked.
        /// </summary>
        private const string E_MAIL_ADDRESS = "info@vendor.example";
        private System.Windows.Forms.CheckBox checkBox_WriteToEventLog;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_ExceptionInfo;
        private System.Windows.Forms.TextBox textBox_Message;
        private System.Windows.Forms.Label label_DefaultMessage;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.PictureBox pictureBox_Exclamation;
        /// <summary>
        /// Exception being reported; it is non-null after construction because the first
        /// constructor throws on null, and every details view and log entry reads it.
        /// </summary>
        private Exception exception;
        /// <summary>
        /// Decides whether the details button is visible, and in linkLabel_LinkClicked whether a
        /// click opens the details dialog or composes an e-mail.
        /// </summary>
        private bool debugMode;


        /// <summary>
        /// Отображает диалоговое окно с информацией об исключении
        /// </summary>
        public static void Show(Exception exception, bool debugMode)
        {
            // An empty message makes ErrorReportForm_Load hide the text box and show the default
            // label instead.
            ShowImpl(exception, string.Empty, Application.ProductName, debugMode);
        }


        /// <summary>
        /// Отображает диалоговое окно с информацией об исключении
        /// </summary>
        public static void Show(string message, string caption, Exception exception, bool debugMode)
        {
            ShowImpl(exception, message, caption, debugMode);
        }


        private const string NEXT_LINE = "%0D";


        private static void ShowImpl(Exception exception, string message, string caption, bool debugMode)
        {
            // ShowDialog blocks until the dialog closes, so FormClosing has already logged and
            // saved settings before the using block disposes the form.
            using (ErrorReportForm dialog = new ErrorReportForm(message, caption, exception, debugMode))
            {
                dialog.ShowDialog();
            }
        }


        /// <summary>
        /// Имя ключа в реестре, содержащего данные о сообщениях об ошибках.
        /// </summary>
        private static string RegistryKeyName
        {
            // Per-user key under HKEY_CURRENT_USER. The value name is the product name, so each
            // product keeps its own flag in this one key.
            get { return @"Software\Cylevo-sever\ErrorReportForm"; }
        }


        /// <summary>
        /// Признак записи информации об ошибке в журнал событий.
        /// Сохраняется в реестре и читается из него.
        /// </summary>
        private bool AppSettings_IsWriteErrorReportToEventLog = true;



        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="debugMode">Отладочный режим</param>
        /// <remarks>
        /// <para>Можно создавать экземпляры данной формы напрямую с помощью конструкторов.
        /// Но рекомендуется вместо этого использовать статические методы Show.</para>
        /// </remarks>
        public ErrorReportForm(Exception exception, bool debugMode)
        {
            // Checked before InitializeComponent, so no controls are created for an invalid call.
            if (exception == null)
            {
                throw new System.ArgumentNullException(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_ErrorReportForm_ArgumentNullException);
            }            
            
            this.exception = exception;
            this.debugMode = debugMode;

            InitializeComponent();

            pictureBox_Exclamation.Image = SystemIcons.Exclamation.ToBitmap();

            if (debugMode)
            {
                button_ExceptionInfo.Visible = true;
            }
            else
            {
                button_ExceptionInfo.Visible = false;
            }

            // Must run before the next line; otherwise the checkbox would show the default true
            // instead of the stored preference.
            LoadSettings();
            checkBox_WriteToEventLog.Checked = AppSettings_IsWriteErrorReportToEventLog;
        }



        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="message">Сообщение, которое необходимо отобразить</param>
        /// <param name="caption">Текст заголовка формы</param>
        /// <param name="exception">Исключение, информация о котором будет отображаться</param>
        /// <param name="debugMode">Отладочный режим</param>
        public ErrorReportForm(string message, string caption, Exception exception, bool debugMode)
            : this(exception, debugMode)
        {
            // The chained constructor has already created the controls, so these assignments are
            // safe here; an empty or whitespace message still leads to the default label at Load.
            textBox_Message.Text = message;
            this.Text = caption;            
        }



        /// <summary>
        /// Записывает в журнал событий информацию об ошибке
        /// </summary>
        private void WriteToEventLog()
        {
            // Any failure while setting the source or writing the entry is caught below and shown
            // as a warning, so closing the dialog never throws from here.
            using (EventLog eventLog = new EventLog())
            {                    
                try
                {
                    eventLog.Log = "Application";
                    eventLog.Source = Application.ProductName;

                    string NEWLINE = Environment.NewLine;

                    // Uses the Environment.NewLine variant, because event log text is plain and
                    // the mailto separator would show up literally.
                    string systemInfo = GetSystemInfoNL();
                        
                    string appLogText = string.Empty;
                    // Entry layout: heading formatted with the product name, a blank line, the
                    // text from ExceptionInfoDialog.ExceptionInfo, two blank lines, the
                    // system-info heading, then one line per system property.
                    appLogText += NEWLINE + string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_ErrorReportForm_RegistryEntryCaption, Application.ProductName);
                    appLogText += NEWLINE + NEWLINE + ExceptionInfoDialog.ExceptionInfo(exception);
                    appLogText += NEWLINE + NEWLINE + NEWLINE + Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_ErrorReportForm_RegistrySystemInfo + NEWLINE + systemInfo;
                    appLogText += NEWLINE;
                    eventLog.WriteEntry(appLogText, EventLogEntryType.Error);
                    eventLog.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Messages.Str_ErrorReportForm_EventNotSaved + Environment.NewLine + Environment.NewLine + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }            
        }



        /// <summary>
        /// Загрузка настроек из реестра.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // Opened read-only. A missing key returns null, and the field keeps its default.
                RegistryKey reg = Registry.CurrentUser.OpenSubKey(RegistryKeyName, false);

                if (reg == null)
                {
                    return;
                }

                object isWriteErrorReportToEventLog = null;
                isWriteErrorReportToEventLog = reg.GetValue(Application.ProductName);

                if (isWriteErrorReportToEventLog != null)
                {
                    // SaveSettings stores "True" or "False", which Boolean.Parse reads back. Any
                    // other text throws FormatException, which is handled by the catch below while
                    // the default is kept.
                    AppSettings_IsWriteErrorReportToEventLog = Boolean.Parse(isWriteErrorReportToEventLog.ToString());
                }
            }
            catch
            {
                // A read failure is reported but not rethrown, so the dialog still opens with the
                // default preference.
                MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_ErrorReportForm_RegistryReadError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }



        /// <summary>
        /// Сохранение настроек в реестр.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise, so the first
                // save works on a clean profile.
                RegistryKey reg = Registry.CurrentUser.CreateSubKey(RegistryKeyName);
                // Stored as the string form of the bool so that LoadSettings can parse it back.
                reg.SetValue(Application.ProductName, AppSettings_IsWriteErrorReportToEventLog.ToString());
            }
            catch
            {
                MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_ErrorReportForm_RegistryWriteError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        #endregion



        /// <summary>
        /// Инициализация компонентов
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox_Exclamation = new System.Windows.Forms.PictureBox();
            this.checkBox_WriteToEventLog = new System.Windows.Forms.CheckBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_ExceptionInfo = new System.Windows.Forms.Button();
            this.textBox_Message = new System.Windows.Forms.TextBox();
            this.label_DefaultMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Exclamation)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox_Exclamation
            // 
            this.pictureBox_Exclamation.Location = new System.Drawing.Point(12, 12);
            this.pictureBox_Exclamation.Name = "pictureBox_Exclamation";
            this.pictureBox_Exclamation.Size = new System.Drawing.Size(32, 32);
            this.pictureBox_Exclamation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox_Exclamation.TabIndex = 3;
            this.pictureBox_Exclamation.TabStop = false;
            // 
            // checkBox_WriteToEventLog
            // 
            this.checkBox_WriteToEventLog.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBox_WriteToEventLog.AutoSize = true;
            this.checkBox_WriteToEventLog.Location = new System.Drawing.Point(62, 73);
            this.checkBox_WriteToEventLog.Name = "checkBox_WriteToEventLog";
            this.checkBox_WriteToEventLog.Size = new System.Drawing.Size(294, 17);
            this.checkBox_WriteToEventLog.TabIndex = 10000;
            this.checkBox_WriteToEventLog.Text = "Записать информацию об ошибке в журнал событий";
            this.checkBox_WriteToEventLog.UseVisualStyleBackColor = true;
            this.checkBox_WriteToEventLog.CheckedChanged += new System.EventHandler(this.checkBox_WriteToEventLog_CheckedChanged);
            // 
            // button_OK
            // 
            this.button_OK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_OK.Location = new System.Drawing.Point(306, 99);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 10001;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            // 
            // button_ExceptionInfo
            // 
            this.button_ExceptionInfo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button_ExceptionInfo.Location = new System.Drawing.Point(225, 99);
            this.button_ExceptionInfo.Name = "button_ExceptionInfo";
            this.button_ExceptionInfo.Size = new System.Drawing.Size(75, 23);
            this.button_ExceptionInfo.TabIndex = 10002;
            this.button_ExceptionInfo.Text = "Детали...";
            this.button_ExceptionInfo.UseVisualStyleBackColor = true;
            this.button_ExceptionInfo.Click += new System.EventHandler(this.button_ExceptionInfo_Click);
            // 
            // textBox_Message
            // 
            this.textBox_Message.Location = new System.Drawing.Point(62, 12);
            this.textBox_Message.Multiline = true;
            this.textBox_Message.Name = "textBox_Message";
            this.textBox_Message.ReadOnly = true;
            this.textBox_Message.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Message.Size = new System.Drawing.Size(319, 55);
            this.textBox_Message.TabIndex = 10003;
            // 
            // label_DefaultMessage
            // 
            this.label_DefaultMessage.Location = new System.Drawing.Point(59, 12);
            this.label_DefaultMessage.Name = "label_DefaultMessage";
            this.label_DefaultMessage.Size = new System.Drawing.Size(321, 31);
            this.label_DefaultMessage.TabIndex = 10004;
            this.label_DefaultMessage.Text = "Программа выполнила недопустимую операцию. Приносим извинения за неудобства.";
            // 
            // ErrorReportForm
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(392, 135);
            this.Controls.Add(this.label_DefaultMessage);
            this.Controls.Add(this.textBox_Message);
            this.Controls.Add(this.button_ExceptionInfo);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.checkBox_WriteToEventLog);
            this.Controls.Add(this.pictureBox_Exclamation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ErrorReportForm_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ErrorReportForm_KeyUp);
            this.Load += new System.EventHandler(this.ErrorReportForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Exclamation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }



        /// <summary>
        /// Сведения об ошибке
        /// </summary>
        private string ComposeDetailsMessage()
        {
            // Walks the inner-exception chain and puts each message on its own line, then appends
            // a call-stack heading and only the outermost exception's stack trace. Example: outer
            // "A" wrapping "B" gives "A", "B", a blank line, the heading and the outer trace.
            Exception currentException = exception;
            string details = currentException.Message;
            while (currentException.InnerException != null)
            {
                currentException = currentException.InnerException;
                details += Environment.NewLine + currentException.Message;
            }
            details += Environment.NewLine + Environment.NewLine + "Стек вызовов:" + Environment.NewLine + exception.StackTrace;
            return details;
        }



        /// <summary>
        /// Сведения о системе
        /// </summary>
        private string GetSystemInfo()
        {
            string systemInfo = string.Empty;
            // Each property line starts with the mailto separator, so the result begins with a
            // separator; GetSystemInfoNL produces the same fields with Environment.NewLine for the
            // event log.
            systemInfo += NextLine + "OSVersion: " + Environment.OSVersion;
            systemInfo += NextLine + "Framework version: " + Environment.Version;
            systemInfo += NextLine + "BootMode: " + SystemInformation.BootMode;
            systemInfo += NextLine + "SystemDirectory: " + Environment.SystemDirectory;
            systemInfo += NextLine + "ComputerName: " + SystemInformation.ComputerName;
            systemInfo += NextLine + "UserDomainName: " + SystemInformation.UserDomainName;
            systemInfo += NextLine + "UserName: " + SystemInformation.UserName;
            systemInfo += NextLine + "Network: " + SystemInformation.Network.ToString();
            systemInfo += NextLine + "PrimaryMonitorSize: " + SystemInformation.PrimaryMonitorSize;
            systemInfo += NextLine + "BaseDirectory: " + AppDomain.CurrentDomain.BaseDirectory;
            return systemInfo;
        }



        /// <summary>
        /// Сведения о системе
        /// </summary>
        private string GetSystemInfoNL()
        {
            string systemInfo = string.Empty;
            string NEWLINE = Environment.NewLine;
            systemInfo += NEWLINE + "OSVersion: " + Environment.OSVersion;
            systemInfo += NEWLINE + "Framework version: " + Environment.Version;
            systemInfo += NEWLINE + "BootMode: " + SystemInformation.BootMode;
            systemInfo += NEWLINE + "SystemDirectory: " + Environment.SystemDirectory;
            systemInfo += NEWLINE + "ComputerName: " + SystemInformation.ComputerName;
            systemInfo += NEWLINE + "UserDomainName: " + SystemInformation.UserDomainName;
            systemInfo += NEWLINE + "UserName: " + SystemInformation.UserName;
            systemInfo += NEWLINE + "Network: " + SystemInformation.Network.ToString();
            systemInfo += NEWLINE + "PrimaryMonitorSize: " + SystemInformation.PrimaryMonitorSize;            
            systemInfo += NEWLINE + "BaseDirectory: " + AppDomain.CurrentDomain.BaseDirectory;
            return systemInfo;
        }



        /// <summary>
        /// Wraps the constant so the mail-building code reads NextLine rather than the raw escape.
        /// </summary>
        private string NextLine
        {
            get { return NEXT_LINE; }
        }



        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorText
        {
            get
            {
                // Reads and writes the message box directly. Setting it before Load affects which
                // of the text box and the default label is shown; setting it later does not change
                // visibility.
                return textBox_Message.Text;
            }
            set
            {
                textBox_Message.Text = value;
            }
        }


        /// <summary>
        /// Освобождает объекты
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child controls are disposed by
            // Form's own disposal through base.Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        private void linkLabel_Show_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {            
            // Opens the full exception description modally and disposes it once closed.
            using (ExceptionInfoDialog dialog = new ExceptionInfoDialog(exception))
            {
                dialog.ShowDialog();
            }            
        }



        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // In debug mode the link shows the details; otherwise it composes an error-report
            // e-mail.
            if (this.debugMode)
            {
                using (ExceptionInfoDialog dialog = new ExceptionInfoDialog(exception))
                {
                    dialog.ShowDialog();
                }
            }
            else
            {
                string NEWLINE = Environment.NewLine;

                string systemInfo = GetSystemInfo();

                string mailText = string.Empty;
                mailText += "Добавьте, пожалуйста, краткое описание ситуации, при которой произошла эта ошибка.";
                mailText += NextLine + NextLine + "Описание сбоя в работе программы '" + Application.ProductName + "':";
                mailText += NextLine + NextLine + ExceptionInfoDialog.ExceptionInfo(exception);
                mailText += NextLine + NextLine + "Информация о системе: " + NextLine + systemInfo;
                mailText += NextLine;
                // Converts any Environment.NewLine inside the ExceptionInfo text into the
                // separator, so "X" + NewLine + "Y" becomes "X%0DY", matching the lines already
                // joined with NextLine.
                mailText = mailText.Replace(NEWLINE, NextLine);

                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // Ampersands are removed from the body because a raw "&" would start a new
                    // mailto parameter and cut the body short. The subject is then added as its
                    // own parameter.
                    startInfo.FileName = "mailto:" + E_MAIL_ADDRESS + "?body=" + mailText.Replace("&", string.Empty) + "&subject=Сообщение об ошибке в программе '" + Application.ProductName + "'";
                    // Passes the mailto URI to Process.Start so it opens in the mail handler; if
                    // launching fails, the error is shown below instead of being raised.
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    string message = "Не удалось запустить почтовое приложение.";
                    message += NEWLINE + NEWLINE + "Дополнительные сведения:";
                    // Starts with the caught exception itself, then follows InnerException,
                    // listing one message per line.
                    for (Exception exc = ex; exc != null; exc = exc.InnerException)
                    {
                        message += NEWLINE + exc.Message;
                    }
                    MessageBox.Show(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }



        private void ErrorReportForm_Load(object sender, EventArgs e)
        {            
            // Caption fallback order: the explicit caption, then the parent form's caption, then
            // the product name.
            if (this.Text.Trim() == string.Empty && this.ParentForm != null)
            {
                this.Text = this.ParentForm.Text;
            }

            if (this.Text.Trim() == string.Empty)
            {
                this.Text = Application.ProductName;
            }

            // Whitespace-only text counts as empty. The text box and the default label sit at
            // almost the same spot, so exactly one of them is made visible.
            if (textBox_Message.Text.Trim() == string.Empty)
            {
                textBox_Message.Visible = false;
                label_DefaultMessage.Visible = true;
            }
            else
            {
                textBox_Message.Visible = true;
                label_DefaultMessage.Visible = false;
            }
        }



        /// <summary>
        /// Отображает диалоговое окно с подробным описанием исключения
        /// </summary>
        private void button_ExceptionInfo_Click(object sender, EventArgs e)
        {
            // Reachable only in debug mode, since the constructor hides this button otherwise.
            using (ExceptionInfoDialog d = new ExceptionInfoDialog(exception))
            {
                d.ShowDialog();
            }
        }



        private void ErrorReportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, whether by OK or the title bar. The log entry is written before
            // the state is saved, and the state is saved even if writing failed.
            if (checkBox_WriteToEventLog.Checked)
            {
                WriteToEventLog();
            }
            
            AppSettings_IsWriteErrorReportToEventLog = checkBox_WriteToEventLog.Checked;
            SaveSettings();
        }



        /// <summary>
        /// Intentionally empty: the preference is read from the checkbox only when the form closes.
        /// </summary>
        private void checkBox_WriteToEventLog_CheckedChanged(object sender, EventArgs e)
        {

        }



        private void ErrorReportForm_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview lets the form see Ctrl+F1 before the focused control does, and this works
            // even when the details button is hidden.
            if (e.KeyCode == Keys.F1 && e.Control)
            {                
                using (ExceptionInfoDialog dialog = new ExceptionInfoDialog(exception))
                {
                    dialog.ShowDialog();
                }
            }
        }
    }
}
