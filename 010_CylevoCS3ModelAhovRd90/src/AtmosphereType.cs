using System.ComponentModel;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// Atmospheric stability class; Description attributes hold the display text shown to users.
    /// </summary>
    public enum AtmosphereType
    {
        [Description("Изотермия")]
        Isothermal,
        [Description("Инверсия")]
        Inversion,
        [Description("Конвекция")]
        Convection
    }
}
