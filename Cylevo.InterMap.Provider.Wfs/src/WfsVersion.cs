using System.ComponentModel;

namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Версия протокола WFS. Значения упорядочены по возрастанию версии.
    /// </summary>
    public enum WfsVersion
    {
        [Description("WFS 1.1.0")]
        WFS_1_1_0,

        [Description("WFS 2.0.0")]
        WFS_2_0_0
    }
}
