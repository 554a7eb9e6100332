/*
 * Operation that repeats a cycle a set number of times, optionally with a fixed duration per
 * cycle. Its cycle fields join the Operation.Clone copy chain through CopyPropertiesFrom.
 */
using System;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Циклическая операция
	/// </summary>
	public class CyclicOperation : Operation
	{
		/// <summary>
		/// Количество циклов
		/// </summary>
		public Int32? NumCycles { get; set; }

		/// <summary>
		/// Длительность цикла (если NumCycles != null)
		/// </summary>
		public TimeSpan? CycleDuration { get; set; }


		/// <summary>
		/// Копирует параметры операции
		/// </summary>
		protected override void CopyPropertiesFrom(Operation source)
		{
			base.CopyPropertiesFrom(source);
			CyclicOperation sourceO = source as CyclicOperation;
			// When the source is a plain Operation, only the base fields are copied, and NumCycles
			// and CycleDuration keep their current values.
			if (sourceO == null)
			{
				return;
			}
			NumCycles = sourceO.NumCycles;
			CycleDuration = sourceO.CycleDuration;
		}


		/// <summary>
		/// Выдает информацию в строковом представлении
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override String ToString()
		{
			// Without a cycle count, the text is the same as for a plain Operation.
			if (!NumCycles.HasValue)
			{
				return base.ToString();
			}
			StringBuilder sb = new StringBuilder();
			if (!String.IsNullOrEmpty(this.Name))
			{
				sb.Append(Name);
			}
			if (Amount != null)
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.AppendFormat("{0}", Amount);
				if (!String.IsNullOrEmpty(Units))
				{
					sb.Append(Units);
				}
			}
			if (sb.Length > 0)
			{
				sb.Append("; ");
			}
			// Example: Name "Погрузка", a CycleDuration of 90 minutes, NumCycles 3 and nothing
			// else set give "Погрузка; 1.5 ч x 3", with the decimal mark following the current
			// culture.
			if (CycleDuration.HasValue)
			{
				sb.AppendFormat("{0:0.#} ч", CycleDuration.Value.TotalHours);
			}
			sb.AppendFormat(" x {0}", NumCycles);
			if (Duration != null)
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.AppendFormat("{0:0.#} ч", Duration.Value.TotalHours);
			}
			if (!String.IsNullOrEmpty(Description))
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.Append(Description);
			}
			return sb.ToString();
		}
	}
}
