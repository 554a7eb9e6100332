/*
 * Five ordered building destruction levels, from None to Complete, each carrying Russian display
 * text in a Description attribute.
 */
using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.Explosion
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum BuildingDestructionDegree
	{
		[Description("Разрушения отсутствуют")]
		None,
		[Description("Слабые разрушения")]
		Slight,
		[Description("Средние разрушения")]
		Moderate,
		[Description("Сильные разрушения")]
		Extensive,
		[Description("Полное разрушение")]
		Complete,
		/// <summary>
		/// These aliases share underlying values, so Weak and Medium equal Moderate and Strong
		/// equals Extensive.
		/// </summary>
		[Description("Средние разрушения")] Weak = Moderate,
		[Description("Средние разрушения")] Medium = Moderate,
		[Description("Сильные разрушения")] Average = Extensive,
		[Description("Сильные разрушения")] Strong = Extensive,
		[Description("Полное разрушение")] Heavy = Complete
	}
}
