namespace Cylevo.Sys.UI.Windows
{
    partial class ConnectionDialog
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel_Client = new System.Windows.Forms.Panel();
            this.panel_Botttom = new System.Windows.Forms.Panel();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_Ok = new System.Windows.Forms.Button();
            this.toolStrip_Places = new System.Windows.Forms.ToolStrip();
            this.panel_Botttom.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_Client
            // 
            this.panel_Client.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Client.Location = new System.Drawing.Point(26, 0);
            this.panel_Client.Name = "panel_Client";
            this.panel_Client.Padding = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.panel_Client.Size = new System.Drawing.Size(446, 287);
            this.panel_Client.TabIndex = 0;
            // 
            // panel_Botttom
            // 
            this.panel_Botttom.Controls.Add(this.button_Cancel);
            this.panel_Botttom.Controls.Add(this.button_Ok);
            this.panel_Botttom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Botttom.Location = new System.Drawing.Point(26, 287);
            this.panel_Botttom.Name = "panel_Botttom";
            this.panel_Botttom.Size = new System.Drawing.Size(446, 39);
            this.panel_Botttom.TabIndex = 1;
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(359, 4);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "Отмена";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // button_Ok
            // 
            this.button_Ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Ok.Location = new System.Drawing.Point(278, 4);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(75, 23);
            this.button_Ok.TabIndex = 0;
            this.button_Ok.Text = "OK";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
            // 
            // toolStrip_Places
            // 
            this.toolStrip_Places.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStrip_Places.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip_Places.ImageScalingSize = new System.Drawing.Size(48, 48);
            this.toolStrip_Places.Location = new System.Drawing.Point(0, 0);
            this.toolStrip_Places.Name = "toolStrip_Places";
            this.toolStrip_Places.Size = new System.Drawing.Size(26, 326);
            this.toolStrip_Places.TabIndex = 1;
            // 
            // ConnectionDialog
            // 
            this.AcceptButton = this.button_Ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(472, 326);
            this.Controls.Add(this.panel_Client);
            this.Controls.Add(this.panel_Botttom);
            this.Controls.Add(this.toolStrip_Places);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(480, 360);
            this.Name = "ConnectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Тип и параметры соединения";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConnectionDialog_FormClosed);
            this.panel_Botttom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel panel_Client;
        private System.Windows.Forms.Panel panel_Botttom;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Button button_Ok;
        private System.Windows.Forms.ToolStrip toolStrip_Places;
    }
}
