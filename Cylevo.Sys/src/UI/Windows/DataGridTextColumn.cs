/*
 * A text column for a data grid that draws its own cells and reports their preferred size. Paint
 * gives the grid's current row colors based on whether the grid has focus and whether the column
 * is editing. Other rows use the brushes the caller passes in. GetPreferredSize measures the
 * formatted text, adds a small width margin and takes its height from GetPreferredHeight.
 */
using System;

namespace Cylevo.Sys.UI.Windows
{   

/// <summary>
/// 데이터조회그리드뷰에서 사용하는 문자라인입니다.
/// </summary>
public class DataGridTextColumn : DataGridColumnBase
{
    //================================================================================
    // 멤버변수를 선언합니다.
    //================================================================================
	private const Int32 PREFERRED_WIDTH_MARGIN = 2;
	
    //================================================================================
    // 생성자를 선언합니다.
    //================================================================================
    /// <summary>
    /// 초기화합니다.
    /// </summary>
    public DataGridTextColumn() : base() {}

    /// <summary>
    /// 초기화합니다.
    /// </summary>
    /// <param name="column">데이터필드정보</param>
    public DataGridTextColumn(System.Data.DataColumn column) : base(column) {}

    //================================================================================
    // 메서드를 선언합니다.
    //================================================================================
    //----------------------------------------
    // Protected
    //----------------------------------------
	/// <summary>
	/// Paint a Cell either highlighted (IsSelected) or unhighlighted.
	/// </summary>
    protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, System.Windows.Forms.CurrencyManager currencyManager, Int32 rowIndex, System.Drawing.Brush backgroundBrush, System.Drawing.Brush foregroundBrush, Boolean isAlignToRight )
    {
		// Only the grid's current row gets custom colors; every other row is painted with the
		// caller's brushes.
		if (this.DataGridTableStyle.DataGrid.CurrentRowIndex == rowIndex)
		{
			// Every branch below assigns both brushes, so the Dispose calls after drawing never
			// see null; this method owns these brushes.
			System.Drawing.Brush currentBackBrush = null, currentForeBrush = null;
			
			// grid has focus, either selected or editing
			if (this.DataGridTableStyle.DataGrid.Focused)
			{
				// draw as selected
				if (!this.IsInEdit)
				{
					// Focused and not editing: use the table style's selection colors.
					currentBackBrush = new System.Drawing.SolidBrush(this.DataGridTableStyle.SelectionBackColor);
					currentForeBrush = new System.Drawing.SolidBrush(this.DataGridTableStyle.SelectionForeColor);
				}
				// draw as editing.
				else
				{
					// Editing: use the style's normal colors, so the cell being edited does not
					// look selected.
					currentBackBrush = new System.Drawing.SolidBrush(this.DataGridTableStyle.BackColor);
					currentForeBrush = new System.Drawing.SolidBrush(this.DataGridTableStyle.ForeColor);
				}
			}
			// grid does not have focus
			else
			{
				// Grid without focus: use the system control colors.
				currentBackBrush = new System.Drawing.SolidBrush(System.Drawing.SystemColors.Control);
				currentForeBrush = new System.Drawing.SolidBrush(System.Drawing.SystemColors.ControlText);
			}
			
			graphics.FillRectangle(currentBackBrush, bounds);
			graphics.DrawString(this.FormatValue(currencyManager, rowIndex), this.DataGridTableStyle.DataGrid.Font, currentForeBrush, bounds.X + 2, bounds.Y + 2);
			currentBackBrush.Dispose();
			currentForeBrush.Dispose();

			// The focus rectangle is drawn after the fill and the text, so it stays visible on top
			// of them.
			if (this.IsInEdit)
			{
				System.Windows.Forms.ControlPaint.DrawFocusRectangle(graphics, bounds);
			}
		}
		else
		{
			// The brushes here belong to the caller and are not disposed.
			graphics.FillRectangle(backgroundBrush, bounds);
			graphics.DrawString(this.FormatValue(currencyManager, rowIndex), this.DataGridTableStyle.DataGrid.Font, foregroundBrush, bounds.X + 2, bounds.Y + 2);
		}
    }

	/// <summary>
	/// Get the preferred size for a cell. 
	/// </summary>
    protected override System.Drawing.Size GetPreferredSize(System.Drawing.Graphics graphics, Object value)
    {
        // The measured width is truncated to an integer before the margin is added, for example
        // 47.6 becomes 47 + 2 = 49.
        return new System.Drawing.Size((Int32)graphics.MeasureString(this.FormatValue(value), this.DataGridTableStyle.DataGrid.Font).Width + DataGridTextColumn.PREFERRED_WIDTH_MARGIN, this.GetPreferredHeight(graphics, value));
    }
}   
}
