using System.ComponentModel;

namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Тип системы оповещения
	/// </summary>
    public enum WarningSystemType
    {
        /// <summary>
        /// Локальная система оповещения
        /// </summary>
        [Description("Локальная система оповещения")]
        Local = 0,

        /// <summary>
        /// Местная система оповещения
        /// </summary>
        [Description("Местная система оповещения")]
        Municipal = 1,

        /// <summary>
        /// Территориальная система оповещения
        /// </summary>
        [Description("Территориальная система оповещения")]
        Territorial = 2,

        /// <summary>
        /// КСЭОН
        /// </summary>
        [Description("КСЭОН")]
        Kseon = 3,

        [Description("Федеральная система оповещения")]
        Federal = 4
    }
}
