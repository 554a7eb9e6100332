/*
 * Edits a Datum's name, description and ellipsoid in a modal dialog, and lets the user add, change
 * or delete ellipsoids in the shared ProjectEngine.Ellipsoids collection from within it. The
 * constructors fill the ellipsoid list before AjustControls copies the datum's values into the
 * controls, so the datum's ellipsoid can be found and selected. OnClosing checks the fields only
 * when the dialog closes with OK, cancels the close on the first failed check, and writes into the
 * datum only after every check passes. Ellipsoid edits go through EllipsoidDialog, after which the
 * list is refilled and the selection restored.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Cylevo.Sys.UI.Windows;
using Cylevo.InterMap.Internal;

namespace Cylevo.InterMap
{
	internal class DatumDialog : DialogBase
	{
		private Button button_Delete;
		private Button button_Properties;
		private Button button_Add;
		private ListBox listBox_Ellipsoid;
		private Label label_Ellipsoid;
		private TextBox textBox_Code;
		private TextBox textBox_Description;
		private Label label_Description;
		private Label label_Code;
		private TextBox textBox_Name;
		private Label label_Name;
		private Container components = null;
		/// <summary>
		/// The datum being edited; OnClosing writes into this same object rather than a copy, so an
		/// OK close changes it in place.
		/// </summary>
		private Datum datum;
		/// <summary>
		/// Assigning a different datum reloads the controls through AjustControls; assigning the
		/// same reference does nothing.
		/// </summary>
		public Datum Datum
		{
			get { return datum; }
			set
			{
				if(datum != value)
				{
					datum = value;
					AjustControls();
				}
			}
		}

		public DatumDialog()
		{
			InitializeComponent();
			FillListBox();
			AjustControls();
		}

		public DatumDialog(Datum datum)
		{
			InitializeComponent();
			// Assigned to the field rather than the property so AjustControls runs once, after
			// FillListBox has loaded the items it needs to select.
			this.datum = datum;
			FillListBox();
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
			base.OnClosing (e);
			// Any other result closes without checks and leaves the datum untouched.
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
				// Compares references to skip the datum being edited, so keeping its own name is
				// allowed while reusing another datum's name cancels the close.
				foreach(Datum i in ProjectEngine.Datums)
				{
					if((i!=datum)&&(i.Name == textBox_Name.Text))
					{
						nameConstraint.ShowError("Datum с таким именем уже существует.");
						e.Cancel = true;
						return;
					}
				}

				string name = textBox_Name.Text;
				int code = 0;
				try
				{
					// Int32.Parse throws on empty text, non-digits or values outside the int
					// range; any such failure cancels the close with a message on the code box.
					code = Int32.Parse(textBox_Code.Text);
				}
				catch
				{
					Managers.UIManager.ShowErrorMessage(textBox_Code, "Неправильно введен код EPSG");
					e.Cancel = true;
					return;
				}
				string description = String.Empty;
				description = textBox_Description.Text;

				Ellipsoid ellipsoid = null;
				if(listBox_Ellipsoid.SelectedItem == null)
				{
					Managers.UIManager.ShowErrorMessage(listBox_Ellipsoid, "Не выбран эллипсоид");
					e.Cancel = true;
					return;
				}
				else
				{
					ellipsoid = listBox_Ellipsoid.SelectedItem as Ellipsoid;
				}

				// Reached only when every check above has passed, so a cancelled close never
				// leaves the datum half updated.
				SpatialObjectUtils.SetNameCodeAndAuthority(datum, name, code);
				datum.Description = description;
				datum.Ellipsoid = ellipsoid;
			}
		}

		/// <summary>
		/// Настройка компоновки диалога
		/// </summary>
		private void AjustControls()
		{
			this.SuspendLayout();

			if(datum != null)
			{
				this.textBox_Name.Text = datum.Name;
				this.textBox_Code.Text = datum.Code.ToString();
				this.textBox_Description.Text = datum.Description;
				// Only fills an empty selection, so a later call does not overwrite an ellipsoid
				// the user has picked or just added.
				if(listBox_Ellipsoid.SelectedItem == null)
				{
					listBox_Ellipsoid.SelectedItem = datum.Ellipsoid;
				}
			}
			// Delete and Properties act on the selected ellipsoid, so they stay disabled while
			// nothing is selected.
			this.button_Delete.Enabled = listBox_Ellipsoid.SelectedItem != null;
			this.button_Properties.Enabled = listBox_Ellipsoid.SelectedItem != null;

			this.ResumeLayout();
		}
		/// <summary>
		/// Заполняет listBox_Ellipsoid
		/// </summary>
		private void FillListBox()
		{
			this.listBox_Ellipsoid.BeginUpdate();
			// Rebuilds the list from ProjectEngine.Ellipsoids each time; clearing also drops the
			// selection, which the Add and Properties handlers restore afterwards.
			this.listBox_Ellipsoid.Items.Clear();
			foreach(Ellipsoid i in ProjectEngine.Ellipsoids)
			{
				this.listBox_Ellipsoid.Items.Add(i);
			}
			this.listBox_Ellipsoid.EndUpdate();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button_Delete = new Button();
			this.button_Properties = new Button();
			this.button_Add = new Button();
			this.listBox_Ellipsoid = new System.Windows.Forms.ListBox();
			this.label_Ellipsoid = new System.Windows.Forms.Label();
			this.textBox_Code = new System.Windows.Forms.TextBox();
			this.textBox_Description = new System.Windows.Forms.TextBox();
			this.label_Description = new System.Windows.Forms.Label();
			this.label_Code = new System.Windows.Forms.Label();
			this.textBox_Name = new System.Windows.Forms.TextBox();
			this.label_Name = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// button_Delete
			this.button_Delete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_Delete.Location = new System.Drawing.Point(213, 207);
			this.button_Delete.Name = "button_Delete";
			this.button_Delete.Size = new System.Drawing.Size(75, 25);
			this.button_Delete.TabIndex = 10;
			this.button_Delete.Text = "Удалить";
			this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
			// button_Properties
			this.button_Properties.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_Properties.Location = new System.Drawing.Point(213, 172);
			this.button_Properties.Name = "button_Properties";
			this.button_Properties.Size = new System.Drawing.Size(75, 25);
			this.button_Properties.TabIndex = 9;
			this.button_Properties.Text = "Свойства...";
			this.button_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			// button_Add
			this.button_Add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_Add.Location = new System.Drawing.Point(213, 138);
			this.button_Add.Name = "button_Add";
			this.button_Add.Size = new System.Drawing.Size(75, 25);
			this.button_Add.TabIndex = 8;
			this.button_Add.Text = "Добавить...";
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			// listBox_Ellipsoid
			this.listBox_Ellipsoid.Location = new System.Drawing.Point(10, 136);
			this.listBox_Ellipsoid.Name = "listBox_Ellipsoid";
			this.listBox_Ellipsoid.Size = new System.Drawing.Size(190, 225);
			this.listBox_Ellipsoid.Sorted = true;
			this.listBox_Ellipsoid.TabIndex = 7;
			this.listBox_Ellipsoid.SelectedIndexChanged += new System.EventHandler(this.listBox_Ellipsoid_SelectedIndexChanged);
			// label_Ellipsoid
			this.label_Ellipsoid.AutoSize = true;
			this.label_Ellipsoid.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Ellipsoid.Location = new System.Drawing.Point(10, 112);
			this.label_Ellipsoid.Name = "label_Ellipsoid";
			this.label_Ellipsoid.Size = new System.Drawing.Size(64, 17);
			this.label_Ellipsoid.TabIndex = 6;
			this.label_Ellipsoid.Text = "Эллипсоид:";
			// textBox_Code
			this.textBox_Code.Location = new System.Drawing.Point(216, 28);
			this.textBox_Code.Name = "textBox_Code";
			this.textBox_Code.ReadOnly = true;
			this.textBox_Code.Size = new System.Drawing.Size(72, 21);
			this.textBox_Code.TabIndex = 3;
			this.textBox_Code.TabStop = false;
			this.textBox_Code.Text = "";
			// textBox_Description
			this.textBox_Description.Location = new System.Drawing.Point(10, 80);
			this.textBox_Description.Name = "textBox_Description";
			this.textBox_Description.ScrollBars = ScrollBars.Both;
			this.textBox_Description.Size = new System.Drawing.Size(278, 21);
			this.textBox_Description.TabIndex = 5;
			this.textBox_Description.Text = "";
			// label_Description
			this.label_Description.AutoSize = true;
			this.label_Description.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Description.Location = new System.Drawing.Point(10, 64);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new System.Drawing.Size(59, 17);
			this.label_Description.TabIndex = 4;
			this.label_Description.Text = "Описание:";
			// label_Code
			this.label_Code.AutoSize = true;
			this.label_Code.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Code.Location = new System.Drawing.Point(216, 12);
			this.label_Code.Name = "label_Code";
			this.label_Code.Size = new System.Drawing.Size(57, 17);
			this.label_Code.TabIndex = 2;
			this.label_Code.Text = "Код EPSG:";
			// textBox_Name
			this.textBox_Name.Location = new System.Drawing.Point(10, 28);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.Size = new System.Drawing.Size(190, 21);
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
			// DatumDialog
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(298, 404);
			this.Controls.Add(this.button_Delete);
			this.Controls.Add(this.button_Properties);
			this.Controls.Add(this.button_Add);
			this.Controls.Add(this.listBox_Ellipsoid);
			this.Controls.Add(this.label_Ellipsoid);
			this.Controls.Add(this.textBox_Code);
			this.Controls.Add(this.textBox_Description);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.label_Code);
			this.Controls.Add(this.textBox_Name);
			this.Controls.Add(this.label_Name);
			this.Name = "DatumDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Datum";
			this.Controls.SetChildIndex(this.label_Name, 0);
			this.Controls.SetChildIndex(this.textBox_Name, 0);
			this.Controls.SetChildIndex(this.label_Code, 0);
			this.Controls.SetChildIndex(this.label_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Code, 0);
			this.Controls.SetChildIndex(this.label_Ellipsoid, 0);
			this.Controls.SetChildIndex(this.listBox_Ellipsoid, 0);
			this.Controls.SetChildIndex(this.button_Add, 0);
			this.Controls.SetChildIndex(this.button_Properties, 0);
			this.Controls.SetChildIndex(this.button_Delete, 0);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Добавление нового эллипсоида
		/// </summary>
		private void button_Add_Click(object sender, System.EventArgs e)
		{
			// The new ellipsoid joins ProjectEngine.Ellipsoids only if EllipsoidDialog closes with
			// OK; otherwise it is dropped.
			Ellipsoid ellipsoid = new Ellipsoid("Новый эллипсоид");
			EllipsoidDialog dialog = new EllipsoidDialog(ellipsoid);
			dialog.Location = new System.Drawing.Point(this.Left + 32, this.Top + 32);
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				ProjectEngine.Ellipsoids.Add(ellipsoid);
				FillListBox();
				this.listBox_Ellipsoid.SelectedItem = ellipsoid;
				AjustControls();
			}
		}

		/// <summary>
		/// Repeats the button rule from AjustControls so the buttons follow selection changes made
		/// by the user.
		/// </summary>
		private void listBox_Ellipsoid_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.button_Delete.Enabled = listBox_Ellipsoid.SelectedItem != null;
			this.button_Properties.Enabled = listBox_Ellipsoid.SelectedItem != null;
		}

		private void button_Delete_Click(object sender, System.EventArgs e)
		{
			Ellipsoid ellipsoid = listBox_Ellipsoid.SelectedItem as Ellipsoid;
			string message = String.Format("Удалить эллипсоид '{0}'?", ellipsoid.Name);
			// Button2 makes No the default answer, so pressing Enter does not delete.
			if(MessageBox.Show(message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				ProjectEngine.Ellipsoids.Remove(ellipsoid);
				// The refilled list has no selection, so AjustControls reselects the datum's
				// ellipsoid if it is still listed; otherwise Delete and Properties become
				// disabled.
				FillListBox();
				AjustControls();
			}
		}

		private void button_Ok_Click(object sender, System.EventArgs e)
		{
		}

		private void button_Properties_Click(object sender, System.EventArgs e)
		{
			Ellipsoid selected = listBox_Ellipsoid.SelectedItem as Ellipsoid;
			// EllipsoidDialog edits the selected object in place, so after OK the list is refilled
			// to show its new name in sorted order.
			EllipsoidDialog dialog = new EllipsoidDialog(selected);
			dialog.Location = new System.Drawing.Point(this.Left + 32, this.Top + 32);
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				FillListBox();
				this.listBox_Ellipsoid.SelectedItem = selected;
				AjustControls();
			}
			dialog.Dispose();
		}
	}
}
