/*
 * Modal dialog that edits a WfsProvider's connection settings: service address, protocol version,
 * request/response tracing, and an optional user name and password. Execute fills the controls
 * from the provider and shows the form. It writes the values back only when the user confirms with
 * OK; on Cancel the provider is left as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Cylevo.InterMap.Provider.Wfs {
    public class InputBox : Form {
        public InputBox() {
            InitializeComponent();
        }

        private void _cbAuth_CheckedChanged(object sender, EventArgs e) {
            TuneControls();
        }

        /// <summary>
        /// Enables the user and password boxes and their labels only while the authorization box is
        /// checked. It runs on each toggle and once before the dialog opens.
        /// </summary>
        void TuneControls() {
            _tbUser.Enabled = label1.Enabled = _cbAuth.Checked;
            _tbPass.Enabled = label2.Enabled = _cbAuth.Checked;
        }

        public static DialogResult Execute(WfsProvider provider) {
            using (var form = new InputBox()) {
                // Maps each version's display text to its enum value, so the text picked in the
                // drop-down can be turned back into a WfsVersion on OK. Two versions with the same
                // display text would make Add throw.
                var versionDict = new Dictionary<string, WfsVersion>();
                var selectedVersion = string.Empty;
                foreach (WfsVersion value in Enum.GetValues(typeof(WfsVersion))) {
                    //тип значения перечисления
                    var type = value.GetType();
                    //member типа данных
                    var mInfos = type.GetMember(type.GetEnumName(value));
                    //атрибуты member
                    var fAttr = mInfos.FirstOrDefault()?.GetCustomAttribute<DescriptionAttribute>();
                    //извлекаеи значения из атрибута
                    var displName = fAttr?.Description;
                    // A version with no Description attribute, or with an empty one, is shown by
                    // its enum name, e.g. WFS_1_1_0.
                    if (string.IsNullOrEmpty(displName))
                        displName = value.ToString();
                    versionDict.Add(displName, value);
                    if (provider.Version == value)
                        selectedVersion = displName;
                }
                form._cbIsTrace.Checked = provider.IsTrace;
                form.tboxInput.Text = provider.Url;
                form._cbVersion.Items.AddRange(versionDict.Keys.ToArray());
                form._cbVersion.SelectedItem = selectedVersion;
                // Authorization starts checked only when both user and password are set; if either
                // one is null, the box stays unchecked and the text boxes stay empty.
                if (provider.User != null && provider.Password != null) {
                    form._cbAuth.Checked = true;
                    form._tbUser.Text = provider.User;
                    form._tbPass.Text = provider.Password;
                }
                // This call is needed because setting Checked raises CheckedChanged only when the
                // value changes. With authorization left unchecked, the boxes would otherwise stay
                // enabled.
                form.TuneControls();
                var result = form.ShowDialog();
                if (result == DialogResult.OK) {
                    provider.Url = form.tboxInput.Text;
                    provider.Version = versionDict[form._cbVersion.SelectedItem.ToString()];
                    provider.IsTrace = form._cbIsTrace.Checked;
                    // Unchecking authorization clears both credentials to null instead of keeping
                    // the typed text.
                    if (form._cbAuth.Checked) {
                        provider.User = form._tbUser.Text;
                        provider.Password = form._tbPass.Text;
                    } else {
                        provider.User = null;
                        provider.Password = null;
                    }
                }
                return result;
            }
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.tboxInput = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this._cbAuth = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._tbPass = new System.Windows.Forms.TextBox();
            this._tbUser = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._cbVersion = new System.Windows.Forms.ComboBox();
            this._cbIsTrace = new System.Windows.Forms.CheckBox();
            Button btnCancel = new System.Windows.Forms.Button();
            Button btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(387, 102);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(306, 102);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 1;
            btnOK.Text = "ОК";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // tboxInput
            // 
            this.tboxInput.Location = new System.Drawing.Point(15, 25);
            this.tboxInput.Name = "tboxInput";
            this.tboxInput.Size = new System.Drawing.Size(444, 20);
            this.tboxInput.TabIndex = 3;
            this.tboxInput.Text = "http://localhost:8090/geoserver/wfs";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(125, 13);
            this.lblTitle.TabIndex = 4;
            this.lblTitle.Text = "Адрес до сервиса WFS";
            // 
            // _cbAuth
            // 
            this._cbAuth.AutoSize = true;
            this._cbAuth.Location = new System.Drawing.Point(274, 53);
            this._cbAuth.Name = "_cbAuth";
            this._cbAuth.Size = new System.Drawing.Size(92, 17);
            this._cbAuth.TabIndex = 18;
            this._cbAuth.Text = "Авторизация";
            this._cbAuth.UseVisualStyleBackColor = true;
            this._cbAuth.CheckedChanged += new System.EventHandler(this._cbAuth_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(271, 79);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Пароль:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 79);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Пользователь:";
            // 
            // _tbPass
            // 
            this._tbPass.Location = new System.Drawing.Point(325, 76);
            this._tbPass.Name = "_tbPass";
            this._tbPass.Size = new System.Drawing.Size(137, 20);
            this._tbPass.TabIndex = 15;
            this._tbPass.UseSystemPasswordChar = true;
            // 
            // _tbUser
            // 
            this._tbUser.Location = new System.Drawing.Point(104, 76);
            this._tbUser.Name = "_tbUser";
            this._tbUser.Size = new System.Drawing.Size(139, 20);
            this._tbUser.TabIndex = 14;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(103, 13);
            this.label3.TabIndex = 19;
            this.label3.Text = "Версия протокола:";
            // 
            // _cbVersion
            // 
            this._cbVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbVersion.FormattingEnabled = true;
            this._cbVersion.Location = new System.Drawing.Point(124, 51);
            this._cbVersion.Name = "_cbVersion";
            this._cbVersion.Size = new System.Drawing.Size(119, 21);
            this._cbVersion.TabIndex = 20;
            // 
            // _cbIsTrace
            // 
            this._cbIsTrace.AutoSize = true;
            this._cbIsTrace.Location = new System.Drawing.Point(18, 106);
            this._cbIsTrace.Name = "_cbIsTrace";
            this._cbIsTrace.Size = new System.Drawing.Size(163, 17);
            this._cbIsTrace.TabIndex = 21;
            this._cbIsTrace.Text = "Трассировка запрос-ответ";
            this._cbIsTrace.UseVisualStyleBackColor = true;
            // 
            // InputBox
            // 
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new System.Drawing.Size(472, 134);
            this.Controls.Add(this._cbIsTrace);
            this.Controls.Add(this._cbVersion);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._cbAuth);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._tbPass);
            this.Controls.Add(this._tbUser);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.tboxInput);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Параметры сервера WFS";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox tboxInput;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.CheckBox _cbAuth;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _tbPass;
        private System.Windows.Forms.TextBox _tbUser;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox _cbVersion;
        private System.Windows.Forms.CheckBox _cbIsTrace;
    }
}
