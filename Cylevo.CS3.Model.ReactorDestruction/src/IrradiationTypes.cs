using System;
using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Вид облучения
    /// </summary>
    [TypeConverter(typeof (EnumTypeConverter))]
    [Flags]
    public enum IrradiationTypes
    {
        /// <summary>
        /// Все виды облучения
        /// </summary>
        [Description("Все виды облучения")]
        All = WholeBody + CertainOrgans,
        /// <summary>
        /// Облучение всего тела
        /// </summary>
        [Description("Облучение всего тела")]
        WholeBody = 1,
        /// <summary>
        /// Облучение отдельных органов
        /// </summary>
        [Description("Облучение отдельных органов")]
        CertainOrgans = 2,
        /// <summary>
        /// Вид облучения не задан
        /// </summary>
        [Description("Вид облучения не задан")]
        None = 0,
        [Description("Облучение кожи от окружающей среды")]
        SkinFromEnvironment = 4,
        [Description("Облучение всего тела")] Gamma = WholeBody,
        [Description("Облучение отдельных органов")] Iodine = CertainOrgans,
        [Description("Все виды облучения")] GammaAndIodine = All
    }
}
