/*
 * Parts of the day with Russian descriptions; Dawn and Dusk alias Morning and Evening.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Части суток
    /// </summary>
    public enum DayPart
    {
        [Description("Ночь")]
        Night,
        [Description("Утро")]
        Morning,
        [Description("День")]
        Day,
        [Description("Вечер")]
        Evening,
        [Description("Утро")] Dawn = Morning,
        [Description("Вечер")] Dusk = Evening
    }
}
