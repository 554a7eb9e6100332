using System;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип ресурса (ресурс, необходимый для осуществления операции, причем количество ресурса или мощность его накопителя может быть определена в абсолютных величинах)
	/// </summary>
	public class ResourceType
	{
		/// <summary>
		/// Название
		/// </summary>
		public String Name { get; set; }

		/// <summary>
		/// Описание
		/// </summary>
		public String Description { get; set; }

		/// <summary>
		/// Единицы измерения
		/// </summary>
		public String Units { get; set; }

		public String Category { get; set; }

		/// <summary>
		/// Выдает информацию в строковом представлении
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override String ToString()
		{
			// Parts are joined with "; " and empty ones are skipped, so an empty type gives an
			// empty string.
			StringBuilder sb = new StringBuilder();
			if (!String.IsNullOrEmpty(Name))
			{
				sb.Append(Name);
			}
			if (!String.IsNullOrEmpty(Units))
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				// The leading space in the format gives a double space after "; " when Name is
				// set.
				sb.AppendFormat(" {0}", Units);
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
