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
        Convection,
        Isothermy = Isothermal, Neutral = Isothermal, TypicalAtmosphere = Isothermal, Spring = Isothermal,
        LowCellularAtmosphere = Inversion, Winter = Inversion,
        Disinsersion = Convection, HighCaustatusAtmosphere = Convection, Summer = Convection
    }
}
