/*
 * Holds killed and injured counts, where null means no value and arithmetic treats null as 0. Sum
 * folds a sequence into one result and switches to a DetailedCasualties as soon as any operand is
 * detailed. The Round overloads turn fractional estimates into whole counts by rounding up. One
 * overload can also lower a count to respect a maximum. ToString, Clone and All give a text form,
 * a copy and a total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Потери среди населения
    /// </summary>
    [DataContract]
    public class Casualties : ICasualtiesBrief, ICloneable
    {
        private const double EPS = 0.001;

        /// <summary>
        /// Суммирование потерь
        /// </summary>
        /// <param name="operands">Операнды</param>
        /// <returns>Потери</returns>
        public static Casualties Sum(IEnumerable<Casualties> operands)
        {
            // The first operand decides whether the accumulator starts as a plain or a detailed
            // instance.
            Casualties result = null;
            bool resultIsDetailed = false;
            foreach (Casualties cas in operands)
            {
                if (result == null)
                {
                    if (cas is IDetailedCasualtiesBrief)
                    {
                        result = new DetailedCasualties();
                        resultIsDetailed = true;
                    }
                    else
                    {
                        result = new Casualties();
                    }
                }
                else
                {
                    // When a detailed operand appears after plain ones, the totals collected so
                    // far are carried into a new detailed instance so they are not lost.
                    if ((!resultIsDetailed) && (cas is IDetailedCasualtiesBrief))
                    {
                        Casualties casInNewInstance = result;
                        result = new DetailedCasualties();
                        result.Add(casInNewInstance);

                        resultIsDetailed = true;
                    }
                }

                // Add is virtual, so a detailed accumulator also adds the detailed fields.
                result.Add(cas);
            }
            // An empty sequence yields a plain instance with both counts null, never null itself.
            if (result == null)
            {
                return new Casualties();
            }

            return result;
        }

        /// <summary>
        /// Суммирование потерь
        /// </summary>
        /// <param name="operands">Операнды</param> 
        /// <returns>Потери</returns>
        public static Casualties Sum(params Casualties[] operands)
        {
            // The cast makes the call bind to the IEnumerable overload. Without it, the call would
            // resolve back to this params method and recurse.
            return Sum((IEnumerable<Casualties>)operands);
        }

        /// <summary>
        /// Округление потерь в большую сторону
        /// </summary>
        /// <param name="killed">Количество погибших</param>
        /// <param name="injured">Количество раненных</param>
        /// <returns>Округленные потери</returns>
        public static Casualties Round(double? killed, double? injured, int maxSum)
        {
            // The negated comparison rejects values of -1 or less and also NaN, since every
            // comparison with NaN is false. Values between -1 and 0 pass and round up to 0.
            if (killed != null && !(killed > -1))
            {
                throw new ArgumentException("killed");
            }
            if (injured != null && !(injured > -1))
            {
                throw new ArgumentException("injured");
            }
            int sum = 0;
            Casualties result = new Casualties();
            if (killed != null)
            {
                // Math.Ceiling rounds up, for example 2.1 becomes 3.
                result.Killed = (int)Math.Ceiling(killed.Value);
                sum += result.Killed.Value;
            }
            if (injured != null)
            {
                result.Injured = (int)Math.Ceiling(injured.Value);
                sum += result.Injured.Value;
            }
            // Each count is lowered by at most one, Injured first and then Killed. Example: killed
            // 1.2 and injured 2.3 round to 2 and 3. A maxSum of 4 gives 2 and 2, and a maxSum of 3
            // gives 1 and 2.
            if (sum > maxSum)
            {
                if ((result.Injured != null) && (result.Injured > 0))
                {
                    result.Injured--;
                    sum--;
                }
            }
            if (sum > maxSum)
            {
                if ((result.Killed != null) && (result.Killed > 0))
                {
                    result.Killed--;
                    sum--;
                }
            }
            // If the sum still exceeds the limit after both reductions, the call fails. With the
            // numbers above, a maxSum of 2 throws.
            if (sum > maxSum)
            {
                throw new ArgumentException("maxSum", "После округления суммарные потери превышают предельное значение");
            }

		    return result;
        }

        /// <summary>
        /// Округление потерь в большую сторону
        /// </summary>
        /// <param name="killed">Количество погибших</param>
        /// <param name="injured">Количество раненных</param>
        /// <returns>Округленные потери</returns>
        public static Casualties Round(double? killed, double? injured)
        {
            if (killed != null && !(killed > -1))
            {
                throw new ArgumentException("killed");
            }
            if (injured != null && !(injured > -1))
            {
                throw new ArgumentException("injured");
            }
            Casualties result = new Casualties();
            if (killed != null)
            {
                result.Killed = (int)Math.Ceiling(killed.Value);
            }
            if (injured != null)
            {
                result.Injured = (int)Math.Ceiling(injured.Value);
            }

            return result;
        }

        /// <summary>
        /// Возвращает строковое представление потерь
        /// </summary>
        /// <returns>Строковое представление</returns>
        public override string ToString()
        {
            // Format is killed/injured with a dash for null. For example, Killed 2 and Injured
            // null give "2/-".
            StringBuilder builder = new StringBuilder();
            if (Killed != null)
            {
                builder.Append(Killed);
            }
            else
            {
                builder.Append("-");
            }
            builder.Append("/");
            if (Injured != null)
            {
                builder.Append(Injured);
            }
            else
            {
                builder.Append("-");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Создает копию текущего экзпемляра
        /// </summary>
        /// <returns>Копия текущего экземпляра</returns>
        public virtual Casualties Clone()
        {
            // MemberwiseClone keeps the runtime type, and all shown counts are value types, so the
            // copy does not share state with the original.
            return (Casualties)MemberwiseClone();
        }

        /// <summary>
        /// Увеличивает количество потерь на количество потерь другого объекта
        /// </summary>
        /// <param name="other">Другой объект с информацией о потерях</param>
        public virtual void Add(ICasualtiesBrief other)
        {
            // A null count in the other object leaves this count unchanged. A null count here is
            // treated as 0 when the other has a value. Example: null plus 3 gives 3. Setting
            // Injured goes through the virtual property, so a subclass override runs.
            if (other.Killed != null)
            {
                Killed = (Killed ?? 0) + other.Killed.Value;
            }
            if (other.Injured != null)
            {
                Injured = (Injured ?? 0) + other.Injured.Value;
            }
        }

        /// <summary>
        /// Возвращает агрегированное количество потерь
        /// </summary>
        public int All
        {
            get
            {
                // Null counts add nothing, so an instance with both counts null reports 0.
                int result = 0;
                if (Killed != null)
                {
                    result += Killed.Value;
                }
                if (Injured != null)
                {
                    result += Injured.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Получает или задает количество погибших
        /// </summary>
        [DataMember]
        public int? Killed { get; set; }

        /// <summary>
        /// Получает или задает количество пострадавших
        /// </summary>
        [DataMember]
        public virtual int? Injured { get; set; }

        #region ICloneable implementation

        /// <summary>
        /// The explicit interface member routes ICloneable.Clone to the typed virtual Clone, so
        /// overrides are used through either path.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
