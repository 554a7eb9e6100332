/*
 * Lets the user choose, with two radio buttons, whether to create a geodetic or a projected
 * coordinate system. On an OK close it exposes the chosen class through Type. The geodetic option
 * starts checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Диалог для выбора типа объекта.
	/// </summary>
	internal class SelectNewObjectTypeDialog: DialogBase
	{
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.RadioButton radioButton_GeodeticCoordSys;
		private System.Windows.Forms.RadioButton radioButton_ProjectedCoordSys;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Stays null until the dialog closes with OK, so callers should read Type only after an OK
		/// result.
		/// </summary>
		private Type type = null;

		public SelectNewObjectTypeDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public Type Type 
		{ 
			get 
			{
				return this.type;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnClosing(DialogClosingEventArgs e)
		{
			base.OnClosing (e);

			if( this.DialogResult == DialogResult.OK )
			{
				// Any state other than geodetic checked maps to the projected type, since the
				// group holds only these two buttons.
				if( this.radioButton_GeodeticCoordSys.Checked )
					this.type = typeof( GeodeticCoordinateSystem );
				else
					this.type = typeof( ProjectedCoordinateSystem );
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.radioButton_ProjectedCoordSys = new System.Windows.Forms.RadioButton();
			this.radioButton_GeodeticCoordSys = new System.Windows.Forms.RadioButton();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.radioButton_ProjectedCoordSys);
			this.groupBox.Controls.Add(this.radioButton_GeodeticCoordSys);
			this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox.Location = new System.Drawing.Point(10, 10);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(272, 94);
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "Что создать";
			// 
			// radioButton_ProjectedCoordSys
			// 
			this.radioButton_ProjectedCoordSys.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_ProjectedCoordSys.Location = new System.Drawing.Point(24, 52);
			this.radioButton_ProjectedCoordSys.Name = "radioButton_ProjectedCoordSys";
			this.radioButton_ProjectedCoordSys.Size = new System.Drawing.Size(232, 26);
			this.radioButton_ProjectedCoordSys.TabIndex = 1;
			this.radioButton_ProjectedCoordSys.Text = "Проекционную координатную систему";
			// 
			// radioButton_GeodeticCoordSys
			// 
			this.radioButton_GeodeticCoordSys.Checked = true;
			this.radioButton_GeodeticCoordSys.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_GeodeticCoordSys.Location = new System.Drawing.Point(24, 26);
			this.radioButton_GeodeticCoordSys.Name = "radioButton_GeodeticCoordSys";
			this.radioButton_GeodeticCoordSys.Size = new System.Drawing.Size(240, 26);
			this.radioButton_GeodeticCoordSys.TabIndex = 0;
			this.radioButton_GeodeticCoordSys.TabStop = true;
			this.radioButton_GeodeticCoordSys.Text = "Геодезическую координатную систему";
			// 
			// SelectNewObjectTypeDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(292, 148);
			this.Controls.Add(this.groupBox);
			this.Name = "SelectNewObjectTypeDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Тип нового объекта";
			this.Controls.SetChildIndex(this.groupBox, 0);
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}


}
