/*
 * Defines enums for forest fire kind, forest kind and weather fire hazard class, and tags each
 * member with a Russian Description text. Several members are aliases that reuse another member's
 * underlying value, so both names compare equal.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    public enum ForestFireType
    {
        [Description("Верховой")]
        Upper = 1,
        [Description("Низовой")]
        Lower = 2,
        /// <summary>
        /// Aerial and Ground share values 1 and 2 with Upper and Lower, so Enum.ToString on such a
        /// value may return either name.
        /// </summary>
        [Description("Верховой")] Aerial = Upper,
        [Description("Низовой")] Ground = Lower
    }

    public enum ForestType
    {
        [Description("Хвойный")]
        Coniferous = 1,
        [Description("Лиственный")]
        Deciduous = 2,
    }

    public enum WeatherFireHazardClass
    {
        [Description("Автоматический расчет")]
        AutoCalculate = 0,
        [Description("Отсутствие опасности")]
        Absence = 1,
        [Description("Малая пожарная опасность")]
        Small = 2,
        [Description("Средняя пожарная опасность")]
        Middle = 3,
        [Description("Высокая пожарная опасность")]
        High = 4,
        [Description("Чрезвычайная пожарная опасность")]
        Extreme = 5,
        [Description("Автоматический расчет")] Automatic = AutoCalculate,
        [Description("Отсутствие опасности")] FireHazardClass_I = Absence,
        [Description("Малая пожарная опасность")] FireHazardClass_II = Small,
        [Description("Средняя пожарная опасность")] FireHazardClass_III = Middle,
        [Description("Высокая пожарная опасность")] FireHazardClass_IV = High,
        [Description("Чрезвычайная пожарная опасность")] FireHazardClass_V = Extreme
    }
}
