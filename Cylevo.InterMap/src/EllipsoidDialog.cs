/*
 * Edits an Ellipsoid's name, description, semi-major axis, and either its semi-minor axis or its
 * flattening, in a modal dialog. AjustControls copies the ellipsoid's values into the text boxes,
 * showing flattening as its inverse, and the two radio buttons choose which of the two shape boxes
 * is editable. OnClosing acts only on an OK close: it checks each field in turn, cancels the close
 * on the first error, and writes into the ellipsoid only after all checks pass.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Cylevo.Sys.UI.Windows;
using Cylevo.InterMap.Internal;

namespace Cylevo.InterMap
{
	internal class EllipsoidDialog : DialogBase
	{
		private Label label_a;
		private TextBox textBox_a;
		private TextBox textBox_b;
		private GroupBox groupBox;
		private RadioButton radioButton_b;
		private RadioButton radioButton_f;
		private TextBox textBox_f;
		private TextBox textBox_Code;
		private TextBox textBox_Description;
		private Label label_Description;
		private Label label_Code;
		private TextBox textBox_Name;
		private Label label_Name;
		private Container components = null;
		/// <summary>
		/// The ellipsoid being edited; OnClosing writes into this same object, which DatumDialog
		/// relies on when it adds or changes ellipsoids.
		/// </summary>
		private Ellipsoid ellipsoid;

		public Ellipsoid Ellipsoid
		{
			get { return ellipsoid; }
			set
			{
				if(ellipsoid != value)
				{
					ellipsoid = value;
					AjustControls();
				}
			}
		}
		public EllipsoidDialog()
		{
			InitializeComponent();
			AjustControls();
		}

		public EllipsoidDialog(Ellipsoid ellipsoid)
		{
			InitializeComponent();
			// Set through the field so AjustControls runs once, after the controls exist.
			this.ellipsoid = ellipsoid;
			AjustControls();
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnClosing(DialogClosingEventArgs e)
		{
			StringBoxConstraint nameConstraint;
			base.OnClosing(e);
			if(DialogResult == DialogResult.OK)
			{
				nameConstraint = new StringBoxConstraint(textBox_Name);
				nameConstraint.AllowNull = false;
				if(nameConstraint.HasError())
				{
					nameConstraint.ShowError();
					e.Cancel = true;
					return;
				}

				string name = string.Empty;
				// Reference comparison skips the ellipsoid being edited, so only a name already
				// used by another ellipsoid in ProjectEngine.Ellipsoids cancels the close.
				foreach(Ellipsoid i in ProjectEngine.Ellipsoids)
				{
					if((i!=ellipsoid)&&(i.Name == textBox_Name.Text))
					{
						Managers.UIManager.ShowErrorMessage(textBox_Name, "Эллипсоид с таким именем уже существует.");
						e.Cancel = true;
						return;
					}
				}
				name = textBox_Name.Text;
				
				int code = 0;
				try
				{
					code = Int32.Parse(textBox_Code.Text);
				}
				catch
				{
					Managers.UIManager.ShowErrorMessage(textBox_Code, "Неправильно введен код EPSG.");
					e.Cancel = true;
					return;
				}
				
				string description = String.Empty;
				description = textBox_Description.Text;

				// One constraint object is reused for a, b and the inverse flattening by switching
				// its Control, so all three boxes must pass the same double check with Min 0.1 and
				// Max 1E12, whichever radio button is checked.
				NumberBoxConstraint s_aConstraint = new NumberBoxConstraint(textBox_a);
				s_aConstraint.AllowNull = false;
				s_aConstraint.Type = NumberBoxConstraint.ValueType.Double;
				s_aConstraint.Min = 0.1;
				s_aConstraint.Max = 1E12;
				if(s_aConstraint.HasError())
				{
					s_aConstraint.ShowError();
					e.Cancel = true;
					return;
				}

				s_aConstraint.Control = textBox_b;
				if(s_aConstraint.HasError())
				{
					s_aConstraint.ShowError();
					e.Cancel = true;
					return;
				}

				s_aConstraint.Control = textBox_f;
				if(s_aConstraint.HasError())
				{
					s_aConstraint.ShowError();
					e.Cancel = true;
					return;
				}

				double a = Double.Parse(textBox_a.Text);
				double b = Double.Parse(textBox_b.Text);
				// The box holds inverse flattening, so it is inverted back to flattening: an entry
				// of 298.257 gives about 0.0033528.
				double sjatie = 1.0 / Double.Parse(textBox_f.Text);

				SpatialObjectUtils.SetNameCodeAndAuthority(ellipsoid, name, code);
				ellipsoid.Description = description;
				ellipsoid.a = a;
				// Only the checked quantity is stored; the value parsed from the other box is not
				// written.
				if(radioButton_b.Checked) 
				{
					ellipsoid.b = b;
				}
				else 
				{
					ellipsoid.f = sjatie;
				} //то есть f=1/(1/f)
			}
		}

		/// <summary>
		/// Настройка компоновки диалога
		/// </summary>
		private void AjustControls()
		{
			this.SuspendLayout();

			if(ellipsoid != null)
			{
				this.textBox_Name.Text = ellipsoid.Name;
				this.textBox_Code.Text = ellipsoid.Code.ToString();
				this.textBox_Description.Text = ellipsoid.Description;
				this.textBox_a.Text = ellipsoid.a.ToString();
				this.textBox_b.Text = ellipsoid.b.ToString();
				// Shows flattening as its inverse, matching what OnClosing reads back: an f of
				// 0.0033528 displays as about 298.257.
				this.textBox_f.Text = (1/ellipsoid.f).ToString();
			}

			this.ResumeLayout();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox_Code = new System.Windows.Forms.TextBox();
			this.textBox_Description = new System.Windows.Forms.TextBox();
			this.label_Description = new System.Windows.Forms.Label();
			this.label_Code = new System.Windows.Forms.Label();
			this.textBox_Name = new System.Windows.Forms.TextBox();
			this.label_Name = new System.Windows.Forms.Label();
			this.textBox_a = new System.Windows.Forms.TextBox();
			this.label_a = new System.Windows.Forms.Label();
			this.textBox_b = new System.Windows.Forms.TextBox();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.radioButton_f = new System.Windows.Forms.RadioButton();
			this.textBox_f = new System.Windows.Forms.TextBox();
			this.radioButton_b = new System.Windows.Forms.RadioButton();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			// textBox_Code
			this.textBox_Code.Location = new System.Drawing.Point(200, 28);
			this.textBox_Code.Name = "textBox_Code";
			this.textBox_Code.ReadOnly = true;
			this.textBox_Code.Size = new System.Drawing.Size(72, 21);
			this.textBox_Code.TabIndex = 3;
			this.textBox_Code.TabStop = false;
			this.textBox_Code.Text = "";
			// textBox_Description
			this.textBox_Description.Location = new System.Drawing.Point(10, 82);
			this.textBox_Description.Name = "textBox_Description";
			this.textBox_Description.ScrollBars = ScrollBars.Both;
			this.textBox_Description.Size = new System.Drawing.Size(264, 21);
			this.textBox_Description.TabIndex = 5;
			this.textBox_Description.Text = "";
			// label_Description
			this.label_Description.AutoSize = true;
			this.label_Description.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Description.Location = new System.Drawing.Point(10, 65);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new System.Drawing.Size(59, 17);
			this.label_Description.TabIndex = 4;
			this.label_Description.Text = "Описание:";
			// label_Code
			this.label_Code.AutoSize = true;
			this.label_Code.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Code.Location = new System.Drawing.Point(200, 12);
			this.label_Code.Name = "label_Code";
			this.label_Code.Size = new System.Drawing.Size(57, 17);
			this.label_Code.TabIndex = 2;
			this.label_Code.Text = "Код EPSG:";
			// textBox_Name
			this.textBox_Name.Location = new System.Drawing.Point(10, 28);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.Size = new System.Drawing.Size(160, 21);
			this.textBox_Name.TabIndex = 1;
			this.textBox_Name.Text = "";
			// label_Name
			this.label_Name.AutoSize = true;
			this.label_Name.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Name.Location = new System.Drawing.Point(10, 12);
			this.label_Name.Name = "label_Name";
			this.label_Name.Size = new System.Drawing.Size(58, 17);
			this.label_Name.TabIndex = 0;
			this.label_Name.Text = "Название:";
			// textBox_a
			this.textBox_a.Location = new System.Drawing.Point(152, 120);
			this.textBox_a.Name = "textBox_a";
			this.textBox_a.ScrollBars = ScrollBars.Both;
			this.textBox_a.Size = new System.Drawing.Size(120, 21);
			this.textBox_a.TabIndex = 7;
			this.textBox_a.Text = "";
			// label_a
			this.label_a.AutoSize = true;
			this.label_a.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_a.Location = new System.Drawing.Point(56, 125);
			this.label_a.Name = "label_a";
			this.label_a.Size = new System.Drawing.Size(99, 17);
			this.label_a.TabIndex = 6;
			this.label_a.Text = "Большая полуось:";
			// textBox_b
			this.textBox_b.Location = new System.Drawing.Point(120, 26);
			this.textBox_b.Name = "textBox_b";
			this.textBox_b.ScrollBars = ScrollBars.Both;
			this.textBox_b.Size = new System.Drawing.Size(120, 21);
			this.textBox_b.TabIndex = 1;
			this.textBox_b.Text = "";
			// groupBox
			this.groupBox.Controls.Add(this.radioButton_f);
			this.groupBox.Controls.Add(this.textBox_f);
			this.groupBox.Controls.Add(this.radioButton_b);
			this.groupBox.Controls.Add(this.textBox_b);
			this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox.Location = new System.Drawing.Point(10, 148);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(262, 104);
			this.groupBox.TabIndex = 8;
			this.groupBox.TabStop = false;
			// radioButton_f
			this.radioButton_f.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_f.Location = new System.Drawing.Point(16, 60);
			this.radioButton_f.Name = "radioButton_f";
			this.radioButton_f.Size = new System.Drawing.Size(104, 26);
			this.radioButton_f.TabIndex = 2;
			this.radioButton_f.Text = "1/Сжатие";
			this.radioButton_f.CheckedChanged += new System.EventHandler(this.radioButton_b_CheckedChanged);
			// textBox_f
			this.textBox_f.Enabled = false;
			this.textBox_f.Location = new System.Drawing.Point(120, 60);
			this.textBox_f.Name = "textBox_f";
			this.textBox_f.ScrollBars = ScrollBars.Both;
			this.textBox_f.Size = new System.Drawing.Size(120, 21);
			this.textBox_f.TabIndex = 3;
			this.textBox_f.Text = "";
			// radioButton_b
			this.radioButton_b.Checked = true;
			this.radioButton_b.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_b.Location = new System.Drawing.Point(16, 26);
			this.radioButton_b.Name = "radioButton_b";
			this.radioButton_b.Size = new System.Drawing.Size(104, 26);
			this.radioButton_b.TabIndex = 0;
			this.radioButton_b.TabStop = true;
			this.radioButton_b.Text = "Малая полуось";
			this.radioButton_b.CheckedChanged += new System.EventHandler(this.radioButton_b_CheckedChanged);
			// EllipsoidDialog
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(282, 296);
			this.Controls.Add(this.groupBox);
			this.Controls.Add(this.textBox_a);
			this.Controls.Add(this.label_a);
			this.Controls.Add(this.textBox_Code);
			this.Controls.Add(this.textBox_Description);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.label_Code);
			this.Controls.Add(this.textBox_Name);
			this.Controls.Add(this.label_Name);
			this.Name = "EllipsoidDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Эллипсоид";
			this.Controls.SetChildIndex(this.label_Name, 0);
			this.Controls.SetChildIndex(this.textBox_Name, 0);
			this.Controls.SetChildIndex(this.label_Code, 0);
			this.Controls.SetChildIndex(this.label_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Code, 0);
			this.Controls.SetChildIndex(this.label_a, 0);
			this.Controls.SetChildIndex(this.textBox_a, 0);
			this.Controls.SetChildIndex(this.groupBox, 0);
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Both radio buttons share this handler, which keeps only the box of the checked option
		/// enabled, matching the designer's starting state with b checked and the flattening box
		/// disabled.
		/// </summary>
		private void radioButton_b_CheckedChanged(object sender, System.EventArgs e)
		{
			textBox_b.Enabled = radioButton_b.Checked;
			textBox_f.Enabled = radioButton_f.Checked;
		}
	}
}
