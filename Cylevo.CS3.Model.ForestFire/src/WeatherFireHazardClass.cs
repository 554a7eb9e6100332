/*
 * Five weather fire-hazard levels numbered 1 to 5, each with a Description label. The type carries
 * the Obsolete attribute, so references to it are reported as deprecated.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.ForestFire
{
    [System.Obsolete]
    public enum WeatherFireHazardClass
    {
        [Description("Отсутствие опасности")]
        Absence = 1,
        [Description("Малая пожарная опасность")]
        Small = 2,
        [Description("Средняя пожарная опасность")]
        Middle = 3,
        [Description("Высокая пожарная опасность")]
        High = 4,
        [Description("Чрезвычайная пожарная опасность")]
        Extreme = 5
    }
}
