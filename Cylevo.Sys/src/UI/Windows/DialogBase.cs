using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Аргументы закрытия диалога; установка Cancel оставляет диалог открытым.
	/// </summary>
	public class DialogClosingEventArgs : CancelEventArgs
	{
		public DialogClosingEventArgs(bool cancel) : base(cancel)
		{
		}
	}

	/// <summary>
	/// Базовый диалог с кнопками "ОК", "Отмена" и "Применить" в правом нижнем углу (их размещает OnLayout).
	/// Кнопка "ОК" закрывает диалог с результатом OK, только если ValidateUserInput вернул истину;
	/// при закрытии вызывается OnClosing(DialogClosingEventArgs).
	/// </summary>
	public class DialogBase : FormBase
	{
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnApply;

		public DialogBase()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Доступность кнопки "ОК".
		/// </summary>
		public bool EnableOkButton
		{
			get
			{
				return btnOK.Enabled;
			}
			set
			{
				btnOK.Enabled = value;
			}
		}

		/// <summary>
		/// Видимость кнопки "Отмена".
		/// </summary>
		public bool ShowCancelButton
		{
			get
			{
				return btnCancel.Visible;
			}
			set
			{
				btnCancel.Visible = value;
			}
		}

		/// <summary>
		/// Проверка корректности ввода данных перед закрытием по кнопке "ОК".
		/// </summary>
		/// <returns>true, если ввод данных корректен</returns>
		protected virtual bool ValidateUserInput()
		{
			return true;
		}

		/// <summary>
		/// Вызывается при закрытии диалога; наследник может отменить закрытие, установив e.Cancel.
		/// </summary>
		protected virtual void OnClosing(DialogClosingEventArgs e)
		{
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			DialogClosingEventArgs args = new DialogClosingEventArgs(e.Cancel);
			OnClosing(args);
			e.Cancel = args.Cancel;
		}

		/// <summary>
		/// Видимые кнопки стоят в правом нижнем углу справа налево: "Применить", "Отмена", "ОК",
		/// с полями 9 (справа) и 10 (снизу) точек и промежутком 6 точек.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			int x = ClientSize.Width - 9;
			foreach (Button button in new Button[] { btnApply, btnCancel, btnOK })
			{
				if (button == null || !button.Visible)
				{
					continue;
				}
				x -= button.Width;
				button.Location = new System.Drawing.Point(x, ClientSize.Height - 10 - button.Height);
				x -= 6;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (ValidateUserInput())
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(125, 233);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(76, 23);
			this.btnOK.TabIndex = 100;
			this.btnOK.Text = "ОК";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(207, 233);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(76, 23);
			this.btnCancel.TabIndex = 101;
			this.btnCancel.Text = "Отмена";
			// 
			// btnApply
			// 
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(43, 233);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(76, 23);
			this.btnApply.TabIndex = 102;
			this.btnApply.Text = "Применить";
			this.btnApply.Visible = false;
			// 
			// DialogBase
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnApply);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogBase";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
}
