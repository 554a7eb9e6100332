using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Операция
	/// </summary>
	[KnownType(typeof(ForceType))]
	[KnownType(typeof(VehicleType))]
	[KnownType(typeof(ResourceType))]
	[KnownType(typeof(ResourceAmount))]
	[KnownType(typeof(SquadType))]
	[KnownType(typeof(TransportType))]
	[KnownType(typeof(CyclicOperation))]
	[KnownType(typeof(EquipmentType))]
	public class Operation : ICloneable
	{
		/// <summary>
		/// Тип операции
		/// </summary>
		public String Name { get; set; }

		/// <summary>
		/// Описание
		/// </summary>
		public String Description { get; set; }

		/// <summary>
		/// Силы и средства
		/// </summary>
		public IList<ResourceAmount> ForcesAndEquipment { get; set; } = new List<ResourceAmount>();

		/// <summary>
		/// Ресурсы
		/// </summary>
		public IList<ResourceAmount> Resources { get; set; } = new List<ResourceAmount>();

		/// <summary>
		/// WKT представление зоны проведения операции
		/// </summary>
		public String ZoneWkt { get; set; }

		/// <summary>
		/// Площадь зоны (м<sup>2</sup>)
		/// </summary>
		public Double? ZoneArea { get; set; }

		/// <summary>
		/// Продолжительность операции
		/// </summary>
		public TimeSpan? Duration { get; set; }

		/// <summary>
		/// Объем (например объем перевозки грузов) или коэффициент потерь
		/// </summary>
		public Double? Amount { get; set; }

		/// <summary>
		/// Суборепации
		/// </summary>
		public IList<Operation> Suboperations { get; set; } = new List<Operation>();

		/// <summary>
		/// Единицы измерелния Amount
		/// </summary>
		public String Units { get; set; }

		/// <summary>
		/// Статус операци
		/// </summary>
		public OperationStatus Status { get; set;}

		/// <summary>
		/// Создает клон объекта
		/// </summary>
		/// <returns>Клон объекта</returns>
		public Operation Clone()
		{
			// MemberwiseClone keeps the runtime type, so subclasses get their own
			// CopyPropertiesFrom override and their extra fields.
			Operation clone = (Operation)MemberwiseClone();
			// Shared list references from MemberwiseClone are replaced here with cloned lists.
			clone.CopyPropertiesFrom(this);
			return clone;
		}


		/// <summary>
		/// Копирует параметры операции
		/// </summary>
		/// <param name="source">Исходная операция</param>
		protected virtual void CopyPropertiesFrom(Operation source)
		{
			// Status is not assigned here and is carried over only by MemberwiseClone.
			Name = source.Name;
			Description = source.Description;
			ZoneWkt = source.ZoneWkt;
			ZoneArea = source.ZoneArea;
			Duration = source.Duration;
			Amount = source.Amount;
			Units = source.Units;
			// ResourceAmount clones are shallow: the clone and the source share the same
			// ResourceType instances.
			ForcesAndEquipment = CloneHelper.Clone(source.ForcesAndEquipment);
			Resources = CloneHelper.Clone(source.Resources);
			// Suboperations are cloned recursively through Operation.Clone, so the whole tree is
			// copied.
			Suboperations = CloneHelper.Clone(source.Suboperations);
		}


		/// <summary>
		/// Выдает информацию об операции в строковом представлении
		/// </summary>
		/// <returns>Строковое представление операции</returns>
		public override String ToString()
		{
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
				// Amount is printed with the current culture and no separator before Units, e.g.
				// "12.5т".
				sb.AppendFormat("{0}", Amount);
				if (!String.IsNullOrEmpty(Units))
				{
					sb.Append(Units);
				}
			}
			// Duration shown in hours with at most one decimal, e.g. 2 h 15 min gives "2.3 ч".
			if (Duration.HasValue)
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
		#region ICloneable members

		/// <summary>
		/// The explicit implementation lets CloneHelper treat operations as ICloneable while
		/// callers get a typed Clone.
		/// </summary>
		Object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
