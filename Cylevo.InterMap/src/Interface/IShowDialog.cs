using System.Windows.Forms;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Объект с собственным диалогом настройки (например, поставщик данных).
	/// </summary>
	public interface IShowDialog
	{
		DialogResult ShowDialog();
	}
}
