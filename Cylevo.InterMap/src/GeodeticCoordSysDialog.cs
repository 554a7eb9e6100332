/*
 * Lets the user view and edit a geodetic coordinate system: its name, description and datum, with
 * the EPSG code shown read-only. FillListBox rebuilds the datum list from ProjectEngine.Datums.
 * Datums can be added, edited or removed there through DatumDialog, and each change goes straight
 * into that shared project list. AjustControls copies the coordinate system into the controls and
 * sets the button states. Values are written back into the coordinate system only in OnClosing,
 * after an OK close passes every check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cylevo.Sys.UI.Windows;
using Cylevo.InterMap;
using Cylevo.InterMap.Internal;

namespace Cylevo.InterMap
{
	// Диалоговое окно Геодезической системы координат (географические координаты).
	internal class GeodeticCoordSysDialog : DialogBase
	{
		// Геодезическая система координат.
		private GeodeticCoordinateSystem coordSys;

		// Элементы управления.
		private TextBox textBox_Name;
		private Label label_Name;
		private Label label_Code;
		private TextBox textBox_Description;
		private Label label_Description;
		private TextBox textBox_Code;
		private Label label_Datum;
		private Button button_Add;
		private Button button_Properties;
		private Button button_Delete;
		private ListBox listBox_Datum;
		private Container components = null;

		// Геодезическая система координат (географические координаты).
		public GeodeticCoordinateSystem GeodeticCoordinateSystem
		{
			get{return coordSys;}
			set{
				// The controls are refreshed only when a different object is assigned, so
				// assigning the same object again leaves any edits in the controls untouched.
				if(coordSys != value)
				{
					coordSys = value;
					AjustControls();
				}
			}
		}

		// Конструктор.
		public GeodeticCoordSysDialog(GeodeticCoordinateSystem geodeticCoordSys)
		{
			InitializeComponent();

			coordSys = geodeticCoordSys;
			FillListBox();
			AjustControls();
		}

		// Конструктор.
		public GeodeticCoordSysDialog()
		{
			InitializeComponent();
			FillListBox();
			AjustControls();
		}

		// Освобождает используемые ресурсы.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnClosing(DialogClosingEventArgs e)
		{
			base.OnClosing (e);

			// Checks run in the order name present, name unique, code, datum. The first failure
			// cancels closing, so the object is changed only when all of them pass.
			if (DialogResult == DialogResult.OK)
			{
				StringBoxConstraint stringBoxName = new StringBoxConstraint(textBox_Name);
				stringBoxName.AllowNull = false;

				if (stringBoxName.HasError())
				{
					stringBoxName.ShowError();

					e.Cancel = true;
					return;
				}
			
				// Имя.
				string name = string.Empty;
			
				foreach(GeodeticCoordinateSystem geodeticCoordSys in ProjectEngine.GeodeticCSDictionary)
				{
					// The edited system itself is skipped, so keeping its current name passes. The
					// comparison is exact and case-sensitive.
					if(geodeticCoordSys != coordSys && geodeticCoordSys.Name == textBox_Name.Text)
					{
						Managers.UIManager.ShowErrorMessage(textBox_Name, "Система координат с таким именем уже существует.");
						e.Cancel = true;
						return;
					}
				}

				name = textBox_Name.Text;

				// Введённый код EPSG.
				int code = 0;
				try
				{
					// The code box is read-only and holds the system's own code. It stays empty
					// when no system was given, and parsing that empty text fails.
					code = int.Parse(textBox_Code.Text);
				}
				catch
				{
					Managers.UIManager.ShowErrorMessage(textBox_Code, "Неправильно введен код EPSG");
					e.Cancel = true;
					return;
				}

				// Описание.
				string description = string.Empty;
				description = textBox_Description.Text;

				// Datum.
				Datum datum = null;

				if(listBox_Datum.SelectedItem == null)
				{
					Managers.UIManager.ShowErrorMessage(listBox_Datum, "Выберите datum.");
					e.Cancel = true;
					return;
				}
				// Name, code and authority are written together through SpatialObjectUtils.
				// Description and datum are then set directly.
				datum = listBox_Datum.SelectedItem as Datum;

				// Сохраняем.
				SpatialObjectUtils.SetNameCodeAndAuthority(coordSys, name, code, CoordinateSystemAuthority.Default);
				coordSys.Description = description;
				coordSys.Datum = datum;
			}
		}

		// Обновляет компоненты диалога.
		private void AjustControls()
		{
			SuspendLayout();

			if(coordSys != null)
			{
				textBox_Name.Text = coordSys.Name;
				textBox_Code.Text = coordSys.Code.ToString();
				textBox_Description.Text = coordSys.Description;

				// Only an empty selection is filled, so a datum the user already picked is kept.
				// If the system's datum is not in the list, IndexOf returns -1, which leaves
				// nothing selected.
				if(listBox_Datum.SelectedItem == null && coordSys.Datum != null)
					listBox_Datum.SelectedIndex = listBox_Datum.Items.IndexOf(coordSys.Datum);
			}

			button_Delete.Enabled = (listBox_Datum.SelectedItem != null);
			button_Properties.Enabled = (listBox_Datum.SelectedItem != null);

			ResumeLayout();
		}

		// Заполнение списка "Datum".
		private void FillListBox()
		{
			listBox_Datum.BeginUpdate();
			// Clearing the items drops the selection. Callers therefore reselect afterwards, or
			// let AjustControls fall back to the system's datum.
			listBox_Datum.Items.Clear();

			foreach(Datum datum in ProjectEngine.Datums)
			{
				listBox_Datum.Items.Add(datum);
			}
			listBox_Datum.EndUpdate();
		}

		#region Component Designer generated code
		// Required method for Designer support - do not modify 
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.label_Name = new Label();
			this.textBox_Name = new TextBox();
			this.label_Code = new Label();
			this.textBox_Description = new TextBox();
			this.label_Description = new Label();
			this.textBox_Code = new TextBox();
			this.label_Datum = new Label();
			this.listBox_Datum = new ListBox();
			this.button_Add = new Button();
			this.button_Properties = new Button();
			this.button_Delete = new Button();
			this.SuspendLayout();
			// 
			// label_Name
			// 
			this.label_Name.AutoSize = true;
			this.label_Name.FlatStyle = FlatStyle.System;
			this.label_Name.Location = new Point(10, 12);
			this.label_Name.Name = "label_Name";
			this.label_Name.Size = new Size(58, 17);
			this.label_Name.TabIndex = 0;
			this.label_Name.Text = "Название:";
			// 
			// textBox_Name
			// 
			this.textBox_Name.Location = new Point(10, 30);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.Size = new Size(182, 21);
			this.textBox_Name.TabIndex = 1;
			this.textBox_Name.Text = "";
			// 
			// label_Code
			// 
			this.label_Code.AutoSize = true;
			this.label_Code.FlatStyle = FlatStyle.System;
			this.label_Code.Location = new Point(208, 12);
			this.label_Code.Name = "label_Code";
			this.label_Code.Size = new Size(57, 17);
			this.label_Code.TabIndex = 2;
			this.label_Code.Text = "Код EPSG:";
			// 
			// textBox_Description
			// 
			this.textBox_Description.Location = new Point(10, 86);
			this.textBox_Description.Name = "textBox_Description";
			this.textBox_Description.ScrollBars = ScrollBars.Both;
			this.textBox_Description.Size = new Size(270, 21);
			this.textBox_Description.TabIndex = 5;
			this.textBox_Description.Text = "";
			// 
			// label_Description
			// 
			this.label_Description.AutoSize = true;
			this.label_Description.FlatStyle = FlatStyle.System;
			this.label_Description.Location = new Point(10, 69);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new Size(59, 17);
			this.label_Description.TabIndex = 4;
			this.label_Description.Text = "Описание:";
			// 
			// textBox_Code
			// 
			this.textBox_Code.Location = new Point(208, 30);
			this.textBox_Code.Name = "textBox_Code";
			this.textBox_Code.ReadOnly = true;
			this.textBox_Code.Size = new Size(72, 21);
			this.textBox_Code.TabIndex = 3;
			this.textBox_Code.TabStop = false;
			this.textBox_Code.Text = "";
			// 
			// label_Datum
			// 
			this.label_Datum.AutoSize = true;
			this.label_Datum.FlatStyle = FlatStyle.System;
			this.label_Datum.Location = new Point(10, 121);
			this.label_Datum.Name = "label_Datum";
			this.label_Datum.Size = new Size(41, 17);
			this.label_Datum.TabIndex = 6;
			this.label_Datum.Text = "Datum:";
			// 
			// listBox_Datum
			// 
			this.listBox_Datum.Location = new Point(10, 138);
			this.listBox_Datum.Name = "listBox_Datum";
			this.listBox_Datum.Size = new Size(182, 212);
			this.listBox_Datum.Sorted = true;
			this.listBox_Datum.TabIndex = 7;
			this.listBox_Datum.SelectedIndexChanged += new System.EventHandler(this.listBox_Datum_SelectedIndexChanged);
			// 
			// button_Add
			// 
			this.button_Add.FlatStyle = FlatStyle.System;
			this.button_Add.Location = new Point(205, 138);
			this.button_Add.Name = "button_Add";
			this.button_Add.Size = new Size(75, 25);
			this.button_Add.TabIndex = 8;
			this.button_Add.Text = "Добавить...";
			this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
			// 
			// button_Properties
			// 
			this.button_Properties.FlatStyle = FlatStyle.System;
			this.button_Properties.Location = new Point(205, 168);
			this.button_Properties.Name = "button_Properties";
			this.button_Properties.Size = new Size(75, 25);
			this.button_Properties.TabIndex = 9;
			this.button_Properties.Text = "Свойства...";
			this.button_Properties.Click += new System.EventHandler(this.button_Properties_Click);
			// 
			// button_Delete
			// 
			this.button_Delete.FlatStyle = FlatStyle.System;
			this.button_Delete.Location = new Point(205, 200);
			this.button_Delete.Name = "button_Delete";
			this.button_Delete.Size = new Size(75, 25);
			this.button_Delete.TabIndex = 10;
			this.button_Delete.Text = "Удалить";
			this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
			// 
			// GeodeticCoordSysDialog
			// 
			this.AutoScaleBaseSize = new Size(5, 14);
			this.ClientSize = new Size(290, 404);
			this.Controls.Add(this.button_Delete);
			this.Controls.Add(this.button_Properties);
			this.Controls.Add(this.button_Add);
			this.Controls.Add(this.listBox_Datum);
			this.Controls.Add(this.label_Datum);
			this.Controls.Add(this.textBox_Code);
			this.Controls.Add(this.textBox_Description);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.label_Code);
			this.Controls.Add(this.textBox_Name);
			this.Controls.Add(this.label_Name);
			this.Name = "GeodeticCoordSysDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Геодезическая система координат";
			this.Controls.SetChildIndex(this.label_Name, 0);
			this.Controls.SetChildIndex(this.textBox_Name, 0);
			this.Controls.SetChildIndex(this.label_Code, 0);
			this.Controls.SetChildIndex(this.label_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Code, 0);
			this.Controls.SetChildIndex(this.label_Datum, 0);
			this.Controls.SetChildIndex(this.listBox_Datum, 0);
			this.Controls.SetChildIndex(this.button_Add, 0);
			this.Controls.SetChildIndex(this.button_Properties, 0);
			this.Controls.SetChildIndex(this.button_Delete, 0);
			this.ResumeLayout(false);

		}
		#endregion

		// Добавить.
		private void button_Add_Click(object sender, EventArgs e)
		{
			Datum datum = new Datum("Новый datum");
			DatumDialog dlg = new DatumDialog(datum);
			dlg.Location = new Point(this.Left + 32, this.Top + 32);

			// The new datum joins the project list only on OK; on cancel it is discarded.
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				// Сохраняем.
				ProjectEngine.Datums.Add(datum);

				FillListBox();
				listBox_Datum.SelectedItem = datum;
				AjustControls();
			}
		}

		private void listBox_Datum_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Both buttons act on the selected datum, so they are enabled only while one is
			// selected.
			button_Delete.Enabled = (listBox_Datum.SelectedItem != null);
			button_Properties.Enabled = (listBox_Datum.SelectedItem != null);
		}

		// Удалить.
		private void button_Delete_Click(object sender, EventArgs e)
		{
			Datum datum = listBox_Datum.SelectedItem as Datum;

			string message = string.Format("Удалить datum '{0}'?", datum.Name);
			if(MessageBox.Show(message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				ProjectEngine.Datums.Remove(datum);

				FillListBox();
				// The refill leaves nothing selected. AjustControls then reselects the system's
				// datum if it is still listed and otherwise disables both buttons.
				AjustControls();
			}
		}

		// Свойства.
		private void button_Properties_Click(object sender, EventArgs e)
		{
			Datum datum = listBox_Datum.SelectedItem as Datum;
			DatumDialog propertiesDlg = new DatumDialog(datum);
			propertiesDlg.Location = new Point(this.Left + 32, this.Top + 32);
			if(propertiesDlg.ShowDialog() == DialogResult.OK)
			{
				FillListBox();
				// The refill cleared the selection, so the same datum object is selected again to
				// keep it highlighted after editing.
				listBox_Datum.SelectedItem = datum;
				AjustControls();
			}
			propertiesDlg.Dispose();
		}
	}
}
