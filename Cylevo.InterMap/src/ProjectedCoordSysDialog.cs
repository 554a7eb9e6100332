/*
 * Edits a ProjectedCoordinateSystem. Its name, EPSG code and description go into text boxes, its
 * geodetic system and projection method into combo boxes, and each projection parameter into a row
 * of a DataTable bound to the grid. Constructors and the property setter load the object through
 * FillDataGrid, FillListBoxes and AjustControls. Nothing is written back until the dialog closes
 * with OK. OnClosing then checks every input, cancels the close on the first bad one, and copies
 * values to the object only when all checks pass.
 */
using System;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

using Cylevo.InterMap.Internal;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap
{
	internal class ProjectedCoordSysDialog: DialogBase
	{
		private System.Windows.Forms.Label label_GeodeticCS;

		private System.Windows.Forms.ComboBox comboBox_GeodeticCS;
		private System.Windows.Forms.ComboBox comboBox_ProjectionMethod;

		private System.Windows.Forms.Label label_ProjectionMethod;
		private System.Windows.Forms.Label label_Parameters;
		private System.Windows.Forms.DataGrid dataGrid;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn_ParamName;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn_ParamValue;
		private System.Windows.Forms.TextBox textBox_Code;
		private System.Windows.Forms.TextBox textBox_Description;
		private System.Windows.Forms.Label label_Description;
		private System.Windows.Forms.Label label_Code;
		private System.Windows.Forms.TextBox textBox_Name;
		private System.Windows.Forms.Label label_Name;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Used as the grid column name and also spelled out literally in the Select filter built
		/// in OnClosing, so the two must stay equal.
		/// </summary>
		private const string NAME_COLUMN_NAME =  "Параметр";
		private const string VALUE_COLUMN_NAME = "Значение";

		/// <summary>
		/// The object being edited; on OK this same instance is changed in place.
		/// </summary>
		private ProjectedCoordinateSystem projectedCoordSys = null;
		private DataSet dataSet;
		private DataTable table;

		public ProjectedCoordSysDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			FillListBoxes();
			AjustControls();
		}

		public ProjectedCoordSysDialog( ProjectedCoordinateSystem projectedCoordSys )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.projectedCoordSys = projectedCoordSys;
			FillDataGrid();
			
			// The lists are filled before AjustControls so the object's geodetic system and
			// projection method type already exist as items to select.
			FillListBoxes();
			AjustControls();
		}


		public ProjectedCoordinateSystem ProjectedCoordinateSystem 
		{ 
			get 
			{
				return this.projectedCoordSys;
			}
			set 
			{
				// Compared by reference, so assigning the same instance again rebuilds neither the
				// grid nor the control values.
				if( this.projectedCoordSys != value )
				{
					this.projectedCoordSys = value;
					FillDataGrid();
					AjustControls();
				}
			}
		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( this.table != null )
					this.table.Dispose();
				if( this.dataSet != null )
					this.dataSet.Dispose();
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
				// check name
				StringBoxConstraint stringContraint = new StringBoxConstraint( this.textBox_Name );
				stringContraint.AllowNull = false;
				if( stringContraint.HasError() )
				{
					stringContraint.ShowError();
					e.Cancel = true;
					return;
				}

				// check name, code and authority

				String name = String.Empty;
				foreach( ProjectedCoordinateSystem projectedCS in ProjectEngine.ProjectedCSDictionary )
				{
					// The edited system is skipped by reference, so keeping its own current name
					// does not count as a duplicate.
					if( projectedCS == this.projectedCoordSys )
						continue;

					if( projectedCS.Name == this.textBox_Name.Text )
					{
						Managers.UIManager.ShowErrorMessage( this.textBox_Name, "Система координат с таким именем уже существует." );
						e.Cancel = true;
						return;
					}
				}

				name = this.textBox_Name.Text;
				
				int code = 0;
				
				try {
				    // The code box is read-only, so this normally parses the text AjustControls
				    // wrote from Code; empty or non-numeric text cancels the close.
				    code = int.Parse( this.textBox_Code.Text );
				} catch {
				    Managers.UIManager.ShowErrorMessage( this.textBox_Code, "Неправильно введен код EPSG." );
				    e.Cancel = true;
				    return;
				}

				String description = String.Empty;
				description = this.textBox_Description.Text;

				GeodeticCoordinateSystem geodeticCS = null;

				if( this.comboBox_GeodeticCS.SelectedItem == null )
				{
					Managers.UIManager.ShowErrorMessage( this.comboBox_GeodeticCS, "Выберите географическую систему." );
					e.Cancel = true;
					return;
				}
				geodeticCS = this.comboBox_GeodeticCS.SelectedItem as GeodeticCoordinateSystem;

				// check drid parameters

				ArrayList paramsArrayList = new ArrayList();

				// A null parameter array means there are no rows to check. Values are parsed into
				// paramsArrayList first and written back only after every row passes, so a
				// cancelled close leaves the object's parameters unchanged.
				for( int i = 0; this.projectedCoordSys.ProjectParameters != null && i < this.projectedCoordSys.ProjectParameters.Length; i++ )
				{
					// param number
					String selectString = "Параметр = " + (i + 1).ToString();
					// Finds the row FillDataGrid made for index i, whose name cell holds i + 1 as
					// text; there is one row per index, so rows[0] is that row.
					DataRow[] rows = this.table.Select( selectString );

					String valueString = rows[0][VALUE_COLUMN_NAME].ToString();

					// acceptable parameter types { double, int, float, decimal, bool }
					Object paramObject = this.projectedCoordSys.ProjectParameters[i];
					// The cell text is parsed as the runtime type of the current value, so a
					// parameter keeps its type. For example, if parameter 2 holds a double and its
					// cell reads "abc", Double.Parse throws, the row is marked and the close is
					// cancelled.
					try {
						if( paramObject.GetType() == typeof(System.Double) )
						{
							Double paramValue = Double.Parse( valueString );
							paramsArrayList.Add( paramValue );
						}
						else
							if( paramObject.GetType() == typeof(System.Single) )
						{
							Single paramValue = Single.Parse( valueString );
							paramsArrayList.Add( paramValue );
						}
						else
							if( paramObject.GetType() == typeof(System.Int32) )
						{
							Int32 paramValue = Int32.Parse( valueString );
							paramsArrayList.Add( paramValue );
						}
						else
							if( paramObject.GetType() == typeof(System.Decimal) )
						{
							Decimal paramValue = Decimal.Parse( valueString );
							paramsArrayList.Add( paramValue );
						}
						else
							if( paramObject.GetType() == typeof(System.Boolean) )
						{
							Boolean paramValue = Boolean.Parse( valueString );
							paramsArrayList.Add( paramValue );
						}
						else
						{
							// Any other parameter type ends up in the same catch, as an invalid
							// value.
							throw new NotSupportedException();
						}

						rows[0].RowError = String.Empty;
					}
					catch( Exception ex )
					{ // что угодно
						ex.LogWarning( "Неверное значение параметра" );

						rows[0].RowError = "Неверное значение параметра.";
						this.dataGrid.Focus();
						e.Cancel = true;
						return;
					}
				}

				// set new name
			    SpatialObjectUtils.SetNameCodeAndAuthority( this.projectedCoordSys, name, code, (CoordinateSystemAuthority)(-1) );
				projectedCoordSys.Description = description;
				projectedCoordSys.GeodeticCS = geodeticCS;

				for( int i = 0; i < paramsArrayList.Count; i++ )
					this.projectedCoordSys.ProjectParameters[i] = paramsArrayList[i];
			}
		}

		private void AjustControls()
		{
			base.SuspendLayout();

			if( this.projectedCoordSys != null )
			{
				this.textBox_Name.Text = this.projectedCoordSys.Name;
				this.textBox_Code.Text = this.projectedCoordSys.Code.ToString();
				this.textBox_Description.Text = this.projectedCoordSys.Description;
				this.comboBox_GeodeticCS.SelectedItem = this.projectedCoordSys.GeodeticCS;
				// The projection combo holds Type objects and is disabled in the designer, so the
				// method is shown by its type and is never read back in OnClosing.
				if( this.projectedCoordSys.ProjectionMethod != null )
					this.comboBox_ProjectionMethod.SelectedItem = this.projectedCoordSys.ProjectionMethod.GetType();
			}

			base.ResumeLayout();
		}

		private void FillListBoxes()
		{
			// fill geodetic cs combobox
			this.comboBox_GeodeticCS.BeginUpdate();
			this.comboBox_GeodeticCS.Items.Clear();

			// Each geodetic system object is itself the item; the combo is sorted by its text.
			foreach( GeodeticCoordinateSystem geoCS in ProjectEngine.GeodeticCSDictionary )
			{
				this.comboBox_GeodeticCS.Items.Add( geoCS );
			}

			this.comboBox_GeodeticCS.EndUpdate();

			// fill projection methods combobox

			this.comboBox_ProjectionMethod.BeginUpdate();
			this.comboBox_ProjectionMethod.Items.Clear();

			// получить коллекцию типов из основной сборки
			Assembly kernelAssembly = typeof( ProjectEngine ).Assembly;

			// Scans every type in the assembly that holds ProjectEngine and adds each one whose
			// interface list includes IProjectionMethod; the break ends the scan of that type's
			// interfaces after a match.
			Type[] types = kernelAssembly.GetTypes();
			foreach( Type type in types )
			{
				Type[] interfaces = type.GetInterfaces();
				foreach( Type interface_ in interfaces )
				{
					if( interface_ == typeof(IProjectionMethod) )
					{
						this.comboBox_ProjectionMethod.Items.Add( type );
						break;
					}
				}
			}

			this.comboBox_ProjectionMethod.EndUpdate();
		}

		private void FillDataGrid()
		{
			this.dataSet = new DataSet();
			this.table = new DataTable( "ParametersTable" );
			dataSet.Tables.Add( this.table );
			this.table.Columns.Add( NAME_COLUMN_NAME );
			this.table.Columns.Add( VALUE_COLUMN_NAME );

			// fill data

			if( this.projectedCoordSys.ProjectParameters != null )
			{
				for( int i = 0; i < this.projectedCoordSys.ProjectParameters.Length; i++ )
				{
					DataRow row = this.table.NewRow();

					// The name column holds the 1-based index, which OnClosing uses to find the
					// row again.
					row[NAME_COLUMN_NAME] = (i + 1).ToString();
					row[VALUE_COLUMN_NAME] = this.projectedCoordSys.ProjectParameters[i].ToString();

					this.table.Rows.Add( row );
				}
			}

			// bind
			this.dataGridTextBoxColumn_ParamName.MappingName = NAME_COLUMN_NAME;
			this.dataGridTextBoxColumn_ParamValue.MappingName = VALUE_COLUMN_NAME;

			// The grid applies the style only when its MappingName equals the table name and each
			// column style's MappingName equals a column name.
			this.dataGrid.TableStyles[0].MappingName = this.table.TableName;
			this.dataGrid.SetDataBinding( this.dataSet, this.table.TableName );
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
			this.label_GeodeticCS = new System.Windows.Forms.Label();
			this.comboBox_GeodeticCS = new System.Windows.Forms.ComboBox();
			this.comboBox_ProjectionMethod = new System.Windows.Forms.ComboBox();
			this.label_ProjectionMethod = new System.Windows.Forms.Label();
			this.label_Parameters = new System.Windows.Forms.Label();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn_ParamName = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn_ParamValue = new System.Windows.Forms.DataGridTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(115, 391);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(197, 391);
			// 
			// textBox_Code
			// 
			this.textBox_Code.Location = new System.Drawing.Point(200, 30);
			this.textBox_Code.Name = "textBox_Code";
			this.textBox_Code.ReadOnly = true;
			this.textBox_Code.Size = new System.Drawing.Size(70, 21);
			this.textBox_Code.TabIndex = 3;
			this.textBox_Code.TabStop = false;
			// 
			// textBox_Description
			// 
			this.textBox_Description.Location = new System.Drawing.Point(10, 82);
			this.textBox_Description.Name = "textBox_Description";
			this.textBox_Description.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox_Description.Size = new System.Drawing.Size(260, 21);
			this.textBox_Description.TabIndex = 5;
			// 
			// label_Description
			// 
			this.label_Description.AutoSize = true;
			this.label_Description.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Description.Location = new System.Drawing.Point(10, 65);
			this.label_Description.Name = "label_Description";
			this.label_Description.Size = new System.Drawing.Size(60, 13);
			this.label_Description.TabIndex = 4;
			this.label_Description.Text = "Описание:";
			// 
			// label_Code
			// 
			this.label_Code.AutoSize = true;
			this.label_Code.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Code.Location = new System.Drawing.Point(200, 12);
			this.label_Code.Name = "label_Code";
			this.label_Code.Size = new System.Drawing.Size(59, 13);
			this.label_Code.TabIndex = 2;
			this.label_Code.Text = "Код EPSG:";
			// 
			// textBox_Name
			// 
			this.textBox_Name.Location = new System.Drawing.Point(10, 30);
			this.textBox_Name.Name = "textBox_Name";
			this.textBox_Name.Size = new System.Drawing.Size(176, 21);
			this.textBox_Name.TabIndex = 1;
			// 
			// label_Name
			// 
			this.label_Name.AutoSize = true;
			this.label_Name.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Name.Location = new System.Drawing.Point(10, 12);
			this.label_Name.Name = "label_Name";
			this.label_Name.Size = new System.Drawing.Size(59, 13);
			this.label_Name.TabIndex = 0;
			this.label_Name.Text = "Название:";
			// 
			// label_GeodeticCS
			// 
			this.label_GeodeticCS.AutoSize = true;
			this.label_GeodeticCS.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_GeodeticCS.Location = new System.Drawing.Point(10, 117);
			this.label_GeodeticCS.Name = "label_GeodeticCS";
			this.label_GeodeticCS.Size = new System.Drawing.Size(189, 13);
			this.label_GeodeticCS.TabIndex = 6;
			this.label_GeodeticCS.Text = "Геодезическая система координат:";
			// 
			// comboBox_GeodeticCS
			// 
			this.comboBox_GeodeticCS.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_GeodeticCS.Location = new System.Drawing.Point(10, 134);
			this.comboBox_GeodeticCS.Name = "comboBox_GeodeticCS";
			this.comboBox_GeodeticCS.Size = new System.Drawing.Size(260, 21);
			this.comboBox_GeodeticCS.Sorted = true;
			this.comboBox_GeodeticCS.TabIndex = 7;
			// 
			// comboBox_ProjectionMethod
			// 
			this.comboBox_ProjectionMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_ProjectionMethod.Enabled = false;
			this.comboBox_ProjectionMethod.Location = new System.Drawing.Point(10, 186);
			this.comboBox_ProjectionMethod.Name = "comboBox_ProjectionMethod";
			this.comboBox_ProjectionMethod.Size = new System.Drawing.Size(260, 21);
			this.comboBox_ProjectionMethod.Sorted = true;
			this.comboBox_ProjectionMethod.TabIndex = 9;
			// 
			// label_ProjectionMethod
			// 
			this.label_ProjectionMethod.AutoSize = true;
			this.label_ProjectionMethod.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_ProjectionMethod.Location = new System.Drawing.Point(10, 168);
			this.label_ProjectionMethod.Name = "label_ProjectionMethod";
			this.label_ProjectionMethod.Size = new System.Drawing.Size(95, 13);
			this.label_ProjectionMethod.TabIndex = 8;
			this.label_ProjectionMethod.Text = "Метод проекции:";
			// 
			// label_Parameters
			// 
			this.label_Parameters.AutoSize = true;
			this.label_Parameters.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Parameters.Location = new System.Drawing.Point(10, 222);
			this.label_Parameters.Name = "label_Parameters";
			this.label_Parameters.Size = new System.Drawing.Size(68, 13);
			this.label_Parameters.TabIndex = 10;
			this.label_Parameters.Text = "Параметры:";
			// 
			// dataGrid
			// 
			this.dataGrid.CaptionVisible = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Location = new System.Drawing.Point(10, 241);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(260, 144);
			this.dataGrid.TabIndex = 11;
			this.dataGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																								  this.dataGridTableStyle});
			// 
			// dataGridTableStyle
			// 
			this.dataGridTableStyle.DataGrid = this.dataGrid;
			this.dataGridTableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																												 this.dataGridTextBoxColumn_ParamName,
																												 this.dataGridTextBoxColumn_ParamValue});
			this.dataGridTableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridTableStyle.PreferredColumnWidth = 100;
			// 
			// dataGridTextBoxColumn_ParamName
			// 
			this.dataGridTextBoxColumn_ParamName.Format = "";
			this.dataGridTextBoxColumn_ParamName.FormatInfo = null;
			this.dataGridTextBoxColumn_ParamName.HeaderText = "Параметр";
			this.dataGridTextBoxColumn_ParamName.ReadOnly = true;
			this.dataGridTextBoxColumn_ParamName.Width = 75;
			// 
			// dataGridTextBoxColumn_ParamValue
			// 
			this.dataGridTextBoxColumn_ParamValue.Format = "";
			this.dataGridTextBoxColumn_ParamValue.FormatInfo = null;
			this.dataGridTextBoxColumn_ParamValue.HeaderText = "Значение";
			this.dataGridTextBoxColumn_ParamValue.Width = 128;
			// 
			// ProjectedCoordSysDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(282, 424);
			this.Controls.Add(this.dataGrid);
			this.Controls.Add(this.label_Parameters);
			this.Controls.Add(this.label_ProjectionMethod);
			this.Controls.Add(this.label_GeodeticCS);
			this.Controls.Add(this.textBox_Code);
			this.Controls.Add(this.textBox_Description);
			this.Controls.Add(this.label_Description);
			this.Controls.Add(this.label_Code);
			this.Controls.Add(this.textBox_Name);
			this.Controls.Add(this.label_Name);
			this.Controls.Add(this.comboBox_ProjectionMethod);
			this.Controls.Add(this.comboBox_GeodeticCS);
			this.Name = "ProjectedCoordSysDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Проекционная система координат";
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.comboBox_GeodeticCS, 0);
			this.Controls.SetChildIndex(this.comboBox_ProjectionMethod, 0);
			this.Controls.SetChildIndex(this.label_Name, 0);
			this.Controls.SetChildIndex(this.textBox_Name, 0);
			this.Controls.SetChildIndex(this.label_Code, 0);
			this.Controls.SetChildIndex(this.label_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Description, 0);
			this.Controls.SetChildIndex(this.textBox_Code, 0);
			this.Controls.SetChildIndex(this.label_GeodeticCS, 0);
			this.Controls.SetChildIndex(this.label_ProjectionMethod, 0);
			this.Controls.SetChildIndex(this.label_Parameters, 0);
			this.Controls.SetChildIndex(this.dataGrid, 0);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
