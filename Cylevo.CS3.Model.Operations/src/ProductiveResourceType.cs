using System;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип ресурса, участвующего в операции при осуществлении которой создается продукт, ресурс или производится работа
	/// </summary>
	public class ProductiveResourceType : ResourceType
	{
		/// <summary>
		/// Производительность
		/// </summary>
		public Double? Productivity { get; set; }

		/// <summary>
		/// Единицы измерения производительности
		/// </summary>
		public String ProductivityUnits { get; set; }

		/// <summary>
		/// Выдает информацию в строковом представлении
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override String ToString()
		{
			// The line always carries a "Productivity:" part, even when Productivity is null.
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
				// The leading space in the format gives a double space after "; ".
				sb.AppendFormat(" {0}", Units);
			}
			if (sb.Length > 0)
			{
				sb.Append("; ");
			}
			// A null Productivity prints as an empty value, giving "Productivity: ".
			sb.AppendFormat("Productivity: {0}", Productivity);
			if (!String.IsNullOrEmpty(ProductivityUnits))
			{
				// ProductivityUnits follows the value with no space.
				sb.Append(ProductivityUnits);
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
