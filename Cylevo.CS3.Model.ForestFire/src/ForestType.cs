/*
 * Lists forest types with Description labels. NoForest, Meadow, Script and Arborous are aliases,
 * so Meadow equals Coniferous, and Script and Arborous both equal Deciduous.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.ForestFire
{
    public enum ForestType
    {
        [Description("Нет леса")]
        None = 0,
        [Description("Хвойный")]
        Coniferous = 1,
        [Description("Лиственный")]
        Deciduous = 2,
        [Description("Нет леса")] NoForest = None,
        [Description("Хвойный")] Meadow = Coniferous,
        [Description("Лиственный")] Script = Deciduous,
        [Description("Лиственный")] Arborous = Deciduous
    }
}
