using System;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Ресурс с указанием потребного количества
	/// </summary>
	public class ResourceAmount : Resource, ICloneable
	{
		/// <summary>
		/// Количество
		/// </summary>
		public Double Amount { get; set; }

		/// <summary>
		/// Создает клон объекта
		/// </summary>
		/// <returns>Клон объекта</returns>
		public ResourceAmount Clone()
		{
			// Shallow copy: Type is shared with the source, which is enough because Amount is a
			// value.
			return (ResourceAmount)MemberwiseClone();
		}


		/// <summary>
		/// Выдает информацию в строковом представлении
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Without a type the default object text, the type name, is returned.
			if (Type == null)
			{
				return base.ToString();
			}
			if (!String.IsNullOrEmpty(Type.Name))
			{
				// The name is followed by a colon, e.g. "Fuel: 200 l".
				sb.AppendFormat("{0}: ", Type.Name);
			}
			// Amount is always printed, even when it is zero.
			sb.AppendFormat("{0}", Amount);
			if (!String.IsNullOrEmpty(Type.Units))
			{
				sb.AppendFormat(" {0}", Type.Units);
			}
			return sb.ToString();
		}
		#region ICloneable members

		Object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
