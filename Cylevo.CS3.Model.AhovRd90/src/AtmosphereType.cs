/*
 * Enumerates three atmosphere states, each carrying a Russian display label in Description, plus
 * several alias names that share the same underlying values and labels.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.AhovRd90
{
    public enum AtmosphereType
    {
        [Description("Изотермия")]
        Isothermal,
        [Description("Инверсия")]
        Inversion,
        [Description("Конвекция")]
        Convection,
        /// <summary>
        /// Each alias equals its base member, so comparisons treat Winter and Inversion as the same
        /// value, and a switch cannot list both as separate cases.
        /// </summary>
        [Description("Изотермия")] Isothermy = Isothermal,
        [Description("Изотермия")] Neutral = Isothermal,
        [Description("Изотермия")] TypicalAtmosphere = Isothermal,
        [Description("Изотермия")] Spring = Isothermal,
        [Description("Инверсия")] LowCellularAtmosphere = Inversion,
        [Description("Инверсия")] Winter = Inversion,
        [Description("Конвекция")] Disinsersion = Convection,
        [Description("Конвекция")] HighCaustatusAtmosphere = Convection,
        [Description("Конвекция")] Summer = Convection
    }
}
