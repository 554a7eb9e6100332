/*
 * Extension methods that read an attribute from an enum value's member; GetAttributeDescription
 * returns its Description text, or the member name when none is set.
 */
using System;

namespace Cylevo.CS3.Source.ReactorDestruction.Utils
{
	internal static class EnumHelper
	{
		public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
		{
			var type = enumVal.GetType();
			var memInfo = type.GetMember(enumVal.ToString());
			var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
			// Returns null when the member lacks the attribute.
			if (attributes.Length == 0)
				return default(T);
			return (T)attributes[0];
		}

		public static string GetAttributeDescription(this Enum enumValue)
		{
			var attr = GetAttributeOfType<System.ComponentModel.DescriptionAttribute>(enumValue);
			if (attr != null)
				return attr.Description;
			return enumValue.ToString();
		}
	}
}
