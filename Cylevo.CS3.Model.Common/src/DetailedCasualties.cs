using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Детализированная информация о потерях
    /// </summary>
    [DataContract]
    public class DetailedCasualties : Casualties, IDetailedCasualtiesBrief
    {
        /// <summary>
        /// Получает или задает количество легко пострадавших
        /// Свойство не синхронизировано со свойством Injured базового класса
        /// </summary>
        [DataMember]
        public int? SlightlyInjured { get; set; }

        /// <summary>
        /// Получает или задает количество пострадавших средней тяжести
        /// </summary>
        public int? ModerateInjured { get; set; }

        /// <summary>
        /// Получает или задает количество тяжело пострадавших
        /// </summary>
        [DataMember]
        public int? SeriouslyInjured { get; set; }

        /// <summary>
        /// Получает или задает агрегированный показатель количества ранений
        /// Свойство синхронизировано со свойствами SeriouslyInjured и SlightlyInjured
        /// </summary>
        [DataMember]
        public override int? Injured
        {
            get
            {
                // Null only when both parts are null. SlightlyInjured 3 with SeriouslyInjured null
                // gives 3.
                return (SlightlyInjured == null && SeriouslyInjured == null) ? (int?)null : (SlightlyInjured ?? 0) + (SeriouslyInjured ?? 0);
            }

            set
            {
                // Setting a total puts it all into SeriouslyInjured and clears SlightlyInjured:
                // setting 5 gives serious 5, slight null.
                if (value == null)
                {
                    SlightlyInjured = SeriouslyInjured = null;
                    return;
                }
                SeriouslyInjured = value;
                SlightlyInjured = null;
            }
        }

        /// <summary>
        /// Cоздает копию текущего экземпляра
        /// </summary>
        /// <returns>Копия текущего экземпляра</returns>
        public override Casualties Clone()
        {
            // MemberwiseClone keeps the runtime type, so the result is a DetailedCasualties.
            return base.Clone();
        }

        /// <summary>
        /// Округление детализированных потерь в большую сторону
        /// </summary>
        /// <param name="killed">Количество погибших</param>
        /// <param name="seriouslyInjured">Количество тяжело пострадавших</param>
        /// <param name="moderateInjured">Количество пострадавших средней тяжести</param>
        /// <param name="slightlyInjured">Количество легко пострадавших</param>
        /// <param name="maxSum">Предельное значение суммарных потерь</param>
        /// <returns>Округленные потери</returns>
        public static DetailedCasualties Round(double? killed, double? seriouslyInjured, double? moderateInjured, double? slightlyInjured, int maxSum)
        {
            // Как и Casualties.Round: каждая категория округляется вверх, а при превышении maxSum
            // уменьшается не более чем на единицу, начиная с самой легкой.
            var values = new[] { slightlyInjured, moderateInjured, seriouslyInjured, killed };
            var rounded = new int?[values.Length];
            int sum = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null && !(values[i] > -1))
                {
                    throw new ArgumentException(i == 3 ? "killed" : "injured");
                }
                if (values[i] != null)
                {
                    rounded[i] = (int)Math.Ceiling(values[i].Value);
                    sum += rounded[i].Value;
                }
            }
            for (int i = 0; i < rounded.Length && sum > maxSum; i++)
            {
                if ((rounded[i] != null) && (rounded[i] > 0))
                {
                    rounded[i]--;
                    sum--;
                }
            }
            if (sum > maxSum)
            {
                throw new ArgumentException("maxSum", "После округления суммарные потери превышают предельное значение");
            }

            return new DetailedCasualties
            {
                SlightlyInjured = rounded[0],
                ModerateInjured = rounded[1],
                SeriouslyInjured = rounded[2],
                Killed = rounded[3]
            };
        }

        /// <summary>
        /// Увеличивает количество потерь на количество потерь другого объекта
        /// </summary>
        /// <param name="other">Другой объект с информацией о потерях</param>
        public override void Add(ICasualtiesBrief other)
        {
            base.Add(other);
            // A plain Casualties operand contributes only through base.Add. Its Injured then lands
            // in SeriouslyInjured through the overridden setter.
            if (other is IDetailedCasualtiesBrief)
            {
                var otherDetailed = (IDetailedCasualtiesBrief)other;
                if (otherDetailed.SlightlyInjured != null)
                {
                    SlightlyInjured = (SlightlyInjured ?? 0) + otherDetailed.SlightlyInjured.Value;
                }
                if (otherDetailed.SeriouslyInjured != null)
                {
                    SeriouslyInjured = (SeriouslyInjured ?? 0) + otherDetailed.SeriouslyInjured.Value;
                }
            }
        }
    }
}
