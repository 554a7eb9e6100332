using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Тип реактора
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum ReactorType
    {
        /// <summary>
        /// Водо-водяной энергетический реактор ВВЭР-440
        /// </summary>
         [Description("ВВЭР-440")]
        Wwer440,

         /// <summary>
        /// Водо-водяной энергетический реактор ВВЭР-1000
         /// </summary>
         [Description("ВВЭР-1000")]
         Wwer1000,

         /// <summary>
         /// Реактор большой мощности канальный РБМК-1000
         /// </summary>
         [Description("РБМК-1000")]
         Rbmk1000,

         [Description("ВВЭР-440")] Vver440 = Wwer440,
         [Description("ВВЭР-440")] WWER1000_Unpleasnoe = Wwer440,
         [Description("ВВЭР-1000")] Vver = Wwer1000,
         [Description("ВВЭР-1000")] WWER1000 = Wwer1000,
         [Description("РБМК-1000")] Rbmk = Rbmk1000,
         [Description("РБМК-1000")] RBMK1000 = Rbmk1000
    }
}
