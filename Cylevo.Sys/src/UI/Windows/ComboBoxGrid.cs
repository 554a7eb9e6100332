/*
 * Shows the rows of a bound DataView as a single borderless, read-only text column for a drop-down
 * list, with no headers or grid lines. Binding a data source records the view's table name and
 * makes the view read-only. It then rebuilds one table style from that table name and
 * DisplayMember, and applies RowFilter. The current row follows the mouse and the public Select
 * and Scroll methods, and it is painted in highlight colours. A handler on the table's column
 * collection reapplies the filter once columns exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Cylevo.Sys.UI.Windows.Resources;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// A grid with a single column that can be used by ComboBoxEx for showing a drop down list.
	/// </summary>
	public class ComboBoxGrid : DataGrid
	{
		private const int MK_LBUTTON = 0x0001;
		/// <summary>
		/// Subtracted from the control width so the column stays just inside the border.
		/// </summary>
		private const int COLUMN_WIDTH_MARGIN = 4;
		#region Fields

		/// <summary>
		/// Kept only so the column-collection handler can be detached from it when the data source
		/// changes.
		/// </summary>
		private DataTable dataTable;
		private string displayMember;
		private string mappingName;
		private string rowFilter;
		#endregion

		#region NestedTypes
		/// <summary>
		/// Table style used by this grid: read-only and window-coloured, and every column it
		/// generates is a ComboBoxGridColumn.
		/// </summary>
		internal class ComboBoxGridTableStyle : DataGridTableStyle
		{
			public static DataGridColumnStyle CreateColumn()
			{
				return new ComboBoxGridColumn();
			}

			public ComboBoxGridTableStyle()
			{
				ReadOnly = true;
				BackColor = SystemColors.Window;
			}

			protected override DataGridColumnStyle CreateGridColumn(PropertyDescriptor prop, bool isDefault)
			{
				return CreateColumn();
			}

			internal class ComboBoxGridColumn : DataGridTextBoxColumn
			{
				public ComboBoxGridColumn()
					: base()
				{ }

				/// <summary>
				/// Left empty so that clicking a cell never opens a text editor.
				/// </summary>
				protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool isReadOnly, string instantText, bool cellIsVisible)
				{ }

				protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
				{
					object value = GetColumnValueAtRow(source, rowNum);
					// With the "d" format, values are converted to a short date string; if the
					// conversion throws, the raw value is drawn unchanged.
					if (this.Format == "d")
					{
						try
						{
							value = string.Format("{0:d}", Convert.ToDateTime(value));
						}
						catch
						{ }
					}

					g.FillRectangle(SystemBrushes.Window, bounds);
					// Shrinking by one pixel leaves a window-coloured frame around each cell's
					// fill.
					bounds.Inflate(-1, -1);
					if (DataGridTableStyle.DataGrid.CurrentRowIndex == rowNum)
					{
						g.FillRectangle(SystemBrushes.Highlight, bounds);
						g.DrawString(Convert.ToString(value), DataGridTableStyle.DataGrid.Font, SystemBrushes.HighlightText, bounds.X, bounds.Y);
					}
					else
					{
						g.FillRectangle(backBrush, bounds);
						g.DrawString(Convert.ToString(value), DataGridTableStyle.DataGrid.Font, foreBrush, bounds.X, bounds.Y);
					}
				}
			}
		}
		#endregion

		#region Construction
		public ComboBoxGrid()
		{
			dataTable = null;
			displayMember = string.Empty;
			mappingName = string.Empty;
			rowFilter = string.Empty;

			InitGrid();
			UpdateDefaultStyle();
		}

		#endregion

		#region Privat methods

		private void UpdateDefaultStyle()
		{
			// Writes a ComboBoxGridTableStyle into the base DataGrid's non-public
			// defaultTableStyle field, so columns shown without a matching entry in TableStyles
			// are also drawn by ComboBoxGridColumn.
			typeof(DataGrid).GetField("defaultTableStyle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(this, CreateDefaultStyle());
		}

		private void UpdateNewStyle()
		{
			if (TableStyles == null)
				return;

			if (TableStyles.Count > 0)
				TableStyles.Clear();

			// Both names are needed to map a style, so if either is empty, TableStyles is left
			// empty.
			if (mappingName.Length == 0 || displayMember.Length == 0)
				return;

			DataGridTableStyle newTableStyle = CreateDefaultStyle();
			newTableStyle.MappingName = mappingName;
			DataGridColumnStyle column = ComboBoxGridTableStyle.CreateColumn();
			column.MappingName = displayMember;
			UpdateLayout(column);
			newTableStyle.GridColumnStyles.Add(column);
			TableStyles.Add(newTableStyle);
		}

		private void UpdateLayout(DataGridColumnStyle column)
		{
			if (column == null)
				return;
			// Integer division gives the number of rows that fit. For example, with Width 200,
			// Height 100 and PreferredRowHeight 20, five rows fit. Eight rows leave room for a
			// 17-pixel scrollbar, giving 200-17-4=179; three rows give 196.
			column.Width = (Count > (Height / PreferredRowHeight)) ? Width - VertScrollBar.Width - COLUMN_WIDTH_MARGIN : Width - COLUMN_WIDTH_MARGIN;
		}

		private void UpdateFilter()
		{
			if (ListManager == null)
				return;

			DataView view = ListManager.List as DataView;
			if (view == null)
				return;

			// A non-empty filter is not applied to a table with no columns yet.
			// Columns_CollectionChanged calls this again when columns are added.
			if (rowFilter.Length > 0 && view.Table.Columns.Count == 0)
				return;


			view.RowFilter = rowFilter;

		}

		private void HiliteCurrentRow()
		{
			// Keeps a single selected row, and only resets the selection when the current row is
			// not already selected.
			if (Count.Equals(0))
				return;

			if (!IsSelected(CurrentRowIndex))
			{
				ResetSelection();
				Select(CurrentRowIndex);
			}
		}
		#endregion

		#region Event Handling

		private void Columns_CollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			UpdateFilter();
		}
		#endregion

		#region Protected methods

		protected virtual void InitGrid()
		{
			//Disallow focus
			this.SetStyle(ControlStyles.Selectable, false);

			// Removes the caption, headers, row headers and parent rows so only the cells show.
			BorderStyle = BorderStyle.FixedSingle;
			CaptionVisible = false;
			CausesValidation = false;
			ColumnHeadersVisible = false;
			ParentRowsVisible = false;
			RowHeadersVisible = false;
			BackgroundColor = SystemColors.Window;
		}

		protected virtual DataGridTableStyle CreateDefaultStyle()
		{
			DataGridTableStyle style = new ComboBoxGridTableStyle();
			style.RowHeadersVisible = false;
			style.ColumnHeadersVisible = false;
			style.GridLineStyle = DataGridLineStyle.None;
			style.GridColumnStyles.Add(new DataGridTextColumn());

			return style;
		}

		#endregion

		#region Overridden methods

		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);

			// Detaches from the previous table before the reference is dropped, so the old table
			// no longer calls back into this grid.
			if (dataTable != null)
				dataTable.Columns.CollectionChanged -= new CollectionChangeEventHandler(this.Columns_CollectionChanged);
			mappingName = string.Empty;
			dataTable = null;
			if (ListManager == null)
				return;

			// Only a DataView list supplies a table name; any other list leaves mappingName empty,
			// so UpdateNewStyle adds no style.
			DataView view = ListManager.List as DataView;
			if (view != null)
			{
				dataTable = view.Table;
				dataTable.Columns.CollectionChanged += new CollectionChangeEventHandler(this.Columns_CollectionChanged);
				mappingName = dataTable.TableName;
				//Read only
				view.AllowEdit = false;
				view.AllowDelete = false;
				view.AllowNew = false;
			}
			//Reset styles
			UpdateNewStyle();
			//Update row filter if needed
			UpdateFilter();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			HitTestInfo hit = HitTest(e.X, e.Y);
			if (hit.Type.Equals(HitTestType.Cell))
			{
				// Hovering over a cell makes it the current, highlighted row, as in a drop-down
				// list.
				CurrentRowIndex = hit.Row;
				HiliteCurrentRow();
			}

			base.OnMouseMove(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (DataSource != null && Count == 0)
				//Support for empty row
				e.Graphics.FillRectangle(SystemBrushes.Window, HorizScrollBar.Bounds);
			base.OnPaint(e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Hides a scrollbar that all rows fit without; for example, 4 rows of 20 pixels in a
			// 100-pixel grid.
			if (Visible && VScrollBar.Visible && ((Count * PreferredRowHeight) <= Height))
				VScrollBar.Visible = false;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Selects the previous row. Returns false it has reached the min. No data selected.
		/// </summary>
		public bool SelectPrev()
		{
			// Returns false when there are no rows or the first row is already current; the
			// current row stays unchanged.
			if (Count == 0)
				return false;

			if (CurrentRowIndex == 0)
				return false;


			ResetSelection();
			int i = CurrentRowIndex - 1;
			CurrentRowIndex = i;
			Select(i);
			return true;
		}

		/// <summary>
		/// Selects the next row. Returns false it has reached the max. No data selected.
		/// </summary>
		public bool SelectNext()
		{
			if (Count == 0)
				return false;

			// Returns false when the last row, at Count-1, is already current.
			if (CurrentRowIndex == Count - 1)
				return false;

			ResetSelection();
			int i = CurrentRowIndex + 1;
			CurrentRowIndex = i;
			Select(i);
			return true;
		}

		/// <summary>
		/// scrolls to the currentrow.
		/// </summary>
		public void DisplayCurrent()
		{
			if (CurrentRowIndex > -1 && VertScrollBar.Visible)
			{
				// Puts the thumb at the current row's offset, then calls GridVScrolled as for a
				// thumb drag so the rows actually move; for example, row 5 with SmallChange 1
				// gives Value 5.
				VertScrollBar.Value = CurrentRowIndex * VertScrollBar.SmallChange;
				GridVScrolled(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, VertScrollBar.Value));
			}
		}

		/// <summary>
		/// Scrolls by the delta value.
		/// </summary>
		public void ScrollVert(int delta)
		{
			// A positive delta moves up: Value 10, delta 3 and SmallChange 1 give 7. The result is
			// clamped to between 0 and Count-1 before both the bar and the grid are moved.
			int max = VertScrollBar.Value - (delta * VertScrollBar.SmallChange);
			if (max > (Count - 1))
				max = Count - 1;
			if (max < 0)
				max = 0;
			VertScrollBar.Value = max;
			GridVScrolled(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, max));
		}

		/// <summary>
		/// Resets the layout of columns
		/// </summary>
		public void UpdateLayout()
		{
			UpdateNewStyle();
			// With no rows, both scrollbars are hidden; with a display column, only the horizontal
			// one is.
			if (Count == 0)
			{
				VertScrollBar.Visible = false;
				HorizScrollBar.Visible = false;
				return;
			}
			if (this.displayMember.Length > 0)
				HorizScrollBar.Visible = false;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Current number of rows.
		/// </summary>
		public int Count
		{
			get
			{ return ListManager == null ? 0 : ListManager.Count; }
		}

		/// <summary>
		/// Gets or sets the column member for display.
		/// </summary>
		public string DisplayMember
		{
			get { return displayMember; }
			// A null value is stored as empty, which leaves the grid with no table style.
			set { displayMember = (value == null ? string.Empty : value); UpdateNewStyle(); }
		}

		/// <summary>
		/// Gets or sets the filter for rows.
		/// </summary>
		public string RowFilter
		{
			get { return rowFilter; }
			set
			{
				if (rowFilter == value)
					return;

				// A null value is stored as empty, which clears the view's filter.
				rowFilter = value == null ? "" : value;
				UpdateFilter();
			}
		}

		/// <summary>
		/// Gets the associated scrollbar.
		/// </summary>
		public ScrollBar VScrollBar
		{
			get { return this.VertScrollBar; }
		}

		/// <summary>
		/// Gets or sets the current selected row.
		/// </summary>
		public DataRow SelectedRow
		{
			get
			{
				if (CurrentRowIndex == -1)
					return null;
				if (ListManager == null)
					return null;

				DataView view = ListManager.List as DataView;
				if (view == null)
					return null;

				// CurrentRowIndex is a position in the view, so the row returned follows the
				// view's filter and sort order.
				return view[CurrentRowIndex].Row;
			}
			set
			{
				// The old row is unselected first, so assigning null or setting a row while
				// unbound leaves nothing selected.
				if (CurrentRowIndex != -1)
					UnSelect(CurrentRowIndex);

				if (ListManager == null)
					return;

				if (value == null)
					return;

				DataView view = ListManager.List as DataView;
				if (view == null)
					return;

				DataRowView row;
				bool ok = false;
				// Rows are matched by reference, not by value.
				for (int i = view.Count - 1; i >= 0; i--)
				{
					row = view[i];
					if ((object)value == (object)row.Row)
					{
						CurrentRowIndex = i;
						Select(CurrentRowIndex);
						ok = true;
						break;
					}
				}
				// A row missing from the view, for example one hidden by RowFilter, throws
				// IndexOutOfRangeException.
				if (!ok)
					throw new IndexOutOfRangeException(Exceptions.Str_ComboBoxGrid_RowNotFound);
			}
		}
		#endregion
	}
}
