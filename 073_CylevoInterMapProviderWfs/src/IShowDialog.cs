using System.Windows.Forms;

namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Объект, который может показать диалог своих настроек.
    /// </summary>
    public interface IShowDialog
    {
        DialogResult ShowDialog();
    }
}
