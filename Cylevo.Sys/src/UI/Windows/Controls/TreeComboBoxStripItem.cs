using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows.Controls
{
	/// <summary>
	/// Элемент панели инструментов с выпадающим деревом TreeComboBox.
	/// </summary>
	public class TreeComboBoxStripItem : ToolStripControlHost
	{
		public TreeComboBoxStripItem() : base(new TreeComboBox())
		{
		}

		/// <summary>
		/// Размещённый в элементе TreeComboBox.
		/// </summary>
		public new TreeComboBox Control
		{
			get
			{
				return (TreeComboBox)base.Control;
			}
		}
	}
}
