/*
 * Turns an enum value into display text: the DescriptionAttribute text on the matching enum field
 * when present, otherwise the member name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Cylevo.CS3
{
    static class EnumHelper
    {
        public static string GetEnumFieldDescription(Type enumType, object value)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!enumType.IsEnum)
            {
                throw new ArgumentException("enumType");
            }

            string description = value.ToString();

            // Enum.GetName maps the value, an enum member or its underlying integer, to a member
            // name, and that field is searched for a DescriptionAttribute; a member marked
            // [Description("Open")] yields "Open".
            DescriptionAttribute attribute =
                (DescriptionAttribute)Attribute.GetCustomAttribute(enumType.GetField(Enum.GetName(enumType, value)), typeof(DescriptionAttribute));

            if (attribute != null)
            {
                description = attribute.Description;
            }
            else
            {
                description = Enum.GetName(enumType, value);
            }

            return description;
        }
    }
}
