using System.Windows.Forms.Design;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Дизайнер TreeComboBox: высота элемента задаётся шрифтом, поэтому в дизайнере меняется только ширина.
	/// </summary>
	internal class TreeComboBoxDesigner : ControlDesigner
	{
		public override SelectionRules SelectionRules
		{
			get
			{
				return base.SelectionRules & ~(SelectionRules.TopSizeable | SelectionRules.BottomSizeable);
			}
		}
	}
}
