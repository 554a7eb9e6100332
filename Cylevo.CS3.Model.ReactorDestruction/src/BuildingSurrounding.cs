/*
 * Lists the surroundings a building can have, numbered 0 to 2; EnumTypeConverter on the type pairs
 * each value with its Description text.
 */
using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;


namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Ближайшее окружение здания
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum BuildingSurrounding
    {
        [Description("Главная улица")]
        CityMainStreat = 0,
        [Description("Улица местного значения")]
        CityLocalStreat = 1,
        [Description("Сельская местность")]
        Village = 2
    }
}
