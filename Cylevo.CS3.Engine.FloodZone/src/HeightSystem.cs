using System.ComponentModel;

namespace Cylevo.CS3.Engine.FloodZone;

/// <summary>
/// Система высот.
/// </summary>
public enum HeightSystem
{
    /// <summary>
    /// Высота относится к Балтийской системе высот.
    /// </summary>
    [Description("Балтийская система высот")]
    Baltic,
    /// <summary>
    /// Высота относится к системе высот, где нуль совпадает с бровкой русла.
    /// </summary>
    [Description("Относительная высота")]
    Relative,
    /// <summary>
    /// Высота не требует пересчёта: она уже задана в Балтийской системе высот.
    /// </summary>
    None = Baltic,
    /// <summary>
    /// Каноническая система высот: нуль совпадает с бровкой русла (то же, что относительная высота).
    /// </summary>
    Canonical = Relative
}
