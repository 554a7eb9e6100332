/*
 * Three enums of weather-related states, each member carrying a Russian Description text. Aliases
 * repeat the description of the value they equal, so a description lookup gives the same text for
 * either name. AtmosphereState and IceConditions are tagged with EnumTypeConverter, so their
 * string conversions go through those descriptions. Cloudiness has no converter attribute.
 */
using Cylevo.CS3.Model.Common.Extensions;
using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Облачность по типу
    /// </summary>
    public enum Cloudiness
    { 
        [Description("Ясно")]
        Clear = 0,
        [Description("Переменная облачность")]
        PartlyCloudy = 1,
        [Description("Сплошная облачность")]
        Overcast = 2,
        /// <summary>
        /// Cloudy and Storm share their values with PartlyCloudy and Overcast, so they convert and
        /// compare as those members.
        /// </summary>
        [Description("Переменная облачность")] Cloudy = PartlyCloudy,
        [Description("Сплошная облачность")] Storm = Overcast
    }

    /// <summary>
    /// Состояние атмосферы
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]    
    public enum AtmosphereState
    {
        [Description("Изотермия")]
		Isothermal = 0,
        [Description("Инверсия")]
        Inversion = 1,
        [Description("Конвекция")]
        Convection = 2,
        [Description("Изотермия")] Isothermy = Isothermal,
        [Description("Изотермия")] Spring = Isothermal,
        [Description("Инверсия")] Winter = Inversion
    }

    /// <summary>
    /// Состояние сплошного обледенения
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]    
    public enum IceConditions
    {
        [Description("Отсутствует")]
		None = 0,
        [Description("Присутствует")]
        Present = 1,
        [Description("Гололед")]
        GlazedFrost = 2,
        [Description("Гололедица")]
        IceSlick = 3
    }
}
